/*
 * The PH1000's text tables, indexed by Ph1000ComSer: the inverter's work states and the bits of its
 * two error words and its warning word. AnalysisPh1000 turns a reading into the diagram's
 * states.
 */
using System.Globalization;
using Model;
using PelvoTia;

namespace PH1000.Services
{
    public static class PH1000Parse
    {
        public static readonly string[] WorkState =
        {
            "Power on", "Self test", "Off grid", "Grid tie", "Bypass", "Stop", "Grid charging"
        };

        public static readonly string[] InvErrorMessage1 =
        {
            "Fan error", "Over temperature", "Battery voltage too high", "Battery voltage too low",
            "Output short circuited", "Output voltage too high", "Overload", "Bus voltage too high",
            "Bus soft start failed", "Main relay failed", "Output voltage sensor error", "Grid voltage sensor error",
            "Output current sensor error", "Grid current sensor error", "Load current sensor error", "Grid over current"
        };

        public static readonly string[] InvErrorMessage2 =
        {
            "Radiator over temperature", "Charger battery voltage class error", "Charger current sensor error", "Charger current uncontrollable",
            "Grid voltage too low", "Grid voltage too high", "Grid frequency too low", "Grid frequency too high",
            "Inverter over current", "Bus voltage too low", "Inverter soft start failed", "DC component in output",
            "Bus voltage sample error", "Insulation error", "Leakage current too high", "Parallel system error"
        };

        public static readonly string[] InvWarningMessage1 =
        {
            "Fan locked", "Over temperature", "Battery voltage low", "Battery voltage high",
            "Overload", "Output power derated", "PV energy weak", "Grid voltage high",
            "Grid voltage low", "Grid frequency high", "Grid frequency low", "Battery not connected",
            "EEPROM fault", "Clock fault", "Parallel communication lost", "Grid lost"
        };

        /// <summary>
        /// AC, PV, load and battery are Safe while they are there (grid voltage, PV power, load
        /// power, battery voltage), the device is Danger while it reports an error or a warning.
        /// Grid and PV power flow in, load power out, a positive battery current charges and a
        /// negative one discharges. A null reading keeps the previous states.
        /// </summary>
        public static DeviceStates AnalysisPh1000(DeviceStates previous, Ph1000Model reading)
        {
            if (reading == null)
            {
                return previous;
            }
            var gridPower = Number(reading.GridPower);
            var pvPower = Number(reading.PvPower);
            var loadPower = Number(reading.LoadPower);
            var batteryCurrent = Number(reading.BatteryCurrent);
            var states = new[]
            {
                Number(reading.GridVoltage) > 0 ? States.Safe : States.Normal,
                pvPower > 0 ? States.Safe : States.Normal,
                loadPower > 0 ? States.Safe : States.Normal,
                Number(reading.BatteryVoltage) > 0 ? States.Safe : States.Normal,
                string.IsNullOrEmpty(reading.ErrorMessage) && string.IsNullOrEmpty(reading.WarningMessage) ? States.Safe : States.Danger
            };
            var curOrient = new[]
            {
                gridPower > 0 ? "WLtoR" : null,
                pvPower > 0 ? "NTtoB" : null,
                loadPower > 0 ? "ELtoR" : null,
                batteryCurrent > 0 ? "STtoB" : batteryCurrent < 0 ? "SBtoT" : null
            };
            return new DeviceStates(states, Number(reading.BatterySoc), curOrient);
        }

        /// <summary>
        /// The number in front of a reading's unit: 52.4 for "52.4 V", 0 for no number.
        /// </summary>
        private static double Number(string reading)
        {
            double value;
            double.TryParse(reading?.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }
}
