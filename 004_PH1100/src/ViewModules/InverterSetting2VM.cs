using System;
using System.Collections.Generic;
using Model;

namespace PH1100.ViewModules
{
    /// <summary>
    /// The second inverter settings dialog: the fields ComService reads from block 0x4EBD.
    /// </summary>
    public class InverterSetting2VM : SettingVM
    {
        public InverterSetting2VM(Rs485Model rs485) : base(rs485, 0x4EBD, new Dictionary<string, Tuple<int, double>>
        {
            { "GridtieSafetyType", Tuple.Create(4, 1.0) },
            { "AutoTestStartCmd", Tuple.Create(5, 1.0) },
            { "GridLVPSlowProtetionValue", Tuple.Create(8, 0.1) },
            { "GridLVPSlowProtetionTime", Tuple.Create(9, 10.0) },
            { "GridOVPSlowProtetionValue", Tuple.Create(10, 0.1) },
            { "GridOVPSlowProtetionTime", Tuple.Create(11, 10.0) },
            { "GridLVPFastProtetionValue", Tuple.Create(12, 0.1) },
            { "GridLVPFastProtetionTime", Tuple.Create(13, 10.0) },
            { "GridOVPFastProtetionValue", Tuple.Create(14, 0.1) },
            { "GridOVPFastProtetionTime", Tuple.Create(15, 10.0) },
            { "FrequencyLowProtectionValue", Tuple.Create(16, 0.01) },
            { "FrequencylowProtectionTime", Tuple.Create(17, 10.0) },
            { "FrequencyHighProtectionValue", Tuple.Create(18, 0.01) },
            { "FrequencyHighProtectionTime", Tuple.Create(19, 10.0) },
            { "ReconectTime", Tuple.Create(26, 1.0) },
            { "Q_UCharacteristicCurveStartPoint", Tuple.Create(28, 0.01) },
            { "PF_PCharacteristicCurvePowerPoint", Tuple.Create(29, 1.0) },
            { "PF_PCharacteristicCurveVoltPoint", Tuple.Create(30, 0.1) },
            { "PowerRecoverSpeed", Tuple.Create(31, 1.0) },
            { "OutputQMode", Tuple.Create(34, 1.0) },
            { "ActivePowerSetting", Tuple.Create(35, 1.0) },
            { "ReactivePowerSetting", Tuple.Create(36, 1.0) },
            { "Year", Tuple.Create(44, 1.0) },
            { "Month", Tuple.Create(45, 1.0) },
            { "Day", Tuple.Create(46, 1.0) },
            { "Hour", Tuple.Create(48, 1.0) },
            { "Minutes", Tuple.Create(49, 1.0) },
            { "Seconds", Tuple.Create(50, 1.0) },
            { "ForceChargerEnable", Tuple.Create(52, 1.0) },
            { "ForceDischargerEnable", Tuple.Create(53, 1.0) }
        })
        {
        }
    }
}
