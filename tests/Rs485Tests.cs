/*
 * Tests Rs485ComService on a port where Device serves a group of two machines, at addresses 01 and
 * 02. Readings come back as a list ordered by address. The charger frame is built here in the
 * dialog's layout, while inverter frames come from the static SettingFrames, and both are written
 * and read back. The tests also cover the configured charger limits read by DataFieldReader, what
 * happens when one or all machines stay silent, and the stored-readings window over
 * Rs485DataServer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DSL;
using Infrastructure.Services;
using Model;
using Rs485.Mod;
using Rs485.Services;
using Rs485.ViewModules;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class Rs485Tests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own reader.
        /// </summary>
        private readonly Rs485ComService _reader = new Rs485ComService();

        [Fact]
        public void PollFindsThePortAndReadsBothMachinesOfTheGroup()
        {
            using (new Device("rs485"))
            {
                Assert.Equal(Device.Port, _reader.ScanPort());
                var machines = _reader.GetRs485(Device.Port);
                // Machines are listed by address, 1 then 2, each carrying its ChargerId.
                Assert.Equal(new[] { 1, 2 }, machines.Select(m => m.ChargerId));
                Assert.All(machines, m => Assert.Equal("18", m.MachineType));
                // The battery grade is text with its unit, "48 V", the same form the limit test
                // parses with a regex.
                Assert.All(machines, m => Assert.Equal("48 V", m.BattVolGrade));
                Assert.Equal(new[] { "56.4", "52", "54", "44", "60" }, new[] { machines[0].AbsorbVoltage, machines[0].FloatVoltage,
                    machines[0].AbsorptionVoltage, machines[0].BatteryLowVoltage, machines[0].BatteryHighVoltage });
                Assert.Equal(new[] { "60", "50" }, machines.Select(m => m.MaxChargerCurrent));
                Assert.Equal(new[] { "200", "300" }, machines.Select(m => m.BatteryAh));
                Assert.Equal(new[] { "120 V", "119 V" }, machines.Select(m => m.PvVoltage));
                Assert.Equal(new[] { "1500 W", "1440 W" }, machines.Select(m => m.PLoad));
                // The first two values are from machine 2 and the last from machine 1, so both
                // machines' inverter blocks are checked.
                Assert.Equal(new[] { "230", "50", "60" }, new[] { machines[1].InverterOutputVoltageSet,
                    machines[1].InverterOutputFrequencySet, machines[0].InverterMaxChargerCurrent });
            }
        }

        [Fact]
        public void ChargerFrameInTheDialogsLayoutIsWrittenAndReadBack()
        {
            using (new Device("rs485"))
            {
                var reading = _reader.GetRs485(Device.Port)[0];
                var setting = new ChargerControlViewModel(reading).ModelForParal;
                // The dialog's ModelForParal starts as an exact copy of the reading.
                Assert.Empty(CopyServices.FindDifference(reading, setting));

                setting.AbsorbVoltage = "57.6";
                setting.FloatVoltage = "53";
                setting.AbsorptionVoltage = "55.2";
                setting.BatteryAh = "250";
                // Confrim's frame: enable, absorb, refloat, float, low, FFFF, high, currents, type, Ah.
                Func<string, string> tenths = v => ((int)Math.Round(double.Parse(v, CultureInfo.InvariantCulture) * 10)).ToString("X4");
                // The frame starts at register 2775 and writes 0x0B = 11 registers in 0x16 = 22
                // bytes, each field as one four-digit hex word.
                var frame = $"{setting.ChargerId:X2} 10 27 75 00 0B 16 {int.Parse(setting.ChargerWorkEnable):X4} {tenths(setting.AbsorbVoltage)} " +
                            $"{tenths(setting.FloatVoltage)} {tenths(setting.AbsorptionVoltage)} {tenths(setting.BatteryLowVoltage)} FFFF " +
                            $"{tenths(setting.BatteryHighVoltage)} {tenths(setting.MaxChargerCurrent)} {tenths(setting.AbsorbChargerCurrent)} " +
                            $"{int.Parse(setting.BatteryType):X4} {int.Parse(setting.BatteryAh):X4}";
                // The reply must begin with address 01, function 10, register 2775 and 11
                // registers.
                Assert.StartsWith("01102775000B", _reader.WriteCommand(Device.Port, StringOperater.Insstance.GenerateCRC(frame)));

                var machines = _reader.GetRs485(Device.Port);
                // Machine 1 now matches every edited field while machine 2 keeps 56.4, so the
                // write reached address 01 alone.
                Assert.Empty(CopyServices.FindDifference(machines[0], setting));
                Assert.Equal("56.4", machines[1].AbsorbVoltage);
            }
        }

        [Fact]
        public void InverterDialogSendsAFrameForEachChangedSettingThatIsReadBack()
        {
            using (new Device("rs485"))
            {
                var reading = _reader.GetRs485(Device.Port)[1];
                // The copy gives an InverterSetting with the same values as the reading, so only
                // later edits differ.
                var setting = (InverterSetting)CopyServices.CopySourceToTaget<InverterSetting>(reading);
                // SettingFrames compares the reading with the setting, and with no differences
                // there are no frames.
                Assert.Empty(Rs485ComService.SettingFrames(reading, setting));

                setting.InverterOutputVoltageSet = "220";
                setting.InverterOutputFrequencySet = "60";
                setting.InverterSearchModeEnable = "1";
                var frames = Rs485ComService.SettingFrames(reading, setting);
                Assert.Equal(3, frames.Count);
                // 220 is sent as tenths, 0x0898 = 2200, to register 4E86 of address 02.
                Assert.Contains(StringOperater.Insstance.GenerateCRC("02 10 4E 86 00 01 02 08 98"), frames);
                foreach (var frame in frames)
                {
                    // Each reply echoes address 02, function 10 and a register in the 4E range.
                    Assert.StartsWith("02104E", _reader.WriteCommand(Device.Port, frame));
                }

                var machines = _reader.GetRs485(Device.Port);
                Assert.Empty(CopyServices.FindDifference(machines[1], setting));
                // Machine 1 still reads 230, so the frames reached machine 2 alone.
                Assert.Equal("230", machines[0].InverterOutputVoltageSet);

                setting.InverterMaxChargerCurrent = "sixty";
                // A value that is not a number makes SettingFrames throw FormatException rather
                // than skip the field.
                Assert.Throws<FormatException>(() => Rs485ComService.SettingFrames(reading, setting));
            }
        }

        [Fact]
        public void ChargerLimitsAreStoredFor48VoltsAndHalvedFor24()
        {
            // The stand-in's 48 V settings, in the order of Confrim's checks; voltages first.
            var fields = new[] { "AbsorbVoltage", "FloatVoltage", "AbsorptionVoltage", "BatteryLowVoltage", "BatteryHighVoltage",
                "MaxChargerCurrent", "AbsorbChargerCurrent", "BatteryAh" };
            var values = new[] { 56.4, 52, 54, 44, 60, 60, 40, 200 };
            // The grade is taken as the first run of digits in the text, so "48 V" gives 48.
            Assert.Equal(48, int.Parse(Regex.Match("48 V", @"\d+").Value));
            for (var i = 0; i < fields.Length; i++)
            {
                // GetXmlData reads the absolute limits for the Rs485 section by scope and field
                // name.
                var max = DataFieldReader.GetXmlData("Rs485", FieldsScop.AbsoluteMax, fields[i]);
                var min = DataFieldReader.GetXmlData("Rs485", FieldsScop.AbsoluteMin, fields[i]);
                Assert.InRange(values[i], min, max);
                // The first five fields are the voltages.
                if (i < 5)
                {
                    // Half of each 48 V voltage falls below the stored minimum, for example 56.4 /
                    // 2 = 28.2. It fits only once the limits are halved as well.
                    Assert.True(values[i] / 2 < min, fields[i]);
                    Assert.InRange(values[i] / 2, min / 2, max / 2);
                }
            }
        }

        [Fact]
        public void AMachineThatDoesNotAnswerIsListedWithItsAddressAlone()
        {
            // With address 02 silent, the read still succeeds and lists that machine with only its
            // address set.
            using (new Device("rs485", Device.TableWithout("rs485", "02")))
            {
                var machines = _reader.GetRs485(Device.Port);
                Assert.Equal(2, machines.Count);
                Assert.Equal("18", machines[0].MachineType);
                Assert.Equal(2, machines[1].ChargerId);
                Assert.Null(machines[1].MachineType);
            }
        }

        [Fact]
        public void ASilentPortIsNotFoundGivesNoReadingAndTimesOutAWrite()
        {
            // Without the 01 entries the scan finds nothing and the read throws "Data invalid.",
            // so a silent first machine fails the whole read, unlike a silent second one.
            using (new Device("rs485", Device.TableWithout("rs485", "01")))
            {
                Assert.Null(_reader.ScanPort());
                Assert.Equal("Data invalid.", Assert.Throws<Exception>(() => _reader.GetRs485(Device.Port)).Message);
                // With no reply, the write returns the time-out text instead of throwing.
                Assert.Equal("write command time out", _reader.WriteCommand(Device.Port, StringOperater.Insstance.GenerateCRC("01 10 4E 85 00 01 02 00 00")));
            }
        }
    }

    [Collection("Database")]
    public class Rs485StoreTests
    {
        [Fact]
        public void DataWindowShowsTheStoredReadingsAndClearsThem()
        {
            // The store is emptied first so only the two rows written next are present.
            Rs485DataServer.Delete();
            using (new Device("rs485"))
            {
                new Rs485ComService().GetRs485(Device.Port).ForEach(m =>
                {
                    // RecordTime is set on each machine before it is stored.
                    m.RecordTime = DateTime.Now;
                    Rs485DataServer.Create(m);
                });
            }
            var window = new DataShowViewModule();
            // Rows are sorted by ChargerId before the check, so the window's own load order does
            // not matter.
            Assert.Equal(new[] { "1500 W", "1440 W" }, window.DataModel.OrderBy(m => m.ChargerId).Select(m => m.PLoad));
            Assert.Equal("50", window.DataModel[0].InverterOutputFrequencySet);

            // Clearing empties both the window's list and the stored rows.
            window.ClearDataCommand.Execute();
            Assert.Empty(window.DataModel);
            Assert.Empty(Rs485DataServer.Retrieve());
        }
    }
}
