/*
 * Parses a temperature difference from text such as "5K". A trailing unit symbol, if present,
 * picks the unit and is stripped off, and the rest is read as a Single. Without a symbol the unit
 * falls back to TemperatureDifferenceFormatInfo.CurrentInfo.Unit.
 */
using System;

namespace Teltario.Common
{
    internal static class TemperatureDifferenceParse
    {
        private const string CELSIUR_UNIT_STR = "℃";
        private const string KELVIN_UNIT_STR = "K";
        private const string FAHRENHEIT_UNIT_STR = "F";

        internal static bool TryParse(string text, out TemperatureDifference value, out TemperatureUnit unit)
        {
            // On failure value stays default, but unit may already hold the suffix's unit, e.g.
            // "abcK" returns false with unit Kelvin.
            value = default(TemperatureDifference);
            unit = TemperatureDifferenceFormatInfo.CurrentInfo.Unit;

            // text must be non-null, since EndsWith is called on it; only one suffix is stripped,
            // so "5KK" fails to parse.
            if (text.EndsWith(CELSIUR_UNIT_STR))
            {
                text = text.Substring(0, text.Length - CELSIUR_UNIT_STR.Length);
                unit = TemperatureUnit.Celsiur;
            }
            else if (text.EndsWith(FAHRENHEIT_UNIT_STR))
            {
                text = text.Substring(0, text.Length - FAHRENHEIT_UNIT_STR.Length);
                unit = TemperatureUnit.Fahrenheit;
            }
            else if (text.EndsWith(KELVIN_UNIT_STR))
            {
                text = text.Substring(0, text.Length - KELVIN_UNIT_STR.Length);
                unit = TemperatureUnit.Kelvin;
            }

            Single number = 0f;
            if (Single.TryParse(text, out number))
            {
                value = new TemperatureDifference(number, unit);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
