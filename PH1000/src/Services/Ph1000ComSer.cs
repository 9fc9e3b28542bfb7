/*
 * Polls a charger and inverter pair over a serial line at 9600 baud and turns their replies into a
 * Ph1000Model. Each request is a fixed byte array built once, when the type initialises, from
 * ChargerId or InverterId through GenerateCRCB. GetPartArr sends one request, waits for a reply of
 * an exact length and splits it into hex word strings, which GetPh1000 scales and assigns.
 * ScanPort picks the first port that answers ScanStr. WriteCommand sends caller-supplied hex text
 * and sets _readAll so the next GetPh1000 also reads parts 4 to 6. ScanPort, GetPh1000 and
 * WriteCommand each open and dispose their own SerialPort, so a call made while another holds the
 * same port open fails when opening it.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Infrastructure.Services;
using Model;

namespace PH1000.Services
{
    public static class Ph1000ComSer
    {
        /// <summary>
        /// The request arrays below are built in the type initialiser right after these
        /// assignments, so they always carry 1 and 5; assigning a new id later only changes the ids
        /// given to new Ph1000Model instances, not the bytes sent.
        /// </summary>
        internal static int ChargerId = 1;
        internal static int InverterId = 5;
        /// <summary>
        /// Same request as Bytes4; ScanPort only checks that some reply arrives, not its content or
        /// length.
        /// </summary>
        private static readonly byte[] ScanStr = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 4E 21 00 06", InverterId));
        /// <summary>
        /// The last field of each request, read as hex, equals the word count later passed to
        /// GetPartArr with it: 07 here, 0x23 = 35 for Bytes5, 0x4A = 74 for Bytes7.
        /// </summary>
        private static readonly byte[] Bytes1 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2}  03 27 79 00 07", ChargerId));
        private static readonly byte[] Bytes2 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 3B 61 00 09", ChargerId));
        private static readonly byte[] Bytes3 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 3F 5E 00 0A", ChargerId));
        private static readonly byte[] Bytes4 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 4E 21 00 06", InverterId));
        private static readonly byte[] Bytes5 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 4E 8A 00 23", InverterId));
        private static readonly byte[] Bytes6 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 4E C1 00 2F", InverterId));
        private static readonly byte[] Bytes7 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 62 71 00 4A", InverterId));
        private static readonly byte[] Bytes8 = StringOperater.Insstance.GenerateCRCB(string.Format("{0:X2} 03 62 F1 00 04", InverterId));
        /// <summary>
        /// When true, GetPh1000 also reads parts 4 to 6; it starts true and WriteCommand sets it
        /// true again after every written command.
        /// </summary>
        private static bool _readAll = true;

        /// <summary>
        /// Scan Port
        /// </summary>
        /// <returns>port name</returns>
        public static string ScanPort()
        {
            try
            {
                var ports = SerialPort.GetPortNames();
                // No ports at all yields null rather than an exception.
                if (!ports.Any())
                {
                    return null;
                }
                foreach (var port in ports)
                {
                    try
                    {
                        // Each candidate is opened at 9600 baud with RTS on; the using block
                        // closes it before the next port is tried, and also when this port is
                        // returned.
                        using (var sp = new SerialPort(port, 9600) { RtsEnable = true })
                        {
                            if (!sp.IsOpen) { sp.Open(); }
                            sp.Write(ScanStr, 0, ScanStr.Length);
                            // 200 ms is the only wait, so a device that starts replying later than
                            // that is not found on this port and the loop moves on.
                            Thread.Sleep(200);
                            // Any nonzero byte count counts as an answer.
                            if (sp.BytesToRead != 0)
                            {
                                return port;
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // A port in use or that cannot be opened is passed over.
                    }
                }
                // Reached when no port answered within its wait.
                return null;
            }
            catch (Exception)
            {
                // Failures outside the per-port loop, such as from GetPortNames, also give null,
                // so callers only ever receive a port name or null.
                return null;
            }
        }

        /// <summary>
        /// Get Ph1000, the data analysis and processing equipment
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public static Ph1000Model GetPh1000(string portName)
        {
            // There is no catch here: failures from Open, GetPartArr or Convert propagate to the
            // caller, and the using block still closes the port on every throw.
            using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
            {
                if (!sp.IsOpen) { sp.Open(); }
                // Part 1 is read first; only a 7-word reply lets the method continue, otherwise
                // the throw at the end is reached.
                var res1 = GetPartArr(sp, Bytes1, 7);
                if (res1 != null && res1.Length == 7)
                {
                    // Words arrive as hex strings; Convert.ToInt16 with base 16 treats 8000 and
                    // above as negative, e.g. FFFF gives -1. A word 0078 gives 120, so
                    // BatteryLowVoltage becomes 12.0.
                    var model = new Ph1000Model(ChargerId, InverterId)
                    {
                        BatteryLowVoltage = Convert.ToInt16(res1[0], 16) * 0.1,
                        BatteryHighVoltage = Convert.ToInt16(res1[2], 16) * 0.1,
                        MaxChargerCurrent = Convert.ToInt16(res1[3], 16) * 0.1,
                        BatteryType = Convert.ToInt16(res1[5], 16),
                        BatteryAh = Convert.ToInt16(res1[6], 16)
                    };
                    #region part 4 (SerialNumber1 SerialNumber2 SerialNumber3 InvHardwareVersion InvSoftwareVersion)
                    // Parts 4 to 6 are read only when _readAll is set; otherwise their properties
                    // are left unset by this call.
                    if (_readAll)
                    {
                        var res4 = GetPartArr(sp, Bytes4, 6);
                        if (res4 == null || res4.Length != 6)
                        {
                            // Each part after the first throws on a missing or wrong-length reply,
                            // which abandons the whole model, including fields already filled in.
                            throw new Exception(string.Format("Invalid data. part 4 length is {0},require 6", res4?.Length));
                        }
                        // Each of the three words becomes a decimal zero-padded to five digits and
                        // the results are joined: 12, 345 and 6 give 000120034500006.
                        model.SerialNumber = Convert.ToInt16(res4[0], 16).ToString().PadLeft(5, '0') + Convert.ToInt16(res4[1], 16).ToString().PadLeft(5, '0') +
                                             Convert.ToInt16(res4[2], 16).ToString().PadLeft(5, '0');
                        model.InvHardwareVersion = Convert.ToInt16(res4[3], 16).ToString();
                        model.InvSoftwareVersion = Convert.ToInt16(res4[4], 16).ToString();
                    
                    #endregion
                    #region part 5 (InverterChargerFromGrid_Enable InverterDischargerToGrid_Enable  ChargerStartTimeH ChargerStartTimeM ChargerEndTimeH ChargerEndTimeM DischargerStartTimeH DischargerStartTimeM DischargerEndTimeH DischargerEndTimeM)
                    
                        // Fields sit at fixed word offsets in the 35-word reply; the schedule
                        // occupies words 27 to 34 as hour/minute pairs, charger start and end,
                        // then discharger start and end.
                        var res5 = GetPartArr(sp, Bytes5, 35);
                        if (res5 == null || res5.Length != 35)
                        {
                            throw new Exception(string.Format("Invalid data. part 5 length is {0},require 35", res5?.Length));
                        }
                        model.InverterChargerFromGridEnable = Convert.ToInt16(res5[0], 16);
                        model.InverterDischargerToGridEnable = Convert.ToInt16(res5[2], 16);
                        model.ChargerStartTimeH = Convert.ToInt16(res5[27], 16);
                        model.ChargerStartTimeM = Convert.ToInt16(res5[28], 16);
                        model.ChargerEndTimeH = Convert.ToInt16(res5[29], 16);
                        model.ChargerEndTimeM = Convert.ToInt16(res5[30], 16);
                        model.DischargerStartTimeH = Convert.ToInt16(res5[31], 16);
                        model.DischargerStartTimeM = Convert.ToInt16(res5[32], 16);
                        model.DischargerEndTimeH = Convert.ToInt16(res5[33], 16);
                        model.DischargerEndTimeM = Convert.ToInt16(res5[34], 16);
                    
                    #endregion
                    #region part 6  (GridtieSafetyType GridLVPslowProtetionValue GridLVPslowProtetionTime GridOVPslowProtetionValue GridOVPslowProtetionTime GridLVPfastProtetionValue GridLVPfastProtetionTime GridOVPfastProtetionValue GridOVPfastProtetionTime FrequencylowProtectionValue FrequencylowProtectionTime FrequencyHighProtectionValue FrequencyHighProtectionTime  RECONECTtime ActivePowedevetting Year Month Day Hour Minutes Seconds)
                    
                        var res6 = GetPartArr(sp, Bytes6, 47);

                        if (res6 == null || res6.Length != 47)
                        {
                            throw new Exception(string.Format("Invalid data. part 6 length is {0},require 47", res6?.Length));
                        }
                        model.GridtieSafetyType = Convert.ToInt16(res6[0], 16);
                        // Protection values scale by 0.1 and their times by 10: a value word
                        // 0x0898 (2200) gives 220.0 and a time word 0x0014 (20) gives 200.
                        model.GridLvpSlowProtetionValue = Convert.ToInt16(res6[4], 16) * 0.1;
                        model.GridLvpSlowProtetionTime = Convert.ToInt16(res6[5], 16) * 10;
                        model.GridOvpSlowProtetionValue = Convert.ToInt16(res6[6], 16) * 0.1;
                        model.GridOvpSlowProtetionTime = Convert.ToInt16(res6[7], 16) * 10;
                        model.GridLvpFastProtetionValue = Convert.ToInt16(res6[8], 16) * 0.1;
                        model.GridLvpFastProtetionTime = Convert.ToInt16(res6[9], 16) * 10;
                        model.GridOvpFastProtetionValue = Convert.ToInt16(res6[10], 16) * 0.1;
                        model.GridOvpFastProtetionTime = Convert.ToInt16(res6[11], 16) * 10;
                        // Frequency limits scale by 0.01, so 0x1388 (5000) gives 50.00.
                        model.FrequencyLowProtectionValue = Convert.ToInt16(res6[12], 16) * 0.01;
                        model.FrequencylowProtectionTime = Convert.ToInt16(res6[13], 16) * 10;
                        model.FrequencyHighProtectionValue = Convert.ToInt16(res6[14], 16) * 0.01;
                        model.FrequencyHighProtectionTime = Convert.ToInt16(res6[15], 16) * 10;
                        model.ReconectTime = Convert.ToInt16(res6[22], 16);
                        model.ActivePowedevetting = Convert.ToInt16(res6[31], 16);
                        // Clock fields are the raw decimal values of words 40 to 42 and 44 to 46;
                        // word 43 is not read.
                        model.Year = Convert.ToInt16(res6[40], 16);
                        model.Month = Convert.ToInt16(res6[41], 16);
                        model.Day = Convert.ToInt16(res6[42], 16);
                        model.Hour = Convert.ToInt16(res6[44], 16);
                        model.Minutes = Convert.ToInt16(res6[45], 16);
                        model.Seconds = Convert.ToInt16(res6[46], 16);
                    }
                    #endregion
                    #region part 2 (BatteryVoltage BatteryCurrent BatteryPower ChargerTemperature)
                    // Parts 2, 3, 7 and 8 are read on every call, and their live values are stored
                    // as display strings with units appended.
                    var res2 = GetPartArr(sp, Bytes2, 9);
                    if (res2 == null || res2.Length != 9)
                    {
                        throw new Exception(string.Format("Invalid data.part 2 length is {0},require 9", res2?.Length));
                    }

                    // InvariantCulture keeps a dot as decimal separator on any locale;
                    // ChargerTemperature below has no culture argument and so uses the current
                    // culture.
                    model.BatteryVoltage = (Convert.ToInt16(res2[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                    model.BatteryCurrent = (Convert.ToInt16(res2[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                    model.BatteryPower = Convert.ToInt16(res2[7], 16) + " W";
                    model.ChargerTemperature = (Convert.ToInt16(res2[8], 16) * 0.1) + " ℃";
                    #endregion
                    #region part 3 (PV1Voltage PV1Current PV1Power PV2Voltage PV2Current PV2Power  PVpower InverterTotalRuntime ChargerTotalRuntime)
                    var res3 = GetPartArr(sp, Bytes3, 10);
                    if (res3 == null || res3.Length != 10)
                    {
                        throw new Exception(string.Format("Invalid data. part 3 length is {0},require 10", res3?.Length));
                    }
                    model.Pv1Voltage = (Convert.ToInt16(res3[0], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                    model.Pv1Current = (Convert.ToInt16(res3[1], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " A";
                    model.Pv1Power = Convert.ToInt16(res3[2], 16) + " W";
                    model.Pv2Voltage = (Convert.ToInt16(res3[3], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                    model.Pv2Current = (Convert.ToInt16(res3[4], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " A";
                    model.Pv2Power = Convert.ToInt16(res3[5], 16) + " W";
                    // PvPower is taken from word 9; words 6 to 8 of this reply are not read.
                    model.PvPower = Convert.ToInt16(res3[9], 16) + " W";
                    #endregion
                    #region part 7 (WorkState InverterVoltage GridVoltage GridCurrent InverterCurrent LoadCurrent GridPower LoadPower GridFrequency  InverterTemperature TotalRechargeEnergy  TotalDischargeEnergy TotalSellEnergy TotalGenerateEnergy ErrorMessage  WarningMessage  BatterySoc)
                    var res7 = GetPartArr(sp, Bytes7, 74);
                    if (res7 == null || res7.Length != 74)
                    {
                        throw new Exception(string.Format("Invalid data. part 7 length is {0},require 74", res7?.Length));
                    }

                    var workIndex = Convert.ToInt16(res7[0], 16);
                    // An index at or above PH1000Parse.WorkState.Length is shown as a text
                    // containing the raw number instead of being looked up.
                    model.WorkState = workIndex < PH1000Parse.WorkState.Length ? PH1000Parse.WorkState[workIndex] : string.Format("Value {0} Out of Range,", workIndex);
                    model.InverterVoltage = (Convert.ToInt16(res7[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                    model.GridVoltage = (Convert.ToInt16(res7[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                    model.GridCurrent = (Convert.ToInt16(res7[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                    model.InverterCurrent = (Convert.ToInt16(res7[9], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                    model.LoadCurrent = (Convert.ToInt16(res7[11], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                    model.GridPower = Convert.ToInt16(res7[13], 16) + " W";
                    model.LoadPower = Convert.ToInt16(res7[14], 16) + " W";
                    model.GridFrequency = (Convert.ToInt16(res7[25], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " Hz";
                    model.InverterTemperature = (Convert.ToInt16(res7[32], 16) * 0.1) + " ℃";
                    // Each total combines two words as high times 1000 plus low times 0.1: words 3
                    // and 250 give 3025 KWH.
                    model.TotalRechargeEnergy = (Convert.ToInt16(res7[44], 16) * 1000 + Convert.ToInt16(res7[45], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.TotalDischargeEnergy = (Convert.ToInt16(res7[46], 16) * 1000 + Convert.ToInt16(res7[47], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.TotalSellEnergy = (Convert.ToInt16(res7[50], 16) * 1000 + Convert.ToInt16(res7[51], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.TotalGenerateEnergy = (Convert.ToInt16(res7[56], 16) * 1000 + Convert.ToInt16(res7[57], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    // The error text joins the bit decodings of words 60 and 61 against two
                    // separate tables; warnings use word 64 alone. AnalyBitMessage receives the
                    // hex word string as it arrived.
                    model.ErrorMessage = StringOperater.Insstance.AnalyBitMessage(res7[60], PH1000Parse.InvErrorMessage1) + StringOperater.Insstance.AnalyBitMessage(res7[61], PH1000Parse.InvErrorMessage2);
                    model.WarningMessage = StringOperater.Insstance.AnalyBitMessage(res7[64], PH1000Parse.InvWarningMessage1);
                    model.BatterySoc = Convert.ToInt16(res7[73], 16) + " %";
                    #endregion
                    #region part 8 (DailySellEnergy DailyGenerateEnergy DailyRechargeEnergy DailyDischargeEnergy)
                    var res8 = GetPartArr(sp, Bytes8, 4);
                    if (res8 == null || res8.Length != 4)
                    {
                        throw new Exception(string.Format("Invalid data. part 8 length is {0},require 4", res8?.Length));
                    }
                    // Daily figures scale by 0.1, so a word 0x0023 (35) gives 3.5 KWH.
                    model.DailySellEnergy = (Convert.ToInt16(res8[0], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.DailyGenerateEnergy = (Convert.ToInt16(res8[1], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.DailyRechargeEnergy = (Convert.ToInt16(res8[2], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    model.DailyDischargeEnergy = (Convert.ToInt16(res8[3], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                    #endregion
                    return model;
                }
                // Reached only when part 1 is missing or not 7 words long; a null res1 shows as an
                // empty length in the message.
                throw new Exception(string.Format("Invalid data. part 1 length is {0},require 7", res1?.Length));
            }
        }

        /// <summary>
        /// get the data array
        /// </summary>
        /// <param name="sp">serialport</param>
        /// <param name="bytes">read data command</param>
        /// <param name="dataLength">data length, data count</param>
        /// <param name="maxloopCount"></param>
        /// <returns></returns>
        private static string[] GetPartArr(SerialPort sp, byte[] bytes, int dataLength, int maxloopCount = 20)
        {
            // The wait below compares the whole receive buffer with the expected size, so it
            // relies on nothing else being pending when the request goes out.
            sp.Write(bytes, 0, bytes.Length);
            var loopCount = 0;
            // The expected size is two bytes per word plus five: 7 words need 19 bytes. Only an
            // exact match ends the loop, so a reply that grows past the expected size keeps it
            // waiting until the count runs out and null is returned.
            while (sp.BytesToRead != dataLength * 2 + 5) //each data occupies two bytes ,plus the front and back of five bytes
            {
                // With the default maxloopCount of 20 and 100 ms sleeps, the method gives up with
                // null after about 2 s.
                if (loopCount >= maxloopCount)
                {
                    return null;
                }
                Thread.Sleep(100);
                loopCount++;
            }
            // The buffer is sized from the count seen now; bytes arriving during the 100 ms sleep
            // below are not added to this read.
            var data = new byte[sp.BytesToRead];
            Thread.Sleep(100);
            sp.Read(data, 0, data.Length);
            // The raw reply and the expected word count go to OriginalBytesToDataArray; GetPh1000
            // checks the length of the array it returns.
            return StringOperater.Insstance.OriginalBytesToDataArray(data, dataLength);
        }

        /// <summary>
        /// write a command to the device and return its reply as hex
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static string WriteCommand(string portName, string command)
        {
            // Every outcome is returned as a string, never thrown: a reply in hex, a fixed message
            // for empty input or timeout, or an exception's message, so callers cannot tell a
            // reply from an error by type.
            try
            {
                if (string.IsNullOrEmpty(portName))
                {
                    // With a null or empty portName the message has an empty gap where the name
                    // would go.
                    return string.Format("Port {0} is disabled", portName);
                }
                if (string.IsNullOrEmpty(command))
                {
                    return "command is null";
                }
                using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
                {
                    if (!sp.IsOpen) { sp.Open(); }
                    // The command is hex text, sent exactly as StrToHexByte converts it.
                    var bytes = StringOperater.Insstance.StrToHexByte(command);
                    sp.Write(bytes, 0, bytes.Length);
                    // After this 200 ms pause the loop polls every 100 ms and gives up once
                    // loopCount passes 10, about 1.3 s after the write in all.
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
                    // Whatever is buffered at this moment is taken as the whole reply; bytes
                    // arriving afterwards are not read before the port closes.
                    var leng = sp.BytesToRead;
                    var data = new byte[leng];
                    sp.Read(data, 0, leng);
                    var sb = new StringBuilder();
                    foreach (var t in data)
                    {
                        // Each byte becomes two uppercase hex digits with no separator: 0x01, 0x0A
                        // gives 010A.
                        sb.Append(t.ToString("X2"));
                    }
                    // Makes the next GetPh1000 read parts 4 to 6 as well.
                    _readAll = true;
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
