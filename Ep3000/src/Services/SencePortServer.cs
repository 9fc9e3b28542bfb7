/*
 * Decides whether a serial port has the device behind it. Each overload opens the port, sends the
 * Q1 query, waits one second, reads whatever arrived and closes the port. A reply that starts with
 * an opening parenthesis and ends in a carriage return counts as a match; the richer overloads
 * also need all 47 characters of it, and derive a battery type from the characters at offset 28,
 * and a 120 or 230 voltage class from the field at offset 1 and the status characters. Failures
 * while talking to the port are rethrown with the method name.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using Infrastructure.Models;

namespace Ep3000.Services
{


    public static class SencePortServer
    {
        #region API

        /// <summary>
        /// 用于判断此端口是否可以连接到Ep3000
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public static bool IsPortCorrect(string portName)
        {
            var isOpen = false;
            var port = new SerialPort(portName, 2400);
            string recvMs;
            byte[] writeBuf = Encoding.UTF8.GetBytes("Q1\r");
            try
            {
                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                // There is one fixed one-second wait with no polling: a reply that has not fully
                // arrived by then fails the end check, and the port is rejected.
                System.Threading.Thread.Sleep(1000);
                // The buffer is sized to what is waiting at this moment, and Read copies up to
                // that many bytes.
                var rcvbuf = new byte[port.BytesToRead];
                port.Read(rcvbuf, 0, rcvbuf.Length);
                recvMs = Encoding.ASCII.GetString(rcvbuf);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("[Ep3000Server][IsPortCorrect]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            if (!string.IsNullOrEmpty(recvMs))
            {
                if (recvMs.StartsWith("(") && recvMs.EndsWith("\r")) isOpen = true;
            }
            return isOpen;
        }

        public static bool IsPortCorrect(string portName, out string batType)
        {
            var isOpen = false;
            var port = new SerialPort(portName, 2400);
            batType = String.Empty;
            string recvMs;
            byte[] writeBuf = Encoding.UTF8.GetBytes("Q1\r");
            try
            {
                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                System.Threading.Thread.Sleep(1000);
                var rcvbuf = new byte[port.BytesToRead];
                port.Read(rcvbuf, 0, rcvbuf.Length);
                recvMs = Encoding.ASCII.GetString(rcvbuf);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("[Ep3000Server][IsPortCorrect]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            if (!string.IsNullOrEmpty(recvMs))
            {
                if (recvMs.StartsWith("(") && recvMs.EndsWith("\r") && recvMs.Length >= 47)
                {
                    isOpen = true;
                    double tmpBatType;
                    // Battery type comes from the four characters at offset 28: below 16 gives
                    // 12V, below 32 gives 24V and anything else 48V, so 27.4 gives 24V. If the
                    // field does not parse, batType stays empty.
                    if (double.TryParse(recvMs.Substring(28, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out tmpBatType))
                    {
                        if (tmpBatType < 16) batType = "12V";
                        else if (tmpBatType < 32) batType = "24V";
                        else batType = "48V";
                    }
                }
            }
            return isOpen;
        }


        /// <summary>
        /// Adds a voltage class from the field at offset 1, as the port-object overload does: with
        /// a first status character of 0, a value below 140 gives 120 and any other 230; otherwise,
        /// or when the field does not parse, it stays 0.
        /// </summary>
        public static bool IsPortCorrect(string portName, out string batType, out int voltType)
        {
            var isOpen = false;
            var port = new SerialPort(portName, 2400);
            batType = String.Empty;
            voltType = 0;
            string recvMs;
            byte[] writeBuf = Encoding.UTF8.GetBytes("Q1\r");
            try
            {
                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                System.Threading.Thread.Sleep(1000);
                var rcvbuf = new byte[port.BytesToRead];
                port.Read(rcvbuf, 0, rcvbuf.Length);
                recvMs = Encoding.ASCII.GetString(rcvbuf);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("[Ep3000Server][IsPortCorrect]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            if (!string.IsNullOrEmpty(recvMs))
            {
                if (recvMs.StartsWith("(") && recvMs.EndsWith("\r") && recvMs.Length >= 47)
                {
                    isOpen = true;
                    double tmpBatType;
                    if (double.TryParse(recvMs.Substring(28, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out tmpBatType))
                    {
                        if (tmpBatType < 16) batType = "12V";
                        else if (tmpBatType < 32) batType = "24V";
                        else batType = "48V";
                    }
                    double inputVoltage;

                    var flag = recvMs.Substring(38, 8);
                    if (double.TryParse(recvMs.Substring(1, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out inputVoltage) && flag[0] == '0')
                    {
                        if (inputVoltage < 140)
                        {
                            voltType = 120;
                        }
                        else
                        {
                            voltType = 230;
                        }
                    }
                }
            }
            return isOpen;
        }

        /// <summary>
        /// The sensing worker uses this overload. It takes a ready port object with its own
        /// timeouts and reads with ReadExisting, so the text follows the port's Encoding.
        /// </summary>
        public static bool IsPortCorrect(SerialPort port, out string batType, out int voltType)
        {
            var isOpen = false;
            batType = String.Empty;
            voltType = 0;
            string recvMs;
            byte[] writeBuf = Encoding.UTF8.GetBytes("Q1\r");
            try
            {
                port.Open();
                port.Write(writeBuf, 0, writeBuf.Length);
                System.Threading.Thread.Sleep(1000);

                recvMs = port.ReadExisting();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("[Ep3000Server][IsPortCorrect]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
            if (!string.IsNullOrEmpty(recvMs))
            {
                if (recvMs.StartsWith("(") && recvMs.EndsWith("\r") && recvMs.Length >= 47)
                {
                    // Only a reply of the full 47 characters passes, so the fixed-offset reads
                    // below find their fields.
                    isOpen = true;
                    double tmpBatType;
                    if (double.TryParse(recvMs.Substring(28, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out tmpBatType))
                    {
                        if (tmpBatType < 16) batType = "12V";
                        else if (tmpBatType < 32) batType = "24V";
                        else batType = "48V";
                    }
                    double inputVoltage;

                    var flag = recvMs.Substring(38, 8);
                    // Here the voltage class needs a first status character of 0. Then a value
                    // below 140 gives 120 and anything else 230, so 228.0 gives 230; in every
                    // other case voltType stays 0.
                    if (double.TryParse(recvMs.Substring(1, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out inputVoltage) && flag[0] == '0')
                    {
                        voltType = inputVoltage < 140 ? 120 : 230;
                    }
                }
            }
            return isOpen;
        }
        #endregion
    }
}
