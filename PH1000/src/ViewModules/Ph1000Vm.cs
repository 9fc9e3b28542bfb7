/*
 * Drives device polling from the UI thread. A three-second DispatcherTimer starts the Scan worker
 * while no port is known and the Worker otherwise; their completion handlers run back on the UI
 * thread and publish results through bound properties. Hex commands arrive through two Prism
 * events into _commands, and each tick moves them into a fresh queue handed to Worker, which
 * writes them with Ph1000ComSer.WriteCommand before reading a full Ph1000Model. The three
 * settings-dialog commands can execute only while _commands is empty. Repeated read failures clear
 * PortName so scanning starts again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using PelvoTia;
using Infrastructure.Event;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Model;
using PH1000.Services;
using PH1000.Views;

namespace PH1000.ViewModules
{
    public class Ph1000Vm : NotificationObject
    {
        internal readonly DispatcherTimer MainTimer;
        private  IEventAggregator _eventAggregator;
        /// <summary>
        /// Commands waiting for the next tick; filled by GetCommand and GetCommands and emptied by
        /// the timer tick.
        /// </summary>
        private readonly Queue<string> _commands = new Queue<string>();
        /// <summary>
        /// Ticks counted while Err is non-empty; the Err setter resets it whenever the message
        /// changes.
        /// </summary>
        private int _errCounter;
        internal readonly BackgroundWorker Scan = new BackgroundWorker();
        internal readonly BackgroundWorker Worker= new BackgroundWorker();
        /// <summary>
        /// Consecutive failed reads; any successful read resets it to zero.
        /// </summary>
        private int _failCount;
        private Ph1000Model _device;
        private string _portName;
        private string _writeResult;
        private string _err;
        private DeviceStates _aniStates;

        public Ph1000Vm()
        {
            // Ticks are raised through this dispatcher, so none runs before the constructor,
            // including the handler wiring in IniProperty, has finished.
            MainTimer = new DispatcherTimer(){Interval = TimeSpan.FromSeconds(3)};
            MainTimer.Tick += _mainTimer_Tick;
            MainTimer.Start();
            IniProperty();
        }

        

        /// <summary>
        ///  Timer
        /// </summary>
        private void _mainTimer_Tick(object sender, EventArgs e)
        {
            // An error stays shown for about four ticks: setting Err resets the counter to 0,
            // three ticks raise it to 3, and the fourth clears it, roughly 9 to 12 s after it
            // appeared.
            if (_errCounter >= 3)
            {
                _errCounter = 0;
                Err = string.Empty;
            }
            if (!string.IsNullOrEmpty(Err))
            {
                _errCounter++;
            }
            // While either worker is busy the tick does nothing, so queued commands wait for a
            // later tick and a slow read simply skips ticks.
            if (Scan.IsBusy || Worker.IsBusy) return;
            if (string.IsNullOrEmpty(PortName))
            {
                // With no port known only the scan runs; reading starts on a later tick once
                // _scan_RunWorkerCompleted has set PortName.
                Scan.RunWorkerAsync();
                return;
            }
            // Pending commands are copied into a new queue and _commands is cleared, so the worker
            // thread never touches _commands and commands arriving during the run wait for the
            // next tick.
            var commands = new Queue<string>();
            if (_commands.Any())
            {
                foreach (var command in _commands)
                {
                    commands.Enqueue(command);
                }
                _commands.Clear();
            }
            // The arguments are packed as port name then queue; _worker_DoWork unpacks them by
            // these positions.
            Worker.RunWorkerAsync(new object[] { PortName,commands });
        }

      

        /// <summary>
        /// scan port worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _scan_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread; ScanPort handles its own errors and gives null when nothing
            // answers.
            e.Result = Ph1000ComSer.ScanPort();
        }

        /// <summary>
        /// scan port worker complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _scan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            { 
                Err = e.Error.Message;
                return;
            }
            var portName = e.Result?.ToString();
            // The found name is checked against the current port list again before use; a null
            // result leaves PortName empty, so the next tick scans again.
            if (!string.IsNullOrEmpty(portName)&&SerialPort.GetPortNames().Contains(portName))
            {
                PortName = portName;
            }
        }

     

        /// <summary>
        /// get device data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every exception is caught and handed back as e.Result, so the completion handler
            // normally sees failures there rather than in e.Error.
            try
            {
                var para = e.Argument as object[];
                // If the port name is missing, this empty model is what the completion handler
                // receives.
                var model = new Ph1000Model(Ph1000ComSer.ChargerId, Ph1000ComSer.InverterId);
                var writeResult = string.Empty;
                var portName = para?[0]?.ToString();
                var commands = para?[1] as Queue<string>;
                if (!string.IsNullOrEmpty(portName))
                {
                    if (commands != null&&commands.Any())
                    {
                        foreach (var command in commands)
                        {
                            // Replies from all commands are concatenated in order into one string,
                            // which can include WriteCommand's error texts.
                            writeResult += Ph1000ComSer.WriteCommand(portName,command);
                        }
                    }
                    // The full read runs after the writes, and because WriteCommand sets _readAll,
                    // the settings parts are reread after any command.
                    model = Ph1000ComSer.GetPh1000(portName);
                }
                e.Result = new object[]{model, writeResult};
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// update ui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This check runs before the counter is raised: three failures bring _failCount to 3,
            // and the fourth consecutive failure clears AniStates, Device and PortName, forcing a
            // rescan, then counts itself so _failCount ends at 1.
            if (_failCount >= 3 && (e.Error != null || e.Result is Exception))
            {
                AniStates = new DeviceStates(States.Comstate, States.Comstate, States.Comstate, States.Comstate, null, null);
                Device = null;
                PortName = string.Empty;
                _failCount = 0;
            }
            if (e.Error != null)
            {
                Err = e.Error.Message;
                _failCount++;
                return;
            }
            var exception = e.Result as Exception;
            if (exception != null)
            {
                Err = exception.Message;
                _failCount++;
                return;

            }
            var parResult = e.Result as object[];
            var model = parResult?[0] as Ph1000Model;
            // A successful read clears the failure count.
            _failCount = 0;
            Device = model;
            DataAutoSave.Ph1000 = model;
            // AnalysisPh1000 receives the previous AniStates together with the new Device, and its
            // result replaces AniStates.
            AniStates = PH1000Parse.AnalysisPh1000(AniStates, Device);
            var writeResult = parResult?[1].ToString();
            // WriteResult keeps the last non-empty reply text; a run with no commands leaves it
            // unchanged.
            if (!string.IsNullOrEmpty(writeResult))
            {
                WriteResult = writeResult;
            }
            // Re-evaluates the dialog commands, since the tick that started this run may have
            // emptied _commands.
            CommandQueueChanged();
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
                // Only a changed message restarts the clearing countdown; setting the same text
                // again does not.
                if (value != _err)
                {
                    _errCounter = 0;
                }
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

        private void IniProperty()
        {
            Worker.DoWork += _worker_DoWork;
            Worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            Scan.DoWork+=_scan_DoWork;
            Scan.RunWorkerCompleted+=_scan_RunWorkerCompleted;
            // ServiceLocator must already provide an IEventAggregator when the view model is
            // constructed.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Published commands are only queued here; they are sent by the Worker on a later
            // timer tick.
            _eventAggregator.GetEvent<Ph1000AggregationEvent>().Subscribe(GetCommand);
            _eventAggregator.GetEvent<Ph1000AggregationEventMultiple>().Subscribe(GetCommands);
            // All three dialog commands share CanExcute, so they are enabled together only when no
            // commands are pending.
            ShowChargerSetViewCommand = new DelegateCommand<Window>(ShowChargerSetView, CanExcute);
            ShowInverterSetViewCommand1 = new DelegateCommand<Window>(ShowInverterSetView1, CanExcute);
            ShowInverterSetViewCOmmand2 = new DelegateCommand<Window>(ShowInverterSetView2, CanExcute);
            Ph1000GlobalCommands.ShowChargerSetViewCommand.RegisterCommand(ShowChargerSetViewCommand);
            Ph1000GlobalCommands.ShowInverterSetViewCommand1.RegisterCommand(ShowInverterSetViewCommand1);
            Ph1000GlobalCommands.ShowInverterSetViewCommand2.RegisterCommand(ShowInverterSetViewCOmmand2);
            // ShowDataCommand builds a new DelegateCommand on every read, so the global command
            // holds the instance created by this read.
            GlobalCommands.ShowDataViewCommand.RegisterCommand(ShowDataCommand);
        }


        private void GetCommand(string obj)
        {
            _commands.Enqueue(obj);
            // Raising CanExecuteChanged at once disables the dialog commands as soon as a command
            // is pending.
            CommandQueueChanged();
        }

        private void GetCommands(List<string> obj)
        {
            obj.ForEach(s=>_commands.Enqueue(s));
            CommandQueueChanged();
        }

        #region ShowSetView


        /// <summary>
        /// the command of show charger setting view
        /// </summary>
        public DelegateCommand<Window> ShowChargerSetViewCommand { get; set; }

        /// <summary>
        ///  show charger setting view
        /// </summary>
        /// <param name="win"></param>
        private void ShowChargerSetView(Window win)
        {
            // Device stays null until a read succeeds; the message goes to Err and the timer
            // clears it later.
            if (Device == null)
            {
                Err = "Equipment is not connected";
                return;
            }
            // The dialog is modal and owned by the passed window; its model is built from the
            // current Device.
            var chargerSetting=new ChargerSetting {DataContext = new ChargerSettingModel(Device),Owner = win};
            chargerSetting.ShowDialog();
        }

        /// <summary>
        /// the command of show inverter 1 setting view
        /// </summary>
        public DelegateCommand<Window> ShowInverterSetViewCommand1 { get; set; }

        /// <summary>
        /// show inverter 1 setting view
        /// </summary>
        /// <param name="obj"></param>
        private void ShowInverterSetView1(Window obj)
        {
            if (Device == null)
            {
                Err = "Equipment is not connected";
                return;
            }
            var is1=new InverterSetting1 {DataContext = new InverterSettingModel1(Device),Owner =obj};
            is1.ShowDialog();
        }

        /// <summary>
        /// show the command of show inverter 2 setting view
        /// </summary>
        public DelegateCommand<Window> ShowInverterSetViewCOmmand2 { get; set; }
        /// <summary>
        /// show inverter 2 setting view
        /// </summary>
        /// <param name="obj"></param>
        private void ShowInverterSetView2(Window obj)
        {
            if (Device == null)
            {
                Err = "Equipment is not connected";
                return;
            }
            var is2= new InverterSetting2() { DataContext = new InverterSettingModel2(Device), Owner = obj };
            is2.ShowDialog();
        }

        /// <summary>
        /// can excute
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanExcute(object arg)
        {
            // True only when no commands are queued; the argument is ignored.
            return !_commands.Any();
        }

        /// <summary>
        /// raise command can execute
        /// </summary>
        private void CommandQueueChanged()
        {
            ShowChargerSetViewCommand.RaiseCanExecuteChanged();
            ShowInverterSetViewCommand1.RaiseCanExecuteChanged();
            ShowInverterSetViewCOmmand2.RaiseCanExecuteChanged();
        }
        #endregion

        #region ShowDataView

        /// <summary>
        /// the command of show data view
        /// </summary>
        public DelegateCommand<Window> ShowDataCommand
        {
            // A new instance is returned on each read of the property.
            get { return new DelegateCommand<Window>(ShowData); }
        }

        /// <summary>
        /// show data view
        /// </summary>
        /// <param name="obj"></param>
        private void ShowData(Window obj)
        {
            // Returns without opening anything unless ModuleServices.IsCurLebriy accepts this
            // assembly's name.
            if (!ModuleServices.IsCurLebriy(Assembly.GetExecutingAssembly().GetName().Name))return;
            var dataView=new DataView() {Owner =obj,WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dataView.ShowDialog();
        }

        #endregion
    }
}
