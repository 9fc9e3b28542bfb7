/*
 * One stored reading of an EP2000 Pro: its class and version information, the ten settings
 * that the read-in dialog shows and writes back, and the running values the monitor and its
 * diagram show (voltages as invariant text in V, the load in percent).
 */
using System;

namespace Infrastructure.Models
{
    public class Ep2000Model
    {
        public int Id { get; set; }
        public DateTime RecordTime { get; set; }
        public string BatClass { get; set; }
        public string RatedPower { get; set; }
        public string SoftwareVersion { get; set; }
        public string DelayType { get; set; }
        public string GridFrequencyType { get; set; }
        public string GridVoltageType { get; set; }
        public string BatteryLowVoltage { get; set; }
        public string ConstantChargeVoltage { get; set; }
        public string FloatChargeVoltage { get; set; }
        public string BulkChargeCurrent { get; set; }
        public string BuzzerSilence { get; set; }
        public string EnableGridCharge { get; set; }
        public string EnableKeySound { get; set; }
        public string EnableBacklight { get; set; }
        public WorkingMode WorkingMode { get; set; }
        public string GridVoltage { get; set; }
        public string OutputVoltage { get; set; }
        public string LoadPercent { get; set; }
        public string BatteryVoltage { get; set; }
        public int ChargeCurrent { get; set; }
        public double? BattSoc { get; set; }
    }
}
