/*
 * One stored reading of a PV2000 Pro: the settings the parameter dialog writes, the battery class
 * and rated power that choose the dialog's lists, the fault and alarm texts, and the readings the
 * view and its diagram show (volts, watts, amperes with charging positive, percent).
 */
using System;

namespace Model
{
    public class Pv2000ProM
    {
        public int Id { get; set; }
        public DateTime RecordTime { get; set; }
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
        public string SystemFault { get; set; }
        public string SystemAlarm { get; set; }
        public double GridVoltage { get; set; }
        public double OutputVoltage { get; set; }
        public double LoadPower { get; set; }
        public double PvVoltage { get; set; }
        public double PvPower { get; set; }
        public double BatteryVoltage { get; set; }
        public double BatteryCurrent { get; set; }
        public double BatterySoc { get; set; }
    }
}
