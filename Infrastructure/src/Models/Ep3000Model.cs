/*
 * One stored reading of an EP3000 UPS: the values of its Q1, F, G? and X replies as invariant
 * text, the raw status characters, and the working mode and battery charge worked out from them.
 */
using System;
using System.Globalization;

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

        /// <summary>
        /// Sets WorkingMode from the Q1 status characters in UpsStatus and the voltages, and BattSoc
        /// (0-100) from BatteryVoltage for the battery type ("12V", "24V", "48V"). voltType is the
        /// nominal line voltage (120 or 230, 0 when unknown).
        /// </summary>
        public void AnalyzeMode(string batType, int voltType)
        {
            double iv, ov, bv, nominal;
            double.TryParse(InputVoltage, NumberStyles.Float, CultureInfo.InvariantCulture, out iv);
            double.TryParse(OutputVoltage, NumberStyles.Float, CultureInfo.InvariantCulture, out ov);
            // First match wins: b4 UPS failed gives Fault; an output below 2 V (output off) gives
            // Standby; b7 utility fail, or an input below 80 % of voltType, gives OnBatt, or OffBatt
            // when b6 battery low or b1 shutdown active says the battery is about to be cut off;
            // b5 on an online unit (b3 clear) gives Bypass (on a standby unit b5 is the boost, which
            // is Normal); any other reading gives Normal.
            if (StatusBit(4)) WorkingMode = WorkingMode.Fault;
            else if (ov < 2) WorkingMode = WorkingMode.Standby;
            else if (StatusBit(7) || iv < voltType * 0.8)
                WorkingMode = StatusBit(6) || StatusBit(1) ? WorkingMode.OffBatt : WorkingMode.OnBatt;
            else if (StatusBit(5) && !StatusBit(3)) WorkingMode = WorkingMode.Bypass;
            else WorkingMode = WorkingMode.Normal;

            // Each 12 V lead-acid block counts empty at 10.5 V and full at 12.7 V, linear between;
            // an unknown battery type or voltage leaves the charge unknown.
            BattSoc = null;
            if (double.TryParse(BatteryVoltage, NumberStyles.Float, CultureInfo.InvariantCulture, out bv) &&
                double.TryParse(batType?.TrimEnd('V'), NumberStyles.Float, CultureInfo.InvariantCulture, out nominal) && nominal > 0)
                BattSoc = Math.Round(Math.Max(0, Math.Min(100, (bv * 12 / nominal - 10.5) / (12.7 - 10.5) * 100)));
        }

        /// <summary>
        /// Status bit b7..b0 of UpsStatus, whose characters run from b7 on the left to b0.
        /// </summary>
        private bool StatusBit(int bit)
        {
            return UpsStatus != null && UpsStatus.Length == 8 && UpsStatus[7 - bit] == '1';
        }
    }
}
