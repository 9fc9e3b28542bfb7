/*
 * Talks Modbus RTU to the PV2000 Pro at Pv2000ProParse.DeviceId. ScanPort finds the port it answers
 * on, WriteCommand sends one finished frame and returns the reply as hex, and GetData reads the two
 * settings blocks that ParamSettingVm writes (0x7918, ten words; 0x7923, six words) in the same
 * encoding, and the state block (0x7530, twelve words), into one Pv2000ProM.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Infrastructure.Services;
using Model;

namespace Pv2000Pro.Services
{
    public class Pv2000ProComSer
    {
        private static readonly byte[] SettingBytes1 = StringOperater.Insstance.GenerateCRCB($"{Pv2000ProParse.DeviceId:X2} 03 79 18 00 0A");
        private static readonly byte[] SettingBytes2 = StringOperater.Insstance.GenerateCRCB($"{Pv2000ProParse.DeviceId:X2} 03 79 23 00 06");
        private static readonly byte[] StateBytes = StringOperater.Insstance.GenerateCRCB($"{Pv2000ProParse.DeviceId:X2} 03 75 30 00 0C");

        /// <summary>
        /// Scan Port: the first listed port on which the device answers a state read, or null.
        /// </summary>
        public static string ScanPort()
        {
            foreach (var port in SerialPort.GetPortNames())
            {
                try
                {
                    using (var sp = new SerialPort(port, 9600) { RtsEnable = true })
                    {
                        sp.Open();
                        sp.Write(StateBytes, 0, StateBytes.Length);
                        Thread.Sleep(200);
                        if (sp.BytesToRead != 0)
                        {
                            return port;
                        }
                    }
                }
                catch (Exception)
                {
                    // A port that cannot be opened is skipped.
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the settings and the state of the device. Voltages come in tenths and become the
        /// dialog's "10.5 V" texts, currents whole amperes as "20A", the grid voltage as "230V".
        /// </summary>
        public Pv2000ProM GetData(string portName)
        {
            using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
            {
                sp.Open();
                var set1 = GetPartArr(sp, SettingBytes1, 10);
                var set2 = GetPartArr(sp, SettingBytes2, 6);
                var state = GetPartArr(sp, StateBytes, 12);
                return new Pv2000ProM
                {
                    GridFrequencyType = Word(set1[0]),
                    GridVoltageType = Word(set1[1]) + "V",
                    ShutdownVoltage = Volts(set1[2]),
                    AbsorptionChargeVoltage = Volts(set1[3]),
                    FloatChargeVoltage = Volts(set1[4]),
                    BulkCurrent = Word(set1[5]) + "A",
                    Buzzer = Word(set1[6]),
                    // set1[7] and set1[8] are the FF FF words the dialog leaves alone.
                    EnableBacklight = Word(set1[9]),
                    GridChargeCurrent = Word(set2[0]) + "A",
                    OutPriority = Word(set2[1]),
                    ChgPriority = Word(set2[2]),
                    Point2Inv = Volts(set2[3]),
                    Point2Grid = Volts(set2[4]),
                    GridPowerOn = Word(set2[5]),
                    BatClassInt = Word(state[0]),
                    RatedPowerInt = Word(state[1]),
                    SystemFault = StringOperater.Insstance.AnalyBitMessage(state[2], Pv2000ProParse.FaultMessages),
                    SystemAlarm = StringOperater.Insstance.AnalyBitMessage(state[3], Pv2000ProParse.AlarmMessages),
                    GridVoltage = Word(state[4]) / 10.0,
                    OutputVoltage = Word(state[5]) / 10.0,
                    LoadPower = Word(state[6]),
                    PvVoltage = Word(state[7]) / 10.0,
                    PvPower = Word(state[8]),
                    BatteryVoltage = Word(state[9]) / 10.0,
                    BatteryCurrent = Convert.ToInt16(state[10], 16) / 10.0,
                    BatterySoc = Word(state[11])
                };
            }
        }

        private static int Word(string data)
        {
            return Convert.ToInt32(data, 16);
        }

        /// <summary>
        /// A word in tenths of a volt as the dialog lists it: 105 gives "10.5 V".
        /// </summary>
        private static string Volts(string data)
        {
            return (Word(data) / 10.0).ToString("F1") + " V";
        }

        /// <summary>
        /// Sends a read frame and returns its dataLength words; throws when the reply is missing
        /// or short.
        /// </summary>
        private static string[] GetPartArr(SerialPort sp, byte[] bytes, int dataLength)
        {
            sp.Write(bytes, 0, bytes.Length);
            // each word takes two bytes, plus address, function, byte count and two CRC bytes
            var size = dataLength * 2 + 5;
            for (var loopCount = 0; sp.BytesToRead < size && loopCount < 20; loopCount++)
            {
                Thread.Sleep(100);
            }
            var data = new byte[sp.BytesToRead];
            if (data.Length > 0)
            {
                sp.Read(data, 0, data.Length);
            }
            var res = StringOperater.Insstance.OriginalBytesToDataArray(data, dataLength);
            if (res == null)
            {
                throw new Exception(string.Format("Invalid data. register {0:X2}{1:X2} reply length is {2}, require {3}",
                    bytes[2], bytes[3], data.Length, size));
            }
            return res;
        }

        /// <summary>
        /// write a command to the device and return its reply as hex
        /// </summary>
        public static string WriteCommand(string portName, string command)
        {
            try
            {
                if (string.IsNullOrEmpty(portName))
                {
                    return string.Format("Port {0} is disabled", portName);
                }
                if (string.IsNullOrEmpty(command))
                {
                    return "command is null";
                }
                using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
                {
                    sp.Open();
                    var bytes = StringOperater.Insstance.StrToHexByte(command);
                    sp.Write(bytes, 0, bytes.Length);
                    Thread.Sleep(200);
                    var loopCount = 0;
                    while (sp.BytesToRead == 0)
                    {
                        if (loopCount > 10)
                        {
                            return "write command time out";
                        }
                        Thread.Sleep(100);
                        loopCount++;
                    }
                    var data = new byte[sp.BytesToRead];
                    sp.Read(data, 0, data.Length);
                    var sb = new StringBuilder();
                    foreach (var t in data)
                    {
                        sb.Append(t.ToString("X2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
