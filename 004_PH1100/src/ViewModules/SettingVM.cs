/*
 * What the PH1100 settings dialogs share: the dialog edits a copy of the reading, and Confirm sends
 * one write frame for every field changed in the copy (nothing when none changed), published on
 * PH1100CommandSend, which Ph1100ViewModule queues for its next poll.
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
        private readonly Dictionary<string, Tuple<int, double>> _fields;
        private Rs485Model _model;
        private string _err;

        /// <param name="rs485">the reading the dialog starts from</param>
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
            return CopyServices.FindDifference(_original, Model)
                .Where(d => _fields.ContainsKey(d.Key))
                .Select(d => StringOperater.Insstance.GenerateCRC(string.Format("{0:X2} 10 {1:X4} 00 01 02 {2:X4}",
                    _original.ChargerId, _block + _fields[d.Key].Item1,
                    Convert.ToInt16(Convert.ToDouble(d.Value, CultureInfo.InvariantCulture) / _fields[d.Key].Item2))))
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
}
