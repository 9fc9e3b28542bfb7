/*
 * Drives the Ep3000 services against a simulated ups on a serial port. The port check must report
 * the battery type and voltage class. GetDataFromProt must decode the Q1 reply and apply its
 * special cases, give the same values under any thread culture, and fail on a silent or short
 * reply. AnalyzeMode is tested on bare models for each working mode and for the charge of each
 * battery type. Ep3000StoreTests checks Retrieve and ClearData against the shared database.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Ep3000.Services;
using Infrastructure.Models;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class Ep3000Tests
    {
        /// <summary>
        /// The port as the view model's workers build it.
        /// </summary>
        private static SerialPort Port()
        {
            return new SerialPort(Device.Port, 2400) { ReadTimeout = 2000, WriteTimeout = 2000, RtsEnable = true, Encoding = Encoding.ASCII };
        }

        /// <summary>
        /// The ups state with the given lines added; a later line wins.
        /// </summary>
        private static string State(params string[] lines)
        {
            // The given lines go after the table's own lines, which is why a later line overrides
            // an earlier one.
            var path = Device.TableWithout("ups");
            File.AppendAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// The out values are only checked and never passed in, so each row's state lines alone
        /// must decide them. An empty row gives the table's defaults, 24V and 230.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "24V", 230)]
        [InlineData(new[] { "input 118.0", "battery 13.6" }, "12V", 120)]
        [InlineData(new[] { "battery 54.8", "status 10000001" }, "48V", 0)]
        public void PortCheckFindsTheUpsWithBatteryTypeAndVoltageClass(string[] state, string batType, int voltType)
        {
            using (new Device("ups", State(state)))
            {
                string bat;
                int volt;
                Assert.True(SencePortServer.IsPortCorrect(Port(), out bat, out volt));
                Assert.Equal(batType, bat);
                Assert.Equal(voltType, volt);
                // The port-name overload gives the same.
                Assert.True(SencePortServer.IsPortCorrect(Device.Port, out bat, out volt));
                Assert.Equal(new object[] { batType, voltType }, new object[] { bat, volt });
            }
        }

        [Fact]
        public void GetDataFromProtReadsEveryField()
        {
            using (new Device("ups"))
            {
                var d = (Ep3000Model)Ep3000Server.Instance.GetDataFromProt(Port());
                // The charge current is an int while the other fields are strings, so it is
                // checked on its own.
                Assert.Equal(new[] { "228.5", "140", "230.1", "25", "50.1", "27.4", "30.5", "50", "00000001", "No Fault" },
                    new[] { d.InputVoltage, d.InputFaultVoltage, d.OutputVoltage, d.OutputCurrent, d.InputFrequency,
                        d.BatteryVoltage, d.Temperature, d.LoadFrequency, d.UpsStatus, d.Abnormity });
                Assert.Equal(2, d.ChargeCurrent);
            }
        }

        [Fact]
        public void RepliesAreReadAlikeUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so parsing or formatting by the thread culture
            // would change values such as 228.5. The assertions require a point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (new Device("ups"))
                {
                    string bat;
                    int volt;
                    Assert.True(SencePortServer.IsPortCorrect(Port(), out bat, out volt));
                    Assert.Equal("24V", bat);
                    var d = (Ep3000Model)Ep3000Server.Instance.GetDataFromProt(Port());
                    Assert.Equal(new[] { "228.5", "27.4", "30.5", "50" }, new[] { d.InputVoltage, d.BatteryVoltage, d.Temperature, d.LoadFrequency });
                }
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assertion from leaving de-DE on
                // the thread for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetDataFromProtAppliesItsReplyRules()
        {
            // No output zeroes the load frequency; the over-voltage text gets its fixed message.
            using (new Device("ups", State("output 0", "alarm Battery Over Volage")))
            {
                var d = (Ep3000Model)Ep3000Server.Instance.GetDataFromProt(Port());
                Assert.Equal("0", d.LoadFrequency);
                Assert.Equal("Battery Over Voltage", d.Abnormity);
            }
            // An all-zero Q1 reply is no reading.
            using (new Device("ups", State("input 0", "fault 0", "output 0", "load 0", "input_frequency 0", "battery 0")))
                Assert.Null(Ep3000Server.Instance.GetDataFromProt(Port()));
        }

        [Fact]
        public void SilentDeviceGivesTheTimeOutMessage()
        {
            using (new Device("ups", Device.TableWithout("ups", "")))
            {
                var ex = Assert.Throws<Exception>(() => Ep3000Server.Instance.GetDataFromProt(Port()));
                // The message holds the command sent, Q1 with its carriage return, and nothing
                // after the received marker, because no byte came back.
                Assert.Equal("[Ep3000Server][GetData]:Time Out.Command :-Q1\r.Recevied:-", ex.Message);
            }
        }

        [Fact]
        public void ShortQ1ReplyFailsTheReading()
        {
            // This status has four characters against eight in the other replies. The reading then
            // fails with ArgumentOutOfRangeException instead of giving a model.
            using (new Device("ups", State("status 0001")))
                Assert.Throws<ArgumentOutOfRangeException>(() => Ep3000Server.Instance.GetDataFromProt(Port()));
        }

        /// <summary>
        /// With output 0.0, the fourth status character decides Fault over Standby. The first
        /// character alone gives OnBatt, and adding the second or the seventh gives OffBatt. The
        /// third gives Bypass, yet with the fifth also set and a 200.0 input the row expects
        /// Normal. A 150.0 input counts as OnBatt for class 230 but as Normal for class 0.
        /// </summary>
        [Theory]
        [InlineData("00010001", "0.0", 230, WorkingMode.Fault)]
        [InlineData("00000001", "0.0", 230, WorkingMode.Standby)]
        [InlineData("10000001", "230.0", 230, WorkingMode.OnBatt)]
        [InlineData("00000001", "230.0", 230, WorkingMode.OnBatt, "150.0")]
        [InlineData("11000001", "230.0", 230, WorkingMode.OffBatt)]
        [InlineData("10000011", "230.0", 230, WorkingMode.OffBatt)]
        [InlineData("00100001", "230.0", 230, WorkingMode.Bypass)]
        [InlineData("00101001", "230.0", 230, WorkingMode.Normal, "200.0")]
        [InlineData("00000001", "230.0", 0, WorkingMode.Normal, "150.0")]
        public void AnalyzeModeGivesEveryMode(string status, string output, int voltType, WorkingMode mode, string input = "230.0")
        {
            // The battery voltage and the 24V type stay fixed, so only the status, the voltages
            // and the class vary between rows.
            var d = new Ep3000Model { UpsStatus = status, InputVoltage = input, OutputVoltage = output, BatteryVoltage = "27.4" };
            d.AnalyzeMode("24V", voltType);
            Assert.Equal(mode, d.WorkingMode);
        }

        /// <summary>
        /// The same 00000001 status and 230.0 voltages run in every row, so the battery type and
        /// voltage alone set the charge. An empty type leaves BattSoc null.
        /// </summary>
        [Theory]
        [InlineData("12V", "11.6", 50.0)]
        [InlineData("24V", "27.4", 100.0)]
        [InlineData("48V", "40.0", 0.0)]
        [InlineData("", "27.4", null)]
        public void AnalyzeModeGivesTheChargeForTheBatteryType(string batType, string battery, double? soc)
        {
            var d = new Ep3000Model { UpsStatus = "00000001", InputVoltage = "230.0", OutputVoltage = "230.0", BatteryVoltage = battery };
            d.AnalyzeMode(batType, 230);
            Assert.Equal(soc, d.BattSoc);
        }
    }

    [Collection("Database")]
    public class Ep3000StoreTests
    {
        [Fact]
        public void ReadingsAreRetrievedAndCleared()
        {
            // Clearing first makes the row added below the only one that Retrieve can return.
            Ep3000Server.Instance.ClearData();
            using (var db = new PMEntity())
            {
                db.Ep3000Models.Add(new Ep3000Model { RecordTime = DateTime.Now, InputVoltage = "228.5", WorkingMode = WorkingMode.OnBatt, BattSoc = 50 });
                db.SaveChanges();
            }
            // Retrieve's items are cast back to Ep3000Model to read the stored fields.
            var stored = (Ep3000Model)Assert.Single(Ep3000Server.Instance.Retrieve());
            Assert.Equal("228.5", stored.InputVoltage);
            Assert.Equal(WorkingMode.OnBatt, stored.WorkingMode);
            Assert.Equal(50, stored.BattSoc);
            Ep3000Server.Instance.ClearData();
            Assert.Empty(Ep3000Server.Instance.Retrieve());
        }
    }
}
