/*
 * The view runs ViewLoadedCommand, which rebuilds the global command set, and SocShowCommand
 * receives the device to change as its parameter. Each command property builds a new
 * DelegateCommand on every read.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Infrastructure.Services;
using PelvoTia;

namespace Welcome.ViewModel
{
	public class WelcomeViewModel:NotificationObject
	{
        public DelegateCommand ViewLoadedCommand
        {
            get { return new DelegateCommand(ViewLoaded); }
        }

        private void ViewLoaded()
        {
            // The reset runs first so that the registration below is made on the cleared set.
            GlobalCommands.ClearCommands();
            GlobalCommands.DocumentViewCommand.RegisterCommand(ShowDocumentCommand);
        }

        private DelegateCommand ShowDocumentCommand
        {
            get
            {
                return new DelegateCommand(ShowDocument);
            }
        }

        private void ShowDocument()
        {
            System.Windows.MessageBox.Show("Welcome Document");
        }

        public DelegateCommand<DeviceAmbitus> SocShowCommand
        {
            get
            {
                return new DelegateCommand<DeviceAmbitus>(SocShow);
            }
        }

        /// <summary>
        /// Replaces the whole DeviceStates object with four Normal states, 100 and null rather than
        /// editing the existing one. A null obj throws when its DeviceStates is set.
        /// </summary>
        private void SocShow(DeviceAmbitus obj)
        {
            Random r = new Random(DateTime.Now.Millisecond);
            r.Next(100);
            obj.DeviceStates = new DeviceStates(States.Normal, States.Normal, States.Normal, States.Normal, 100, null);
        }
	}
}
