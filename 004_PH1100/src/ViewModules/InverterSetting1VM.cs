using System;
using System.Collections.Generic;
using Model;

namespace PH1100.ViewModules
{
    /// <summary>
    /// The first inverter settings dialog: the fields ComService reads from block 0x4E85.
    /// </summary>
    public class InverterSetting1VM : SettingVM
    {
        public InverterSetting1VM(Rs485Model rs485) : base(rs485, 0x4E85, new Dictionary<string, Tuple<int, double>>
        {
            { "InverterOffgridWorkEnable", Tuple.Create(0, 1.0) },
            { "InverterOutputVoltageSet", Tuple.Create(1, 0.1) },
            { "InverterOutputFrequencySet", Tuple.Create(2, 0.01) },
            { "InverterSearchModeEnable", Tuple.Create(3, 1.0) },
            { "InverterOngridWorkEnable", Tuple.Create(4, 1.0) },
            { "InverterChargerFromGridEnable", Tuple.Create(5, 1.0) },
            { "InverterDischargerEnable", Tuple.Create(6, 1.0) },
            { "InverterDischargerToGridEnable", Tuple.Create(7, 1.0) },
            { "EnergyUseMode", Tuple.Create(8, 1.0) },
            { "TimeModeUseEnable", Tuple.Create(9, 1.0) },
            { "GridProtectStandard", Tuple.Create(10, 1.0) },
            { "SolarUseAim", Tuple.Create(11, 1.0) },
            { "InverterMaxDischargerCurrent", Tuple.Create(12, 0.1) },
            { "InverterMaxChargerCurrent", Tuple.Create(13, 0.1) },
            { "GridMaxOutputCurrent", Tuple.Create(14, 0.1) },
            { "GridMaxInputCurrent", Tuple.Create(15, 0.1) },
            { "StartChargerVoltagePoint", Tuple.Create(16, 0.1) },
            { "NormalVoltagePoint", Tuple.Create(17, 0.1) },
            { "StartSellVoltagePoint", Tuple.Create(18, 0.1) },
            { "BattLowProtectionMode", Tuple.Create(19, 1.0) },
            { "GridMaxChargerCurrentSet", Tuple.Create(24, 0.1) },
            { "AbsorbChargerCurrentSet", Tuple.Create(25, 0.1) },
            { "InverterBatteryLowVoltage", Tuple.Create(26, 0.1) },
            { "InverterBatteryHighVoltage", Tuple.Create(27, 0.1) },
            { "InverterBatteryType", Tuple.Create(28, 1.0) },
            { "InverterBatteryAH", Tuple.Create(29, 1.0) },
            { "BatteryLowReturnVoltage", Tuple.Create(30, 0.1) },
            { "MaxCombineChargerCurrent", Tuple.Create(31, 0.1) },
            { "ChargerStartTimeH", Tuple.Create(32, 1.0) },
            { "ChargerStartTimeM", Tuple.Create(33, 1.0) },
            { "ChargerEndTimeH", Tuple.Create(34, 1.0) },
            { "ChargerEndTimeM", Tuple.Create(35, 1.0) },
            { "DischargerStartTimeH", Tuple.Create(36, 1.0) },
            { "DischargerStartTimeM", Tuple.Create(37, 1.0) },
            { "DischargerEndTimeH", Tuple.Create(38, 1.0) },
            { "DischargerEndTimeM", Tuple.Create(39, 1.0) },
            { "SystemSetting", Tuple.Create(40, 1.0) },
            { "ChargerSourcePriority", Tuple.Create(41, 1.0) }
        })
        {
        }
    }
}
