/*
 * One stored reading of an EP3000 UPS: the values of its Q1, F, G? and X replies as invariant
 * text, the raw status characters, and the working mode and battery charge worked out from them.
 */
using System;

namespace Infrastructure.Models
{
    public class Ep3000Model
    {
        public int Id { get; set; }
        public DateTime RecordTime { get; set; }
        public string InputVoltage { get; set; }
        public string InputFaultVoltage { get; set; }
        public string OutputVoltage { get; set; }
        public string OutputCurrent { get; set; }
        public string InputFrequency { get; set; }
        public string BatteryVoltage { get; set; }
        public string Temperature { get; set; }
        public string LoadFrequency { get; set; }
        public string UpsStatus { get; set; }
        public int ChargeCurrent { get; set; }
        public string Abnormity { get; set; }
        public WorkingMode WorkingMode { get; set; }
        public double? BattSoc { get; set; }
    }
}
