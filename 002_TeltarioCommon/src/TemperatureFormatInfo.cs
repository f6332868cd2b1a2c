/*
 * Holds the temperature unit and decimal places used for display, plus helpers that map each unit
 * to and from its symbol. CurrentInfo is one shared, writable instance, and TemperatureParse reads
 * its Unit as the default when the text carries no symbol.
 */
using System;

namespace Teltario.Common
{
    public sealed class TemperatureFormatInfo
    {
        /// <summary>
        /// Defaults to Celsiur with one decimal place; replacing it or changing its properties
        /// affects every reader.
        /// </summary>
        public static TemperatureFormatInfo CurrentInfo = new TemperatureFormatInfo(TemperatureUnit.Celsiur, 1);

        public TemperatureUnit Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public TemperatureFormatInfo(TemperatureUnit unit, int decimalPlaces)
        {
            Unit = unit;
            DecimalPlaces = decimalPlaces;
        }

        public string GetTemperatureUnitName()
        {
            return GetTemperatureUnitName(Unit);
        }
        public static string GetTemperatureUnitName(TemperatureUnit unit)
        {
            switch (unit)
            {
                case TemperatureUnit.Celsiur:
                    return "℃";
                case TemperatureUnit.Kelvin:
                    return "K";
                case TemperatureUnit.Fahrenheit:
                    return "F";
                default:
                    return String.Empty;
            }
        }
        /// <summary>
        /// Matching ignores case, so "k" and "f" are accepted; null or any other text yields
        /// Celsiur rather than failing.
        /// </summary>
        public static TemperatureUnit ToTemperatureUnit(string s)
        {
            if ("℃".Equals(s, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Celsiur;
            }
            else if ("K".Equals(s, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Kelvin;
            }
            else if ("F".Equals(s, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Fahrenheit;
            }
            else
                return TemperatureUnit.Celsiur;
        }
        public string DecimalFormat
        {
            get
            {
                // Builds a fixed-point format string, e.g. DecimalPlaces 2 gives "F2", so 21.456
                // formats as "21.46".
                return "F" + DecimalPlaces;
            }
        }
    }
}
