/*
 * Converts absolute temperatures between Celsius, Fahrenheit and kelvin and renders them as text.
 * Kelvin is the hub: Temperature stores kelvin, Format converts it to the format info's unit, and
 * Fahrenheit to kelvin or back goes through Celsius. Formatting applies the fixed-point pattern
 * and appends an optional unit symbol after a space.
 */
using System;
using System.Text;

namespace Teltario.Common
{
    static class TemperatureFormat
    {
        public const string CELSIUR_UNIT_STR = "℃";
        public const string KELVIN_UNIT_STR = "K";
        public const string FAHRENHEIT_UNIT_STR = "F";

        /// <summary>
        /// Offset between the kelvin and Celsius zero points; 0 ℃ is 273.15 K.
        /// </summary>
        private const float KELVIN_CELSIUR_ZERO = 273.15F;

        public static string Format(Temperature temperature, TemperatureFormatInfo tfi, bool withUnit)
        {
            float value = TemperatureFormat.Convert(TemperatureUnit.Kelvin, tfi.Unit, temperature.KelvinValue);
            // The format info is passed in, so callers may use a format other than the shared
            // current one.
            return FormatCustomized(value, tfi.DecimalFormat, tfi.Unit, withUnit);
        }

        /// <summary>
        /// 温度的单位换算方法
        /// </summary>
        /// <param name="fromUnit">原单位</param>
        /// <param name="toUnit">目标单位</param>
        /// <param name="value">原来的值</param>
        /// <returns>转换后的值</returns>
        public static float Convert(TemperatureUnit fromUnit, TemperatureUnit toUnit, float value)
        {
            float result = value;
            // Same-unit pairs and any unit without a case return the value unchanged.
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
                            // 212 F becomes (212 - 32) / 1.8 = 100 ℃, then 373.15 K.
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
                            // 0 K becomes -273.15 ℃, then 1.8 * -273.15 + 32 = -459.67 F.
                            result = CelsiurToFahrenheit(KelvinToCelsiur(value));
                            break;
                    }
                    break;
            }

            return result;
        }

        private static float CelsiurToKelvin(float value)
        {
            // Float addition can leave tiny rounding errors, so a round trip may not return
            // exactly the starting value.
            return value + KELVIN_CELSIUR_ZERO;
        }
        private static float KelvinToCelsiur(float value)
        {
            return value - KELVIN_CELSIUR_ZERO;
        }
        private static float FahrenheitToCelsiur(float value)
        {
            // Arithmetic runs in double before narrowing to float; 98.6 F gives about 37 ℃.
            return (float)((value - 32) / 1.8);
        }
        private static float CelsiurToFahrenheit(float value)
        {
            return (float)(1.8 * value + 32);
        }

        private static string FormatCustomized(float value, string format, TemperatureUnit unit, bool withUnit)
        {
            // value.ToString follows the current culture, so the decimal separator may be a comma;
            // with "F1", 37 gives "37.0".
            string converted = value.ToString(format);
            if (withUnit)
            {
                // Without withUnit, or for a unit outside the three cases, only the number is
                // returned.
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
