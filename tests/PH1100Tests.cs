/*
 * Runs the PH1100 ComService against the device that Device serves on Device.Port. The tests cover
 * port scanning, parsing one full reading into Rs485Model, and the Modbus frames the three setting
 * view models build and the device keeps. They also cover AnalyseData's part states and flow
 * codes, and the error results when replies are missing. Every reading goes through Read, so a
 * result of the wrong kind fails as an assertion before the cast.
 */
using System.IO.Ports;
using System.Linq;
using Model;
using PelvoTia;
using PH1100.Models;
using PH1100.Services;
using PH1100.ViewModules;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class PH1100Tests
    {
        /// <summary>
        /// Asserts the result kind is Rs485 first, so a failed read shows as a failed assertion
        /// rather than an invalid cast.
        /// </summary>
        private static Rs485Model Read(ComService service)
        {
            var result = service.GetRs485(Device.Port);
            Assert.Equal(ReturnTypes.Rs485, result.ReturnType);
            return (Rs485Model)result.Result;
        }

        [Fact]
        public void ScanPortFindsThePort()
        {
            using (new Device("ph1100"))
            {
                // ScanPort wraps the found port name in a result of kind PortName rather than
                // returning the bare string.
                var result = new ComService().ScanPort();
                Assert.Equal(ReturnTypes.PortName, result.ReturnType);
                Assert.Equal(Device.Port, result.Result);
                // A port listed before it that cannot be opened is passed over.
                using (new BrokenPort())
                {
                    // The following check only proves something if BrokenPort sorts first among
                    // the system's port names, so that ordering is asserted before it is relied
                    // on.
                    Assert.Equal(BrokenPort.Name, SerialPort.GetPortNames()[0]);
                    Assert.Equal(Device.Port, new ComService().ScanPort().Result);
                }
            }
        }

        [Fact]
        public void GetRs485ParsesEveryBlock()
        {
            using (new Device("ph1100"))
            {
                var r = Read(new ComService());
                // Setting fields come back as bare numbers without units, while the live values
                // checked below carry units such as V, W and Hz.
                Assert.Equal(new[] { "1100", "56.4", "52", "103", "50", "2", "2000", "47.5", "0.95" }, new[]
                {
                    r.MachineType, r.AbsorbVoltage, r.RefloatVoltage, r.InvSoftwareVersion, r.InverterOutputFrequencySet,
                    r.ChargerSourcePriority, r.GridLVPSlowProtetionTime, r.FrequencyLowProtectionValue, r.Q_UCharacteristicCurveStartPoint
                });
                Assert.Equal(new[] { 2026, 3, 15, 10, 30 }, new[] { r.Year, r.Month, r.Day, r.Hour, r.Minutes });
                // An empty ErrorMessage is how the parser reports that no error flag is set.
                Assert.Equal(new[] { "Working", "MPPT", "Absorb", "Grid tie", "Connected", "Disconnected", "" },
                    new[] { r.ChargerWorkstate, r.MpptState, r.ChargingState, r.WorkState, r.PvRelay, r.EarthRelayState, r.ErrorMessage });
                Assert.Equal(new[] { "120.5 V", "984 W", "49.98 Hz", "400 W" }, new[] { r.PvVoltage, r.ChargerPower, r.GridFrequency, r.BattPower });
                // Energy totals use a KWH suffix, and AccumulatedTime is spelled out in days,
                // hours and minutes.
                Assert.Equal(new[] { "2333.3 KWH", "12 days 5 hours 1 minute", "1111.1 KWH", "400 KWH", "1200 KWH" },
                    new[] { r.AccumulatedPower, r.AccumulatedTime, r.AccumulatedChargerPower, r.AccumulatedDischargerPower, r.AccumulatedLoadPower });
            }
        }

        [Fact]
        public void SettingDialogsSendAFramePerChangedFieldThatTheDeviceKeeps()
        {
            using (new Device("ph1100"))
            {
                var service = new ComService();
                var reading = Read(service);
                // A dialog built straight from the reading with no edits yields no frames, because
                // frames are made only for fields that differ from the reading.
                Assert.Empty(new InverterSetting2VM(reading).GetCommands());

                var charger = new ChargerSettingVM(reading);
                charger.Model.AbsorbVoltage = "57.6";
                var inverter1 = new InverterSetting1VM(reading);
                inverter1.Model.InverterOutputFrequencySet = "60";
                var inverter2 = new InverterSetting2VM(reading);
                inverter2.Model.GridLVPSlowProtetionTime = "3000";
                inverter2.Model.Year = 2027;
                // Frames are collected in dialog order, charger then inverter 1 then inverter 2,
                // which fixes the order expected below.
                var commands = charger.GetCommands().Concat(inverter1.GetCommands()).Concat(inverter2.GetCommands()).ToList();
                // Each frame is function 10 to address 04, then start register, one register, two
                // data bytes, the value and a CRC. 57.6 goes as tenths, 0x0240 = 576. 60 goes as
                // hundredths, 0x1770 = 6000. 3000 goes as 0x012C = 300. The year goes as 0x07EB =
                // 2027.
                Assert.Equal(new[]
                {
                    "04 10 27 76 00 01 02 02 40 C5 C4", "04 10 4E 87 00 01 02 17 70 27 67",
                    "04 10 4E C6 00 01 02 01 2C 26 2F", "04 10 4E E9 00 01 02 07 EB 63 82"
                }, commands);
                // The dialogs edit their own Model copies, so the shared reading still holds 56.4
                // after the edits.
                Assert.Equal("56.4", reading.AbsorbVoltage);

                foreach (var command in commands)
                    Assert.StartsWith(command.Replace(" ", "").Substring(0, 12), service.WriteCommand(Device.Port, command));
                // A fresh read proves the device stored each value, and that GetRs485 decodes each
                // one back to the string that was entered.
                var written = Read(service);
                Assert.Equal(new[] { "57.6", "60", "3000" }, new[] { written.AbsorbVoltage, written.InverterOutputFrequencySet, written.GridLVPSlowProtetionTime });
                Assert.Equal(2027, written.Year);
            }
        }

        [Fact]
        public void AnalyseDataShowsRelaysStateAndPowerFlows()
        {
            using (new Device("ph1100"))
            {
                var service = new ComService();
                var r = Read(service);
                // AnalyseData turns the reading into one States value per part, plus four flow
                // codes in CurOrient.
                var states = service.AnalyseData(r);
                Assert.Equal(new[] { States.Have, States.Have, States.Have, States.Have, States.Have },
                    new[] { states.AcState, states.PvState, states.LoadState, states.BatState, states.CoreState });
                // The reading has grid, PV, load and battery all active, so all four flow slots
                // are filled.
                Assert.Equal(new[] { "WLtoR", "NTtoB", "ELtoR", "STtoB" }, states.CurOrient);

                // The in-memory reading is edited and analysed again, which tests AnalyseData
                // without another device read.
                r.GridRelayState = "Abnormal";
                r.PvRelay = "Disconnected";
                r.ChargerPower = "0 W";
                r.BattPower = "-300 W";
                r.WorkState = "Standby";
                states = service.AnalyseData(r);
                Assert.Equal(new[] { States.Warning, States.NotHave, States.NotHave }, new[] { states.AcState, states.PvState, states.CoreState });
                // With charger power at 0 W the second slot becomes null. Negative battery power
                // turns the fourth code from STtoB to SBtoT.
                Assert.Equal(new[] { "WLtoR", null, "ELtoR", "SBtoT" }, states.CurOrient);

                // A warning text alone is enough to raise CoreState to Warning.
                r.InverterWarningMessage = "Overload;";
                Assert.Equal(States.Warning, service.AnalyseData(r).CoreState);
            }
        }

        [Fact]
        public void ASilentDeviceOrAShortBlockGiveAnError()
        {
            // Without the 04 entries the device never answers. ScanPort then returns null rather
            // than an error result, while GetRs485 returns an error result saying "Data invalid.".
            using (new Device("ph1100", Device.TableWithout("ph1100", "04")))
            {
                Assert.Null(new ComService().ScanPort());
                var result = new ComService().GetRs485(Device.Port);
                Assert.Equal(ReturnTypes.Error, result.ReturnType);
                Assert.Equal("Data invalid.", result.Result);
            }
            // With only the 4EED entry gone, the first block still reads but a later one fails,
            // and the message names the failing part.
            using (new Device("ph1100", Device.TableWithout("ph1100", "04 4EED")))
            {
                var result = new ComService().GetRs485(Device.Port);
                Assert.Equal(ReturnTypes.Error, result.ReturnType);
                Assert.Equal("part2~5_1 Data invalid.", result.Result);
            }
            // Losing the 62B1 entry also ends in an error result; its message text is not checked.
            using (new Device("ph1100", Device.TableWithout("ph1100", "04 62B1")))
            {
                Assert.Equal(ReturnTypes.Error, new ComService().GetRs485(Device.Port).ReturnType);
            }
        }
    }
}
