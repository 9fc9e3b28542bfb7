/*
 * One stored reading of a machine in a PH18/PH30 parallel group on the RS485 line. ChargerId is the
 * machine's address; the charger settings carry the names the charger dialog copies by, the
 * inverter settings the names the inverter dialog copies by.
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
        public string PvVoltage { get; set; }
        public string BatteryVoltage { get; set; }
        public string ChargerCurrent { get; set; }
        public string ChargerPower { get; set; }
        public string InverterVoltage { get; set; }
        public string GridVoltage { get; set; }
        public string PGrid { get; set; }
        public string PLoad { get; set; }
        public string LoadPercent { get; set; }

        /// <summary>
        /// The parallel number: on address 1, how many machines follow it at the next addresses.
        /// </summary>
        public string InverterNumber { get; set; }
        public string InverterOffgridWorkEnable { get; set; }
        public string InverterOutputVoltageSet { get; set; }
        public string InverterOutputFrequencySet { get; set; }
        public string InverterSearchModeEnable { get; set; }
        public string InverterChargerFromGridEnable { get; set; }
        public string EnergyUseMode { get; set; }
        public string InverterMaxChargerCurrent { get; set; }
    }
}
