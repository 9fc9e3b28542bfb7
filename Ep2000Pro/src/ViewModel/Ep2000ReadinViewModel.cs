/*
 * Backs a settings dialog for an Ep2000Pro device. On construction it reads the saved device
 * model, fills the option lists from the shared range table according to battery class, rated
 * power and software version, and copies the device's current values into bindable properties. The
 * read-in command encodes the selected values as four-hex-digit fields after a fixed header,
 * passes them through GenerateCRC and stores the result in CommandStorage.Ep2000Pro, and it stores
 * a readable echo of the same values in CommandStorage.Ep2000ReadinData. The reset command stores
 * a fixed frame instead, and both commands close the window passed to them as their parameter.
 */
using Ep2000Pro.Services;
using Infrastructure.Models;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Ep2000Pro.ViewModel
{
    /// <summary>
    /// View model whose state is set once in the constructor and only turned into commands when
    /// ReadinCommand runs, so edits made in the dialog reach CommandStorage only through Readin.
    /// </summary>
    public class Ep2000ReadinViewModel : NotificationObject
    {
        /// <summary>
        /// Selected values are held as display strings, such as "50Hz" or "20A", and are converted
        /// to hex fields only in SaveReadinData.
        /// </summary>
        private string _gridFrequencyType;
        private string _gridVoltageType;
        private string _shutdownVoltage;
        private string _constantChargeVoltage;
        private string _floatChargeVoltage;
        private string _bulkChargeCurrent;
        private string _buzzerSilence;
        private string _enableGridCharge;
        private string _enablekeysound;
        private string _enableBacklight;

        /// <summary>
        /// Option lists for the combo boxes, in this order: grid frequency, grid voltage, shutdown
        /// voltage, absorption voltage, float voltage, bulk current and buzzer mode; CombBox3 to
        /// CombBox5 stay null when the battery class Id is neither 0 nor 1.
        /// </summary>
        private ObservableCollection<string> _combBox1;
        private ObservableCollection<string> _combBox2;
        private ObservableCollection<string> _combBox3;
        private ObservableCollection<string> _combBox4;
        private ObservableCollection<string> _combBox5;
        private ObservableCollection<string> _combBox6;
        private ObservableCollection<string> _combBox7;
        /// <summary>
        /// CanSetting is true unless the device's DelayType is "Standard", and the two visibilities
        /// are derived from it so that exactly one of them is Visible.
        /// </summary>
        private bool _canSetting;
        private Visibility _canShow;
        private Visibility _tbShow;

        /// <summary>
        /// Shared instance whose GenerateCRC turns the assembled hex string into the stored
        /// command.
        /// </summary>
        private readonly StringOperater _stringOperter = StringOperater.Insstance;

        public Ep2000ReadinViewModel()
        {
            // Runs at construction time, so the dialog shows whatever DataAutoSave.Ep2000Pro held
            // when it was opened; a null device or an empty BatClass leaves every property unset.
            IniFields(DataAutoSave.Ep2000Pro);
        }

        /// <summary>
        /// The expression body builds a new DelegateCommand on every read of the property, and the
        /// command parameter must be the dialog window because it is closed after saving.
        /// </summary>
        public DelegateCommand<Window> ReadinCommand => new DelegateCommand<Window>(Readin);

        public DelegateCommand<Window> ResetCommand => new DelegateCommand<Window>(Reset);

        private void Readin(Window window)
        {
            // SaveReadinData returns without touching CommandStorage when there is no device or
            // BatClass, but the window is still closed.
            SaveReadinData();
            window.Close();
        }

        private void Reset(Window w)
        {
            // Stores a fixed, precomputed frame that is not built from any of the dialog's
            // selections.
            CommandStorage.Ep2000Pro = "0A 10 7D 00 00 01 02 00 01 B9 A7";
            w.Close();
        }

        /// <summary>
        /// 数据初始化
        /// </summary>
        /// <param name="device"></param>
        private void IniFields(Ep2000Model device)
        {
            // Firmware 23800 gets its own 12 V bulk-current limits; every other version uses the
            // values in the else branch.
            int version = 23800;
            if (string.IsNullOrEmpty(device?.BatClass))
                return;

            // The BatClass entry's Id selects the branch: 0 uses the 12 V lists and 1 uses the 24
            // V lists. If no entry matches, no option lists are filled, but the device values are
            // still copied below.
            var item = Ep2000Server.Rangelist.FirstOrDefault(a => a.Kind == "Ep2000Pro" && a.Name == "BatClass" && a.Value == device.BatClass);
            if (item != null)
            {
                int batClassId = item.Id;

                // A RatedPower that is missing or not numeric becomes 0, which matches no switch
                // case, so CombBox6 is left empty.
                int.TryParse(device.RatedPower, out int ratedPower);
                var ralist = Ep2000Server.Rangelist;
                // SoftwareVersion must be a decimal integer string, because int.Parse throws on
                // null or non-numeric text.
                int softwareVersion = int.Parse(device.SoftwareVersion);

                CombBox1 =
                    new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "GridFrequencyType").Select(s => s.Value));
                CombBox2 =
                    new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "GridVoltageType").Select(s => s.Value));

                // CombBox6 is created empty here because GetValue adds to it rather than replacing
                // it.
                CombBox6 = new ObservableCollection<string>();
                CombBox7 =
                    new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "BuzzerSilence").Select(s => s.Value));
                // The full list of bulk-current options; the rated-power switches below copy only
                // a window of it into CombBox6.
                List<string> bulkCurrent = ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "BulkChargeCurrent").Select(s => s.Value).ToList();

                if (softwareVersion == version)
                {
                    if (batClassId == 0)
                    {
                        CombBox3 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "ShutdownVoltage12").Select(s => s.Value));
                        CombBox4 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "AbsorptionChargeVoltage12").Select(s => s.Value));
                        CombBox5 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "FloatChargeVoltage12V").Select(s => s.Value));

                        // For firmware 23800 with a 12 V battery, the upper current limit grows
                        // with rated power: 300 W allows 10 A, 600 W allows 30 A, and 800 or 1000
                        // W allows 40 A, with a floor of 10 A in each case.
                        switch (ratedPower)
                        {
                            case 300:
                                GetValue(bulkCurrent, 10,10);
                                break;
                            case 600:
                                GetValue(bulkCurrent, 30, 10);
                                break;
                            case 800:
                            case 1000:
                                GetValue(bulkCurrent, 40, 10);
                                break;
                        }
                    }

                    if (batClassId == 1)
                    {
                        CombBox3 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "ShutdownVoltage24").Select(s => s.Value));
                        CombBox4 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "AbsorptionChargeVoltage24").Select(s => s.Value));
                        CombBox5 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "FloatChargeVoltage24V").Select(s => s.Value));

                        // The 24 V limits have a 5 A floor and a ceiling of 5, 10 or 15 A by rated
                        // power, and they are the same in both firmware branches.
                        switch (ratedPower)
                        {
                            case 300:
                                GetValue(bulkCurrent, 5,5);
                                break;
                            case 600:
                                GetValue(bulkCurrent, 10, 5);
                                break;
                            case 800:
                            case 1000:
                                GetValue(bulkCurrent, 15, 5);
                                break;
                        }
                    }
                }
                else
                {
                    if (batClassId == 0)
                    {
                        CombBox3 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "ShutdownVoltage12").Select(s => s.Value));
                        CombBox4 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "AbsorptionChargeVoltage12").Select(s => s.Value));
                        CombBox5 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "FloatChargeVoltage12V").Select(s => s.Value));

                        // For other firmware with a 12 V battery, 800 W and 1000 W have different
                        // ceilings (25 A and 30 A), and 600 W allows only 20 A.
                        switch (ratedPower)
                        {
                            case 300:
                                GetValue(bulkCurrent, 10,10);
                                break;
                            case 600:
                                GetValue(bulkCurrent, 20, 10);
                                break;
                            case 800:
                                GetValue(bulkCurrent, 25, 10);
                                break;
                            case 1000:
                                GetValue(bulkCurrent, 30, 10);
                                break;
                        }
                    }

                    if (batClassId == 1)
                    {
                        CombBox3 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "ShutdownVoltage24").Select(s => s.Value));
                        CombBox4 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "AbsorptionChargeVoltage24").Select(s => s.Value));
                        CombBox5 =
                            new ObservableCollection<string>(ralist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "FloatChargeVoltage24V").Select(s => s.Value));

                        switch (ratedPower)
                        {
                            case 300:
                                GetValue(bulkCurrent, 5,5);
                                break;
                            case 600:
                                GetValue(bulkCurrent, 10, 5);
                                break;
                            case 800:
                            case 1000:
                                GetValue(bulkCurrent, 15, 5);
                                break;
                        }
                    }
                }

            }

            // These copies run even when the BatClass lookup failed, so a saved value may not
            // appear in its combo box's list.
            GridFrequencyType = device.GridFrequencyType;
            GridVoltageType = device.GridVoltageType;
            ShutdownVoltage = device.BatteryLowVoltage;
            ConstantChargeVoltage = device.ConstantChargeVoltage;
            FloatChargeVoltage = device.FloatChargeVoltage;
            BulkChargeCurrent = device.BulkChargeCurrent;
            EnableGridCharge = device.EnableGridCharge;
            BuzzerSilence = device.BuzzerSilence;
            Enablekeysound = device.EnableKeySound;
            EnableBacklight = device.EnableBacklight;
            // Any DelayType other than exactly "Standard", including null, enables the editable
            // controls.
            CanSetting = device.DelayType != "Standard";
            CanShow = CanSetting ? Visibility.Visible : Visibility.Collapsed;
            TbShow = CanSetting ? Visibility.Collapsed : Visibility.Visible;
            // Snapshot of the device's values, in the same order as the ten fields SaveReadinData
            // appends, taken before the user changes anything.
            CommandStorage.Ep2000ChangedData = new[]
            {
                device.GridFrequencyType,
                device.GridVoltageType,
                device.BatteryLowVoltage,
                device.ConstantChargeVoltage,
                device.FloatChargeVoltage,
                device.BulkChargeCurrent,
                device.EnableGridCharge,
                device.BuzzerSilence,
                device.EnableKeySound,
                device.EnableBacklight,
            };

        }

        /// <summary>
        /// Adds to CombBox6, in list order, each option whose number, after removing "A", lies in
        /// [min, max] inclusive. For example, max 30 and min 10 over "5A", "10A", "20A", "40A" keep
        /// "10A" and "20A"; entries that are not numeric are skipped.
        /// </summary>
        private void GetValue(List<string> bulkCurrent, int maxChargeCurrent, int minChargeCurrent = 5)
        {
            foreach (string item in bulkCurrent)
            {
                if (int.TryParse(item.Replace("A", ""), out var number))
                {
                    if (number <= maxChargeCurrent && number >= minChargeCurrent)
                    {
                        CombBox6.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// 生成读入命令及读入数据
        /// </summary>
        private void SaveReadinData()
        {
            // Fixed header; each of the ten fields below is appended as one space-separated
            // four-hex-digit token.
            string LocalData = @"0A 10 79 18 00 0A 14";
            var device = DataAutoSave.Ep2000Pro;
            if (string.IsNullOrEmpty(device?.BatClass))
                return;

            // Encodes the Id of the matching frequency entry, so Id 1 gives "0001". If nothing
            // matches, the result is null, which adds nothing to the string, and the read-back
            // below reports 60Hz.
            string gfType = Ep2000Server.Rangelist.FirstOrDefault(s => s.Kind == "Ep2000Pro" && s.Name.StartsWith("GridFrequencyType") && s.Value == GridFrequencyType)?.Id
                .ToString("X")
                .PadLeft(4, '0');
            // Only Item2 of the pair returned by GetNum is used; it is written as four upper-case
            // hex digits and echoed as a plain number followed by "V".
            var gvNum = StringParse.GetNum(GridVoltageType, 1);
            string unGvType = gvNum.Item2.ToString("X4");
            // Voltages are sent in tenths: "10.5V" becomes 105, which is "0069". Bulk current is
            // sent in whole units: "20A" becomes "0014".
            string svType = GetNumber(ShutdownVoltage, 10);
            string ccvType = GetNumber(ConstantChargeVoltage, 10);
            string fcvType = GetNumber(FloatChargeVoltage, 10);
            string bcvType = GetNumber(BulkChargeCurrent);
            string buzType = Ep2000Server.Rangelist.FirstOrDefault(s => s.Kind == "Ep2000Pro" && s.Name.StartsWith("BuzzerSilence") && s.Value == BuzzerSilence)?.Id
                .ToString("X")
                .PadLeft(4, '0');
            // Grid charge and key sound encode "Enable" as 0, while backlight below encodes
            // "Enable" as 1. Any text other than exactly "Enable", including null, takes the other
            // value.
            string egcsType = EnableGridCharge == "Enable" ? 0.ToString().PadLeft(4, '0') : 1.ToString().PadLeft(4, '0');
            string ekType = Enablekeysound == "Enable" ? 0.ToString().PadLeft(4, '0') : 1.ToString().PadLeft(4, '0');
            string ebType = EnableBacklight == "Enable" ? 1.ToString().PadLeft(4, '0') : 0.ToString().PadLeft(4, '0');

            LocalData += $@" {gfType} {unGvType} {svType} {ccvType} {fcvType} {bcvType} {buzType} {egcsType} {ekType} {ebType}";
            // The command is stored before the read-back list is built, so an exception in the
            // parsing below still leaves the new command in place.
            CommandStorage.Ep2000Pro = _stringOperter.GenerateCRC(LocalData);
            // Nine entries in field order; backlight is sent in the command but has no read-back
            // entry.
            string[] readList = new string[9];
            // A DelayType other than the two cases leaves all nine entries null, and that array is
            // still stored.
            switch (device?.DelayType)
            {
                case "Standard":
                    // The hex token is parsed as a decimal number here, so only "0000" maps to
                    // 50Hz and any other Id maps to 60Hz.
                    readList[0] = gfType != null && int.Parse(gfType) == 0 ? "50Hz" : "60Hz";
                    readList[1] = gvNum.Item2 + "V";
                    // Standard devices echo only frequency, voltage, buzzer and key sound; the
                    // other entries are fixed placeholder text.
                    readList[2] = "Do not support read-in";
                    readList[3] = "Do not support read-in";
                    readList[4] = "Do not support read-in";
                    readList[5] = "Do not support read-in";
                    readList[6] = buzType != null && int.Parse(buzType) == 0 ? "Normal" : "Silence";
                    readList[7] = "Do not support read-in";
                    readList[8] = int.Parse(ekType) == 0 ? "Enable" : "Disable";
                    break;
                case "Long delay":
                    readList[0] = gfType != null && int.Parse(gfType) == 0 ? "50Hz" : "60Hz";
                    readList[1] = gvNum.Item2 + "V";
                    // Reverses GetNumber: the hex token is parsed and scaled back by 0.1, so
                    // "0069" becomes 105 and then about 10.5, formatted with the invariant culture
                    // so the decimal point is always ".".
                    readList[2] = (int.Parse(svType, System.Globalization.NumberStyles.AllowHexSpecifier) * 0.1).ToString(CultureInfo.InvariantCulture) + "V";
                    readList[3] = (int.Parse(ccvType, System.Globalization.NumberStyles.AllowHexSpecifier) * 0.1).ToString(CultureInfo.InvariantCulture) + "V";
                    readList[4] = (int.Parse(fcvType, System.Globalization.NumberStyles.AllowHexSpecifier) * 0.1).ToString(CultureInfo.InvariantCulture) + "V";
                    // Bulk current has no scale factor: "0014" reads back as 20, and the entry is
                    // "20A".
                    readList[5] = int.Parse(bcvType, System.Globalization.NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture) + "A";
                    readList[6] = buzType != null && int.Parse(buzType) == 0 ? "Normal" : "Silence";
                    readList[7] = int.Parse(egcsType) == 0 ? "Enable" : "Disable";
                    readList[8] = int.Parse(ekType) == 0 ? "Enable" : "Disable";
                    break;
            }
            // Saved on every successful pass, including the case where every entry is still null.
            CommandStorage.Ep2000ReadinData = readList;
        }

        /// <summary>
        /// Keeps only digits and dots, parses the result with the invariant culture, multiplies it
        /// by unit, truncates it and writes it as upper-case hex padded to at least four digits.
        /// For example, "13.99V" with unit 10 gives 139, which is "008B". Empty or unparsable input
        /// becomes "0000".
        /// </summary>
        private string GetNumber(string s, int unit = 1)
        {
            double numb = 0;
            if (!string.IsNullOrEmpty(s))
            {
                double.TryParse(Regex.Replace(s, "[^0-9\\.]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out numb);
            }
            return ((int)(numb * unit)).ToString("X").PadLeft(4, '0');

        }

        /// <summary>
        /// Calls to this method are removed by the compiler unless DEBUG is defined. It picks a
        /// random battery voltage and rated power, shows them, and rebuilds CombBox6 using the same
        /// limits as the non-23800 branch of IniFields.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugMathd()
        {
            var random=new Random(DateTime.Now.Millisecond);
            int[] ratedPowers = new[] { 300, 600, 800, 1000 };
            int battery =new[] {12, 24} [random.Next(0,2)];
            int ratedPower = ratedPowers[random.Next(0, 4)];

            MessageBox.Show($"电池电压:{battery} V.\r\n 额定功率:{ratedPower} W.");

            CombBox6 = new ObservableCollection<string>();
            List<string> bulkCurrent = Ep2000Server.Rangelist.Where(s => s.Kind == "Ep2000Pro" && s.Name == "BulkChargeCurrent")
                .Select(s => s.Value).ToList();
            if (battery == 12)
            {
                switch (ratedPower)
                {
                    case 300:
                        GetValue(bulkCurrent, 10,10);
                        break;
                    case 600:
                        GetValue(bulkCurrent, 20,10);
                        break;
                    case 800:
                        GetValue(bulkCurrent, 25,10);
                        break;
                    case 1000:
                        GetValue(bulkCurrent, 30,10);
                        break;
                }
            }

            if (battery == 24)
            {
                switch (ratedPower)
                {
                    case 300:
                        GetValue(bulkCurrent, 5,5);
                        break;
                    case 600:
                        GetValue(bulkCurrent, 10,5);
                        break;
                    case 800:
                        GetValue(bulkCurrent, 15, 5);
                        break;
                    case 1000:
                        GetValue(bulkCurrent, 15, 5);
                        break;
                }
            }
            // Only CanSetting is changed; CanShow and TbShow keep the values that IniFields set.
            CanSetting = false;
        }

        /// <summary>
        /// Each property setter stores its value and raises a change notification, even when the
        /// new value equals the old one.
        /// </summary>
        public string GridFrequencyType
        {
            get { return _gridFrequencyType; }
            set
            {
                _gridFrequencyType = value;
                RaisePropertyChanged(nameof(GridFrequencyType));
            }
        }

        public string GridVoltageType
        {
            get { return _gridVoltageType; }
            set
            {
                _gridVoltageType = value;
                RaisePropertyChanged(nameof(GridVoltageType));
            }
        }

        public string ShutdownVoltage
        {
            get { return _shutdownVoltage; }
            set
            {
                _shutdownVoltage = value;
                RaisePropertyChanged(nameof(ShutdownVoltage));
            }
        }

        public string ConstantChargeVoltage
        {
            get { return _constantChargeVoltage; }
            set
            {
                _constantChargeVoltage = value;
                RaisePropertyChanged(nameof(ConstantChargeVoltage));
            }
        }

        public string FloatChargeVoltage
        {
            get { return _floatChargeVoltage; }
            set
            {
                _floatChargeVoltage = value;
                RaisePropertyChanged(nameof(FloatChargeVoltage));
            }
        }

        public string BulkChargeCurrent
        {
            get { return _bulkChargeCurrent; }
            set
            {
                _bulkChargeCurrent = value;
                RaisePropertyChanged(nameof(BulkChargeCurrent));
            }
        }

        public string BuzzerSilence
        {
            get { return _buzzerSilence; }
            set
            {
                _buzzerSilence = value;
                RaisePropertyChanged(nameof(BuzzerSilence));
            }
        }

        public string EnableGridCharge
        {
            get { return _enableGridCharge; }
            set
            {
                _enableGridCharge = value;
                RaisePropertyChanged(nameof(EnableGridCharge));
            }
        }

        public string Enablekeysound
        {
            get { return _enablekeysound; }
            set
            {
                _enablekeysound = value;
                RaisePropertyChanged(nameof(Enablekeysound));
            }
        }
        public string EnableBacklight
        {
            get { return _enableBacklight; }
            set
            {
                _enableBacklight = value;
                RaisePropertyChanged(nameof(EnableBacklight));
            }
        }

        /// <summary>
        /// Replacing a list raises a change notification, but GetValue's later Add calls are
        /// reported through the collection's own change events.
        /// </summary>
        public ObservableCollection<string> CombBox1
        {
            get { return _combBox1; }
            set
            {
                _combBox1 = value;
                RaisePropertyChanged(nameof(CombBox1));
            }
        }

        public ObservableCollection<string> CombBox2
        {
            get { return _combBox2; }
            set
            {
                _combBox2 = value;
                RaisePropertyChanged(nameof(CombBox2));
            }
        }

        public ObservableCollection<string> CombBox3
        {
            get { return _combBox3; }
            set
            {
                _combBox3 = value;
                RaisePropertyChanged(nameof(CombBox3));
            }
        }

        public ObservableCollection<string> CombBox4
        {
            get { return _combBox4; }
            set
            {
                _combBox4 = value;
                RaisePropertyChanged(nameof(CombBox4));
            }
        }

        public ObservableCollection<string> CombBox5
        {
            get { return _combBox5; }
            set
            {
                _combBox5 = value;
                RaisePropertyChanged(nameof(CombBox5));
            }
        }
        public ObservableCollection<string> CombBox6
        {
            get { return _combBox6; }
            set
            {
                _combBox6 = value;
                RaisePropertyChanged(nameof(CombBox6));
            }
        }

        public ObservableCollection<string> CombBox7
        {
            get { return _combBox7; }
            set
            {
                _combBox7 = value;
                RaisePropertyChanged(nameof(CombBox7));
            }
        }

        /// <summary>
        /// Setting CanSetting does not update CanShow or TbShow; IniFields sets all three together.
        /// </summary>
        public bool CanSetting
        {
            get { return _canSetting; }
            set
            {
                _canSetting = value;
                RaisePropertyChanged(nameof(CanSetting));
            }
        }

        public Visibility CanShow
        {
            get { return _canShow; }
            set
            {
                _canShow = value;
                RaisePropertyChanged(nameof(CanShow));
            }
        }

        public Visibility TbShow
        {
            get { return _tbShow; }
            set
            {
                _tbShow = value;
                RaisePropertyChanged(nameof(TbShow));
            }
        }

        /// <summary>
        /// Uses the same condition as the inline lambda for gfType in SaveReadinData: a name prefix
        /// plus an exact display-value match.
        /// </summary>
        private bool IsSelectedGridFrequency(EffectiveRange s)
        {
            return s.Kind == "Ep2000Pro" && s.Name.StartsWith("GridFrequencyType") && s.Value == GridFrequencyType;
        }

        /// <summary>
        /// Uses the same condition as the inline lambda for buzType in SaveReadinData; the
        /// StartsWith check also matches names that extend "BuzzerSilence".
        /// </summary>
        private bool IsSelectedBuzzerSilence(EffectiveRange s)
        {
            return s.Kind == "Ep2000Pro" && s.Name.StartsWith("BuzzerSilence") && s.Value == BuzzerSilence;
        }
    }
}
