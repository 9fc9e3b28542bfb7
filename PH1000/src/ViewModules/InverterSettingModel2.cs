/*
 * The second inverter settings dialog: grid-tie protection, reconnect time, active power and the
 * clock, block 0x4EC1 at the inverter's address.
 */
using System;
using System.Collections.Generic;
using Model;
using PH1000.Services;

namespace PH1000.ViewModules
{
    /// <summary>
    /// Uses the inverter's address like InverterSettingModel1 but another block, so only the fields
    /// listed below can be changed from this dialog.
    /// </summary>
    public class InverterSettingModel2 : Ph1000SettingModel
    {
        /// <summary>
        /// Protection values use scale 0.1, frequencies 0.01 and protection times 10.0, so a
        /// frequency of 49.50 goes out as 4950 and a time of 600 as 60. Index 43 between Day and
        /// Hour has no entry and is never written. Setting only Minutes and Seconds gives two
        /// frames, which Confirm publishes together.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, double>> Fields = new Dictionary<string, Tuple<int, double>>
        {
            { "GridtieSafetyType", Tuple.Create(0, 1.0) },
            { "GridLvpSlowProtetionValue", Tuple.Create(4, 0.1) },
            { "GridLvpSlowProtetionTime", Tuple.Create(5, 10.0) },
            { "GridOvpSlowProtetionValue", Tuple.Create(6, 0.1) },
            { "GridOvpSlowProtetionTime", Tuple.Create(7, 10.0) },
            { "GridLvpFastProtetionValue", Tuple.Create(8, 0.1) },
            { "GridLvpFastProtetionTime", Tuple.Create(9, 10.0) },
            { "GridOvpFastProtetionValue", Tuple.Create(10, 0.1) },
            { "GridOvpFastProtetionTime", Tuple.Create(11, 10.0) },
            { "FrequencyLowProtectionValue", Tuple.Create(12, 0.01) },
            { "FrequencylowProtectionTime", Tuple.Create(13, 10.0) },
            { "FrequencyHighProtectionValue", Tuple.Create(14, 0.01) },
            { "FrequencyHighProtectionTime", Tuple.Create(15, 10.0) },
            { "ReconectTime", Tuple.Create(22, 1.0) },
            { "ActivePowedevetting", Tuple.Create(31, 1.0) },
            { "Year", Tuple.Create(40, 1.0) },
            { "Month", Tuple.Create(41, 1.0) },
            { "Day", Tuple.Create(42, 1.0) },
            { "Hour", Tuple.Create(44, 1.0) },
            { "Minutes", Tuple.Create(45, 1.0) },
            { "Seconds", Tuple.Create(46, 1.0) }
        };

        /// <summary>
        /// The block start is the register Ph1000ComSer reads, so a field's index lines up with
        /// what the reading shows.
        /// </summary>
        public InverterSettingModel2(Ph1000Model model) : base(model, Ph1000ComSer.InverterId, 0x4EC1, Fields)
        {
        }
    }
}
