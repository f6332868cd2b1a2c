/*
 * Parses a temperature such as "-3.5F" into a Temperature and the unit its suffix names, using the
 * same symbols that TemperatureFormatInfo.GetTemperatureUnitName returns.
 */
using System;

namespace Teltario.Common
{
    internal static class TemperatureParse
    {
        internal static bool TryParse(string text, out Temperature value, out TemperatureUnit unit)
        {
            value = default(Temperature);
            // Without a recognised suffix, e.g. "20", the shared CurrentInfo unit applies, which
            // is Celsiur unless it was changed.
            unit = TemperatureFormatInfo.CurrentInfo.Unit;

            if (text.EndsWith("℃"))
            {
                text = text.Substring(0, text.Length - "℃".Length);
                unit = TemperatureUnit.Celsiur;
            }
            else if (text.EndsWith("F"))
            {
                text = text.Substring(0, text.Length - "F".Length);
                unit = TemperatureUnit.Fahrenheit;
            }
            else if (text.EndsWith("K"))
            {
                text = text.Substring(0, text.Length - "K".Length);
                unit = TemperatureUnit.Kelvin;
            }
            Single number = 0f;
            // A failed parse leaves value at its default, but unit may already be set from the
            // suffix, as with "xF".
            if (Single.TryParse(text, out number))
            {
                value = new Temperature(number, unit);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
