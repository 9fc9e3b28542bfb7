/*
 * The PH1100 settings dialogs: each edits a copy of the reading, and Confirm sends one write frame
 * for every field changed in the copy (nothing when none changed), published on PH1100CommandSend,
 * which Ph1100ViewModule queues for its next poll.
 */
using System;
using System.Collections.Generic;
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
        private readonly Dictionary<string, Tuple<int, double>> _fields;
        private Rs485Model _model;
        private string _err;

        /// <param name="block">the first register of the block ComService reads the fields from</param>
        /// <param name="fields">each field of the dialog: its index in the block and the scale it is read with</param>
        protected SettingVM(Rs485Model rs485, int block, Dictionary<string, Tuple<int, double>> fields)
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
            return StringOperater.Insstance.GenerateSettingFrames(_original, Model, _original.ChargerId, _block, _fields);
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
        public ChargerSettingVM(Rs485Model rs485) : base(rs485, 0x2775, new Dictionary<string, Tuple<int, double>>
        {
            { "ChargerWorkEnable", Tuple.Create(0, 1.0) }, { "AbsorbVoltage", Tuple.Create(1, 0.1) }, { "RefloatVoltage", Tuple.Create(2, 0.1) },
            { "FloatVoltag", Tuple.Create(3, 0.1) }, { "BatteryLowVoltage", Tuple.Create(4, 0.1) }, { "BatteryHighVoltage", Tuple.Create(6, 0.1) },
            { "MaxChargerCurrent", Tuple.Create(7, 0.1) }, { "AbsorbChargerCurrent", Tuple.Create(8, 0.1) },
            { "BatteryType", Tuple.Create(9, 1.0) }, { "BatteryAH", Tuple.Create(10, 1.0) }
        })
        {
        }
    }

    /// <summary>
    /// The first inverter settings dialog: the fields ComService reads from block 0x4E85.
    /// </summary>
    public class InverterSetting1VM : SettingVM
    {
        public InverterSetting1VM(Rs485Model rs485) : base(rs485, 0x4E85, new Dictionary<string, Tuple<int, double>>
        {
            { "InverterOffgridWorkEnable", Tuple.Create(0, 1.0) }, { "InverterOutputVoltageSet", Tuple.Create(1, 0.1) },
            { "InverterOutputFrequencySet", Tuple.Create(2, 0.01) }, { "InverterSearchModeEnable", Tuple.Create(3, 1.0) },
            { "InverterOngridWorkEnable", Tuple.Create(4, 1.0) }, { "InverterChargerFromGridEnable", Tuple.Create(5, 1.0) },
            { "InverterDischargerEnable", Tuple.Create(6, 1.0) }, { "InverterDischargerToGridEnable", Tuple.Create(7, 1.0) },
            { "EnergyUseMode", Tuple.Create(8, 1.0) }, { "TimeModeUseEnable", Tuple.Create(9, 1.0) },
            { "GridProtectStandard", Tuple.Create(10, 1.0) }, { "SolarUseAim", Tuple.Create(11, 1.0) },
            { "InverterMaxDischargerCurrent", Tuple.Create(12, 0.1) }, { "InverterMaxChargerCurrent", Tuple.Create(13, 0.1) },
            { "GridMaxOutputCurrent", Tuple.Create(14, 0.1) }, { "GridMaxInputCurrent", Tuple.Create(15, 0.1) },
            { "StartChargerVoltagePoint", Tuple.Create(16, 0.1) }, { "NormalVoltagePoint", Tuple.Create(17, 0.1) },
            { "StartSellVoltagePoint", Tuple.Create(18, 0.1) }, { "BattLowProtectionMode", Tuple.Create(19, 1.0) },
            { "GridMaxChargerCurrentSet", Tuple.Create(24, 0.1) }, { "AbsorbChargerCurrentSet", Tuple.Create(25, 0.1) },
            { "InverterBatteryLowVoltage", Tuple.Create(26, 0.1) }, { "InverterBatteryHighVoltage", Tuple.Create(27, 0.1) },
            { "InverterBatteryType", Tuple.Create(28, 1.0) }, { "InverterBatteryAH", Tuple.Create(29, 1.0) },
            { "BatteryLowReturnVoltage", Tuple.Create(30, 0.1) }, { "MaxCombineChargerCurrent", Tuple.Create(31, 0.1) },
            { "ChargerStartTimeH", Tuple.Create(32, 1.0) }, { "ChargerStartTimeM", Tuple.Create(33, 1.0) },
            { "ChargerEndTimeH", Tuple.Create(34, 1.0) }, { "ChargerEndTimeM", Tuple.Create(35, 1.0) },
            { "DischargerStartTimeH", Tuple.Create(36, 1.0) }, { "DischargerStartTimeM", Tuple.Create(37, 1.0) },
            { "DischargerEndTimeH", Tuple.Create(38, 1.0) }, { "DischargerEndTimeM", Tuple.Create(39, 1.0) },
            { "SystemSetting", Tuple.Create(40, 1.0) }, { "ChargerSourcePriority", Tuple.Create(41, 1.0) }
        })
        {
        }
    }

    /// <summary>
    /// The second inverter settings dialog: the fields ComService reads from block 0x4EBD.
    /// </summary>
    public class InverterSetting2VM : SettingVM
    {
        public InverterSetting2VM(Rs485Model rs485) : base(rs485, 0x4EBD, new Dictionary<string, Tuple<int, double>>
        {
            { "GridtieSafetyType", Tuple.Create(4, 1.0) }, { "AutoTestStartCmd", Tuple.Create(5, 1.0) },
            { "GridLVPSlowProtetionValue", Tuple.Create(8, 0.1) }, { "GridLVPSlowProtetionTime", Tuple.Create(9, 10.0) },
            { "GridOVPSlowProtetionValue", Tuple.Create(10, 0.1) }, { "GridOVPSlowProtetionTime", Tuple.Create(11, 10.0) },
            { "GridLVPFastProtetionValue", Tuple.Create(12, 0.1) }, { "GridLVPFastProtetionTime", Tuple.Create(13, 10.0) },
            { "GridOVPFastProtetionValue", Tuple.Create(14, 0.1) }, { "GridOVPFastProtetionTime", Tuple.Create(15, 10.0) },
            { "FrequencyLowProtectionValue", Tuple.Create(16, 0.01) }, { "FrequencylowProtectionTime", Tuple.Create(17, 10.0) },
            { "FrequencyHighProtectionValue", Tuple.Create(18, 0.01) }, { "FrequencyHighProtectionTime", Tuple.Create(19, 10.0) },
            { "ReconectTime", Tuple.Create(26, 1.0) }, { "Q_UCharacteristicCurveStartPoint", Tuple.Create(28, 0.01) },
            { "PF_PCharacteristicCurvePowerPoint", Tuple.Create(29, 1.0) },
            { "PF_PCharacteristicCurveVoltPoint", Tuple.Create(30, 0.1) }, { "PowerRecoverSpeed", Tuple.Create(31, 1.0) },
            { "OutputQMode", Tuple.Create(34, 1.0) }, { "ActivePowerSetting", Tuple.Create(35, 1.0) },
            { "ReactivePowerSetting", Tuple.Create(36, 1.0) }, { "Year", Tuple.Create(44, 1.0) }, { "Month", Tuple.Create(45, 1.0) },
            { "Day", Tuple.Create(46, 1.0) }, { "Hour", Tuple.Create(48, 1.0) }, { "Minutes", Tuple.Create(49, 1.0) }, { "Seconds", Tuple.Create(50, 1.0) },
            { "ForceChargerEnable", Tuple.Create(52, 1.0) }, { "ForceDischargerEnable", Tuple.Create(53, 1.0) }
        })
        {
        }
    }
}
