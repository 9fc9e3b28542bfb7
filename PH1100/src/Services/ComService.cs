/*
 * Talks to a device over a serial port at 19200 baud with RTS enabled, through three entry points
 * that each open and dispose their own port. ScanPort finds the first port that answers a fixed
 * probe. GetRs485 sends a series of fixed requests and turns the replies into an Rs485Model.
 * WriteCommand sends a caller-given hex command and returns the raw reply as hex text. GetRs485
 * passes every request through GetPartArr, which clears the input buffer, writes the request,
 * waits for a reply of an exact size and hands the bytes to StringOperater to be split into hex
 * value strings; the shared readAll flag decides whether the settings parts are read, and
 * AnalyseData then turns a filled model into relay states and flow directions.
 */
using Infrastructure.Services;
using Microsoft.Practices.ServiceLocation;
using Model;
using PelvoTia;
using PH1100.Models;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace PH1100.Services
{
    /// <summary>
    /// Holds readAll between calls, so a write only causes settings to be reread when the same
    /// instance is used for WriteCommand and GetRs485; all other state lives in each call's own
    /// port.
    /// </summary>
    public class ComService
    {
        /// <summary>
        /// Set when the settings parts (2, 4, 5 and 5_1) must be read on the next GetRs485. It
        /// starts true and is cleared only after all four come back at full length. Each
        /// WriteCommand that gets a reply sets it again, so settings are read once and then again
        /// only after a write.
        /// </summary>
        private bool readAll = true;

        /// <summary>
        /// Probe frame for ScanPort; any reply byte at all marks the port as the one to use.
        /// </summary>
        private static readonly byte[] ScanStr = StringOperater.Insstance.StrToHexByte("04 03 4E 21 00 06 82 BF");

        /// <summary>
        /// Fixed request frames, built once from hex text. GetPartArr sends each one and expects a
        /// reply of a set size: 9, 12, 21, 16, 56, 56 and 74 values for bytes1 to bytes6, in
        /// declaration order.
        /// </summary>
        private static readonly byte[] bytes1 = StringOperater.Insstance.StrToHexByte("04 03 27 11 00 09 DF 28");
        private static readonly byte[] bytes2 = StringOperater.Insstance.StrToHexByte("04 03 27 75 00 0C 5E F4");
        private static readonly byte[] bytes3 = StringOperater.Insstance.StrToHexByte("04 03 3B 61 00 15 D8 AA");
        private static readonly byte[] bytes4 = StringOperater.Insstance.StrToHexByte("04 03 4E 21 00 10 03 71");
        private static readonly byte[] bytes5 = StringOperater.Insstance.StrToHexByte("04 03 4E 85 00 38 42 8C");
        private static readonly byte[] bytes5_1 = StringOperater.Insstance.StrToHexByte("04 03 4E BD 00 38 C3 41");
        private static readonly byte[] bytes6 = StringOperater.Insstance.StrToHexByte("04 03 62 71 00 4A 8B CB");

        /// <summary>
        /// Returns a PortName result for the first port, in the order GetPortNames lists them, that
        /// has any byte waiting 200 ms after the probe. Returns null when the machine has no ports,
        /// or when every port opened and none answered.
        /// </summary>
        public ComReturns ScanPort()
        {
            try
            {
                string[] portNames = SerialPort.GetPortNames();

                if (!portNames.Any())
                    return null;

                // Holds only the last failure, so a later port's exception replaces an earlier
                // one; it stays null when no port throws.
                ComReturns error = null;
                foreach (var p in portNames)
                {
                    try
                    {
                        // The using block closes each port before the next is tried, also on the
                        // early return below, so a found port is free for GetRs485 or WriteCommand
                        // to open again.
                        using (SerialPort serialport = new SerialPort(p, 19200) { RtsEnable = true })
                        {
                            if (!serialport.IsOpen)
                            {
                                serialport.Open();
                            }

                            // Written straight after opening, with no buffer clearing, so any
                            // bytes already waiting would also count as an answer.
                            serialport.Write(ScanStr, 0, ScanStr.Length);

                            // A single fixed wait with no polling: a device that answers later
                            // than 200 ms is missed on this port.
                            Thread.Sleep(200);

                            // Only the byte count is checked; the reply's content is never read.
                            if (serialport.BytesToRead != 0)
                                return new ComReturns(ReturnTypes.PortName, p);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A port in use or that cannot be opened is passed over; its error is
                        // returned only when no port answers.
                        error = new ComReturns(ReturnTypes.Error, ex.Message);
                    }
                }

                return error;
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-port try, such as GetPortNames itself
                // throwing.
                return new ComReturns(ReturnTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Reads the device on portName within one open of the port and returns an Rs485 result
        /// with the filled model, or an Error result. Part 1 shows whether a device answered at
        /// all. The settings parts follow only while readAll is set, and parts 3 and 6 with the
        /// live readings come last. Requests go one after another, each waiting for its own reply,
        /// so each part can hold the call for up to 2 or 4 seconds of polling.
        /// </summary>
        public ComReturns GetRs485(string portName)
        {
            try
            {
                using (SerialPort serialport = new SerialPort(portName, 19200) { RtsEnable = true })
                {
                    if (!serialport.IsOpen)
                    {
                        serialport.Open();
                    }

                    // Part 1 doubles as the presence check: a null or short reply skips everything
                    // else and ends in the plain "Data invalid." error at the end.
                    var datas1 = GetPartArr(serialport, bytes1, 9);

                    if (datas1 != null && datas1.Length == 9)
                    {
                        Rs485Model rs485Model = new Rs485Model(4);

                        // When readAll is false, the settings properties of this new model keep
                        // whatever the Rs485Model constructor gives them; only parts 1, 3 and 6
                        // are filled.
                        if (readAll)
                        {
                            var datas2 = GetPartArr(serialport, bytes2, 12);
                            var datas4 = GetPartArr(serialport, bytes4, 16);
                            // The 56-value parts get 40 polling rounds, about 4 s, instead of the
                            // default 20; part 6 below does the same.
                            var datas5 = GetPartArr(serialport, bytes5, 56, 40);
                            var datas5_1 = GetPartArr(serialport, bytes5_1, 56, 40);

                            // All four parts must be present at full length before any field is
                            // filled, so a partial settings read changes nothing in the model.
                            if (datas2 != null && datas2.Length == 12
                                && datas4 != null && datas4.Length == 16
                                && datas5 != null && datas5.Length == 56
                                && datas5_1 != null && datas5_1.Length == 56)
                            {
                                // Cleared only here, after all four parts have passed the check. A
                                // failed settings read leaves it true, so the next call tries the
                                // settings again.
                                readAll = false;

                                // Each value is hex text parsed by Convert.ToInt16 in base 16, so
                                // text above 7FFF reads as negative; for example, FFFF is -1.
                                // Scaled values are then multiplied by 0.1: 01F4 is 500 and is
                                // stored as "50". InvariantCulture keeps '.' as the decimal mark
                                // whatever the machine's culture.
                                rs485Model.ChargerWorkEnable = Convert.ToInt16(datas2[0], 16).ToString();
                                rs485Model.AbsorbVoltage = (Convert.ToInt16(datas2[1], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.RefloatVoltage = (Convert.ToInt16(datas2[2], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.FloatVoltag = (Convert.ToInt16(datas2[3], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.BatteryLowVoltage = (Convert.ToInt16(datas2[4], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.BatteryHighVoltage = (Convert.ToInt16(datas2[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.MaxChargerCurrent = (Convert.ToInt16(datas2[7], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.AbsorbChargerCurrent = (Convert.ToInt16(datas2[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.BatteryType = Convert.ToInt16(datas2[9], 16).ToString();
                                rs485Model.BatteryAH = Convert.ToInt16(datas2[10], 16).ToString();

                                rs485Model.InvHardwareVersion = Convert.ToInt16(datas4[3], 16).ToString();//逆变器
                                rs485Model.InvSoftwareVersion = Convert.ToInt16(datas4[4], 16).ToString();//逆变器

                                rs485Model.InverterOffgridWorkEnable = Convert.ToInt16(datas5[0], 16).ToString();
                                rs485Model.InverterOutputVoltageSet = (Convert.ToInt16(datas5[1], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                // Frequencies use a 0.01 step instead: 1388 is 5000 and is stored
                                // as "50".
                                rs485Model.InverterOutputFrequencySet = (Convert.ToInt16(datas5[2], 16) * 0.01).ToString(CultureInfo.InvariantCulture);

                                rs485Model.InverterSearchModeEnable = Convert.ToInt16(datas5[3], 16).ToString();
                                rs485Model.InverterOngridWorkEnable = Convert.ToInt16(datas5[4], 16).ToString();

                                rs485Model.InverterChargerFromGridEnable = Convert.ToInt16(datas5[5], 16).ToString();
                                rs485Model.InverterDischargerEnable = Convert.ToInt16(datas5[6], 16).ToString();
                                rs485Model.InverterDischargerToGridEnable = Convert.ToInt16(datas5[7], 16).ToString();

                                rs485Model.EnergyUseMode = Convert.ToInt16(datas5[8], 16).ToString();
                                rs485Model.TimeModeUseEnable = Convert.ToInt16(datas5[9], 16).ToString();
                                rs485Model.GridProtectStandard = Convert.ToInt16(datas5[10], 16).ToString();
                                rs485Model.SolarUseAim = Convert.ToInt16(datas5[11], 16).ToString();

                                rs485Model.InverterMaxDischargerCurrent = (Convert.ToInt16(datas5[12], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.InverterMaxChargerCurrent = (Convert.ToInt16(datas5[13], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.GridMaxOutputCurrent = (Convert.ToInt16(datas5[14], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.GridMaxInputCurrent = (Convert.ToInt16(datas5[15], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.StartChargerVoltagePoint = (Convert.ToInt16(datas5[16], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.NormalVoltagePoint = (Convert.ToInt16(datas5[17], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.StartSellVoltagePoint = (Convert.ToInt16(datas5[18], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.BattLowProtectionMode = Convert.ToInt16(datas5[19], 16).ToString();

                                rs485Model.GridMaxChargerCurrentSet = (Convert.ToInt16(datas5[24], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.AbsorbChargerCurrentSet = (Convert.ToInt16(datas5[25], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.InverterBatteryLowVoltage = (Convert.ToInt16(datas5[26], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.InverterBatteryHighVoltage = (Convert.ToInt16(datas5[27], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.InverterBatteryType = Convert.ToInt16(datas5[28], 16).ToString();
                                rs485Model.InverterBatteryAH = Convert.ToInt16(datas5[29], 16).ToString();
                                rs485Model.BatteryLowReturnVoltage = (Convert.ToInt16(datas5[30], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.MaxCombineChargerCurrent = (Convert.ToInt16(datas5[31], 16) * 0.1).ToString(CultureInfo.InvariantCulture);

                                rs485Model.ChargerStartTimeH = Convert.ToInt16(datas5[32], 16).ToString();
                                rs485Model.ChargerStartTimeM = Convert.ToInt16(datas5[33], 16).ToString();
                                rs485Model.ChargerEndTimeH = Convert.ToInt16(datas5[34], 16).ToString();
                                rs485Model.ChargerEndTimeM = Convert.ToInt16(datas5[35], 16).ToString();
                                rs485Model.DischargerStartTimeH = Convert.ToInt16(datas5[36], 16).ToString();
                                rs485Model.DischargerStartTimeM = Convert.ToInt16(datas5[37], 16).ToString();
                                rs485Model.DischargerEndTimeH = Convert.ToInt16(datas5[38], 16).ToString();
                                rs485Model.DischargerEndTimeM = Convert.ToInt16(datas5[39], 16).ToString();
                                rs485Model.SystemSetting = Convert.ToInt16(datas5[40], 16).ToString();
                                rs485Model.ChargerSourcePriority = Convert.ToInt16(datas5[41], 16).ToString();

                                rs485Model.GridtieSafetyType = Convert.ToInt16(datas5_1[4], 16).ToString();
                                rs485Model.AutoTestStartCmd = Convert.ToInt16(datas5_1[5], 16).ToString();

                                rs485Model.GridLVPSlowProtetionValue = (Convert.ToInt16(datas5_1[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                // Protection times are multiplied by 10: a raw 50 is stored as
                                // "500". Being an integer product, this needs no culture.
                                rs485Model.GridLVPSlowProtetionTime = (Convert.ToInt16(datas5_1[9], 16) * 10).ToString();

                                rs485Model.GridOVPSlowProtetionValue = (Convert.ToInt16(datas5_1[10], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.GridOVPSlowProtetionTime = (Convert.ToInt16(datas5_1[11], 16) * 10).ToString();

                                rs485Model.GridLVPFastProtetionValue = (Convert.ToInt16(datas5_1[12], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.GridLVPFastProtetionTime = (Convert.ToInt16(datas5_1[13], 16) * 10).ToString();

                                rs485Model.GridOVPFastProtetionValue = (Convert.ToInt16(datas5_1[14], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.GridOVPFastProtetionTime = (Convert.ToInt16(datas5_1[15], 16) * 10).ToString();

                                rs485Model.FrequencyLowProtectionValue = (Convert.ToInt16(datas5_1[16], 16) * 0.01).ToString(CultureInfo.InvariantCulture);
                                rs485Model.FrequencylowProtectionTime = (Convert.ToInt16(datas5_1[17], 16) * 10).ToString();

                                rs485Model.FrequencyHighProtectionValue = (Convert.ToInt16(datas5_1[18], 16) * 0.01).ToString(CultureInfo.InvariantCulture);
                                rs485Model.FrequencyHighProtectionTime = (Convert.ToInt16(datas5_1[19], 16) * 10).ToString();

                                rs485Model.ReconectTime = Convert.ToInt16(datas5_1[26], 16).ToString();


                                rs485Model.Q_UCharacteristicCurveStartPoint = (Convert.ToInt16(datas5_1[28], 16) * 0.01).ToString(CultureInfo.InvariantCulture);

                                rs485Model.PF_PCharacteristicCurvePowerPoint = Convert.ToInt16(datas5_1[29], 16).ToString();
                                rs485Model.PF_PCharacteristicCurveVoltPoint = (Convert.ToInt16(datas5_1[30], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                                rs485Model.PowerRecoverSpeed = Convert.ToInt16(datas5_1[31], 16).ToString();

                                rs485Model.OutputQMode = Convert.ToInt16(datas5_1[34], 16).ToString();
                                rs485Model.ActivePowerSetting = Convert.ToInt16(datas5_1[35], 16).ToString();
                                rs485Model.ReactivePowerSetting = Convert.ToInt16(datas5_1[36], 16).ToString();

                                // The date and time fields take the parsed numbers directly, not
                                // text.
                                rs485Model.Year = Convert.ToInt16(datas5_1[44], 16);
                                rs485Model.Month = Convert.ToInt16(datas5_1[45], 16);
                                rs485Model.Day = Convert.ToInt16(datas5_1[46], 16);
                                rs485Model.Hour = Convert.ToInt16(datas5_1[48], 16);
                                rs485Model.Minutes = Convert.ToInt16(datas5_1[49], 16);
                                rs485Model.Seconds = Convert.ToInt16(datas5_1[50], 16);

                                rs485Model.ForceChargerEnable = Convert.ToInt16(datas5_1[52], 16).ToString();
                                rs485Model.ForceDischargerEnable = Convert.ToInt16(datas5_1[53], 16).ToString();
                            }
                            else
                            {
                                // readAll stays true on this path, so the next GetRs485 repeats
                                // the settings requests.
                                return new ComReturns(ReturnTypes.Error, "part2~5_1 Data invalid.");
                            }
                        }

                        // Parts 3 and 6 are read on every successful presence check, whether or
                        // not settings were read.
                        var datas3 = GetPartArr(serialport, bytes3, 21);

                        var datas6 = GetPartArr(serialport, bytes6, 74, 40);

                        // A null from either part, meaning a GetPartArr timeout or a failed split,
                        // ends the call with the generic error.
                        if (datas3 == null || datas6 == null)
                            return new ComReturns(ReturnTypes.Error, "Data invalid.");

                        // Part 1 fields are stored as the decimal text of the parsed value, with
                        // no unit.
                        rs485Model.MachineType = Convert.ToInt16(datas1[0], 16).ToString();
                        rs485Model.MachineInfo = Convert.ToInt16(datas1[1], 16).ToString();
                        rs485Model.MachineStartDate = Convert.ToInt16(datas1[2], 16).ToString();
                        rs485Model.HardwareVersion = Convert.ToInt16(datas1[3], 16).ToString();
                        rs485Model.SoftwareVersion = Convert.ToInt16(datas1[4], 16).ToString();
                        rs485Model.PvVoltageC = Convert.ToInt16(datas1[5], 16).ToString();
                        rs485Model.BatteryVoltageC = Convert.ToInt16(datas1[6], 16).ToString();
                        rs485Model.ChargerCurrentC = Convert.ToInt16(datas1[7], 16).ToString();
                        rs485Model.MachineInfo = Convert.ToInt16(datas1[8], 16).ToString();

                        // State codes index the Ph1100Parse tables; a code at or past a table's
                        // end gives "out of parse range" instead of an exception.
                        int index = Convert.ToInt16(datas3[0], 16);
                        rs485Model.ChargerWorkstate = index >= Ph1100Parse.ChargerWorkstate.Length ? "out of parse range" : Ph1100Parse.ChargerWorkstate[index];
                        index = Convert.ToInt16(datas3[1], 16);
                        rs485Model.MpptState = index >= Ph1100Parse.MpptState.Length ? "out of parse range" : Ph1100Parse.MpptState[index];
                        index = Convert.ToInt16(datas3[2], 16);
                        rs485Model.ChargingState = index >= Ph1100Parse.ChargingState.Length ? "out of parse range" : Ph1100Parse.ChargingState[index];

                        // Live readings carry their unit in the text; for example, 00F0 becomes
                        // "24 V". AnalyseData later reads ChargerPower back through Power, which
                        // needs an integer before the first space.
                        rs485Model.PvVoltage = (Convert.ToInt16(datas3[4], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.BatteryVoltage = (Convert.ToInt16(datas3[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.ChargerCurrent = (Convert.ToInt16(datas3[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        rs485Model.ChargerPower = Convert.ToInt16(datas3[7], 16) + " W";
                        rs485Model.RadiatorTemperature = Convert.ToInt16(datas3[8], 16) + " ℃";
                        rs485Model.ExternalTemperature = Convert.ToInt16(datas3[9], 16) + " ℃";
                        index = Convert.ToInt16(datas3[10], 16);
                        // Codes 0 to 2 index ConnectState. RelayState in AnalyseData looks the
                        // text up again in that table to tell connected from abnormal.
                        rs485Model.BatteryRelay = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas3[11], 16);
                        rs485Model.PvRelay = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];

                        // Error and warning codes are expanded by AnalyBitMessage with their
                        // message tables; AnalyseData treats any non-empty result as a warning for
                        // the device.
                        rs485Model.ErrorMessage = StringOperater.Insstance.AnalyBitMessage(datas3[12], Ph1100Parse.ChaErrorMessage);
                        rs485Model.WarningMessage = StringOperater.Insstance.AnalyBitMessage(datas3[13], Ph1100Parse.ChaWarningMessage);

                        rs485Model.BattVolGrade = Convert.ToInt16(datas3[14], 16) + " V";
                        rs485Model.RatedCurrent = (Convert.ToInt16(datas3[15], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        // The total is split over two values, thousands and tenths: raw values 2
                        // and 35 give 2003.5 KWH. The eight inverter totals below use the same
                        // scheme.
                        rs485Model.AccumulatedPower = (Convert.ToInt16(datas3[16], 16) * 1000 + Convert.ToInt16(datas3[17], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";

                        var day = Convert.ToInt16(datas3[18], 16);
                        var hour = Convert.ToInt16(datas3[19], 16);
                        var minute = Convert.ToInt16(datas3[20], 16);
                        // The plural is used only above 1, so 0 and 1 take the singular: 2, 1 and
                        // 0 give "2 days 1 hour 0 minute".
                        var dayStr = day > 1 ? " days " : " day ";
                        var hourStr = hour > 1 ? " hours " : " hour ";
                        var minuteStr = minute > 1 ? " minutes" : " minute";

                        rs485Model.AccumulatedTime = day + dayStr + hour + hourStr + minute + minuteStr;

                        // AnalyseData compares this text with WorkState[0] to choose the device's
                        // at-rest state.
                        index = Convert.ToInt16(datas6[0], 16);
                        rs485Model.WorkState = index >= Ph1100Parse.WorkState.Length ? "out of parse range" : Ph1100Parse.WorkState[index];
                        rs485Model.AcVoltageGrade = Convert.ToInt16(datas6[1], 16) + " V";

                        // MachineType holds the decimal text stored from part 1. The unit is
                        // appended only when that text equals "PV1800"; otherwise RatedPower is a
                        // bare number.
                        var unit = string.Empty;
                        switch (rs485Model.MachineType)
                        {
                            case "PV1800":
                                unit = " VA";
                                break;
                        }
                        rs485Model.RatedPower = Convert.ToInt16(datas6[2], 16) + unit;

                        rs485Model.InverterBatteryVoltage = (Convert.ToInt16(datas6[4], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.InverterVoltage = (Convert.ToInt16(datas6[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.GridVoltage = (Convert.ToInt16(datas6[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.BusVoltage = (Convert.ToInt16(datas6[7], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                        rs485Model.ControlCurrent = (Convert.ToInt16(datas6[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        rs485Model.InverterCurrent = (Convert.ToInt16(datas6[9], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        rs485Model.GridCurrent = (Convert.ToInt16(datas6[10], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        rs485Model.LoadCurrent = (Convert.ToInt16(datas6[11], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                        rs485Model.PInverter = Convert.ToInt16(datas6[12], 16) + " W";
                        // PGrid and PLoad keep the " W" suffix that Power strips off; a negative
                        // parse gives text such as "-300 W", which Power reads as -300.
                        rs485Model.PGrid = Convert.ToInt16(datas6[13], 16) + " W";
                        rs485Model.PLoad = Convert.ToInt16(datas6[14], 16) + " W";
                        rs485Model.LoadPercent = Convert.ToInt16(datas6[15], 16) + " %";
                        rs485Model.SInverter = Convert.ToInt16(datas6[16], 16) + " VA";
                        rs485Model.SGrid = Convert.ToInt16(datas6[17], 16) + " VA";
                        rs485Model.Sload = Convert.ToInt16(datas6[18], 16) + " VA";
                        rs485Model.Qinverter = Convert.ToInt16(datas6[20], 16) + " var";
                        rs485Model.Qgrid = Convert.ToInt16(datas6[21], 16) + " var";
                        rs485Model.Qload = Convert.ToInt16(datas6[22], 16) + " var";
                        rs485Model.InverterFrequency = (Convert.ToInt16(datas6[24], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " Hz";
                        rs485Model.GridFrequency = (Convert.ToInt16(datas6[25], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " Hz";
                        rs485Model.InverterMaxNumber = Convert.ToInt16(datas6[28], 16).ToString();
                        rs485Model.CombineType = Convert.ToInt16(datas6[29], 16).ToString();
                        rs485Model.InverterNumber = Convert.ToInt16(datas6[30], 16).ToString();

                        rs485Model.AcRadiatorTemperature = Convert.ToInt16(datas6[32], 16) + " ℃";
                        rs485Model.TransformerTemperature = Convert.ToInt16(datas6[33], 16) + " ℃";
                        rs485Model.DcRadiatorTemperature = Convert.ToInt16(datas6[34], 16) + " ℃";

                        index = Convert.ToInt16(datas6[36], 16);
                        rs485Model.InverterRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas6[37], 16);
                        rs485Model.GridRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas6[38], 16);
                        rs485Model.LoadRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas6[39], 16);
                        rs485Model.N_LineRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas6[40], 16);
                        rs485Model.DcRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];
                        index = Convert.ToInt16(datas6[41], 16);
                        rs485Model.EarthRelayState = index > 2 ? "out of parse range" : Ph1100Parse.ConnectState[index];

                        rs485Model.AccumulatedChargerPower = (Convert.ToInt16(datas6[44], 16) * 1000 + Convert.ToInt16(datas6[45], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedDischargerPower = (Convert.ToInt16(datas6[46], 16) * 1000 + Convert.ToInt16(datas6[47], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedBuyPower = (Convert.ToInt16(datas6[48], 16) * 1000 + Convert.ToInt16(datas6[49], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedSellPower = (Convert.ToInt16(datas6[50], 16) * 1000 + Convert.ToInt16(datas6[51], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedLoadPower = (Convert.ToInt16(datas6[52], 16) * 1000 + Convert.ToInt16(datas6[53], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedSelf_usePower = (Convert.ToInt16(datas6[54], 16) * 1000 + Convert.ToInt16(datas6[55], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedPV_sellPower = (Convert.ToInt16(datas6[56], 16) * 1000 + Convert.ToInt16(datas6[57], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                        rs485Model.AccumulatedGrid_chargerPower = (Convert.ToInt16(datas6[58], 16) * 1000 + Convert.ToInt16(datas6[59], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";

                        // The two error words are joined with no separator; warnings come from
                        // index 64 only.
                        rs485Model.InverterErrorMessage = StringOperater.Insstance.AnalyBitMessage(datas6[60], Ph1100Parse.InvErrorMessage1) + StringOperater.Insstance.AnalyBitMessage(datas6[61], Ph1100Parse.InvErrorMessage2);
                        rs485Model.InverterWarningMessage = StringOperater.Insstance.AnalyBitMessage(datas6[64], Ph1100Parse.InvWarningMessage1);

                        // BattPower can be negative after the Int16 parse (FF38 is -200), and its
                        // sign picks the battery flow direction in AnalyseData.
                        rs485Model.BattPower = Convert.ToInt16(datas6[72], 16) + " W";
                        rs485Model.BattCurrent = Convert.ToInt16(datas6[73], 16) + " A";

                        return new ComReturns(ReturnTypes.Rs485, rs485Model);
                    }

                    // Reached when part 1 timed out or came back with fewer or more than 9 values.
                    return new ComReturns(ReturnTypes.Error, "Data invalid.");
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a port that will not open or value text that is not valid
                // hex, becomes an Error result carrying its message.
                return new ComReturns(ReturnTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// The diagram for a reading: grid, PV, load and battery by their relays (connected: there,
        /// abnormal: warning), the device itself by its error and warning texts and its work state
        /// (standby: at rest), and a flow wherever power goes: from the grid, from the PV, to the
        /// load, and into the battery when its power is positive (charging) or out of it when negative.
        /// </summary>
        public DeviceStates AnalyseData(Rs485Model rs485Model)
        {
            // Null parts concatenate as empty, so this is false only when all four texts are null
            // or empty.
            var hasMessages = !string.IsNullOrEmpty(rs485Model.ErrorMessage + rs485Model.WarningMessage
                                                    + rs485Model.InverterErrorMessage + rs485Model.InverterWarningMessage);
            // For the device slot, any message wins over the work state. Otherwise only an exact
            // match with WorkState[0] gives NotHave, so "out of parse range" counts as Have.
            var states = new[]
            {
                RelayState(rs485Model.GridRelayState), RelayState(rs485Model.PvRelay),
                RelayState(rs485Model.LoadRelayState), RelayState(rs485Model.BatteryRelay),
                hasMessages ? States.Warning : rs485Model.WorkState == Ph1100Parse.WorkState[0] ? States.NotHave : States.Have
            };

            // There are four direction slots, for grid, PV, load and battery; a slot stays null
            // when no direction applies.
            var curOrient = new string[4];
            // Negative grid, PV and load power leave their slots null just as zero does; only
            // positive power sets a direction.
            if (Power(rs485Model.PGrid) > 0)
                curOrient[0] = "WLtoR";
            if (Power(rs485Model.ChargerPower) > 0)
                curOrient[1] = "NTtoB";
            if (Power(rs485Model.PLoad) > 0)
                curOrient[2] = "ELtoR";
            // The battery is the only flow with two directions: 200 gives "STtoB", -200 gives
            // "SBtoT", and 0 leaves the slot null.
            var battPower = Power(rs485Model.BattPower);
            if (battPower != 0)
                curOrient[3] = battPower > 0 ? "STtoB" : "SBtoT";

            return new DeviceStates(states, null, curOrient);
        }

        /// <summary>
        /// Maps a relay text back to its position in ConnectState: 1 is Have, 2 is Warning, and
        /// anything else is NotHave. That includes 0 and any text not in the table, such as "out of
        /// parse range", for which IndexOf gives -1.
        /// </summary>
        private static States RelayState(string relay)
        {
            var index = Array.IndexOf(Ph1100Parse.ConnectState, relay);
            return index == 1 ? States.Have : index == 2 ? States.Warning : States.NotHave;
        }

        /// <summary>
        /// The watts of a power text such as "-300 W".
        /// </summary>
        private static int Power(string power)
        {
            // Throws on null, or when the first token is not an integer (as in "24.5 V"). Only
            // fields built as an integer plus a unit fit; the four power fields AnalyseData passes
            // in are built that way.
            return Convert.ToInt32(power.Split(' ')[0]);
        }

        /// <summary>
        /// Sends one request and returns its reply split into dataLength hex value strings. Returns
        /// null when no reply of the exact expected size arrives within maxloopCount rounds of 100
        /// ms, which is 2 s by default.
        /// </summary>
        private string[] GetPartArr(SerialPort sp, byte[] bytes, int dataLength, int maxloopCount = 20)
        {
            // Bytes of an earlier late reply would spoil the count below.
            sp.DiscardInBuffer();
            sp.Write(bytes, 0, bytes.Length);

            var loopCount = 0;
            // Waits for exactly dataLength*2+5 bytes: 23 for part 1's 9 values, 153 for part 6's
            // 74. A longer reply never matches and also ends in null.
            while (sp.BytesToRead != dataLength * 2 + 5)
            {
                // Checked before sleeping, so a maxloopCount of 20 allows at most 20 sleeps, about
                // 2 s.
                if (loopCount >= maxloopCount)
                    return null;
                Thread.Sleep(100);
                loopCount++;
            }

            // BytesToRead equals the expected count here, so the buffer is sized to the whole
            // reply.
            var readDatas = new byte[sp.BytesToRead];
            sp.Read(readDatas, 0, readDatas.Length);

            // Any checking of the frame beyond its length is left to OriginalBytesToDataArray;
            // GetRs485 treats a null from it the same as a timeout.
            return StringOperater.Insstance.OriginalBytesToDataArray(readDatas, dataLength);
        }

        /// <summary>
        /// Sends command, given as hex text, and returns the reply bytes as uppercase hex text with
        /// no separators. Errors come back as plain messages in the same string, so callers can
        /// tell them apart only by content.
        /// </summary>
        public string WriteCommand(string portName, string command)
        {
            try
            {
                // portName is null or empty here, so the message shows no port name.
                if (string.IsNullOrEmpty(portName))
                    return string.Format("Port {0} is disabled", portName);

                if (string.IsNullOrEmpty(command))
                    return "command is null";

                using (SerialPort serialport = new SerialPort(portName, 19200) { RtsEnable = true })
                {
                    if (!serialport.IsOpen)
                    {
                        serialport.Open();
                    }

                    var commandBytes = StringOperater.Insstance.StrToHexByte(command);

                    serialport.Write(commandBytes, 0, commandBytes.Length);

                    // There is a first wait of 200 ms, then up to 11 more rounds of 100 ms before
                    // giving up: about 1.3 s in all.
                    Thread.Sleep(200);

                    var loopCount = 0;
                    while (serialport.BytesToRead == 0)
                    {
                        if (loopCount > 10)
                            return "write command time out";
                        Thread.Sleep(100);
                        loopCount++;
                    }

                    // Takes only what has arrived by the first non-zero check; bytes of the reply
                    // that arrive after this count are not read.
                    var returnBytes = serialport.BytesToRead;

                    var read = new byte[returnBytes];

                    serialport.Read(read, 0, returnBytes);

                    var stringBuilder = new StringBuilder();
                    foreach (var b in read)
                    {
                        // X2 gives two uppercase digits per byte, so bytes 0x04 and 0x06 become
                        // "0406".
                        stringBuilder.Append(b.ToString("X2"));
                    }

                    // Set only once a reply has come in, so a timed-out or failed write does not
                    // force a settings reread.
                    readAll = true;

                    return stringBuilder.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a port that cannot be opened, return only their message as
                // the result.
                return ex.Message;
            }
        }
    }
}
