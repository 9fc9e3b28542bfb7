/*
 * One stored reading of a machine in a PH18/PH30 parallel group on the RS485 line. ChargerId is the
 * machine's address; the charger settings carry the names the charger dialog copies by.
 */
using System;

namespace Model
{
    public class Rs485ModelForParal
    {
        public int Id { get; set; }
        public DateTime RecordTime { get; set; }
        public int ChargerId { get; set; }
        public string MachineType { get; set; }
        public string BattVolGrade { get; set; }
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
