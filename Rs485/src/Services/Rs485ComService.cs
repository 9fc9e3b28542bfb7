/*
 * Reads the machines of a PH18/PH30 parallel group on the RS485 line and writes frames to them.
 * Every machine answers at its own address with the register blocks of a PH1100 machine. Address 1
 * comes first; its parallel number says how many machines follow it at the next addresses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Infrastructure.Services;
using Model;
using Rs485.Mod;

namespace Rs485.Services
{
    public class Rs485ComService
    {
        /// <summary>
        /// First register and word count of each block read from every machine: machine info,
        /// charger settings, charger readings, inverter settings, inverter readings.
        /// </summary>
        private static readonly int[][] Blocks =
        {
            new[] { 0x2711, 9 }, new[] { 0x2775, 12 }, new[] { 0x3B61, 21 }, new[] { 0x4E85, 56 }, new[] { 0x6271, 74 }
        };

        /// <summary>
        /// The inverter settings of block 4E85: index in the block and scale of each, used both to
        /// read them and to build their write frames.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, double>> InverterFields = new Dictionary<string, Tuple<int, double>>
        {
            { "InverterOffgridWorkEnable", Tuple.Create(0, 1.0) },
            { "InverterOutputVoltageSet", Tuple.Create(1, 0.1) },
            { "InverterOutputFrequencySet", Tuple.Create(2, 0.01) },
            { "InverterSearchModeEnable", Tuple.Create(3, 1.0) },
            { "InverterChargerFromGridEnable", Tuple.Create(5, 1.0) },
            { "EnergyUseMode", Tuple.Create(8, 1.0) },
            { "InverterMaxChargerCurrent", Tuple.Create(13, 0.1) }
        };

        /// <summary>
        /// The first listed port on which address 1 answers, or null. A port that cannot be opened
        /// is passed over.
        /// </summary>
        public string ScanPort()
        {
            foreach (var p in SerialPort.GetPortNames())
            {
                try
                {
                    using (var serialport = new SerialPort(p, 19200) { RtsEnable = true })
                    {
                        serialport.Open();
                        var scan = ReadFrame(1, Blocks[0]);
                        serialport.Write(scan, 0, scan.Length);
                        Thread.Sleep(200);
                        if (serialport.BytesToRead != 0)
                            return p;
                    }
                }
                catch (Exception)
                {
                    // Not the line; the next port is tried.
                }
            }
            return null;
        }

        /// <summary>
        /// One reading per machine of the group, address 1 first. A following machine that does not
        /// answer is listed with its ChargerId alone; address 1 not answering throws.
        /// </summary>
        public List<Rs485ModelForParal> GetRs485(string portName)
        {
            using (var serialport = new SerialPort(portName, 19200) { RtsEnable = true })
            {
                serialport.Open();
                var first = GetMachine(serialport, 1);
                if (first.MachineType == null)
                    throw new Exception("Data invalid.");
                var machines = new List<Rs485ModelForParal> { first };
                var count = int.Parse(first.InverterNumber);
                for (var id = 2; id <= count + 1; id++)
                {
                    machines.Add(GetMachine(serialport, id));
                }
                return machines;
            }
        }

        private Rs485ModelForParal GetMachine(SerialPort sp, int id)
        {
            var model = new Rs485ModelForParal { ChargerId = id };
            // Reading stops at the first block without an answer.
            var d = Blocks.Select(b => GetPartArr(sp, ReadFrame(id, b), b[1], b[1] > 40 ? 40 : 20))
                .TakeWhile(data => data != null).ToArray();
            if (d.Length < Blocks.Length)
                return model;

            model.MachineType = Convert.ToInt16(d[0][0], 16).ToString();

            model.ChargerWorkEnable = Convert.ToInt16(d[1][0], 16).ToString();
            model.AbsorbVoltage = Scaled(d[1][1], 0.1);
            model.FloatVoltage = Scaled(d[1][2], 0.1);
            model.AbsorptionVoltage = Scaled(d[1][3], 0.1);
            model.BatteryLowVoltage = Scaled(d[1][4], 0.1);
            model.BatteryHighVoltage = Scaled(d[1][6], 0.1);
            model.MaxChargerCurrent = Scaled(d[1][7], 0.1);
            model.AbsorbChargerCurrent = Scaled(d[1][8], 0.1);
            model.BatteryType = Convert.ToInt16(d[1][9], 16).ToString();
            model.BatteryAh = Convert.ToInt16(d[1][10], 16).ToString();

            model.PvVoltage = Scaled(d[2][4], 0.1) + " V";
            model.BatteryVoltage = Scaled(d[2][5], 0.1) + " V";
            model.ChargerCurrent = Scaled(d[2][6], 0.1) + " A";
            model.ChargerPower = Convert.ToInt16(d[2][7], 16) + " W";
            model.BattVolGrade = Convert.ToInt16(d[2][14], 16) + " V";

            foreach (var field in InverterFields)
            {
                typeof(Rs485ModelForParal).GetProperty(field.Key).SetValue(model, Scaled(d[3][field.Value.Item1], field.Value.Item2));
            }

            model.InverterVoltage = Scaled(d[4][5], 0.1) + " V";
            model.GridVoltage = Scaled(d[4][6], 0.1) + " V";
            model.PGrid = Convert.ToInt16(d[4][13], 16) + " W";
            model.PLoad = Convert.ToInt16(d[4][14], 16) + " W";
            model.LoadPercent = Convert.ToInt16(d[4][15], 16) + " %";
            model.InverterNumber = Convert.ToInt16(d[4][30], 16).ToString();
            return model;
        }

        private static string Scaled(string word, double scale)
        {
            return (Convert.ToInt16(word, 16) * scale).ToString(CultureInfo.InvariantCulture);
        }

        private static byte[] ReadFrame(int id, int[] block)
        {
            return StringOperater.Insstance.GenerateCRCB($"{id:X2} 03 {block[0]:X4} {block[1]:X4}");
        }

        private string[] GetPartArr(SerialPort sp, byte[] bytes, int dataLength, int maxloopCount)
        {
            sp.Write(bytes, 0, bytes.Length);

            var loopCount = 0;
            while (sp.BytesToRead != dataLength * 2 + 5)
            {
                if (loopCount >= maxloopCount)
                    return null;
                Thread.Sleep(100);
                loopCount++;
            }

            var readDatas = new byte[sp.BytesToRead];
            sp.Read(readDatas, 0, readDatas.Length);

            return StringOperater.Insstance.OriginalBytesToDataArray(readDatas, dataLength);
        }

        /// <summary>
        /// Writes one frame and returns the reply as hex text, or the error's message.
        /// </summary>
        public string WriteCommand(string portName, string command)
        {
            try
            {
                using (var serialport = new SerialPort(portName, 19200) { RtsEnable = true })
                {
                    serialport.Open();
                    var commandBytes = StringOperater.Insstance.StrToHexByte(command);
                    serialport.Write(commandBytes, 0, commandBytes.Length);
                    Thread.Sleep(200);

                    var loopCount = 0;
                    while (serialport.BytesToRead == 0)
                    {
                        if (loopCount > 10)
                            return "write command time out";
                        Thread.Sleep(100);
                        loopCount++;
                    }

                    var read = new byte[serialport.BytesToRead];
                    serialport.Read(read, 0, read.Length);
                    var stringBuilder = new StringBuilder();
                    foreach (var b in read)
                    {
                        stringBuilder.Append(b.ToString("X2"));
                    }
                    return stringBuilder.ToString();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// One write frame "{id} 10 {register} 00 01 02 {value}" with its CRC for every inverter
        /// setting the dialog changed, with the register and scale it is read with.
        /// </summary>
        public static List<string> SettingFrames(Rs485ModelForParal reading, InverterSetting edited)
        {
            return StringOperater.Insstance.GenerateSettingFrames(reading, edited, reading.ChargerId, Blocks[3][0], InverterFields);
        }
    }
}
