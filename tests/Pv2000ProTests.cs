/*
 * Tests Pv2000ProComSer reads and writes, ParamSettingVm's choice lists, and
 * Pv2000ProParse.AnimationAnalyze against the device Device serves. Parameter frames are rebuilt
 * by ConfirmFrames, written, and compared field by field after a fresh read. Every write reply is
 * checked against Echo exactly, CRC included. Silent and short replies are shown to throw from
 * GetData, and a database class checks DataVm over Pv2000ProDs.
 */
using System;
using System.Linq;
using DSL;
using Infrastructure.Services;
using Model;
using PelvoTia;
using Pv2000Pro.Mod;
using Pv2000Pro.Services;
using Pv2000Pro.ViewModules;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class Pv2000ProTests
    {
        /// <summary>
        /// The two frames ParamSettingVm.Confirm builds from its Param (Confirm itself needs a
        /// Window, which Mono cannot load).
        /// </summary>
        private static string[] ConfirmFrames(Param p)
        {
            // For example, "10.5 V" gives 10.5, times 10 is 105, written as 0069. The int cast
            // truncates any fraction left over after scaling.
            string Tenths(string v) => ((int)(v.GetNumFromString() * 10)).ToString("X4");
            // For example, "20A" gives 20, written as 0014.
            string Whole(string v) => ((int)v.GetNumFromString()).ToString("X4");
            // The first frame writes ten registers from 7918 (0x0A registers, 0x14 = 20 bytes):
            // frequency type, voltage type, shutdown, absorption, float, bulk current, buzzer, two
            // FFFF registers and backlight. The second writes six registers from 7923 (0x0C = 12
            // bytes).
            return new[]
            {
                StringOperater.Insstance.GenerateCRC(
                    $"{Pv2000ProParse.DeviceId:X2} 10 79 18 00 0A 14 {p.GridFrequencyType:X4} {p.GridVoltageType.GetNum(1).Item2:X4} {Tenths(p.ShutdownVoltage)} {Tenths(p.AbsorptionChargeVoltage)} {Tenths(p.FloatChargeVoltage)} {Whole(p.BulkCurrent)} {p.Buzzer:X4} FF FF FF FF {p.EnableBacklight:X4}"),
                StringOperater.Insstance.GenerateCRC(
                    $"{Pv2000ProParse.DeviceId:X2} 10 79 23 00 06 0C {Whole(p.GridChargeCurrent)} {p.OutPriority:X4} {p.ChgPriority:X4} {Tenths(p.Point2Inv)} {Tenths(p.Point2Grid)} {p.GridPowerOn:X4}")
            };
        }

        /// <summary>
        /// The reply a device gives to a function-10 frame: its first six bytes and their CRC.
        /// </summary>
        private static string Echo(string frame)
        {
            // 17 characters are six bytes with their spaces, such as "0A 10 7D 00 00 01": address,
            // function, start register and register count.
            return StringOperater.Insstance.GenerateCRC(frame.Substring(0, 17)).Replace(" ", "");
        }

        [Fact]
        public void ScanPortFindsTheDevice()
        {
            using (new Device("pv2000pro"))
            {
                // This ScanPort is static and returns the port name, or null when nothing answers.
                Assert.Equal(Device.Port, Pv2000ProComSer.ScanPort());
            }
        }

        [Fact]
        public void GetDataReadsSettingsAndState()
        {
            using (new Device("pv2000pro"))
            {
                // Settings come back as text with units, such as "10.5 V" and "20A", while live
                // values and class codes come back as numbers.
                var d = new Pv2000ProComSer().GetData(Device.Port);
                Assert.Equal("230V", d.GridVoltageType);
                Assert.Equal("10.5 V", d.ShutdownVoltage);
                Assert.Equal("20A", d.BulkCurrent);
                Assert.Equal(1, d.EnableBacklight);
                Assert.Equal("10A", d.GridChargeCurrent);
                Assert.Equal("11.5 V", d.Point2Grid);
                Assert.Equal(1, d.GridPowerOn);
                Assert.Equal(12, d.BatClassInt);
                Assert.Equal(900, d.RatedPowerInt);
                // An empty fault text means no fault flag is set, and each alarm ends with a
                // semicolon.
                Assert.Equal("", d.SystemFault);
                Assert.Equal("Fan locked;", d.SystemAlarm);
                Assert.Equal(230, d.GridVoltage);
                Assert.Equal(5, d.BatteryCurrent);
                Assert.Equal(80, d.BatterySoc);
            }
        }

        [Fact]
        public void ParameterFramesAreWrittenAndReadBack()
        {
            using (new Device("pv2000pro"))
            {
                var ser = new Pv2000ProComSer();
                // The reading is copied into a Param for the view model, which builds its choice
                // lists from that Param's battery class and rated power.
                var vm = new ParamSettingVm(CopyServices.CopySourceToTaget<Param>(ser.GetData(Device.Port)) as Param);
                var p = vm.DeviceParam;
                p.GridFrequencyType = 1;
                p.GridVoltageType = "240V";
                // Values are picked from the view model's own lists, so the text read back can
                // match the chosen item exactly.
                p.ShutdownVoltage = vm.ShutdownVoltageItems.Last();
                p.AbsorptionChargeVoltage = vm.AbsorptionChargeColtageItems[3];
                p.FloatChargeVoltage = vm.FloatChargeVoltageItems.Last();
                p.BulkCurrent = vm.BulkCurrentItems.Last();
                p.Buzzer = 0;
                p.EnableBacklight = 0;
                p.GridChargeCurrent = vm.GridChargeCurrentItems.Last();
                p.OutPriority = 2;
                p.ChgPriority = 3;
                p.Point2Inv = vm.Point2InvItems[7];
                p.Point2Grid = vm.Point2GridItems.Last();
                p.GridPowerOn = 0;

                foreach (var frame in ConfirmFrames(p))
                {
                    // The reply must equal the echo character for character, CRC included.
                    Assert.Equal(Echo(frame), Pv2000ProComSer.WriteCommand(Device.Port, frame));
                }

                var back = CopyServices.CopySourceToTaget<Param>(ser.GetData(Device.Port));
                // An empty FindDifference shows that every edited field came back in the same text
                // form.
                Assert.Empty(CopyServices.FindDifference(p, back));
            }
        }

        [Fact]
        public void RemoteFramesReachTheDevice()
        {
            using (new Device("pv2000pro"))
            {
                // Pv2000ProVm.RemoteSet's Restore, Reset and Shutdown frames.
                foreach (var frame in new[] { "0A 10 7D 00 00 01 02 00 01 B9 A7", "0A 10 7D 01 00 01 02 00 01 B8 76", "0A 10 7D 02 00 01 02 00 01 B8 45" })
                {
                    // The three frames differ only in register (7D00, 7D01, 7D02) and CRC, and
                    // each writes the value 1.
                    Assert.Equal(Echo(frame), Pv2000ProComSer.WriteCommand(Device.Port, frame));
                }
            }
        }

        [Fact]
        public void ChoiceListsFollowBatteryClassAndRatedPower()
        {
            // With a 12 V battery at 700 W, bulk current runs from 10 to 30 A in 5 A steps, and
            // grid charge runs from 10 to 20 A.
            var v12 = new ParamSettingVm(CopyServices.CopySourceToTaget<Param>(new Pv2000ProM { BatClassInt = 12, RatedPowerInt = 700 }) as Param);
            Assert.Equal(new[] { "10A", "15A", "20A", "25A", "30A" }, v12.BulkCurrentItems);
            Assert.Equal(new[] { "10A", "15A", "20A" }, v12.GridChargeCurrentItems);
            Assert.Equal("10.0 V", v12.ShutdownVoltageItems.First());
            Assert.Equal("12.0 V", v12.ShutdownVoltageItems.Last());
            // 10.0 to 12.0 V in 0.1 V steps gives 21 entries.
            Assert.Equal(21, v12.ShutdownVoltageItems.Count);

            var v24 = new ParamSettingVm(CopyServices.CopySourceToTaget<Param>(new Pv2000ProM { BatClassInt = 24, RatedPowerInt = 1800 }) as Param);
            // At 24 V and 1800 W the bulk list is the whole of Pv2000ProParse.BulkCurrent, and
            // grid charge starts lower, at 5 A.
            Assert.Equal(Pv2000ProParse.BulkCurrent, v24.BulkCurrentItems);
            Assert.Equal(new[] { "5A", "10A", "15A" }, v24.GridChargeCurrentItems);
            // At 24 V the float choices move in 0.2 V steps.
            Assert.Equal(new[] { "27.0 V", "27.2 V", "27.4 V" }, v24.FloatChargeVoltageItems);
            Assert.Equal("28.0 V", v24.Point2InvItems.Last());
            Assert.Equal("22.0 V", v24.Point2GridItems.First());
        }

        [Fact]
        public void AnimationAnalyzeDrawsFlowsAndFault()
        {
            // Grid, PV and load are all present and battery current is positive, so every part is
            // Safe and the battery code is STtoB. Soc is copied from BatterySoc.
            var charging = Pv2000ProParse.AnimationAnalyze(new Pv2000ProM { GridVoltage = 230, PvPower = 200, LoadPower = 300, BatteryVoltage = 13.5, BatteryCurrent = 5, BatterySoc = 80 });
            Assert.Equal(new[] { States.Safe, States.Safe, States.Safe, States.Safe, States.Safe },
                new[] { charging.AcState, charging.PvState, charging.LoadState, charging.BatState, charging.CoreState });
            Assert.Equal(new[] { "WLtoR", "NTtoB", "ELtoR", "STtoB" }, charging.CurOrient);
            Assert.Equal(80, charging.Soc);

            // With no grid or PV values, those two states become Normal and their flow slots null.
            // The negative current gives SBtoT, and the fault text makes CoreState Danger.
            var faulted = Pv2000ProParse.AnimationAnalyze(new Pv2000ProM { LoadPower = 100, BatteryVoltage = 12.1, BatteryCurrent = -8.5, SystemFault = "Output overload;" });
            Assert.Equal(new[] { States.Normal, States.Normal, States.Safe, States.Safe, States.Danger },
                new[] { faulted.AcState, faulted.PvState, faulted.LoadState, faulted.BatState, faulted.CoreState });
            Assert.Equal(new[] { null, null, "ELtoR", "SBtoT" }, faulted.CurOrient);
        }

        [Fact]
        public void SilentPortIsNotFoundAndGivesNoReading()
        {
            // Without the 0A entries the device is silent: ScanPort gives null, GetData throws,
            // and the write returns the time-out text.
            using (new Device("pv2000pro", Device.TableWithout("pv2000pro", "0A")))
            {
                Assert.Null(Pv2000ProComSer.ScanPort());
                Assert.Throws<Exception>(() => new Pv2000ProComSer().GetData(Device.Port));
                Assert.Equal("write command time out", Pv2000ProComSer.WriteCommand(Device.Port, "0A 10 7D 01 00 01 02 00 01 B8 76"));
            }
        }

        [Fact]
        public void ShortReplyGivesNoReading()
        {
            // Leaving out only the 7530 entry makes one reply short, and the exception message
            // names that register.
            using (new Device("pv2000pro", Device.TableWithout("pv2000pro", "0A 7530")))
            {
                var ex = Assert.Throws<Exception>(() => new Pv2000ProComSer().GetData(Device.Port));
                Assert.Contains("7530", ex.Message);
            }
        }
    }

    /// <summary>
    /// This class shares the Database collection, so it never runs at the same time as the other
    /// store tests.
    /// </summary>
    [Collection("Database")]
    public class Pv2000ProDataTests
    {
        [Fact]
        public void DataVmLoadsAndClearsStoredReadings()
        {
            // Deleting first leaves only the row created next.
            Pv2000ProDs.Delete();
            // The row holds a text voltage and a negative current, and both are checked after
            // loading to confirm they survive storage.
            Pv2000ProDs.Create(new Pv2000ProM { BatClassInt = 12, ShutdownVoltage = "10.5 V", BatteryCurrent = -2.5, RecordTime = DateTime.Now });
            var vm = new DataVm();
            var stored = Assert.Single(vm.Pv2000Pro);
            Assert.Equal("10.5 V", stored.ShutdownVoltage);
            Assert.Equal(-2.5, stored.BatteryCurrent);

            // Clearing empties both the loaded list and the store.
            vm.ClearCommand.Execute();

            Assert.Empty(vm.Pv2000Pro);
            Assert.Empty(Pv2000ProDs.Retrieve());
        }
    }
}
