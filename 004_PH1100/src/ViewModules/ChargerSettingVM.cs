using System;
using System.Collections.Generic;
using Model;

namespace PH1100.ViewModules
{
    /// <summary>
    /// The charger settings dialog: the fields ComService reads from block 0x2775.
    /// </summary>
    public class ChargerSettingVM : SettingVM
    {
        public ChargerSettingVM(Rs485Model rs485) : base(rs485, 0x2775, new Dictionary<string, Tuple<int, double>>
        {
            { "ChargerWorkEnable", Tuple.Create(0, 1.0) },
            { "AbsorbVoltage", Tuple.Create(1, 0.1) },
            { "RefloatVoltage", Tuple.Create(2, 0.1) },
            { "FloatVoltag", Tuple.Create(3, 0.1) },
            { "BatteryLowVoltage", Tuple.Create(4, 0.1) },
            { "BatteryHighVoltage", Tuple.Create(6, 0.1) },
            { "MaxChargerCurrent", Tuple.Create(7, 0.1) },
            { "AbsorbChargerCurrent", Tuple.Create(8, 0.1) },
            { "BatteryType", Tuple.Create(9, 1.0) },
            { "BatteryAH", Tuple.Create(10, 1.0) }
        })
        {
        }
    }
}
