/*
 * Parses text such as "25.0 ℃", "77F" or "298.15" into a Temperature. If the text ends in one unit
 * symbol, that symbol is stripped and sets the unit; otherwise the shared
 * TemperatureFormatInfo.CurrentInfo unit applies. Single.TryParse reads the rest in the current
 * culture, which allows the space that Format writes before the symbol. The Temperature
 * constructor then converts the value to Kelvin.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
    static class TemperatureParse
    {
        const string CELSIUR_UNIT_STR = "℃";
        const string KELVIN_UNIT_STR = "K";
        /// <summary>
        /// Format writes "℉"; the plain letter "F" is accepted too. Both are one character.
        /// </summary>
        const string FAHRENHEIT_UNIT_STR = "℉";
        const string FAHRENHEIT_LETTER_STR = "F";

        internal static bool TryParse(string text, out Temperature value, out TemperatureUnit unit)
        {
            value = new Temperature();
            // A null text throws NullReferenceException at the first EndsWith call.
            unit = TemperatureFormatInfo.CurrentInfo.Unit;
            // Ordinal, because a culture compare may take "℉" for "℃".
            if (text.EndsWith(CELSIUR_UNIT_STR, StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - CELSIUR_UNIT_STR.Length);
                unit = TemperatureUnit.Celsiur;
            }
            else if (text.EndsWith(FAHRENHEIT_UNIT_STR, StringComparison.Ordinal) || text.EndsWith(FAHRENHEIT_LETTER_STR))
            {
                text = text.Substring(0, text.Length - FAHRENHEIT_UNIT_STR.Length);
                unit = TemperatureUnit.Fahrenheit;
            }
            else if (text.EndsWith(KELVIN_UNIT_STR))
            {
                text = text.Substring(0, text.Length - KELVIN_UNIT_STR.Length);
                unit = TemperatureUnit.Kelvin;
            }

            // Example: "77F" becomes 77 ℉ and then 298.15 K, and "25" under the default settings
            // becomes 25 ℃ and then 298.15 K.
            float numValue = 0;
            if (Single.TryParse(text, out numValue))
            {
                value = new Temperature(numValue,unit);
                return true;
            }
            return false;
        }
    }
}
