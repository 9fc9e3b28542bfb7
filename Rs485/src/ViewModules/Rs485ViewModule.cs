/*
 * The bus view's view model. Every 3 s the main timer starts the scan worker while no port is
 * known, otherwise the main worker, which writes one frame queued from Rs485CommandSend and reads
 * every machine of the parallel group. Three failed polls drop the port, and an error text is
 * cleared after five ticks. The machine chosen in the view is shown on the diagram.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Infrastructure.Event;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Model;
using PelvoTia;
using Rs485.Services;
using Rs485.Views;

namespace Rs485.ViewModules
{
    public class Rs485ViewModule : NotificationObject
    {
        private readonly Queue<string> _commands = new Queue<string>();
        private int _errCounter;
        private int _failCount;
        private List<Rs485ModelForParal> _machines;
        private Rs485ModelForParal _selected;
        private string _portName;
        private string _writeResult;
        private string _err;
        private DeviceStates _aniStates;

        internal readonly DispatcherTimer MainTimer;
        internal readonly BackgroundWorker Worker = new BackgroundWorker();
        internal readonly BackgroundWorker Scan = new BackgroundWorker();

        public Rs485ViewModule()
        {
            MainTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            MainTimer.Tick += _mainTimer_Tick;
            Worker.DoWork += _worker_DoWork;
            Worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            Scan.DoWork += _scan_DoWork;
            Scan.RunWorkerCompleted += _scan_RunWorkerCompleted;
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<Rs485CommandSend>().Subscribe(_commands.Enqueue);
            GlobalCommands.ShowDataViewCommand.RegisterCommand(ShowDataCommand);
        }

        private void _mainTimer_Tick(object sender, EventArgs e)
        {
            if (_errCounter >= 5)
            {
                _errCounter = 0;
                Err = string.Empty;
            }
            if (!string.IsNullOrEmpty(Err))
            {
                _errCounter++;
            }
            if (Scan.IsBusy || Worker.IsBusy)
                return;
            if (string.IsNullOrEmpty(PortName))
            {
                Scan.RunWorkerAsync();
                return;
            }
            Worker.RunWorkerAsync(new object[] { PortName, _commands.Any() ? _commands.Dequeue() : string.Empty });
        }

        private void _scan_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = new Rs485ComService().ScanPort();
        }

        private void _scan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Err = e.Error.Message;
                return;
            }
            PortName = e.Result as string;
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = (object[])e.Argument;
            var name = args[0].ToString();
            var cmd = args[1].ToString();
            var s = new Rs485ComService();
            var writeResult = string.IsNullOrEmpty(cmd) ? string.Empty : s.WriteCommand(name, cmd);
            e.Result = new object[] { s.GetRs485(name), writeResult };
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_failCount >= 3)
            {
                _failCount = 0;
                PortName = string.Empty;
                return;
            }
            if (e.Error != null)
            {
                Err = e.Error.Message;
                _failCount++;
                return;
            }
            var o = (object[])e.Result;
            // The new readings are other objects, so the chosen machine is found again by address.
            var id = Selected?.ChargerId;
            Machines = (List<Rs485ModelForParal>)o[0];
            DataAutoSave.Rs485 = Machines;
            Selected = Machines.FirstOrDefault(m => m.ChargerId == id);
            var wr = o[1].ToString();
            if (!string.IsNullOrEmpty(wr))
            {
                WriteResult = wr;
            }
        }

        /// <summary>
        /// An element is there when its voltage or power reads above 0; flows run from the grid, from
        /// PV, to the load and into the battery while it is charged.
        /// </summary>
        private static DeviceStates Analyse(Rs485ModelForParal m)
        {
            if (m?.MachineType == null)
                return new DeviceStates();
            var load = Number(m.PLoad) > 0;
            return new DeviceStates(new[] { Has(Number(m.GridVoltage) > 0), Has(Number(m.PvVoltage) > 0), Has(load), Has(Number(m.BatteryVoltage) > 0), States.Have },
                null, new[] { Number(m.PGrid) > 0 ? "WLtoR" : null, Number(m.ChargerPower) > 0 ? "NTtoB" : null, load ? "ELtoR" : null, Number(m.ChargerCurrent) > 0 ? "STtoB" : null });
        }

        private static States Has(bool there) => there ? States.Have : States.NotHave;

        private static double Number(string reading) => double.Parse(reading.Split(' ')[0], CultureInfo.InvariantCulture);

        #region PublicProperty
        /// <summary>
        /// The machines of the group from the last poll, address 1 first.
        /// </summary>
        public List<Rs485ModelForParal> Machines
        {
            get { return _machines; }
            set
            {
                _machines = value;
                RaisePropertyChanged("Machines");
            }
        }

        /// <summary>
        /// The machine chosen in the view; setting it shows it on the diagram.
        /// </summary>
        public Rs485ModelForParal Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
                AniStates = Analyse(value);
            }
        }

        public string PortName
        {
            get { return _portName; }
            set
            {
                _portName = value;
                RaisePropertyChanged("PortName");
            }
        }

        public string WriteResult
        {
            get { return _writeResult; }
            set
            {
                _writeResult = value;
                RaisePropertyChanged("WriteResult");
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

        public DeviceStates AniStates
        {
            get { return _aniStates; }
            set
            {
                _aniStates = value;
                RaisePropertyChanged("AniStates");
            }
        }
        #endregion

        #region PublicCommand
        public DelegateCommand<Window> ShowDataCommand => new DelegateCommand<Window>(ShowData);

        private void ShowData(Window w)
        {
            if (!ModuleServices.IsCurLebriy(Assembly.GetExecutingAssembly().GetName().Name))
                return;
            new DataShowView { Owner = w }.ShowDialog();
        }
        #endregion
    }
}
