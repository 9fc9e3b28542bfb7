/*
 * Exercises the static Ph1000ComSer calls against the device Device serves: the scan, a full read
 * into Ph1000Model, and frames from ChargerSettingModel and InverterSettingModel2 written and read
 * back. PH1000Parse.AnalysisPh1000 turns a reading, or no reading, into DeviceStates. A failed
 * read throws Exception with a message naming the part that came back short, while a failed write
 * returns a time-out text. A separate database class checks the history view model over Ph1000Ds.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using DSL;
using Infrastructure.Services;
using Model;
using PelvoTia;
using PH1000.Services;
using PH1000.ViewModules;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class Ph1000Tests
    {
        [Fact]
        public void ScanPortFindsTheDevice()
        {
            using (new Device("ph1000"))
            {
                // This ScanPort returns the port name itself, or null when nothing answers.
                Assert.Equal(Device.Port, Ph1000ComSer.ScanPort());
                // A port listed before it that cannot be opened is passed over.
                using (new BrokenPort())
                {
                    Assert.Equal(BrokenPort.Name, SerialPort.GetPortNames()[0]);
                    Assert.Equal(Device.Port, Ph1000ComSer.ScanPort());
                }
            }
        }

        [Fact]
        public void GetPh1000ReadsEveryPart()
        {
            Ph1000Model m;
            using (new Device("ph1000"))
            {
                // The model is read inside the using and checked after it, so the asserts depend
                // only on the returned object.
                m = Ph1000ComSer.GetPh1000(Device.Port);
            }
            // Doubles are compared to 3 decimal places so that scaling from the raw words cannot
            // fail an exact match.
            Assert.Equal(44.0, m.BatteryLowVoltage, 3);
            Assert.Equal(200, m.BatteryAh);
            Assert.Equal("123450067809012", m.SerialNumber);
            Assert.Equal(23, m.ChargerStartTimeH);
            Assert.Equal(2500, m.GridLvpSlowProtetionTime);
            Assert.Equal(47.5, m.FrequencyLowProtectionValue, 3);
            Assert.Equal(15, m.Seconds);
            Assert.Equal("52.4 V", m.BatteryVoltage);
            Assert.Equal("5.2 A", m.Pv1Current);
            Assert.Equal("1778 W", m.PvPower);
            Assert.Equal("Grid tie", m.WorkState);
            Assert.Equal("230.1 V", m.InverterVoltage);
            Assert.Equal("1234.5 KWH", m.TotalRechargeEnergy);
            // The error text is empty when no flag is set, while each warning ends with its own
            // semicolon, as in "Fan locked;".
            Assert.Equal(string.Empty, m.ErrorMessage);
            Assert.Equal("Fan locked;", m.WarningMessage);
            Assert.Equal("85 %", m.BatterySoc);
            Assert.Equal("1.8 KWH", m.DailyDischargeEnergy);
        }

        [Fact]
        public void EachErrorWordIsReadWithItsOwnTexts()
        {
            // TableWithout returns a table file path, which is why an entry can be appended here
            // before the device starts and the file deleted afterwards.
            var table = Device.TableWithout("ph1000");
            File.AppendAllText(table, "05 62AD 0001 0001\n");
            using (new Device("ph1000", table))
            {
                // Each flag is looked up among the texts of its own word, so two set words give
                // two different texts joined in word order.
                Assert.Equal("Fan error;Radiator over temperature;", Ph1000ComSer.GetPh1000(Device.Port).ErrorMessage);
            }
            File.Delete(table);
        }

        [Fact]
        public void SettingFramesAreWrittenAndReadBack()
        {
            using (new Device("ph1000"))
            {
                var reading = Ph1000ComSer.GetPh1000(Device.Port);
                var charger = new ChargerSettingModel(reading);
                var inverter = new InverterSettingModel2(reading);
                // Fresh from a reading, the charger model has nothing to send.
                Assert.Empty(charger.GetCommands());
                charger.Device.BatteryLowVoltage = 44.5;
                inverter.Device.GridLvpSlowProtetionTime = 3000;
                inverter.Device.FrequencyHighProtectionValue = 51.2;
                // A field of another dialog's block gives no frame here.
                inverter.Device.BatteryAh = 150;
                var frames = charger.GetCommands().Concat(inverter.GetCommands()).ToList();
                // Three frames result: one from the charger edit and two from the inverter edits.
                // BatteryAh, though changed on the inverter model, belongs to another block and
                // adds no frame.
                Assert.Equal(3, frames.Count);
                foreach (var frame in frames)
                {
                    // The reply must start with the frame's address, function, start register and
                    // count, 12 hex digits in all.
                    Assert.StartsWith(frame.Replace(" ", string.Empty).Substring(0, 12), Ph1000ComSer.WriteCommand(Device.Port, frame));
                }

                var read = Ph1000ComSer.GetPh1000(Device.Port);
                Assert.Equal(44.5, read.BatteryLowVoltage, 3);
                Assert.Equal(3000, read.GridLvpSlowProtetionTime);
                Assert.Equal(51.2, read.FrequencyHighProtectionValue, 3);
                // BatteryAh still reads 200, confirming that no frame carried the inverter model's
                // 150.
                Assert.Equal(200, read.BatteryAh);
            }
        }

        [Fact]
        public void AnalysisPh1000ShowsTheReadingOrKeepsThePreviousStates()
        {
            DeviceStates states;
            using (new Device("ph1000"))
            {
                // A null first argument means there are no previous states, so every part is set
                // from the reading.
                states = PH1000Parse.AnalysisPh1000(null, Ph1000ComSer.GetPh1000(Device.Port));
            }
            Assert.Equal(new[] { States.Safe, States.Safe, States.Safe, States.Safe, States.Danger },
                new[] { states.AcState, states.PvState, states.LoadState, states.BatState, states.CoreState });
            // Soc is taken as the number 85 from the "85 %" text.
            Assert.Equal(85, states.Soc);
            Assert.Equal(new[] { "WLtoR", "NTtoB", "ELtoR", "STtoB" }, states.CurOrient);

            // This model holds only battery and load values, as a night reading with neither grid
            // nor PV would.
            var night = PH1000Parse.AnalysisPh1000(states, new Ph1000Model { BatteryVoltage = "50.1 V", BatteryCurrent = "-8.2 A", LoadPower = "410 W" });
            Assert.Equal(new[] { States.Normal, States.Normal, States.Safe, States.Safe, States.Safe },
                new[] { night.AcState, night.PvState, night.LoadState, night.BatState, night.CoreState });
            // Without grid or PV the first two slots are null, and negative battery current gives
            // SBtoT.
            Assert.Equal(new[] { null, null, "ELtoR", "SBtoT" }, night.CurOrient);
            // A null reading hands back the previous DeviceStates instance itself, not a new one.
            Assert.Same(night, PH1000Parse.AnalysisPh1000(night, null));
        }

        [Fact]
        public void GetPh1000NamesAMissingPart()
        {
            using (new Device("ph1000", Device.TableWithout("ph1000", "05 62F1")))
            {
                // The missing 62F1 entry leaves part 8 empty, so the message shows an empty
                // received length against the 4 required.
                Assert.Contains("part 8 length is ,require 4", Assert.Throws<Exception>(() => Ph1000ComSer.GetPh1000(Device.Port)).Message);
            }
        }

        [Fact]
        public void ASilentPortIsNotFoundNorReadNorWritten()
        {
            // The key "0" leaves out every entry starting with 0, so the device answers nothing at
            // all.
            using (new Device("ph1000", Device.TableWithout("ph1000", "0")))
            {
                Assert.Null(Ph1000ComSer.ScanPort());
                Assert.Contains("part 1 length is ,require 7", Assert.Throws<Exception>(() => Ph1000ComSer.GetPh1000(Device.Port)).Message);
                // A write that gets no reply returns the text "write command time out" instead of
                // throwing.
                Assert.Equal("write command time out", Ph1000ComSer.WriteCommand(Device.Port, StringOperater.Insstance.GenerateCRC("01 10 27 7F 00 01 02 00 96")));
            }
        }
    }

    /// <summary>
    /// Tests in the Database collection share one store, and xUnit runs the tests of a collection
    /// one at a time.
    /// </summary>
    [Collection("Database")]
    public class Ph1000DataTests
    {
        [Fact]
        public void HistoryWindowShowsAndClearsTheStoredReadings()
        {
            // Deleting first makes the single row created next the only one the view model can
            // load.
            Ph1000Ds.Delete();
            Ph1000Ds.Create(new Ph1000Model(1, 5) { SerialNumber = "123450067809012", RecordTime = DateTime.Now });
            var vm = new DataVm();
            Assert.Equal("123450067809012", Assert.Single(vm.Ph1000).SerialNumber);
            // ClearCommand empties both the view model's list and the stored rows.
            vm.ClearCommand.Execute(null);
            Assert.Empty(vm.Ph1000);
            Assert.Empty(Ph1000Ds.Retrieve());
        }
    }
}
