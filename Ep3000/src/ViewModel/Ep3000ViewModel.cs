/*
 * Runs the live monitor through one shared instance. A sensing worker scans the serial ports for
 * one that answers a Q1 status query, then records its name and voltage class. Each main run opens
 * that port, reads a full reading through Ep3000Server on a background thread and hands it back to
 * Device. Setting Device redraws the five-element state diagram and passes the reading to
 * DataAutoSave. Errors from every stage are written to Err rather than thrown, and the battery
 * type is written back to the default parameters whenever it changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows;
using PelvoTia;
using Ep3000.Services;
using Ep3000.View;
using Ep3000.Model;
using Infrastructure.Base;
using Infrastructure.Interface;
using Infrastructure.Models;
using Infrastructure.Services;


namespace Ep3000.ViewModel
{
    public class Ep3000ViewModel : UpsViewModelBase
    {
         #region Field
        /// <summary>
        /// 配置参数
        /// </summary>
        private readonly AppParam _param = AppParamsServer.DefaultParam;
        /// <summary>
        /// Voltage class found while sensing: 120 or 230 when detected, 0 otherwise. Every main run
        /// passes it to AnalyzeMode.
        /// </summary>
        private int _voltType = 0;

        #endregion

        #region Properties

       private Ep3000Model _device;
        /// <summary>
        /// Every assignment, null included, reruns AnalysisDeviceData and updates
        /// DataAutoSave.Ep3000. Setting it from a worker callback therefore refreshes the diagram
        /// and hands over the reading in one step.
        /// </summary>
        public Ep3000Model Device
        {
            get { return _device; }
            set
            {
                _device = value;
                RaisePropertyChanged("Device");
                AnalysisDeviceData(value);
                DataAutoSave.Ep3000 = value;
            }
        }

        private string _batType;
        /// <summary>
        /// Each set also writes the value into the default application parameters, which the
        /// constructor reads its starting value from.
        /// </summary>
        public string BatType
        {
            get { return _batType; }
            set
            {
                _batType = value;
                //变化后写入配置文件
                AppParamsServer.DefaultParam.Ep3000DefaultBatType = value;
               RaisePropertyChanged("BatType");
            }
        }

        private Visibility _debugVisible = Visibility.Collapsed;

        public Visibility DebugVisible
        {
            get { return _debugVisible; }
            set { _debugVisible = value;RaisePropertyChanged("DebugVisible"); }
        }

       #region 组合属性

        
        private DeviceStates _ep3000States;

        /// <summary>
        /// Bound by the diagram. AnalysisDeviceData replaces it as a whole instead of editing it in
        /// place.
        /// </summary>
        public DeviceStates Ep3000States
        {
            get { return _ep3000States; }
            set { _ep3000States = value; RaisePropertyChanged("Ep3000States"); }
        }


        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Private because the static Instance is the only copy. It loads the saved battery type
        /// through the BatType setter, which writes the same value straight back.
        /// </summary>
        private Ep3000ViewModel()
        {
           //加载配置
            BatType = _param.Ep3000DefaultBatType;
        }

        public static readonly Ep3000ViewModel Instance=new Ep3000ViewModel();
        #endregion

        #region BackGround Worker Methord



        /// <summary>
        /// BackgroundWorker DoWork Methord of mainWorker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">返回执行结果的类Ep3000MainWorkerResult，严格依此编写</param>
        protected override void MainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument must be the Ep3000MainWorkerParam built by RunMainWork; any other
            // argument fails the run, and the completed handler receives that failure as e.Error.
            var param = e.Argument as Model.Ep3000MainWorkerParam;
            if (param == null) throw new NullReferenceException();
            // The port is disposed when the read ends, so every run needs a new SerialPort object,
            // which RunMainWork supplies.
            using (var sp = param.Port)
            {

                var dta = param.Server.GetDataFromProt(sp) as Ep3000Model;
                // A null reading, for example from an all-zero Q1 reply, leaves Result unset, and
                // the completed handler then sets Device to null.
                if (dta==null) return;
                // Battery type and voltage class come from the parameter object, so they are the
                // values captured when the run was queued.
                dta.AnalyzeMode(param.BatType,param.VoltType);
               e.Result=new Model.Ep3000MainWorkerResult(dta);
            }
        }

        /// <summary>
        /// BackgroundWorker RunWorkerCompleted Methord of mainWorker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">返回执行结果的类Ep3000MainWorkerResult，严格依此编写</param>
        protected override void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // On error both the reading and the port name are cleared; clearing Device also
                // resets the diagram through its setter.
                if (e.Error != null)
                {
                    Err = String.Format("Ep3000 mainWorker error:{0}", e.Error.Message);
                    Device = null;
                    PortName = null;
                    return;
                }
                var result = e.Result as Model.Ep3000MainWorkerResult;
                Device = result?.Model;
            }
            catch (Exception ex)
            {
                Err = "Ep3000 mainWorker's complated error:" + ex.Message;
            }
        }

        /// <summary>
        /// BackgroundWorker DoWork Methord of SenceWorker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">返回执行结果的类SencePortServer中IsPortCorrect方法的返回类型，严格依此编写</param>
        protected override void SenceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each port is probed in turn at 2400 baud with 2-second timeouts. The first port that
            // gives a well-formed Q1 reply wins, and the loop stops.
            var ports = SerialPort.GetPortNames();
            foreach (var p in ports)
            {
                try
                {
                    string batType;
                    int voltType;
                    var isSerialPort = SencePortServer.IsPortCorrect(new SerialPort(p, 2400) { ReadTimeout = 2000, WriteTimeout = 2000, RtsEnable = true }, out batType, out voltType);
                    if (!isSerialPort) continue;
                    // An anonymous object carries the result, so the completed handler has to read
                    // PortName and VoltType by reflection.
                    e.Result = new { PortName = p, VoltType = voltType };
                    break;
                }
                catch (Exception ex)
                {
                    // This runs on the worker thread, so Err is set through the UI dispatcher. A
                    // failing port is reported and the scan moves on, so only the last failure
                    // stays visible.
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            Err = ex.Message;
                        }));
                }
            }
        }

        /// <summary>
        ///  BackgroundWorker RunWorkerCompleted Methord of SenceWorker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">返回执行结果的类SencePortServer中IsPortCorrect方法的返回类型，严格依此编写</param>
        protected override void SenceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var result = e.Result;
                // With no matching port the result is null and PortName becomes null. The voltage
                // class keeps its earlier value when none is reported.
                PortName = result?.GetType().GetProperty("PortName")?.GetValue(result, null).ToString();
                var volttype = result?.GetType().GetProperty("VoltType")?.GetValue(result, null);
                if (volttype != null) _voltType = (int)volttype;
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep3000ViewModel-SenceWorker:{0}", ex.Message);
            }
        }

        #endregion

        #region Protected Methord

        protected override void RunMainWork()
        {
            try
            {
                // A fresh port object is built for each run because the main worker disposes the
                // one it is given. ASCII encoding is used for the text replies that Ep3000Server
                // reads with ReadExisting.
                SerialPort port = new SerialPort(PortName, 2400) { ReadTimeout = 2000, WriteTimeout = 2000, RtsEnable = true, Encoding = Encoding.ASCII};
                // RunWorkerAsync throws if the worker is still busy; the exception lands in Err
                // instead of starting a second read.
                MainWorker.RunWorkerAsync(new Model.Ep3000MainWorkerParam(port, BatType, _voltType));
                // Switched to Working only after the run is queued, so a failed start leaves the
                // state unchanged.
                if (AppStates != AppWorkStates.Working) AppStates = AppWorkStates.Working;
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep3000ViewModel-RunMainWork:{0}", ex.Message);
            }
        }

        

        protected override void ShowReadinView()
        {
            try
            {
                MessageBox.Show("ShowReadinView");
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep3000ViewModel-ShowReadinView:{0}", ex.Message);
            }
         
        }

        protected override void ShowDataView()
        {
            try
            {
                var dataWin = new Ep3000DataView();
                // ShowDialog blocks until the history window closes; the window loads its own
                // data.
                dataWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep3000ViewModel-ShowDataView:{0}", ex.Message);
            }

        }

        protected override void ShowDocument()
        {
            try
            {
                // The path is built from the current working directory. If the manual is not found
                // there, Process.Start throws and the message lands in Err.
                Process.Start(Path.Combine(Environment.CurrentDirectory, "Resources/PowerMonitor User Manual (EP3000_PV3000).pdf"));
            }
            catch (Exception ex)
            {
                Err = String.Format("Ep3000ViewModel-ShowDocument:{0}", ex.Message);
            }

        }

        #endregion

        #region Private Methord
        /// <summary>
        /// Builds the diagram from a reading: five element states, the battery state of charge and
        /// up to four flow labels. Example: in Standby with an output current of 120, the current
        /// check sets element 2 to Safe and the over-110 test then raises it to Danger. Element 1
        /// becomes Normal, and the SBtoT and ELtoR labels are added. The result is Normal, Normal,
        /// Danger, Safe, Safe.
        /// </summary>
        private void AnalysisDeviceData(Ep3000Model ep)
        {
            try
            {
                // Slots that a mode does not set stay null.
                var descOnList = new string[4];

                var states = new[] {States.Normal, States.Safe, States.Safe, States.Safe, States.Normal};
                if (ep == null)
                {
                    // With no reading every element is Normal, the charge is 0 and no labels are
                    // set.
                    states = new[] {States.Normal, States.Normal, States.Normal, States.Normal, States.Normal};
                    Ep3000States = new DeviceStates(states, 0, descOnList);
                }
                else
                {
                    states[4] = States.Safe;
                     double outv;
                    // If the current does not parse, outv is 0, so neither this check nor the
                    // Standby threshold below fires.
                    if (double.TryParse(ep.OutputCurrent, out outv) && outv>=2)
                    {
                        states[2] = States.Safe;
                    }
                    // A mode not listed here keeps the starting states and gets no labels.
                    switch (ep.WorkingMode)
                    {
                        case WorkingMode.Standby:
                        {
                            states[1] = States.Normal;
                            descOnList[3] = "SBtoT";
                           descOnList[2] = "ELtoR";
                           if (outv > 110)
                           {
                                states[2] = States.Danger;
                            }

                                break;
                        }
                        case WorkingMode.Normal:
                        {
                            if (ep.ChargeCurrent>0)
                            {
                                descOnList[1] = "NTtoB";
                                descOnList[3] = "STtoB";
                            }
                            
                            descOnList[1] = "NTtoB";
                            descOnList[2] = "ELtoR";
                            break;
                        }
                        case WorkingMode.OnBatt:
                        {
                            descOnList[3] = "SBtoT";
                            descOnList[2] = "ELtoR";
                                break;
                        }
                        case WorkingMode.OffBatt:
                        {
                            states[1] = States.Danger;
                            descOnList[3] = "SBtoT";
                            descOnList[2] = "ELtoR";
                                break;
                        }
                        // Bypass returns elements 1 and 2 to Normal, which undoes the current
                        // check above.
                        case WorkingMode.Bypass:
                        {
                                states[1] = States.Normal;
                                states[2] = States.Normal;
                                states[4] = States.Safe;
                                break;
                            }
                        // Fault marks elements 1 to 3 Normal and element 4 Danger, and sets no
                        // labels.
                        case WorkingMode.Fault:
                        {
                                states[1] = States.Normal;
                                states[2] = States.Normal;
                                states[3] = States.Normal;
                                states[4] = States.Danger;
                                break;
                            }
                    }

                    // BattSoc goes into the diagram as the battery level.
                    Ep3000States = new DeviceStates(states, ep.BattSoc, descOnList);
                }


            }
            catch (Exception ex)
            {
                Err = String.Format("AnalysisDeviceData:-{0}", ex.Message);

            }

        }


        #endregion

        #region Debug
        /// <summary>
        /// Compiled in only under DEBUG. It shows the debug controls and sets a reading whose
        /// Abnormity is the text 123, which also sends that reading through the diagram and
        /// DataAutoSave.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugHandel()
        {
            DebugVisible = Visibility.Visible;
            Device=new Ep3000Model
            {
                Abnormity = "123"
            };
        }
        #endregion
    }
}
