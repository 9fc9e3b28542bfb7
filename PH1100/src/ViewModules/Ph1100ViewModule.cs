/*
 * Polls a serial device on a three-second DispatcherTimer and exposes the results through
 * change-notifying properties for binding. On each tick, if neither background worker is busy, the
 * timer starts a port scan when no port is known. Otherwise it starts a read that also carries at
 * most one queued command. Commands reach the shared queue from an event-aggregator subscription
 * and from the accumulated-data command, and global composite commands open setting dialogs seeded
 * with the latest Rs485 snapshot. Repeated read failures clear PortName so the next tick rescans,
 * and error text is cleared after several ticks.
 */
using Infrastructure.Services;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using PH1100.Models;
using PH1100.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PelvoTia;
using Infrastructure.Event;
using Model;

namespace PH1100.ViewModules
{
    public class Ph1100ViewModule : NotificationObject
    {
        /// <summary>
        /// Pending command strings, drained first-in first-out at one per read cycle, so a burst of
        /// commands goes out over several ticks.
        /// </summary>
        readonly Queue<string> _commands = new Queue<string>();

        private IEventAggregator eventAggregator;

        /// <summary>
        /// Counts ticks while Err is non-empty. It is not reset when a new message replaces the old
        /// one, so a fresh error can be cleared sooner than a full cycle.
        /// </summary>
        private int _errCounter;

        /// <summary>
        /// Counts failed read completions. Device-reported errors (ReturnTypes.Error) do not add to
        /// it.
        /// </summary>
        private int _failCount;

        private Rs485Model _rs485;

        private string _portName;

        private string _writeResult;

        private string _err;

        private DeviceStates _aniStates;

        // Wpf standard timer is for wpf code to use
        internal readonly DispatcherTimer _mainTimer;

        public Ph1100ViewModule()
        {
            // The constructor does not start the timer. Tick runs on the dispatcher thread, so the
            // bound properties can be set there directly.
            _mainTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _mainTimer.Tick += _mainTimer_Tick;
            IniProperty();
        }

        [Conditional("DEBUG")]
        private void DebugIni()
        {
            
        }

        private void IniProperty()
        {
            // Handlers are attached here, before any tick can start a worker.
            _worker.DoWork += _worker_DoWork;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _scan.DoWork += _scan_DoWork;
            _scan.RunWorkerCompleted += _scan_RunWorkerCompleted;

            // Resolved from the global service locator, which must be configured before this view
            // model is created.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<PH1100CommandSend>().Subscribe(GetCommand);


            // Each command getter builds a new DelegateCommand, so the instances registered into
            // the shared composite commands are the ones created on these lines.
            Ph1100GlobalCommands.ShowChargerSetViewCommand.RegisterCommand(ChargerSetCommand);
            Ph1100GlobalCommands.ShowInverterSetViewCommand1.RegisterCommand(ShowInverterSetViewCommand);
            Ph1100GlobalCommands.ShowInverterSetViewCommand2.RegisterCommand(ShowInverterSetViewCommand2);
            Ph1100GlobalCommands.RemoveTheAccumulatedDataCommand.RegisterCommand(RemoveTheAccumulatedDataCommand);
        }

        private void GetCommand(string obj)
        {
            _commands.Enqueue(obj);
        }

        private void _mainTimer_Tick(object sender, EventArgs e)
        {
            // The reset check comes before the increment. With Err set before tick one, ticks one
            // to five raise the counter to 5 and tick six clears it, about 18 seconds later.
            if (_errCounter >= 5)
            {
                _errCounter = 0;
                Err = string.Empty;
            }
            if (!string.IsNullOrEmpty(Err))
            {
                _errCounter++;
            }
            // Only one worker runs at a time, so a scan and a read never overlap. A tick that
            // finds one busy does nothing and dequeues no command.
            if (!_scan.IsBusy&&!_worker.IsBusy)
            {
                // An empty port means discovery is needed. Returning here avoids starting a read
                // with no port.
                if (string.IsNullOrEmpty(PortName))
                {
                    _scan.RunWorkerAsync();
                    return;
                }
                // An empty cmd makes this a read-only cycle, because the worker skips the write.
                var cmd = string.Empty;
                if (_commands.Any())
                {
                    cmd = _commands.Dequeue();
                }
                // The port name is captured now and passed as the argument, so the background
                // thread never reads the bound property.
                _worker.RunWorkerAsync(new object[] { PortName, cmd });
            }

        }

        private readonly BackgroundWorker _scan = new BackgroundWorker();

        /// <summary>
        /// Runs on a pool thread with its own ComService instance.
        /// </summary>
        private void _scan_DoWork(object sender, DoWorkEventArgs e)
        {
            var s = new ComService();
            e.Result = s.ScanPort();
        }

