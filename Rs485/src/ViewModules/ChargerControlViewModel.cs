/*
 * Validates charger settings typed into a dialog and sends them to the device as one command.
 * Confrim parses eight text fields to double and checks each against absolute minimum and maximum
 * limits read from the "Rs485" field data, halving the voltage limits for a 24 V grade. Every
 * problem is gathered into Err. Only when nothing failed does it scale the values to integers,
 * build a space-separated hex frame, pass it through GenerateCRC, publish the result on the
 * Rs485CommandSend event and close the dialog. Any exception ends up in Err, and the window stays
 * open.
 */
using System;
using System.Linq;
using System.Windows;
using Infrastructure.Event;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Rs485.Mod;
using System.Text.RegularExpressions;


namespace Rs485.ViewModules
{
    /// <summary>
    /// View model for one charger dialog. The source model is read only for its battery voltage
    /// grade, and every value that is sent comes from ModelForParal.
    /// </summary>
    public class ChargerControlViewModel:NotificationObject
    {
        private string _err;
        private ChargerSetting _modelForParal;
        private readonly Model.Rs485ModelForParal model;
        public ChargerControlViewModel(Model.Rs485ModelForParal modelForParal)
        {
            model = modelForParal;
            // If CopySourceToTaget returns something that is not a ChargerSetting, the as cast
            // leaves ModelForParal null, and Confrim then reports the resulting exception through
            // Err.
            ModelForParal = CopyServices.CopySourceToTaget<ChargerSetting>(modelForParal) as ChargerSetting;
        }

