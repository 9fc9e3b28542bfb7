/*
 * The settings the parameter dialog edits. Pv2000ProVm fills it from the current reading with
 * CopyServices, which matches members by name, so every member here has a Pv2000ProM namesake of
 * the same type.
 */
namespace Pv2000Pro.Mod
{
    public class Param
    {
        public int BatClassInt { get; set; }
        public int RatedPowerInt { get; set; }
        public int GridFrequencyType { get; set; }
        public string GridVoltageType { get; set; }
        public string ShutdownVoltage { get; set; }
        public string AbsorptionChargeVoltage { get; set; }
        public string FloatChargeVoltage { get; set; }
        public string BulkCurrent { get; set; }
        public int Buzzer { get; set; }
        public int EnableBacklight { get; set; }
        public string GridChargeCurrent { get; set; }
        public int OutPriority { get; set; }
        public int ChgPriority { get; set; }
        public string Point2Inv { get; set; }
        public string Point2Grid { get; set; }
        public int GridPowerOn { get; set; }
    }
}
