/*
 * The PH1100 settings dialogs: each edits a copy of the reading, and Confirm sends one write frame
 * for every field changed in the copy (nothing when none changed), published on PH1100CommandSend,
 * which Ph1100ViewModule queues for its next poll.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Infrastructure.Event;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Model;

namespace PH1100.ViewModules
{
    public abstract class SettingVM : NotificationObject
    {
        private readonly Rs485Model _original;
        private readonly int _block;
        private readonly Dictionary<string, (int Index, double Scale)> _fields;
        private Rs485Model _model;
        private string _err;

        /// <param name="block">the first register of the block ComService reads the fields from</param>
        /// <param name="fields">each field of the dialog: its index in the block and the scale it is read with</param>
        protected SettingVM(Rs485Model rs485, int block, Dictionary<string, (int Index, double Scale)> fields)
        {
            _original = rs485;
            _block = block;
            _fields = fields;
            Model = (Rs485Model)CopyServices.DeepCopy(rs485);
        }

        /// <summary>
        /// The copy the dialog edits.
        /// </summary>
        public Rs485Model Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public string Err
        {
            get { return _err; }
            set
            {
                _err = value;
                RaisePropertyChanged("Err");
            }
        }

        /// <summary>
        /// One frame per changed field, to register block + index, with the value divided by the
        /// scale it is read with (56.4 read x0.1 is sent as 564, 0234).
        /// </summary>
        public List<string> GetCommands()
        {
            return CopyServices.FindDifference(_original, Model)
                .Where(d => _fields.ContainsKey(d.Key))
                .Select(d => StringOperater.Insstance.GenerateCRC(string.Format("{0:X2} 10 {1:X4} 00 01 02 {2:X4}",
                    _original.ChargerId, _block + _fields[d.Key].Index,
                    Convert.ToInt16(Convert.ToDouble(d.Value, CultureInfo.InvariantCulture) / _fields[d.Key].Scale))))
                .ToList();
        }

        public DelegateCommand<Window> ConfirmCommand
        {
            get { return new DelegateCommand<Window>(Confirm); }
        }

        /// <summary>
        /// A value that is no number sends nothing: its message goes to Err and the dialog stays open.
        /// </summary>
        private void Confirm(Window w)
        {
            try
            {
                var commands = GetCommands();
                var send = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<PH1100CommandSend>();
                commands.ForEach(send.Publish);
                w.Close();
            }
            catch (Exception ex)
            {
                Err = ex.Message;
            }
        }

        public DelegateCommand<Window> CancelCommand
        {
            get { return new DelegateCommand<Window>(w => w.Close()); }
        }
    }

    /// <summary>
    /// The charger settings dialog: the fields ComService reads from block 0x2775.
    /// </summary>
    public class ChargerSettingVM : SettingVM
    {
        public ChargerSettingVM(Rs485Model rs485) : base(rs485, 0x2775, new Dictionary<string, (int Index, double Scale)>
        {
            { "ChargerWorkEnable", (0, 1.0) }, { "AbsorbVoltage", (1, 0.1) }, { "RefloatVoltage", (2, 0.1) },
            { "FloatVoltag", (3, 0.1) }, { "BatteryLowVoltage", (4, 0.1) }, { "BatteryHighVoltage", (6, 0.1) },
            { "MaxChargerCurrent", (7, 0.1) }, { "AbsorbChargerCurrent", (8, 0.1) },
            { "BatteryType", (9, 1.0) }, { "BatteryAH", (10, 1.0) }
        })
        {
        }
    }

    /// <summary>
    /// The first inverter settings dialog: the fields ComService reads from block 0x4E85.
    /// </summary>
    public class InverterSetting1VM : SettingVM
    {
        public InverterSetting1VM(Rs485Model rs485) : base(rs485, 0x4E85, new Dictionary<string, (int Index, double Scale)>
        {
            { "InverterOffgridWorkEnable", (0, 1.0) }, { "InverterOutputVoltageSet", (1, 0.1) },
            { "InverterOutputFrequencySet", (2, 0.01) }, { "InverterSearchModeEnable", (3, 1.0) },
            { "InverterOngridWorkEnable", (4, 1.0) }, { "InverterChargerFromGridEnable", (5, 1.0) },
            { "InverterDischargerEnable", (6, 1.0) }, { "InverterDischargerToGridEnable", (7, 1.0) },
            { "EnergyUseMode", (8, 1.0) }, { "TimeModeUseEnable", (9, 1.0) },
            { "GridProtectStandard", (10, 1.0) }, { "SolarUseAim", (11, 1.0) },
            { "InverterMaxDischargerCurrent", (12, 0.1) }, { "InverterMaxChargerCurrent", (13, 0.1) },
            { "GridMaxOutputCurrent", (14, 0.1) }, { "GridMaxInputCurrent", (15, 0.1) },
            { "StartChargerVoltagePoint", (16, 0.1) }, { "NormalVoltagePoint", (17, 0.1) },
            { "StartSellVoltagePoint", (18, 0.1) }, { "BattLowProtectionMode", (19, 1.0) },
            { "GridMaxChargerCurrentSet", (24, 0.1) }, { "AbsorbChargerCurrentSet", (25, 0.1) },
            { "InverterBatteryLowVoltage", (26, 0.1) }, { "InverterBatteryHighVoltage", (27, 0.1) },
            { "InverterBatteryType", (28, 1.0) }, { "InverterBatteryAH", (29, 1.0) },
            { "BatteryLowReturnVoltage", (30, 0.1) }, { "MaxCombineChargerCurrent", (31, 0.1) },
            { "ChargerStartTimeH", (32, 1.0) }, { "ChargerStartTimeM", (33, 1.0) },
            { "ChargerEndTimeH", (34, 1.0) }, { "ChargerEndTimeM", (35, 1.0) },
            { "DischargerStartTimeH", (36, 1.0) }, { "DischargerStartTimeM", (37, 1.0) },
            { "DischargerEndTimeH", (38, 1.0) }, { "DischargerEndTimeM", (39, 1.0) },
            { "SystemSetting", (40, 1.0) }, { "ChargerSourcePriority", (41, 1.0) }
        })
        {
        }
    }

    /// <summary>
    /// The second inverter settings dialog: the fields ComService reads from block 0x4EBD.
    /// </summary>
    public class InverterSetting2VM : SettingVM
    {
        public InverterSetting2VM(Rs485Model rs485) : base(rs485, 0x4EBD, new Dictionary<string, (int Index, double Scale)>
        {
            { "GridtieSafetyType", (4, 1.0) }, { "AutoTestStartCmd", (5, 1.0) },
            { "GridLVPSlowProtetionValue", (8, 0.1) }, { "GridLVPSlowProtetionTime", (9, 10.0) },
            { "GridOVPSlowProtetionValue", (10, 0.1) }, { "GridOVPSlowProtetionTime", (11, 10.0) },
            { "GridLVPFastProtetionValue", (12, 0.1) }, { "GridLVPFastProtetionTime", (13, 10.0) },
            { "GridOVPFastProtetionValue", (14, 0.1) }, { "GridOVPFastProtetionTime", (15, 10.0) },
            { "FrequencyLowProtectionValue", (16, 0.01) }, { "FrequencylowProtectionTime", (17, 10.0) },
            { "FrequencyHighProtectionValue", (18, 0.01) }, { "FrequencyHighProtectionTime", (19, 10.0) },
            { "ReconectTime", (26, 1.0) }, { "Q_UCharacteristicCurveStartPoint", (28, 0.01) },
            { "PF_PCharacteristicCurvePowerPoint", (29, 1.0) },
            { "PF_PCharacteristicCurveVoltPoint", (30, 0.1) }, { "PowerRecoverSpeed", (31, 1.0) },
            { "OutputQMode", (34, 1.0) }, { "ActivePowerSetting", (35, 1.0) },
            { "ReactivePowerSetting", (36, 1.0) }, { "Year", (44, 1.0) }, { "Month", (45, 1.0) },
            { "Day", (46, 1.0) }, { "Hour", (48, 1.0) }, { "Minutes", (49, 1.0) }, { "Seconds", (50, 1.0) },
            { "ForceChargerEnable", (52, 1.0) }, { "ForceDischargerEnable", (53, 1.0) }
        })
        {
        }
    }
}
