/*
 * Drives Ep2000Server against a simulated device on a serial port. Each Device, held in a using
 * block, sets up the named device on Device.Port for that block. The tests read every field, write
 * the read-in frame and read it back, check the Rangelist choices the dialog queries, and cover a
 * silent port and an unknown battery class. Ep2000ProStoreTests separately checks Retrieve and
 * ClearData in the shared Database collection.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Ep2000Pro.Services;
using Infrastructure.Models;
using Infrastructure.Services;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class Ep2000ProTests
    {
        /// <summary>
        /// Every test goes through this one shared server instance.
        /// </summary>
        private static readonly Ep2000Server Server = Ep2000Server.Instance;

        /// <summary>
        /// The read-in frame that SaveReadinData builds for 60Hz, 240V, 11.5V, 14.4V, 13.7V, 30A,
        /// Silence and grid charge, key sound and backlight Disable (Ep2000ReadinViewModel cannot
        /// be loaded under Mono: its Visibility fields need PresentationCore).
        /// </summary>
        private static readonly string Frame = StringOperater.Insstance.GenerateCRC(
            "0A 10 79 18 00 0A 14 0001 00F0 0073 0090 0089 001E 0001 0001 0001 0000");

        [Fact]
        public void GetDataFromProtDecodesEveryField()
        {
            Ep2000Model d;
            using (new Device("ep2000pro"))
                d = Read();
            // The SOC is written as 90.0 and the charge current as 5 because each value in the
            // object array must match the field's own type, a double and an int.
            Assert.Equal(new object[] { "12V", "1000", "23800", "Long delay", WorkingMode.Normal, "230.1", "230", "35", "13.6", 90.0, 5 },
                new object[] { d.BatClass, d.RatedPower, d.SoftwareVersion, d.DelayType, d.WorkingMode, d.GridVoltage, d.OutputVoltage, d.LoadPercent, d.BatteryVoltage, d.BattSoc, d.ChargeCurrent });
            // Settings lists the ten setting fields in a fixed order, so the whole read-back is
            // compared as one array.
            Assert.Equal(new[] { "50Hz", "230V", "10.5V", "14.1V", "13.5V", "20A", "Normal", "Enable", "Enable", "Enable" }, Settings(d));
        }

        [Fact]
        public void ReadinFrameIsWrittenAndReadBackAsTheDialogsChoices()
        {
            Ep2000Model d;
            using (new Device("ep2000pro"))
            {
                // The expected reply is Frame's first six bytes with their own CRC, so the device
                // answers the write with its header and not the data.
                using (var sp = NewPort())
                    Assert.Equal(StringOperater.Insstance.GenerateCRC("0A 10 79 18 00 0A"), Server.ReadinCommand(Frame, sp));
                // Reading again inside the same Device block shows that the device kept what was
                // written.
                d = Read();
            }
            Assert.Equal(new[] { "60Hz", "240V", "11.5V", "14.4V", "13.7V", "30A", "Silence", "Disable", "Disable", "Disable" }, Settings(d));
            // The 12V class's lists hold what was read back, so the dialog shows it selected.
            var lists = new[] { "GridFrequencyType", "GridVoltageType", "ShutdownVoltage12", "AbsorptionChargeVoltage12", "FloatChargeVoltage12V", "BulkChargeCurrent", "BuzzerSilence" };
            // List names pair by index with Settings, so the i-th setting must appear among the
            // choices of the i-th list. The last three settings have no list here.
            for (var i = 0; i < lists.Length; i++)
                Assert.Contains(Settings(d)[i], Choices(lists[i]));
        }

        [Fact]
        public void RangelistAnswersTheDialogsQueriesFor12And24VClasses()
        {
            Assert.Equal(new[] { 0, 1 }, new[] { "12V", "24V" }.Select(c => Id("BatClass", c)));
            Assert.Equal(new[] { 0, 0 }, new[] { Id("GridFrequencyType", "50Hz"), Id("BuzzerSilence", "Normal") });
            // Both classes use the same three list names built from the class number, for example
            // ShutdownVoltage24 and FloatChargeVoltage24V.
            foreach (var c in new[] { 12, 24 })
                foreach (var name in new[] { "ShutdownVoltage" + c, "AbsorptionChargeVoltage" + c, "FloatChargeVoltage" + c + "V" })
                    Assert.All(Choices(name), v => Assert.InRange(v.GetNumFromString() / c, 0.8, 1.25));
            // GetValue keeps the currents between its bounds by the number before "A".
            Assert.Equal(Enumerable.Range(1, 8).Select(i => i * 5), Choices("BulkChargeCurrent").Select(v => int.Parse(v.Replace("A", ""))));
        }

        [Fact]
        public void SilentPortThrowsAndAnswersNoReadin()
        {
            // The table file for this run lacks the 0A entries, so nothing answers on the port.
            var table = Device.TableWithout("ep2000pro", "0A");
            using (new Device("ep2000pro", table))
            using (var sp = NewPort())
            {
                // The failed read throws a plain Exception whose message holds Time Out, and the
                // port is left closed afterwards.
                Assert.Contains("Time Out", Assert.Throws<Exception>(() => Server.GetDataFromProt(sp)).Message);
                Assert.False(sp.IsOpen);
                // ReadinCommand reports the missing reply as an empty string instead of throwing.
                Assert.Equal("", Server.ReadinCommand(Frame, sp));
            }
            // The table is a file made for this test alone, so it is removed once the block ends.
            File.Delete(table);
        }

        [Fact]
        public void UnknownBatClassIsLeftEmptyAndTheRestIsRead()
        {
            var table = Device.TableWithout("ep2000pro", "0A 7530");
            // The appended line takes the place of the removed 0A 7530 reply and carries a battery
            // class the server does not know.
            File.AppendAllText(table, "0A 7530 0002 03E8 5CF8 0001\n");
            Ep2000Model d;
            using (new Device("ep2000pro", table))
                d = Read();
            File.Delete(table);
            // Only BatClass stays null. The delay type and the low-voltage setting are still
            // decoded from the other replies.
            Assert.Null(d.BatClass);
            Assert.Equal("Long delay", d.DelayType);
            Assert.Equal("10.5V", d.BatteryLowVoltage);
        }

        /// <summary>
        /// The port as the view model builds it for a main run.
        /// </summary>
        private static SerialPort NewPort()
        {
            return new SerialPort(Device.Port, 9600) { ReadTimeout = 1000, WriteTimeout = 1000, RtsEnable = true };
        }

        private static Ep2000Model Read()
        {
            // Each read builds and disposes its own port, so no open port carries over between
            // reads.
            using (var sp = NewPort())
                return (Ep2000Model)Server.GetDataFromProt(sp);
        }

        private static string[] Settings(Ep2000Model d)
        {
            return new[] { d.GridFrequencyType, d.GridVoltageType, d.BatteryLowVoltage, d.ConstantChargeVoltage, d.FloatChargeVoltage, d.BulkChargeCurrent, d.BuzzerSilence, d.EnableGridCharge, d.EnableKeySound, d.EnableBacklight };
        }

        private static string[] Choices(string name)
        {
            // Keeps the Ep2000Pro entries of Rangelist for one setting name, in list order.
            return Ep2000Server.Rangelist.Where(s => s.Kind == "Ep2000Pro" && s.Name == name).Select(s => s.Value).ToArray();
        }

        private static int Id(string name, string value)
        {
            // Single fails on a value that is missing and also on one that is listed twice under
            // the same name.
            return Ep2000Server.Rangelist.Single(s => s.Kind == "Ep2000Pro" && s.Name == name && s.Value == value).Id;
        }
    }

    [Collection("Database")]
    public class Ep2000ProStoreTests
    {
        [Fact]
        public void StoredReadingsAreRetrievedAndCleared()
        {
            var server = Ep2000Server.Instance;
            // Clearing first means Assert.Single sees only the row added below.
            server.ClearData();
            using (var db = new PMEntity())
            {
                // The row is added through PMEntity directly, so Retrieve is tested apart from any
                // save path of the server.
                db.Ep2000Models.Add(new Ep2000Model { RecordTime = DateTime.Now, BatClass = "24V", BatteryLowVoltage = "21V", WorkingMode = WorkingMode.OnBatt, BattSoc = 80 });
                db.SaveChanges();
            }
            var stored = Assert.IsType<Ep2000Model>(Assert.Single(server.Retrieve()));
            // BattSoc is written as 80.0 because an int 80 in the object array would not equal the
            // double the field holds.
            Assert.Equal(new object[] { "24V", "21V", WorkingMode.OnBatt, 80.0 }, new object[] { stored.BatClass, stored.BatteryLowVoltage, stored.WorkingMode, stored.BattSoc });
            server.ClearData();
            Assert.Empty(server.Retrieve());
        }
    }
}