        /// <summary>
        /// Setting PortName here makes the next tick start reads. After an error, a null result or
        /// an unknown type, PortName stays empty, so the next tick scans again.
        /// </summary>
        private void _scan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Err = e.Error.Message;
                return;
            }
            var o = e.Result as ComReturns;
            if (o == null)
            {
                return;
            }
            switch (o.ReturnType)
            {
                case ReturnTypes.Error:
                    Err = o.Result.ToString();
                    return;
                case ReturnTypes.PortName:
                    PortName = o.Result.ToString();
                    break;
                default:
                    Err = "ComReturns's ReturnTypes is undefined in scan-worker.";
                    break;
            }
        }

        // One instance for a machine
        internal readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// The argument is [portName, command]. The device is read first and then written only if a
        /// command is present, and the result is [ComReturns, write response]. With an empty name
        /// the Result stays null, which the completion handler counts as a failure.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as object[];
            if (args == null)
            {
                return;
            }
            var name = args[0]?.ToString();
            var cmd = args[1]?.ToString();
            if (!string.IsNullOrEmpty(name))
            {
                var s = new ComService();
                var result = s.GetRs485(name);
                var writeResult = string.Empty;
                if (!string.IsNullOrEmpty(cmd))
                {
                    writeResult = s.WriteCommand(name, cmd);
                }
                e.Result = new object[] { result, writeResult };
            }
        }

        /// <summary>
        /// The failure count is checked before this completion's own result is looked at. After
        /// failures on completions one to three, completion four discards its data, resets the
        /// count and clears PortName, so the next tick scans.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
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
                var o = e.Result as object[];//rs485data and what command will be write
                if (o == null)
                {
                    _failCount++;
                    return;
                }
                var result = o[0] as ComReturns;
                var wr = o[1].ToString();
                if (result == null)
                {
                    _failCount++;
                    return;
                }
                switch (result.ReturnType)
                {
                    // The error text is shown, but a pending write response is not, because of the
                    // early return.
                    case ReturnTypes.Error:
                        Err = result.Result.ToString();
                        return;
                    case ReturnTypes.Rs485:
                        // The new snapshot is stored, then the device states are derived from it
                        // with a fresh ComService.
                        var r = result.Result as Rs485Model;
                        if (r == null)
                        {
                            _failCount++;
                            return;
                        }
                        Rs485 = r;
                        var s = new ComService();
                        AniStates = s.AnalyseData(r);
                        break;
                    default:
                        Err = "ComReturns's ReturnTypes is undefined in main-worker.";
                        break;
                }

                // WriteResult only changes when a command was written, so the last write response
                // stays visible across read-only cycles.
                if (!string.IsNullOrEmpty(wr))//有数据被write
                {
                    WriteResult = wr;
                }
            }
            catch (Exception ex)
            {
                Err = ex.Message;
            }

        }

        #region PublicProperty
        public Rs485Model Rs485
        {
            get { return _rs485; }
            set
            {
                _rs485 = value;
                RaisePropertyChanged("Rs485");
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
        public DelegateCommand<object> ViewLoadCommand
        {
            // Every get returns a new command instance.
            get { return new DelegateCommand<object>(ViewLoad); }
        }

        private void ViewLoad(object obj)
        {

        }

        private DelegateCommand<Window> ChargerSetCommand
        {
            get { return new DelegateCommand<Window>(ChargerSet); }
        }

        private void ChargerSet(Window w)
        {
            // The dialog receives the Rs485 reference current at opening. Later reads assign a new
            // object to the property rather than changing the one already handed over.
            var chg = new Views.ChargerSetting { DataContext = new ChargerSettingVM(Rs485), Owner = w };
            chg.ShowDialog();
        }

        private DelegateCommand<Window> ShowInverterSetViewCommand
        {
            get { return new DelegateCommand<Window>(ShowInverterSetView); }
        }

        private void ShowInverterSetView(Window w)
        {
            // Same pattern as the charger dialog: the current snapshot seeds the view model and
            // the passed Window becomes the owner.
            var i = new Views.InverterSetting1 { DataContext = new InverterSetting1VM(Rs485), Owner = w };
            i.ShowDialog();
        }

        private DelegateCommand<Window> ShowInverterSetViewCommand2
        {
            get { return new DelegateCommand<Window>(ShowInverterSetView2); }
        }

        private void ShowInverterSetView2(Window w)
        {
            // Same pattern again, with the second inverter settings view.
            var i = new Views.InverterSetting2 { DataContext = new InverterSetting2VM(Rs485), Owner = w };
            i.ShowDialog();
        }

        private DelegateCommand<object> RemoveTheAccumulatedDataCommand
        {
            get { return new DelegateCommand<object>(RemoveTheAccumulatedData); }
        }

        /// <summary>
        /// Selectors "1", "2" and "3" each queue one fixed frame string, and any other value queues
        /// nothing. The frame goes out with a later read cycle, after any commands already waiting.
        /// </summary>
        private void RemoveTheAccumulatedData(object obj)
        {
            var remove = obj.ToString();
            switch (remove)
            {
                case "1":
                    _commands.Enqueue("04 10 27 80 00 01 02 00 01 10 02");
                    break;
                case "2":
                    _commands.Enqueue("04 10 4E F5 00 01 02 00 01 E2 61");
                    break;
                case "3":
                    _commands.Enqueue("04 10 4E F6 00 01 02 00 01 E2 52");
                    break;
            }

        }
        #endregion
    }
}
