/*
 * The texts ComService puts in a reading for the device's state values (indexed by the value) and
 * for its error and warning words (one text per bit, lowest bit first).
 */
namespace PH1100.Models
{
    /// <summary>
    /// The arrays are readonly only as references, so writing to an element changes that text for
    /// every later reading.
    /// </summary>
    public static class Ph1100Parse
    {
        /// <summary>
        /// Five states, values 0 to 4; a value of 2 reads as Working, and a value of 5 or more has
        /// no entry.
        /// </summary>
        public static readonly string[] ChargerWorkstate = { "Initialization", "Self test", "Working", "Stop", "Fault" };

        /// <summary>
        /// Values 0 to 2: 1 reads as MPPT, 2 as Current limited.
        /// </summary>
        public static readonly string[] MpptState = { "Stop", "MPPT", "Current limited" };

        /// <summary>
        /// Values 0 to 3, from Not charging through Bulk and Absorb to Float.
        /// </summary>
        public static readonly string[] ChargingState = { "Not charging", "Bulk", "Absorb", "Float" };

        /// <summary>
        /// Relay states; the callers check the index against the last entry.
        /// </summary>
        public static readonly string[] ConnectState = { "Disconnected", "Connected", "Abnormal" };

        /// <summary>
        /// Inverter work states; the first one is the device at rest.
        /// </summary>
        public static readonly string[] WorkState = { "Standby", "Self test", "Off grid", "Grid tie", "Bypass", "Stop", "Grid charging" };

        /// <summary>
        /// Sixteen texts, one per bit of the charger's error word: 0x0005 sets bits 0 and 2 and
        /// gives Hardware protection and Current sensor error.
        /// </summary>
        public static readonly string[] ChaErrorMessage =
        {
            "Hardware protection", "Over current", "Current sensor error", "Over temperature",
            "PV voltage too high", "PV voltage too low", "Battery voltage too high", "Battery voltage too low",
            "Current uncontrollable", "Parameter error", "Fan error", "Battery reversed",
            "PV reversed", "Communication lost", "EEPROM error", "Internal error"
        };

        /// <summary>
        /// Same bit order as the errors; 0x0002 gives Battery temperature sensor missing, and bit
        /// 15 is Reserved.
        /// </summary>
        public static readonly string[] ChaWarningMessage =
        {
            "Fan warning", "Battery temperature sensor missing", "Battery temperature high", "Battery temperature low",
            "Battery voltage high", "Battery voltage low", "PV voltage high", "PV voltage low",
            "Radiator temperature high", "Output power derating", "Charge current limited", "Equalization due",
            "Clock error", "Parallel communication warning", "Settings not saved", "Reserved"
        };

        /// <summary>
        /// The inverter's first error word; 0x0040 sets bit 6 and gives Overload.
        /// </summary>
        public static readonly string[] InvErrorMessage1 =
        {
            "Fan error", "Over temperature", "Battery voltage too high", "Battery voltage too low",
            "Output short circuit", "Output voltage too high", "Overload", "Bus voltage too high",
            "Bus soft start failed", "Main relay failed", "Output voltage sensor error", "Grid voltage sensor error",
            "Output current sensor error", "Grid current sensor error", "Load current sensor error", "Grid over current"
        };

        /// <summary>
        /// The second error word; 0x0030 sets bits 4 and 5, giving Grid voltage too low and Grid
        /// voltage too high together.
        /// </summary>
        public static readonly string[] InvErrorMessage2 =
        {
            "Radiator over temperature", "Charger battery voltage class error", "Charger current sensor error", "Charger current uncontrollable",
            "Grid voltage too low", "Grid voltage too high", "Grid frequency too low", "Grid frequency too high",
            "Inverter over current", "Bus voltage too low", "Inverter soft start failed", "DC component in output",
            "Bus voltage sample error", "Insulation error", "Leakage current too high", "Parallel system error"
        };

        /// <summary>
        /// The inverter's warning word; 0x0800 sets bit 11 and gives Grid lost, and bit 15 is
        /// Reserved.
        /// </summary>
        public static readonly string[] InvWarningMessage1 =
        {
            "Fan warning", "Battery voltage low", "Overload", "Output power derating",
            "Grid voltage out of range", "Grid frequency out of range", "Battery disconnected", "Battery over charge",
            "EEPROM warning", "Clock warning", "Temperature high", "Grid lost",
            "PV power low", "Parallel warning", "Communication warning", "Reserved"
        };
    }
}
