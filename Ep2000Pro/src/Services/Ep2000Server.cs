/*
 * Talks to the EP2000 Pro over Modbus RTU at address 0A and to the reading store. GetDataFromProt
 * reads the information and running block at 0x7530 and the ten settings at 0x7918, and decodes
 * each setting in the form the read-in dialog writes it back, so a read-in frame that was sent
 * reads back as the values chosen. ReadinCommand sends a ready frame and returns the reply.
 * Rangelist holds the choices of the read-in dialog, and one shared Instance is used everywhere.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Infrastructure.Interface;
using Infrastructure.Models;
using Infrastructure.Services;

namespace Ep2000Pro.Services
{
    public class Ep2000Server : IUpsServer
    {
        #region Constructor
        private Ep2000Server()
        {
        }
        public static readonly Ep2000Server Instance = new Ep2000Server();
        #endregion

        #region Rangelist
        /// <summary>
        /// The read-in dialog's choices. The Id of a coded setting is the word the device holds;
        /// voltages are written as GetDataFromProt gives them, e.g. 10.5V.
        /// </summary>
        public static readonly List<EffectiveRange> Rangelist = new[]
        {
            Range("GridFrequencyType", "50Hz", "60Hz"),
            Range("GridVoltageType", "220V", "230V", "240V"),
            Range("BuzzerSilence", "Normal", "Silence"),
            Range("BatClass", "12V", "24V"),
            Range("DelayType", "Standard", "Long delay"),
            Range("BulkChargeCurrent", Enumerable.Range(1, 8).Select(i => i * 5 + "A").ToArray()),
            Range("ShutdownVoltage12", Volts(100, 120, 1)),
            Range("ShutdownVoltage24", Volts(200, 240, 2)),
            Range("AbsorptionChargeVoltage12", Volts(138, 145, 1)),
            Range("AbsorptionChargeVoltage24", Volts(276, 290, 2)),
            Range("FloatChargeVoltage12V", Volts(135, 137, 1)),
            Range("FloatChargeVoltage24V", Volts(270, 274, 2))
        }.SelectMany(r => r).ToList();

        /// <summary>
        /// 从设备地址
        /// </summary>
        private const int Address = 0x0A;
        #endregion

        #region 从设备中获取Ep2000数据
        /// <summary>
        /// 从设备中获取Ep2000数据. A block that is not answered in full throws, so no partial
        /// reading is returned; a code missing from Rangelist leaves its field null.
        /// </summary>
        public object GetDataFromProt(SerialPort sp)
        {
            try
            {
                sp.Open();
                var run = ReadWords(sp, 0x7530, 11);
                var set = ReadWords(sp, 0x7918, 10);
                return new Ep2000Model
                {
                    BatClass = RangeValue("BatClass", run[0]),
                    RatedPower = Word(run[1]).ToString(),
                    SoftwareVersion = Word(run[2]).ToString(),
                    DelayType = RangeValue("DelayType", run[3]),
                    WorkingMode = (WorkingMode)Word(run[4]),
                    GridVoltage = Tenths(Word(run[5])),
                    OutputVoltage = Tenths(Word(run[6])),
                    LoadPercent = Word(run[7]).ToString(),
                    BatteryVoltage = Tenths(Word(run[8])),
                    BattSoc = Word(run[9]),
                    ChargeCurrent = Word(run[10]),
                    GridFrequencyType = RangeValue("GridFrequencyType", set[0]),
                    GridVoltageType = Word(set[1]) + "V",
                    BatteryLowVoltage = Tenths(Word(set[2])) + "V",
                    ConstantChargeVoltage = Tenths(Word(set[3])) + "V",
                    FloatChargeVoltage = Tenths(Word(set[4])) + "V",
                    BulkChargeCurrent = Word(set[5]) + "A",
                    BuzzerSilence = RangeValue("BuzzerSilence", set[6]),
                    EnableGridCharge = Word(set[7]) == 0 ? "Enable" : "Disable",
                    EnableKeySound = Word(set[8]) == 0 ? "Enable" : "Disable",
                    EnableBacklight = Word(set[9]) == 1 ? "Enable" : "Disable"
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("[Ep2000Server][GetDataFromProt]:{0}", ex.Message));
            }
            finally
            {
                if (sp.IsOpen) sp.Close();
            }
        }
        #endregion

        #region Implementation of IUpsServer

        /// <summary>
        /// Sends a frame with its CRC and returns the reply as hex pairs, empty when none came.
        /// </summary>
        public string ReadinCommand(string commandStr, SerialPort port)
        {
            try
            {
                port.Open();
                var frame = StringOperater.Insstance.StrToHexByte(commandStr);
                port.Write(frame, 0, frame.Length);
                // A write is answered with its first six bytes and the CRC.
                return string.Join(" ", Receive(port, 8).Select(b => b.ToString("X2")));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("[Ep2000Server][ReadinCommand]:{0}", ex.Message));
            }
            finally
            {
                if (port.IsOpen) port.Close();
            }
        }

        #endregion

        #region 获取数据库中的数据

        public List<object> Retrieve()
        {
            using (var db = new PMEntity())
            {
                return new List<object>(db.Ep2000Models);
            }
        }

        /// <summary>
        /// 清空数据库
        /// </summary>
        public void ClearData()
        {
            using (var db = new PMEntity())
            {
                db.Ep2000Models.RemoveRange(db.Ep2000Models);
                db.SaveChanges();
            }
        }
        #endregion

        #region PrivateMethord
        /// <summary>
        /// Reads count words from register on, as four-digit hex text.
        /// </summary>
        private static string[] ReadWords(SerialPort port, int register, int count)
        {
            var frame = StringOperater.Insstance.GenerateCRCB($"{Address:X2} 03 {register:X4} {count:X4}");
            port.Write(frame, 0, frame.Length);
            var words = StringOperater.Insstance.OriginalBytesToDataArray(Receive(port, count * 2 + 5), count);
            if (words == null) throw new Exception(string.Format("Time Out.Register :-{0:X4}", register));
            return words;
        }

        /// <summary>
        /// Waits up to ReadTimeout for length bytes, then takes whatever has come.
        /// </summary>
        private static byte[] Receive(SerialPort port, int length)
        {
            for (var i = 0; port.BytesToRead < length && i < port.ReadTimeout / 100; i++)
            {
                Thread.Sleep(100);
            }
            var data = new byte[port.BytesToRead];
            // Read blocks with nothing to read, so an empty buffer is not read.
            if (data.Length > 0) port.Read(data, 0, data.Length);
            return data;
        }

        private static int Word(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }

        /// <summary>
        /// A value in tenths as invariant text, the way the read-in dialog writes it: 105 gives 10.5.
        /// </summary>
        private static string Tenths(int value)
        {
            return (value * 0.1).ToString(CultureInfo.InvariantCulture);
        }

        private static string RangeValue(string name, string hex)
        {
            return Rangelist.FirstOrDefault(s => s.Kind == "Ep2000Pro" && s.Name == name && s.Id == Word(hex))?.Value;
        }

        /// <summary>
        /// One setting's choices with Ids 0, 1, 2... in the order given.
        /// </summary>
        private static IEnumerable<EffectiveRange> Range(string name, params string[] values)
        {
            return values.Select((v, i) => new EffectiveRange { Id = i, Kind = "Ep2000Pro", Name = name, Value = v });
        }

        private static string[] Volts(int from, int to, int step)
        {
            var values = new List<string>();
            for (var v = from; v <= to; v += step) values.Add(Tenths(v) + "V");
            return values.ToArray();
        }
        #endregion
    }
}
