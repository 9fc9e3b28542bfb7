/*
 * Drives the parameter dialog. The constructor fills the choice lists from the battery class and
 * rated power of the given Param, and Confirm turns the edited values into two register-write
 * frames. Each value becomes a four-digit hex word, with voltages first scaled by ten, and the
 * words follow a fixed header that holds the device id from Pv2000ProParse. GenerateCRC completes
 * each frame. Both frames are published on the Pv2000ProCommandSend event, where
 * Pv2000ProVm.GetCommand queues them for its next poll. The dialog closes only when every step
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PelvoTia;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Pv2000Pro.Mod;
using Pv2000Pro.Services;

namespace Pv2000Pro.ViewModules
{
    public class ParamSettingVm : NotificationObject
    {
        #region CommandPro

        public DelegateCommand<Window> ConfirmCommand { get { return new DelegateCommand<Window>(Confirm); } }

        /// <summary>
        /// Both frames are fully built before either is published. If a value fails to parse or
        /// format, nothing is sent, the message goes to Err and the window stays open for another
        /// try.
        /// </summary>
        private void Confirm(Window obj)
        {
            try
            {
                // Values held as plain numbers are formatted directly as four hex digits, for
                // example 1 gives 0001 and 12 gives 000C.
                string gridFrequencyStr = DeviceParam.GridFrequencyType.ToString("X4");
                var gridVoltageResult = DeviceParam.GridVoltageType.GetNum(1).Item2.ToString("X4");
                // Voltages are sent in tenths: a parsed 10.5 is multiplied by 10, truncated to 105
                // and written as 0069.
                string shutdownVoltageStr =
                    ((int)(DeviceParam.ShutdownVoltage.GetNumFromString() * 10)).ToString("X4");
                string absorptionChargeVoltageStr =
                    ((int)(DeviceParam.AbsorptionChargeVoltage.GetNumFromString() * 10)).ToString("X4");
                string floatChargeVoltageStr =
                    ((int)(DeviceParam.FloatChargeVoltage.GetNumFromString() * 10)).ToString("X4");
                // Currents are sent as whole units with no scaling, so a parsed 20 becomes 0014.
                string bulkCurrentStr = ((int) DeviceParam.BulkCurrent.GetNumFromString()).ToString("X4");
                string buzzerStr = DeviceParam.Buzzer.ToString("X4");
                string enableBacklightStr = DeviceParam.EnableBacklight.ToString("X4");
                string gridChargeCurrentStr = ((int) DeviceParam.GridChargeCurrent.GetNumFromString()).ToString("X4");
                string outPriorityStr = DeviceParam.OutPriority.ToString("X4");
                string chgPriorityStr = DeviceParam.ChgPriority.ToString("X4");
                // The two switch-over points use the same tenths scaling, so 24.0 on a 24 V bank
                // becomes 240, written as 00F0.
                string point2InvStr = ((int) (DeviceParam.Point2Inv.GetNumFromString()*10)).ToString("X4");
                string point2GridStr = ((int) (DeviceParam.Point2Grid.GetNumFromString()*10)).ToString("X4");
                string gridPowerOnStr = DeviceParam.GridPowerOn.ToString("X4");

                // The first frame carries grid frequency, grid voltage, shutdown, absorption and
                // float voltages, bulk current and buzzer, then four literal FF bytes, then the
                // backlight flag. The order of the placeholders is the order of the words sent.
                var command1 =
                    StringOperater.Insstance.GenerateCRC(
                        $"{Pv2000ProParse.DeviceId:X2} 10 79 18 00 0A 14 {gridFrequencyStr} {gridVoltageResult} {shutdownVoltageStr} {absorptionChargeVoltageStr} {floatChargeVoltageStr} {bulkCurrentStr} {buzzerStr} FF FF FF FF {enableBacklightStr}");
                // The second frame carries grid charge current, output and charge priorities, the
                // two switch-over points and the grid power-on flag.
                var command2 =
                    StringOperater.Insstance.GenerateCRC(
                        $"{Pv2000ProParse.DeviceId:X2} 10 79 23 00 06 0C {gridChargeCurrentStr} {outPriorityStr} {chgPriorityStr} {point2InvStr} {point2GridStr} {gridPowerOnStr}");
                var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                // Publishing in this order queues command1 ahead of command2, and Pv2000ProVm
                // sends its queue in that order.
                eventAggregator.GetEvent<Infrastructure.Event.Pv2000ProCommandSend>().Publish(command1);
                eventAggregator.GetEvent<Infrastructure.Event.Pv2000ProCommandSend>().Publish(command2);
                // obj is the dialog window passed as the command parameter, so closing it ends the
                // ShowDialog call in Pv2000ProVm.ParamSetting.
                obj.Close();
            }
            catch (Exception ex)
            {
                Err = ex.Message;
            }
        }

        public DelegateCommand<Window> CancelCommand { get { return new DelegateCommand<Window>(Cancel); } }

        /// <summary>
        /// Closes the dialog without publishing anything, so no frame is queued.
        /// </summary>
        private static void Cancel(Window obj)
        {
            obj.Close();
        }

        #endregion

        #region Properties

        private Param _deviceParam;

        public Param DeviceParam
        {
            get { return _deviceParam; }
            set
            {
                _deviceParam = value;
                RaisePropertyChanged("DeviceParam");
            }
        }

        private string _err;

        public string Err
        {
            get { return _err; }
            set
            {
                _err = value;
                RaisePropertyChanged("Err");
            }
        }

        private List<string> _shutdownVoltageItems;

        public List<string> ShutdownVoltageItems
        {
            get { return _shutdownVoltageItems; }
            set
            {
                _shutdownVoltageItems = value;
                RaisePropertyChanged("ShutdownVoltageItems");
            }
        }

        private List<string> _absorptionChargeColtageItems;

        public List<string> AbsorptionChargeColtageItems
        {
            get { return _absorptionChargeColtageItems; }
            set
            {
                _absorptionChargeColtageItems = value;
                RaisePropertyChanged("AbsorptionChargeColtageItems");
            }
        }

        private List<string> _floatChargeVoltageItems;

        public List<string> FloatChargeVoltageItems
        {
            get { return _floatChargeVoltageItems; }
            set
            {
                _floatChargeVoltageItems = value;
                RaisePropertyChanged("FloatChargeVoltageItems");
            }
        }

        private List<string> _point2InvItems;

        public List<string> Point2InvItems
        {
            get { return _point2InvItems; }
            set
            {
                _point2InvItems = value;
                RaisePropertyChanged("Point2InvItems");
            }
        }

        private List<string> _point2GridItems;

        public List<string> Point2GridItems
        {
            get { return _point2GridItems; }
            set
            {
                _point2GridItems = value;
                RaisePropertyChanged("Point2GridItems");
            }
        }

        private List<string> _bulkCurrentItemsList;

        public List<string> BulkCurrentItems
        {
            get { return _bulkCurrentItemsList; }
            set
            {
                _bulkCurrentItemsList = value;
                RaisePropertyChanged("BulkCurrentItems");
            }
        }

        private List<string> _gridChargeCurrentItemsList;

        public List<string> GridChargeCurrentItems
        {
            get { return _gridChargeCurrentItemsList; }
            set
            {
                _gridChargeCurrentItemsList = value;
                RaisePropertyChanged("GridChargeCurrentItems");
            }
        }

        #endregion

        /// <summary>
        /// The battery class sets a multiplier k that applies to every voltage list: 12 keeps the
        /// base values and 24 doubles them. Any other class leaves k at 1 and leaves
        /// BulkCurrentItems and GridChargeCurrentItems null.
        /// </summary>
        public ParamSettingVm(Param para)
        {
            DeviceParam = para;
            var shutdownVoltageItemList = new List<string>();
            var absorptionChargeColtageItemList = new List<string>();
            var floatChargeVoltageItemList = new List<string>();
            var point2InvList = new List<string>();
            var point2GridList = new List<string>();
            int k = 1;
            switch (para.BatClassInt)
            {
                case 12:
                    k = 1;
                    // On a 12 V bank, only bulk-current entries whose parsed number is at least 10
                    // are offered.
                    BulkCurrentItems =
                        Pv2000ProParse.BulkCurrent.Where(b => b.GetNumFromString() >= 10)
                            .ToList();
                    var gridChargeCurrentItemList = new List<string>();
                    // The grid charge choices depend on rated power. A rating other than 700 or
                    // 900 leaves the list empty.
                    switch (para.RatedPowerInt)
                    {
                        case 700:
                            gridChargeCurrentItemList = new List<string> { "10A", "15A", "20A" };
                            break;
                        case 900:
                            gridChargeCurrentItemList = new List<string> { "5A", "10A", "15A", "20A", "25A" };
                            break;
                    }
                    GridChargeCurrentItems = gridChargeCurrentItemList;
                    break;
                case 24:
                    k = 2;
                    GridChargeCurrentItems = new List<string> { "5A", "10A", "15A" };
                    BulkCurrentItems = Pv2000ProParse.BulkCurrent.ToList();

                    break;
            }
            // Twenty-one steps of 0.1: with k = 1 the list runs from 10.0 V to 12.0 V, and with k
            // = 2 from 20.0 V to 24.0 V. F1 rounds away the small floating-point error in i * 0.1.
            for (var i = 0; i <= 20; i++)//10.0~12.0 0.1
            {
                shutdownVoltageItemList.Add(((10 + i * 0.1) * k).ToString("F1") + " V");
            }
            // Eight entries, 13.8 V to 14.5 V times k.
            for (var i = 0; i <= 7; i++)//13.8 ~ 14.5 0.1
            {
                absorptionChargeColtageItemList.Add(((13.8 + i * 0.1) * k).ToString("F1") + " V");
            }
            // Three entries, 13.5 V to 13.7 V times k.
            for (var i = 0; i <= 2; i++)//13.5 ~ 13.7 0.1
            {
                floatChargeVoltageItemList.Add(((13.5 + i * 0.1) * k).ToString("F1") + " V");
            }
            // Twenty-one entries, 12.0 V to 14.0 V times k, for example 24.0 V to 28.0 V on a 24 V
            // bank.
            for (var i = 0; i < 21; i++)
            {
                point2InvList.Add(((12 + i * 0.1) * k).ToString("F1") + " V");
            }
            // Sixteen entries, 11.0 V to 12.5 V times k.
            for (var i = 0; i < 16; i++)
            {
                point2GridList.Add(((11 + i * 0.1) * k).ToString("F1") + " V");
            }

            // The lists are built locally and assigned once, so each raises a single change
            // notification.
            ShutdownVoltageItems = shutdownVoltageItemList;
            AbsorptionChargeColtageItems = absorptionChargeColtageItemList;
            FloatChargeVoltageItems = floatChargeVoltageItemList;
            Point2InvItems = point2InvList;
            Point2GridItems = point2GridList;

        }
    }
}
