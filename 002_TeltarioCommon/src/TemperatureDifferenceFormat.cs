/*
 * Converts temperature differences between Celsius, Fahrenheit and kelvin and renders them as
 * text. Unlike absolute temperatures, a difference only scales: Celsius and kelvin steps are equal
 * in size and one Celsius step is 1.8 Fahrenheit steps, so no 273.15 or 32 offsets appear. Format
 * converts the stored kelvin difference to the format info's unit, applies its fixed-point pattern
 * and optionally adds the unit symbol.
 */
using System;
using System.Text;

namespace Teltario.Common
{
    static class TemperatureDifferenceFormat
    {
        /// <summary>
        /// These symbols match TemperatureFormat's, so differences and temperatures print alike.
        /// </summary>
        private const string CELSIUR_UNIT_STR = "℃";
        private const string KELVIN_UNIT_STR = "K";
        private const string FAHRENHEIT_UNIT_STR = "F";

        internal static string Format(TemperatureDifference temperatureDifference, TemperatureDifferenceFormatInfo tfi, bool withUnit)
        {
            float value = TemperatureDifferenceFormat.Convert(TemperatureUnit.Kelvin, tfi.Unit, temperatureDifference.KelvinDifference);
            return FormatCustomized(value, tfi.DecimalFormat, tfi.Unit, withUnit);
        }

        internal static float Convert(TemperatureUnit fromUnit, TemperatureUnit toUnit, float value)
        {
            float result = value;
            // Any pair without a case, including same-unit conversions, returns the value
            // unchanged; Fahrenheit to kelvin and back route through Celsius.
            switch (fromUnit)
            {
                case TemperatureUnit.Celsiur:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Fahrenheit:
                            result = CelsiurToFahrenheit(value);
                            break;
                        case TemperatureUnit.Kelvin:
                            result = CelsiurToKelvin(value);
                            break;
                    }
                    break;
                case TemperatureUnit.Fahrenheit:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            result = FahrenheitToCelsiur(value);
                            break;
                        case TemperatureUnit.Kelvin:
                            // 18 F of difference becomes 10 ℃ and then, unchanged, 10 K.
                            result = CelsiurToKelvin(FahrenheitToCelsiur(value));
                            break;
                    }
                    break;
                case TemperatureUnit.Kelvin:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            result = KelvinToCelsiur(value);
                            break;
                        case TemperatureUnit.Fahrenheit:
                            result = CelsiurToFahrenheit(KelvinToCelsiur(value));
                            break;
                    }
                    break;
            }

            return result;
        }

        private static float CelsiurToKelvin(float value)
        {
            // No offset: a difference of 10 ℃ is also 10 K.
            return value;
        }
        private static float KelvinToCelsiur(float value)
        {
            return value ;
        }
        private static float FahrenheitToCelsiur(float value)
        {
            // Computed in double and narrowed to float; 9 F gives 5.
            return (float)(value / 1.8);
        }
        private static float CelsiurToFahrenheit(float value)
        {
            return (float)(1.8 * value);
        }

        private static string FormatCustomized(float value, string format, TemperatureUnit unit, bool withUnit)
        {
            // The number uses the current culture's decimal separator; with "F1", 5 becomes "5.0".
            string converted = value.ToString(format);
            if (withUnit)
            {
                // A unit outside the three cases adds nothing, leaving the bare number.
                switch (unit)
                {
                    case TemperatureUnit.Celsiur:
                        converted += " " + CELSIUR_UNIT_STR;
                        break;
                    case TemperatureUnit.Fahrenheit:
                        converted += " " + FAHRENHEIT_UNIT_STR;
                        break;
                    case TemperatureUnit.Kelvin:
                        converted += " " + KELVIN_UNIT_STR;
                        break;
                }
            }

            return converted;
        }
    }
}
