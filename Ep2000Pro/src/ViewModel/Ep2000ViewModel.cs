/*
 * Runs the live monitor through one shared instance. A sensing worker looks for the port on which
 * a whole reading succeeds. Each main run sends the read-in frame waiting in CommandStorage, if
 * any, then reads the device through Ep2000Server on a background thread and hands the reading
 * to Device, which redraws the diagram and passes it to DataAutoSave. Errors go to Err.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using PelvoTia;
using Ep2000Pro.Model;
using Ep2000Pro.Services;
using Ep2000Pro.View;
using Infrastructure.Base;
using Infrastructure.Models;
using Infrastructure.Services;

namespace Ep2000Pro.ViewModel
{
    public class Ep2000ViewModel : UpsViewModelBase
    {
        #region Properties

        private Ep2000Model _device;
        /// <summary>
        /// Every assignment, null included, redraws the diagram and updates DataAutoSave.Ep2000Pro,
        /// which the read-in dialog starts from.
        /// </summary>
        public Ep2000Model Device
        {
            get { return _device; }
            set
            {
                _device = value;
                RaisePropertyChanged("Device");
                AnalysisDeviceData(value);
                DataAutoSave.Ep2000Pro = value;
            }
        }

        private DeviceStates _ep2000States;

        /// <summary>
        /// Bound by the diagram.
        /// </summary>
        public DeviceStates Ep2000States
        {
            get { return _ep2000States; }
            set { _ep2000States = value; RaisePropertyChanged("Ep2000States"); }
        }

        #endregion

        #region Constructor
        private Ep2000ViewModel()
        {
        }

        public static readonly Ep2000ViewModel Instance = new Ep2000ViewModel();
        #endregion

        #region BackGround Worker Methord

        protected override void MainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var param = e.Argument as Ep2000MainWorkerParam;
            if (param == null) throw new NullReferenceException();
            using (var sp = param.Port)
            {
                if (!string.IsNullOrEmpty(param.Command))
                    param.Server.ReadinCommand(param.Command, sp);
                e.Result = param.Server.GetDataFromProt(sp);
            }
        }

        protected override void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // On error the port is dropped, so the next tick senses again.
                if (e.Error != null)
                {
                    Err = String.Format("Ep2000 mainWorker error:{0}", e.Error.Message);
                    Device = null;
                    PortName = null;
                    return;
                }
                Device = e.Result as Ep2000Model;
            }
            catch (Exception ex)
            {
                Err = "Ep2000 mainWorker's complated error:" + ex.Message;
            }
        }

        protected override void SenceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (var p in SerialPort.GetPortNames())
            {
                try
                {
                    // GetDataFromProt throws unless the device answers; the first port that
                    // answers wins.
                    using (var sp = NewPort(p))
                    {
                        Ep2000Server.Instance.GetDataFromProt(sp);
                    }
                    e.Result = p;
                    break;
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { Err = ex.Message; }));
                }
            }
        }

        protected override void SenceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // No answering port leaves PortName null, so the next tick senses again.
                PortName = e.Result as string;
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep2000ViewModel-SenceWorker:{0}", ex.Message);
            }
        }

        #endregion

        #region Protected Methord

        protected override void RunMainWork()
        {
            try
            {
                MainWorker.RunWorkerAsync(new Ep2000MainWorkerParam(NewPort(PortName), CommandStorage.Ep2000Pro));
                // The frame goes with this run only.
                CommandStorage.Ep2000Pro = null;
                if (AppStates != AppWorkStates.Working) AppStates = AppWorkStates.Working;
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep2000ViewModel-RunMainWork:{0}", ex.Message);
            }
        }

        protected override void ShowReadinView()
        {
            try
            {
                new Ep2000ReadinView().ShowDialog();
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep2000ViewModel-ShowReadinView:{0}", ex.Message);
            }
        }

        protected override void ShowDataView()
        {
            try
            {
                new Ep2000DataView().ShowDialog();
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep2000ViewModel-ShowDataView:{0}", ex.Message);
            }
        }

        protected override void ShowDocument()
        {
            MessageBox.Show("Ep2000Pro Document");
        }

        #endregion

        #region Private Methord

        private static SerialPort NewPort(string portName)
        {
            return new SerialPort(portName, 9600) { ReadTimeout = 1000, WriteTimeout = 1000, RtsEnable = true };
        }

        /// <summary>
        /// Builds the diagram from a reading: the grid on the AC side, no PV, the load, the
        /// battery with its charge, and the flows of the working mode.
        /// </summary>
        private void AnalysisDeviceData(Ep2000Model ep)
        {
            try
            {
                var descOnList = new string[4];
                if (ep == null)
                {
                    Ep2000States = new DeviceStates(new[] { States.Normal, States.Normal, States.Normal, States.Normal, States.Normal }, 0, descOnList);
                    return;
                }
                double gridVoltage, load;
                double.TryParse(ep.GridVoltage, NumberStyles.Float, CultureInfo.InvariantCulture, out gridVoltage);
                double.TryParse(ep.LoadPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out load);
                var states = new[] { gridVoltage > 0 ? States.Safe : States.Normal, States.Normal, load > 100 ? States.Danger : load > 0 ? States.Safe : States.Normal, States.Safe, States.Safe };
                if (load > 0) descOnList[2] = "ELtoR";
                switch (ep.WorkingMode)
                {
                    case WorkingMode.Normal:
                        descOnList[0] = "WLtoR";
                        if (ep.ChargeCurrent > 0) descOnList[3] = "STtoB";
                        break;
                    case WorkingMode.OnBatt:
                        descOnList[3] = "SBtoT";
                        break;
                    case WorkingMode.Fault:
                        states[4] = States.Danger;
                        break;
                }
                Ep2000States = new DeviceStates(states, ep.BattSoc, descOnList);
            }
            catch (Exception ex)
            {
                Err = String.Format("AnalysisDeviceData:-{0}", ex.Message);
            }
        }

        #endregion
    }
}
