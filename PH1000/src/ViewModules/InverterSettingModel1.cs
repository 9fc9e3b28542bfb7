/*
 * The first inverter settings dialog: grid charge and discharge and their times, block 0x4E8A at
 * the inverter's address.
 */
using System;
using System.Collections.Generic;
using Model;
using PH1000.Services;

namespace PH1000.ViewModules
{
    /// <summary>
    /// Covers the grid charge and discharge switches and their time windows; the base compares the
    /// edited copy with the reading field by field.
    /// </summary>
    public class InverterSettingModel1 : Ph1000SettingModel
    {
        /// <summary>
        /// Every scale is 1.0, so values go out as they read, and indexes 1 and 3 to 26 are never
        /// written. Changing only ChargerStartTimeM from 0 to 30 yields one frame, which Confirm
        /// publishes alone.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, double>> Fields = new Dictionary<string, Tuple<int, double>>
        {
            { "InverterChargerFromGridEnable", Tuple.Create(0, 1.0) },
            { "InverterDischargerToGridEnable", Tuple.Create(2, 1.0) },
            { "ChargerStartTimeH", Tuple.Create(27, 1.0) },
            { "ChargerStartTimeM", Tuple.Create(28, 1.0) },
            { "ChargerEndTimeH", Tuple.Create(29, 1.0) },
            { "ChargerEndTimeM", Tuple.Create(30, 1.0) },
            { "DischargerStartTimeH", Tuple.Create(31, 1.0) },
            { "DischargerStartTimeM", Tuple.Create(32, 1.0) },
            { "DischargerEndTimeH", Tuple.Create(33, 1.0) },
            { "DischargerEndTimeM", Tuple.Create(34, 1.0) }
        };

        /// <summary>
        /// Takes the inverter's address from Ph1000ComSer.
        /// </summary>
        public InverterSettingModel1(Ph1000Model model) : base(model, Ph1000ComSer.InverterId, 0x4E8A, Fields)
        {
        }
    }
}
