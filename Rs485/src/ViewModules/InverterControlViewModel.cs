/*
 * The inverter dialog of one machine. It edits a copy of the machine's inverter settings; Confirm
 * sends one write frame for every changed setting on Rs485CommandSend and closes the dialog. An
 * exception, such as a value that is not a number, is shown in Err and the dialog stays open.
 */
using System;
using System.Windows;
using Infrastructure.Event;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Rs485.Mod;
using Rs485.Services;

namespace Rs485.ViewModules
{
    public class InverterControlViewModel : NotificationObject
    {
        private readonly Model.Rs485ModelForParal _model;
        private string _err;

        public InverterControlViewModel(Model.Rs485ModelForParal model)
        {
            _model = model;
            Setting = CopyServices.CopySourceToTaget<InverterSetting>(model) as InverterSetting;
        }

        public InverterSetting Setting { get; }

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
        /// The parameter is the dialog, closed after sending.
        /// </summary>
        public DelegateCommand<Window> ConfirmCommand => new DelegateCommand<Window>(Confirm);

        private void Confirm(Window w)
        {
            try
            {
                var send = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<Rs485CommandSend>();
                foreach (var frame in Rs485ComService.SettingFrames(_model, Setting))
                {
                    send.Publish(frame);
                }
                w.Close();
            }
            catch (Exception e)
            {
                Err = e.Message;
            }
        }
    }
}