        public ChargerSetting ModelForParal
        {
            get { return _modelForParal; }
            set
            {
                _modelForParal = value;
                RaisePropertyChanged("ModelForParal");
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
        /// <summary>
        /// The expression body builds a new DelegateCommand on every read. The Window parameter is
        /// the dialog that Confrim closes after a successful send.
        /// </summary>
        public DelegateCommand<Window> ConfrimCommand => new DelegateCommand<Window>(Confrim);

        /// <summary>
        /// Runs every check before deciding, so the user sees all problems at once instead of only
        /// the first.
        /// </summary>
        private void Confrim(Window w)
        {
            try
            {
                double absvol, refvol, flotvol, lowvol, highvol, chrar, absChrar, ah;
                var isError = false;
                var sb = new System.Text.StringBuilder();
                // A field that fails TryParse is left at 0 and still goes through its range check
                // below, so it can add a second message when 0 lies outside its limits.
                if (!double.TryParse(ModelForParal.AbsorbVoltage, out absvol))
                {
                    sb.Append($@"Absorb voltage:error,require double,please check it{Environment.NewLine}");
                    isError = true;

                }
                if (!double.TryParse(ModelForParal.FloatVoltage, out refvol))
                {
                    sb.Append($@"Refloat voltage:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }
                if (!double.TryParse(ModelForParal.AbsorptionVoltage, out flotvol))
                {
                    sb.Append($@"Float voltage:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }
                if (!double.TryParse(ModelForParal.BatteryLowVoltage, out lowvol))
                {
                    sb.Append($@"Battery low voltage:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }
                if (!double.TryParse(ModelForParal.BatteryHighVoltage, out highvol))
                {
                    sb.Append($@"Battery High voltage:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }
                if (!double.TryParse(ModelForParal.MaxChargerCurrent, out chrar))
                {
                    sb.Append($@"Max charger current:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }
                if (!double.TryParse(ModelForParal.AbsorbChargerCurrent, out absChrar))
                {
                    sb.Append($@"Absorb charger current:error,require doubleplease check it{Environment.NewLine}");
                    isError = true;
                }

                // BatteryAh is parsed as a double and is later rounded but not scaled, so 199.6 is
                // sent as 200.
                if (!double.TryParse(ModelForParal.BatteryAh, out ah))
                {
                    sb.Append($@"Battery AH:error,require integer,please check it{Environment.NewLine}");
                    isError = true;
                }
                var m = "Rs485";
                int volgrade;
                // Takes the first run of digits in BattVolGrade, so "24V" gives 24. Only a grade
                // of exactly 24 changes the limits below; any other grade uses them as read.
                int.TryParse(Regex.Match(model.BattVolGrade, @"\d+").Value, out volgrade);
                // max and min hold the limits of one field name. Both are reused field after
                // field, so each pair must be read again before its own check.
                var max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "AbsorbVoltage");
                var min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "AbsorbVoltage");
                // For a 24 V battery the stored voltage limits are halved, so a stored range of 20
                // to 60 becomes 10 to 30. The bounds are inclusive, because only values strictly
                // outside them fail.
                if (volgrade == 24)
                {
                    max = max/2;
                    min = min/2;
                }

                if (absvol> max  || absvol< min)
                {
                    sb.Append($@"Absorb voltage({absvol}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }

                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "FloatVoltage");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "FloatVoltage");
                if (volgrade == 24)
                {
                    max = max / 2;
                    min = min / 2;
                }

                if (refvol > max || refvol < min)
                {
                    sb.Append($@"Refloat voltage({refvol}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "AbsorptionVoltage");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "AbsorptionVoltage");
                if (volgrade == 24)
                {
                    max = max / 2;
                    min = min / 2;
                }

                if (flotvol > max || flotvol < min)
                {
                    sb.Append($@"Float voltage({flotvol}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "BatteryLowVoltage");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "BatteryLowVoltage");
                if (volgrade == 24)
                {
                    max = max / 2;
                    min = min / 2;
                }

                if (lowvol > max || lowvol < min)
                {
                    sb.Append($@"Battery low voltage({lowvol}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "BatteryHighVoltage");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "BatteryHighVoltage");
                if (volgrade == 24)
                {
                    max = max / 2;
                    min = min / 2;
                }

                if (highvol > max || highvol < min)
                {
                    sb.Append($@"Battery High voltage({highvol}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                // Current and capacity limits are never halved and apply the same for every
                // voltage grade.
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "MaxChargerCurrent");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "MaxChargerCurrent");
                if (chrar > max || chrar < min)
                {
                    sb.Append($@"Max charger current({chrar}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "AbsorbChargerCurrent");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "AbsorbChargerCurrent");
                if (absChrar > max || absChrar < min)
                {
                    sb.Append($@"Absorb charger current({absChrar}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                max = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMax, "BatteryAh");
                min = DataFieldReader.GetXmlData(m, FieldsScop.AbsoluteMin, "BatteryAh");
                if (ah > max || ah < min)
                {
                    sb.Append($@"Battery AH({ah}):error,out of range ({min}~{max}),please check it{Environment.NewLine}");
                    isError = true;
                }
                // Values are sent in tenths, so 14.4 becomes 144 and is written as 0090 in the
                // frame. The scaling runs even when errors were found, but the results are used
                // only when there are none.
                var absvolWrite = (int)Math.Round(absvol * 10);
                var refvolWrite = (int)Math.Round(refvol * 10);
                var flotvolWrite = (int)Math.Round(flotvol * 10);
                var lowvolWrite = (int)Math.Round(lowvol * 10);
                var highvolWrite = (int)Math.Round(highvol * 10);
                var chrarWrite = (int)Math.Round(chrar * 10);
                var absChrarWrite = (int)Math.Round(absChrar * 10);
                var ahWrite = (int)Math.Round(ah);
                if (!isError)
                {
                    // Err is emptied before sending so that an earlier error message does not stay
                    // bound.
                    Err =string.Empty;
                    int wEable;
                    // ChargerWorkEnable and BatteryType are not range-checked. Text that does not
                    // parse as an int is sent as 0, so an empty enable field writes 0000.
                    wEable = int.TryParse(ModelForParal.ChargerWorkEnable, out int enable) ? enable : 0;
                    int batttype;
                    batttype = int.TryParse(ModelForParal.BatteryType, out int type) ? type : 0;
                    // A battery type of 0 is written as FFFF instead of 0000; any other type is
                    // four hex digits, so 3 gives 0003.
                    var batteryType =batttype == 0 ? "FFFF" : batttype.ToString("X4");
 
                    // Every token is uppercase hex: the ID is padded to two digits and each value
                    // to four, so ID 1 with enable 1 and absorb 14.4 starts "01 10 27 75 00 0B 16
                    // 0001 0090". The fixed tokens and the FFFF between the low and high voltages
                    // are literal text.
                    var sendStr = $@"{ModelForParal.ChargerId.ToString("X").PadLeft(2,'0')} 10 27 75 00 0B 16 {wEable.ToString("X").PadLeft(4,'0')} {absvolWrite.ToString("X").PadLeft(4, '0')} {refvolWrite.ToString("X").PadLeft(4, '0')} {flotvolWrite.ToString("X").PadLeft(4, '0')} {lowvolWrite.ToString("X").PadLeft(4, '0')} FFFF {highvolWrite.ToString("X").PadLeft(4, '0')} {chrarWrite.ToString("X").PadLeft(4, '0')} {absChrarWrite.ToString("X").PadLeft(4, '0')} {batteryType} {ahWrite.ToString("X").PadLeft(4, '0')}";
                    // Subscribers to Rs485CommandSend receive the value returned by GenerateCRC,
                    // not the bare frame. The window closes only after Publish returns, so an
                    // exception there keeps it open with the message in Err.
                    ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<Rs485CommandSend>().Publish(StringOperater.Insstance.GenerateCRC(sendStr));
                     w.Close();
                }
                else
                {
                    // All gathered messages, one per line, replace Err so that every failing field
                    // is listed.
                    Err = sb.ToString();
                }

            }
            catch (Exception e)
            {
                // Exceptions from the limit lookups, the CRC step, publishing or a null
                // ModelForParal are shown as their message text instead of propagating.
                Err = e.Message;
            }
        }
    }
}
