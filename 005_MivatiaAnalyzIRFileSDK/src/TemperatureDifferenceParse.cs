using System;

namespace Mivatia.AnalyzIRFileSDK
{
    static class TemperatureDifferenceParse
    {
        const string CELSIUR_UNIT_STR = "℃";
        const string KELVIN_UNIT_STR = "K";
        /// <summary>
        /// Format writes "℉"; the plain letter "F" is accepted too. Both are one character.
        /// </summary>
        const string FAHRENHEIT_UNIT_STR = "℉";
        const string FAHRENHEIT_LETTER_STR = "F";

        internal static bool TryParse(string text, out TemperatureDifference value, out TemperatureUnit unit)
        {
            value = new TemperatureDifference();
            unit = TemperatureDifferenceFormatInfo.CurrentInfo.Unit;
            // Only one suffix is stripped. The number is parsed with the current culture's float
            // rules.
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

            // On a failed parse, value stays at zero difference and unit may already hold the
            // suffix's unit.
            float numValue = 0;
            if (Single.TryParse(text, out numValue))
            {
                value = new TemperatureDifference(numValue, unit);
                return true;
            }
            return false;
        }
    }
}
