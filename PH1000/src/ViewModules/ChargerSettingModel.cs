/*
 * The charger settings dialog: the battery settings of block 0x2779 at the charger's address.
 */
using System;
using System.Collections.Generic;
using Model;
using PH1000.Services;

namespace PH1000.ViewModules
{
    /// <summary>
    /// Only the address, the block and the fields differ from Ph1000SettingModel, which does the
    /// editing and sending.
    /// </summary>
    public class ChargerSettingModel : Ph1000SettingModel
    {
        /// <summary>
        /// Indexes 1 and 4 have no entry, so those registers are never written; MaxChargerCurrent
        /// read as 25.0 at scale 0.1 is sent as 250.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, double>> Fields = new Dictionary<string, Tuple<int, double>>
        {
            { "BatteryLowVoltage", Tuple.Create(0, 0.1) },
            { "BatteryHighVoltage", Tuple.Create(2, 0.1) },
            { "MaxChargerCurrent", Tuple.Create(3, 0.1) },
            { "BatteryType", Tuple.Create(5, 1.0) },
            { "BatteryAh", Tuple.Create(6, 1.0) }
        };

        /// <summary>
        /// The address comes from Ph1000ComSer, so it matches the address the block is read from.
        /// </summary>
        public ChargerSettingModel(Ph1000Model model) : base(model, Ph1000ComSer.ChargerId, 0x2779, Fields)
        {
        }
    }
}
