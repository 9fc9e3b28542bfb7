/*
 * Talks to the device over a serial port and to the reading store. GetDataFromProt sends four text
 * commands in turn: Q1, F and G? through GetData, and X through GetDataX, which waits for the line
 * feed that ends the X reply and keeps the reply whole. GetData opens the port, writes the
 * command, polls the buffer every 100 ms until a line end arrives and closes the port again, so
 * the port must be closed before each command. The replies are cut at fixed character offsets
 * into an Ep3000Model whose values are read and stored as invariant-culture strings. Retrieve and
 * ClearData read or empty the Ep3000Models table through PMEntity, and one shared Instance is used
 * everywhere.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Text;
using System.IO.Ports;
using System.Linq;
using Infrastructure.Interface;
using Infrastructure.Models;
using Infrastructure.Properties;

namespace Ep3000.Services
{
    public class  Ep3000Server:IUpsServer
    {
        #region Constructor
        private Ep3000Server()
        {
        }
        public static readonly Ep3000Server Instance = new Ep3000Server();
        #endregion

        #region Singleton
        #endregion

        #region 从设备中获取Ep3000数据
        /// <summary>
        /// 从设备中获取Ep3000数据
        /// </summary>
        /// <param name="sp">端口</param>
        /// <returns>Ep3000Model</returns>
        public object GetDataFromProt(SerialPort sp)
        {
            var d = new Ep3000Model();
            // Any command that times out or fails throws from GetData, so one silent command
            // aborts the whole reading instead of yielding a partial model.
            var str = GetData(sp, "Q1\r");//0x51 0x31
            var strF = GetData(sp, "F\r");
            var strG = GetData(sp, "G?\r");
            var strX = GetDataX(sp, "X\r");
            // The F reply must start with # and end with a carriage return. The four characters
            // from offset 17 become the load frequency, and a field that does not parse gives 0.
            if (!string.IsNullOrEmpty(strF) && (strF.StartsWith("#") && strF.EndsWith("\r")))
            {
                double f;
                double.TryParse(strF.Substring(17, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out f);
                d.LoadFrequency = f.ToString(CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(str))
            {
                if (str.StartsWith("(") && str.EndsWith("\r"))
                {

                    double iv;
                    // Each fixed-offset field of the Q1 reply is parsed on its own, and a field
                    // that fails to parse becomes 0 instead of stopping the read. A reply shorter
                    // than 46 characters makes Substring throw.
                    double.TryParse(str.Substring(1, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out iv);
                    double efv;
                    double.TryParse(str.Substring(7, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out efv);
                    double ov;
                    double.TryParse(str.Substring(13, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out ov);
                    double oc;
                    double.TryParse(str.Substring(19, 3), NumberStyles.Float, CultureInfo.InvariantCulture, out oc);
                    double fre;
                    double.TryParse(str.Substring(23, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out fre);
                    double bv;
                    double.TryParse(str.Substring(28, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out bv);
                    // An all-zero reply counts as no reading: null is returned before any value is
                    // stored.
                    if (iv == 0 && efv == 0 && ov == 0 && oc == 0 && fre == 0 && bv == 0)
                    {
                        return null;
                    }
                    // Temperature is one leading digit character followed by a three-character
                    // fractional part. Subtracting 48 turns the ASCII digit into its value, so the
                    // field 3.50 gives (51 - 48) * 10 + 0.50 = 30.5.
                    var tempStr = str.Substring(33, 4);
                    var wholeTemp = tempStr[0];
                    double decimalTemp;
                    double.TryParse(tempStr.Substring(1, 3), NumberStyles.Float, CultureInfo.InvariantCulture, out decimalTemp);
                    d.Temperature = (((wholeTemp - 48) * 10) + decimalTemp).ToString(CultureInfo.InvariantCulture);
                    d.InputVoltage = iv.ToString(CultureInfo.InvariantCulture);
                    d.InputFaultVoltage = efv.ToString(CultureInfo.InvariantCulture);
                    d.OutputVoltage = ov.ToString(CultureInfo.InvariantCulture);
                    d.OutputCurrent = oc.ToString(CultureInfo.InvariantCulture);
                    d.InputFrequency = fre.ToString(CultureInfo.InvariantCulture);
                    d.BatteryVoltage = bv.ToString(CultureInfo.InvariantCulture);

                    // The eight status characters are kept as raw text in UpsStatus.
                    d.UpsStatus = str.Substring(38, 8);
                    // When the output voltage is below 2, the load frequency taken from the F
                    // reply is overwritten with 0.
                    if (ov < 2)
                    {
                        d.LoadFrequency = "0";
                    }
                }
            }
            // The X reply must end in a line feed. Its first space-separated token is read as
            // hexadecimal, so 1A becomes a charge current of 26, and a token that is not hex makes
            // Convert throw.
            if (!string.IsNullOrEmpty(strX)&&strX.EndsWith("\n"))
            {
               var data= strX.Split(' ');
               d.ChargeCurrent = Convert.ToInt16(data[0],16);

            }
            // The G? reply is flattened to one line. Text containing Over Volage is replaced by a
            // fixed battery over-voltage message; any other text becomes Abnormity as it is.
            if (!string.IsNullOrEmpty(strG))
            {
                  var gd = strG.Replace("\r","").Replace("\n","");
                  d.Abnormity = gd.Contains("Over Volage") ? "Battery Over Voltage" : gd;
            }
            return d;
        } 
        #endregion

        #region Implementation of IUpsServer

        /// <summary>
        /// Returns null for every command and sends nothing to the port.
        /// </summary>
        public string ReadinCommand(string commandStr, SerialPort port)
        {
            return null;
        }

        #endregion

        #region 获取数据库中的数据

        /// <summary>
        /// The list copies every row inside the using block, so the data is already in memory when
        /// the context is disposed.
        /// </summary>
        public List<object> Retrieve()
        {
            using (var db = new PMEntity())
            {
                return new List<object>(db.Ep3000Models);
            }
        }

        /// <summary>
        /// 清空数据库
        /// </summary>
        public void ClearData()
        {
            // RemoveRange loads every row and marks it deleted; SaveChanges then issues one delete
            // per row in a single call.
            using (var db = new PMEntity())
            {
                db.Ep3000Models.RemoveRange(db.Ep3000Models);
                db.SaveChanges();
            }
        }
        #endregion

        #region PrivateMethord
        /// <summary>
        /// 读取Ep3000
        /// </summary>
        /// <param name="port">串口实例</param>
        /// <param name="textSend">发送文本</param>
        /// <param name="returnStrng">返回的字符类型</param>
        /// <returns></returns>
        private string GetData(SerialPort port, String textSend, ReturnType returnStrng = ReturnType.String)
        {
            
            var recvms = string.Empty;
            // For these plain ASCII commands, UTF-8 encoding gives the same bytes as ASCII.
            byte[] writeBuf = Encoding.UTF8.GetBytes(textSend);
            try
            {

                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);              
                int i = 0;
                // The poll budget counts 100 ms steps. With a 2000 ms read timeout it is 20, and
                // because the check runs before the increment, 21 sleeps (about 2.1 s) pass before
                // the timeout fires.
                int timeout = port.ReadTimeout/100;
                 
                recvms += CheckReceivedData(port);
                // The wait also ends on the Over Volage text, so a G? reply holding that text is
                // accepted even without a line end.
                while (!recvms.Contains('\r') && !recvms.Contains('\n') && !recvms.Contains("Over Volage")) //有些设备回复以空格间隔，判断结束不能用空格判断
                {
                    if (i > timeout)
                    {
                        // The timeout message contains everything received so far plus one last
                        // read of the buffer.
                        throw new Exception(string.Format("Time Out.Command :-{0}.Recevied:-{1}",textSend,recvms+CheckReceivedData(port)));
                    }
                    i++;
                    recvms += CheckReceivedData(port);
                    System.Threading.Thread.Sleep(100);
                }
                // Text after the last carriage return is dropped, or after the last line feed when
                // there is no carriage return. For example, A\rB becomes A\r. A reply ended only
                // by the Over Volage text is returned whole.
                if (recvms.Contains('\r'))
                {
                    recvms = recvms.Substring(0, recvms.LastIndexOf('\r') + 1);
                }
                else if (recvms.Contains('\n'))
                {
                    recvms = recvms.Substring(0, recvms.LastIndexOf('\n')+1);
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a plain Exception prefixed with the class and method
                // name, keeping only the original message.
                throw new Exception(string.Format("[Ep3000Server][GetData]:{0}", ex.Message));
            }
            finally
            {
                // The port is closed on every path, so the next command can open it again.
                if (port.IsOpen) port.Close();
            }
            return recvms; 
        }

        /// <summary>
        /// 读取Ep3000
        /// </summary>
        /// <param name="port">串口实例</param>
        /// <param name="textSend">发送文本</param>
        /// <param name="returnStrng">返回的字符类型</param>
        /// <returns></returns>
        private string GetDataX(SerialPort port, String textSend, ReturnType returnStrng = ReturnType.String)
        {

            // Does the same exchange as GetData, but waits only for a line feed and returns the
            // received text without trimming it.
            var recvms = string.Empty;
            byte[] writeBuf = Encoding.UTF8.GetBytes(textSend);
            try
            {

                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                int i = 0;
                int timeout = port.ReadTimeout / 100;

                // New data is appended inside the loop condition, so every check first collects
                // whatever has arrived.
                while (!(recvms += CheckReceivedData(port)).Contains('\n'))
                {
                    if (i > timeout) throw new Exception("Time Out");
                    i++;
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("[Ep3000Server][GetData]:{0}.Sended text {1}", ex.Message,textSend));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            return recvms;
        }

        /// <summary>
        /// 读取Ep3000
        /// </summary>
        /// <param name="port">串口实例</param>
        /// <param name="textSend">发送文本</param>
        /// <param name="returnStrng">返回的字符类型</param>
        /// <returns></returns>
        private string GetDataTest(SerialPort port, String textSend, ReturnType returnStrng = ReturnType.String)
        {

            // Waits until more than nine bytes are in the buffer, polling every 500 ms, then reads
            // them once. It returns them as ASCII text or as space-separated hex pairs; for
            // example, bytes 10 and 255 give 0A FF with a trailing space.
            var recvms = string.Empty;
            byte[] writeBuf = Encoding.UTF8.GetBytes(textSend);
            try
            {

                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                int i = 0;
                // The timeout counts 500 ms steps, so a 2000 ms read timeout gives 4.
                int timeout = port.ReadTimeout / 500;
                while (port.BytesToRead <= 9)
                {
                    if (i > timeout) throw new Exception("Time Out");
                    i++;
                    System.Threading.Thread.Sleep(500);
                }
                byte[] rcvbuf = new byte[port.BytesToRead];
                port.Read(rcvbuf, 0, rcvbuf.Length);
                switch (returnStrng)
                {
                    case ReturnType.String:
                    {
                        recvms = Encoding.ASCII.GetString(rcvbuf);
                    }
                        break;
                    case ReturnType.Ascii:
                    {
                        var buffer = new StringBuilder();
                        foreach (var b in rcvbuf)
                        {
                            buffer.Append(b.ToString("X2") + " ");
                        }
                        recvms = buffer.ToString();
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("[Ep3000Server][GetData]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            return recvms;
        }

        /// <summary>
        /// 读取缓冲区内容
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        private string CheckReceivedData(SerialPort sp)
        {

            // Returns an empty string when nothing is waiting, so callers can append the result
            // without a null check.
            var count = sp.BytesToRead;
            var buffer = string.Empty;
            if (count != 0)
            {
                buffer = sp.ReadExisting();
            }
            return buffer;
        }


        /// <summary>
        /// ASCII转十六进制空格模式
        /// </summary>
        /// <param name="ascii"></param>
        /// <returns></returns>
        private string AsciiToHex(string ascii)
        {
            // Encoding.Default is the system ANSI code page, so non-ASCII characters become
            // code-page bytes before each byte is written as two hex digits and a space.
            var rcvBytes = System.Text.Encoding.Default.GetBytes(ascii);
            var buffer = new StringBuilder();
            foreach (var b in rcvBytes)
            {
                buffer.Append(b.ToString("X2") + " ");
            }
            return buffer.ToString();

        }


        /// <summary>
        /// Sends G? on its own, waits a fixed 2 s and then polls once a second until any byte is
        /// waiting. It returns the whole buffer as space-separated hex.
        /// </summary>
        public string GetGData(SerialPort port)
        {
            var recvms = new StringBuilder();
            byte[] writeBuf = Encoding.UTF8.GetBytes("G?\r");
            try
            {

                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                System.Threading.Thread.Sleep(2000);
                int i = 0;
                // With a 2000 ms read timeout this is 2, so the loop throws at i = 3: at most 3 s
                // of polling after the initial 2 s wait.
                int timeout = port.ReadTimeout / 1000;
                while (port.BytesToRead == 0)
                {
                    if (i > timeout) throw new Exception("Time Out");
                    i++;
                    System.Threading.Thread.Sleep(1000);
                }
                byte[] rcvbuf = new byte[port.BytesToRead];
                port.Read(rcvbuf, 0, rcvbuf.Length);
                foreach (var b in rcvbuf)
                {
                    recvms.Append(b.ToString("X2") + " ");
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("[Ep3000Server][GetData]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            return recvms.ToString();
        }
        #endregion

        /// <summary>
        /// Selects how GetDataTest returns its bytes: as decoded ASCII text or as hex pairs.
        /// </summary>
        enum ReturnType
        {
            String,
            Ascii
        }
    }
}
