/*
 * Base of the PH1000 settings dialogs' view models. The dialog edits Device, a copy of the reading;
 * Confirm writes every field of the dialog's block that differs from the reading, one frame per
 * field, through Ph1000Vm's queue and closes the dialog.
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

namespace PH1000.ViewModules
{
    public abstract class Ph1000SettingModel : NotificationObject
    {
        private readonly Ph1000Model _original;
        private readonly int _deviceId;
        private readonly int _blockStart;
        private readonly Dictionary<string, Tuple<int, double>> _fields;
        private Ph1000Model _device;

        /// <param name="model">the reading</param>
        /// <param name="deviceId">the address the block is read from</param>
        /// <param name="blockStart">the block's first register, as Ph1000ComSer reads it</param>
        /// <param name="fields">each field's index in the block and the scale it is read with</param>
        protected Ph1000SettingModel(Ph1000Model model, int deviceId, int blockStart, Dictionary<string, Tuple<int, double>> fields)
        {
            _original = model;
            _deviceId = deviceId;
            _blockStart = blockStart;
            _fields = fields;
            Device = (Ph1000Model)CopyServices.DeepCopy(model);
        }

        public Ph1000Model Device
        {
            get { return _device; }
            set
            {
                _device = value;
                RaisePropertyChanged("Device");
            }
        }

        /// <summary>
        /// One write frame per changed field of the block, its value unscaled: 44.5 read x0.1 is sent
        /// as 445, 2500 read x10 as 250.
        /// </summary>
        public List<string> GetCommands()
        {
            return StringOperater.Insstance.GenerateSettingFrames(_original, Device, _deviceId, _blockStart, _fields);
        }

        public DelegateCommand<Window> ConfirmCommand
        {
            get { return new DelegateCommand<Window>(Confirm); }
        }

        /// <summary>
        /// Several frames go out together, a single one alone; nothing changed sends nothing.
        /// </summary>
        private void Confirm(Window win)
        {
            var commands = GetCommands();
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (commands.Count > 1)
            {
                eventAggregator.GetEvent<Ph1000AggregationEventMultiple>().Publish(commands);
            }
            else if (commands.Count == 1)
            {
                eventAggregator.GetEvent<Ph1000AggregationEvent>().Publish(commands[0]);
            }
            win.Close();
        }
    }
}
