/*
 * Takes the number out of a setting's display text such as "230V", "10.5 V" or "20A".
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Infrastructure.Services
{
    public static class StringParse
    {
        /// <summary>
        /// The first number in the text, or 0 when there is none: "10.5 V" gives 10.5.
        /// </summary>
        public static double GetNumFromString(this string str)
        {
            double number;
            var match = Regex.Match(str ?? string.Empty, @"\d+(\.\d+)?");
            return double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>
        /// Whether the text holds a number, and that number times unit as a whole number: "230V"
        /// with unit 1 gives (true, 230).
        /// </summary>
        public static Tuple<bool, int> GetNum(this string str, int unit)
        {
            var found = Regex.IsMatch(str ?? string.Empty, @"\d");
            return Tuple.Create(found, (int)(str.GetNumFromString() * unit));
        }
    }
}
