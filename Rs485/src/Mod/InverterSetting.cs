/*
 * The inverter settings of one machine that the inverter dialog edits: a copy of the reading made
 * by CopySourceToTaget, compared back with FindDifference.
 */
namespace Rs485.Mod
{
    public class InverterSetting
    {
        public string InverterOffgridWorkEnable { get; set; }
        public string InverterOutputVoltageSet { get; set; }
        public string InverterOutputFrequencySet { get; set; }
        public string InverterSearchModeEnable { get; set; }
        public string InverterChargerFromGridEnable { get; set; }
        public string EnergyUseMode { get; set; }
        public string InverterMaxChargerCurrent { get; set; }
    }
}
