/*
 * The charger settings of one machine that the charger dialog edits. CopySourceToTaget fills it
 * from a Rs485ModelForParal by the same property names.
 */
namespace Rs485.Mod
{
    public class ChargerSetting
    {
        /// <summary>
        /// The machine's address, the first byte of the write frame.
        /// </summary>
        public int ChargerId { get; set; }
        public string ChargerWorkEnable { get; set; }
        public string AbsorbVoltage { get; set; }
        public string FloatVoltage { get; set; }
        public string AbsorptionVoltage { get; set; }
        public string BatteryLowVoltage { get; set; }
        public string BatteryHighVoltage { get; set; }
        public string MaxChargerCurrent { get; set; }
        public string AbsorbChargerCurrent { get; set; }
        public string BatteryType { get; set; }
        public string BatteryAh { get; set; }
    }
}
