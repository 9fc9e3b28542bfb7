/*
 * Polls the inverter on a three-second DispatcherTimer and holds its latest reading for the main
 * view. While no port is known, each tick runs ScanWorker to find one. Once PortName is set, each
 * tick hands MainWorker the port plus a snapshot of the Commands queue, and the worker writes
 * every queued frame, then reads a fresh Pv2000ProM. Frames reach the queue from the remote
 * buttons and, through the Pv2000ProCommandSend event, from ParamSettingVm. The parameter and
 * remote commands stay disabled while the queue holds anything. Repeated read failures drop the
 * device and clear PortName, which sends the next tick back to scanning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PelvoTia;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Model;
using Pv2000Pro.Mod;
using Pv2000Pro.Services;
using Pv2000Pro.Views;

namespace Pv2000Pro.ViewModules
{
    public class Pv2000ProVm : NotificationObject
    {
        #region Parameters

        /// <summary>
        /// _errCount counts the ticks an error message has been shown. _failCount counts failed
        /// polls toward a disconnect.
        /// </summary>
        private int _errCount;
        private int _failCount;
        private int _testCount;

        /// <summary>
        /// The two workers never run together, because each tick starts one only when neither is
        /// busy.
        /// </summary>
        internal readonly BackgroundWorker MainWorker = new BackgroundWorker();

        /// <summary>
        /// The com port that the device connected
        /// </summary>
        private string _portName;

        internal readonly BackgroundWorker ScanWorker = new BackgroundWorker();

        internal readonly DispatcherTimer Timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(3)
        };

        private Pv2000ProM _device;

        public string PortName
        {
            get { return _portName; }
            set
            {
                _portName = value;
                RaisePropertyChanged("PortName");
            }
        }

        public Pv2000ProM Device
        {
            get { return _device; }
            set
            {
                _device = value;
                RaisePropertyChanged("Device");
            }
        }

        private Queue<string> _commands = new Queue<string>();

        public Queue<string> Commands
        {
            get { return _commands; }
            set
            {
                _commands = value;
                RaisePropertyChanged("Commands");
            }
        }

        private string _err;

        public string Err
        {
            get { return _err; }
            set
            {
                // A new non-empty message restarts the display count. Repeating the same text or
                // clearing it does not.
                if (_err != value)
                    if (!string.IsNullOrEmpty(value))
                        _errCount = 0;

                _err = value;
                RaisePropertyChanged("Err");
            }
        }

        private DeviceStates _aniStates;

        public DeviceStates AniStates
        {
            get { return _aniStates; }
            set
            {
                _aniStates = value;
                RaisePropertyChanged("AniStates");
            }
        }

        private string _writeResult;

        public string WriteResult
        {
            get { return _writeResult; }
            set
            {
                _writeResult = value;
                RaisePropertyChanged("WriteResult");
            }
        }

        private Visibility _testVisibility = Visibility.Collapsed;

        public Visibility TestVisibility
        {
            get { return _testVisibility; }
            set
            {
                _testVisibility = value;
                RaisePropertyChanged("TestVisibility");
            }
        }

        #endregion

        #region Constructor

        public Pv2000ProVm()
        {
            try
            {
                Timer.Tick += _timer_Tick;
                ScanWorker.DoWork += _scanWorker_DoWork;
                ScanWorker.RunWorkerCompleted += _scanWorker_RunWorkerCompleted;
                MainWorker.DoWork += _mainWorker_DoWork;
                MainWorker.RunWorkerCompleted += _mainWorker_RunWorkerCompleted;

                // Both commands use CanExecute, so they turn off as soon as a frame is queued.
                ParamSettingCommand =
                    new DelegateCommand<object>(ParamSetting, CanExecute);
                RemoteCommand = new DelegateCommand<object>(RemoteSet, CanExecute);
                ShowDataCommand = new DelegateCommand<object>(ShowData);

                Pv2000ProGlobalCommands.ParamSettingCommand.RegisterCommand(ParamSettingCommand);
                Pv2000ProGlobalCommands.RemoteCommand.RegisterCommand(RemoteCommand);
                GlobalCommands.ShowDataViewCommand.RegisterCommand(ShowDataCommand);
                // The subscription uses Prism's default publisher-thread delivery, so frames that
                // ParamSettingVm.Confirm publishes on the UI thread are also queued on the UI
                // thread.
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<Infrastructure.Event.Pv2000ProCommandSend>()
                    .Subscribe(GetCommand);
                SetDebugFlg();
            }
            catch (Exception ex)
            {
                // A failure while wiring up leaves the view model running, with the message in
                // Err.
                Err = ex.Message;
            }
        }

        #endregion

        #region CommandProperties

        public DelegateCommand<object> ParamSettingCommand { get; set; }

        private void ParamSetting(object o)
        {
            if (Device == null)
            {
                Err = "No connected device";
                return;
            }
            // The dialog works on a Param built from Device by CopyServices, and the Param's
            // BatClassInt and RatedPowerInt pick the dialog's choice lists.
            var para=CopyServices.CopySourceToTaget<Param>(Device) as Param;
            new ParamSettingView
            {
                Owner = o as Window,
                DataContext = new ParamSettingVm(para),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        public DelegateCommand<object> RemoteCommand { get; set; }

        private void RemoteSet(object obj)
        {
            if (Device == null)
            {
                Err = "No connected device";
                return;
            }
            // The parameter string selects one of three fixed frames. Any other value leaves
            // command empty, and nothing is queued.
            var sw = obj.ToString();
            var command = string.Empty;
            switch (sw)
            {
                case "Restore":
                    command = "0A 10 7D 00 00 01 02 00 01 B9 A7";
                    break;
                case "Reset":
                    command = "0A 10 7D 01 00 01 02 00 01 B8 76";
                    break;
                case "Shutdown":
                    command = "0A 10 7D 02 00 01 02 00 01 B8 45";
                    break;
            }
            if (!string.IsNullOrEmpty(command))
            {
                // Remote frames go through the same queue as parameter frames, so they are sent on
                // the next poll, not at once.
                GetCommand(command);
            }
        }

        public DelegateCommand<object> ShowDataCommand { get; set; }

        private void ShowData(object obj)
        {
            // The data window opens only when ModuleServices.IsCurLebriy accepts this assembly's
            // name.
            if (ModuleServices.IsCurLebriy(Assembly.GetExecutingAssembly().GetName().Name))
            {
                var dataView = new DataView
                {
                    Owner = obj as Window
                };
                dataView.ShowDialog();
            }
        }

        private bool CanExecute(object arg)
        {
            // True only while no frame is waiting; the timer empties the queue when it hands the
            // frames to MainWorker.
            return !Commands.Any();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Command availability is re-checked only when this runs: on enqueue, on disconnect, after
        /// a failed poll and after a poll that returned write results.
        /// </summary>
        private void RaiseCommand()
        {
            ParamSettingCommand.RaiseCanExecuteChanged();
            RemoteCommand.RaiseCanExecuteChanged();
        }

        private void GetCommand(string obj)
        {
            Commands.Enqueue(obj);
            RaiseCommand();
        }

        /// <summary>
        /// Calls to this method are compiled only into builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void SetDebugFlg()
        {
            TestVisibility = Visibility.Visible;
        }

        #endregion

        #region Events

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Error display timing: a new message is counted on the next two ticks and cleared on
            // the third, so it stays visible for about six to nine seconds.
            if (_errCount >= 2)
            {
                Err = string.Empty;
            }
            if (!string.IsNullOrEmpty(Err))
            {
                _errCount++;
            }
            if (!ScanWorker.IsBusy && !MainWorker.IsBusy)
            {
                // An empty PortName, at start-up or after a disconnect, means scan instead of
                // poll.
                if (string.IsNullOrEmpty(PortName))
                {
                    ScanWorker.RunWorkerAsync();
                }
                else
                {
                    // Copying and then clearing gives the worker its own list, so frames queued
                    // while it runs wait for the next tick and do not change the list being sent.
                    var msg = new List<string>();
                    foreach (var cmd in Commands)
                    {
                        msg.Add(cmd);
                    }
                    Commands.Clear();
                    MainWorker.RunWorkerAsync(new object[] { PortName, msg });
                }
            }
        }

        #region ScanComPortWork

        private void _scanWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Exceptions are returned as the result so the completion handler can show their
                // message.
                e.Result = Pv2000ProComSer.ScanPort();
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void _scanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Err = e.Error.Message;
                return;
            }
            var exp = e.Result as Exception;
            if (exp != null)
            {
                Err = exp.Message;
                return;
            }
            // A port name is accepted only if the system still lists it. A null or stale result
            // leaves PortName empty, and the next tick scans again.
            if (SerialPort.GetPortNames().Contains(e.Result?.ToString()))
            {
                PortName = e.Result?.ToString();
            }
        }

        #endregion

        #region MainWork

        private void _mainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The argument is the object[] { port, commands } built in _timer_Tick.
                var com = (e.Argument as object[])?[0]?.ToString();
                var commands = (e.Argument as object[])?[1] as List<string>;
                var res = string.Empty;
                if (string.IsNullOrEmpty(com))
                {
                    e.Result = null;
                    return;
                }
                var ser = new Pv2000ProComSer();

                //send commands first
                if (commands != null && commands.Any())
                    foreach (var command in commands)
                    {
                        // Whatever WriteCommand returns is joined in send order, and the 200 ms
                        // pause separates one write from the next.
                        res += Pv2000ProComSer.WriteCommand(com, command);
                        Thread.Sleep(200);
                    }

                // The status read always follows all the writes within the same worker run.
                var o = ser.GetData(com);
                // Result is object[] { reading, write text }, which matches what
                // _mainWorker_RunWorkerCompleted unpacks.
                e.Result = new object[] { o, res };
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void _mainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // After two failed polls in a row, a third failed one builds AniStates from five
                // NonConnected values, drops Device and clears PortName so scanning resumes. A
                // reading clears _failCount.
                if (_failCount >= 2 && (e.Error != null || !((e.Result as object[])?[0] is Pv2000ProM)))
                {
                    AniStates = new DeviceStates(Enumerable.Repeat(States.NonConnected,
                        5).ToArray());
                    Device = null;
                    PortName = string.Empty;
                    _failCount = 0;

                    RaiseCommand();
                    return;
                }
                if (e.Error != null)
                {
                    _failCount++;
                    Err = e.Error.Message;
                    RaiseCommand();
                    return;
                }
                // DoWork returns exceptions as its result, so this check catches failures that
                // e.Error does not.
                var exp = e.Result as Exception;
                if (exp != null)
                {
                    _failCount++;
                    Err = exp.Message;
                    RaiseCommand();
                    return;
                }
                var dev = (e.Result as object[])?[0] as Pv2000ProM;
                var writeRes = (e.Result as object[])?[1]?.ToString();
                // A run with no reading counts as a failure but sets no message.
                if (dev == null)
                {
                    _failCount++;
                    RaiseCommand();
                    return;
                }
                _failCount = 0;
                Device = dev;
                // The reading is also passed to DataAutoSave.Pv2000Pro.
                DataAutoSave.Pv2000Pro = dev;
                AniStates = Pv2000ProParse.AnimationAnalyze(dev);
                WriteResult = writeRes;
                // A reading re-checks the commands only when frames were written, which re-enables
                // them because the tick already emptied the queue.
                if (!string.IsNullOrEmpty(writeRes))
                {
                    RaiseCommand();
                }
            }
            catch (Exception ex)
            {
                Err = ex.Message;
            }
        }

        #endregion

        #endregion

        #region TestZone

        public DelegateCommand<object> TestCommand
        {
            get { return new DelegateCommand<object>(LabTest); }
        }

        private void LabTest(object obj)
        {
            // Each run switches Device between a reading with fault and alarm text and an empty
            // one.
            var p = string.IsNullOrEmpty(Device?.SystemAlarm)
                ? new Pv2000ProM { SystemFault = "123", SystemAlarm = "abc" }
                : new Pv2000ProM();
            Device = p;
        }

        #endregion
    }
}
