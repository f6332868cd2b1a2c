/*
 * Converts absolute temperatures between Kelvin, Celsius and Fahrenheit and turns them into text.
 * Convert routes each of the six unit pairs through Celsius where needed, so Fahrenheit and Kelvin
 * reach each other in two steps. Format converts the stored Kelvin value into the unit from the
 * settings. FormatCustomized then writes it with the fixed-point pattern, a space and the unit
 * symbol, and TemperatureParse accepts that layout back.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    static class TemperatureFormat
    {
        const string CELSIUR_UNIT_STR = "℃";
        const string KELVIN_UNIT_STR = "K";
        const string FAHRENHEIT_UNIT_STR = "℉";
        /// <summary>
        /// Offset between the Kelvin and Celsius zero points.
        /// </summary>
        const float KELVIN_CELSIUR_ZERO = 273.15f;
        internal static string Format(Temperature temperature, TemperatureFormatInfo tfi)
        {
            return FormatCustomized(Convert(TemperatureUnit.Kelvin, tfi.Unit, temperature.KelvinValue), tfi.DecimalFormat, tfi.Unit);
        }

        internal static float Convert(TemperatureUnit fromUnit, TemperatureUnit toUnit, float value)
        {
            // Requests for the same unit, and unknown units, return the input unchanged.
            float newValue = value;

            switch (fromUnit)
            {
                case TemperatureUnit.Celsiur:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Kelvin:
                            newValue = CelsiurToKelvin(value);
                            break;
                        case TemperatureUnit.Fahrenheit:
                            newValue = CelsiurToFahrenheit(value);
                            break;
                    }
                    break;
                case TemperatureUnit.Fahrenheit:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            newValue = FahrenheitToCelsiur(value);
                            break;
                        case TemperatureUnit.Kelvin:
                            // Example: 77 ℉ becomes (77 - 32) / 1.8 = 25 ℃, then 298.15 K.
                            newValue = CelsiurToKelvin(FahrenheitToCelsiur(value));
                            break;
                    }
                    break;
                case TemperatureUnit.Kelvin:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            newValue = KelvinToCelsiur(value);
                            break;
                        case TemperatureUnit.Fahrenheit:
                            // Example: 298.15 K becomes 25 ℃, then 1.8 × 25 + 32 = 77 ℉, up to
                            // float rounding.
                            newValue = CelsiurToFahrenheit(KelvinToCelsiur(value));
                            break;
                    }
                    break;
            }
            return newValue;
        }

        #region Units conversion

        /// <summary>
        /// Converts units of temperature between Kelvin and Celsiur
        /// </summary>
        /// <param name="value">Temperature value in Celsiur</param>
        /// <returns>Temperature value in Kelvin</returns>
        public static float CelsiurToKelvin(float value)
        {
            return value + KELVIN_CELSIUR_ZERO;
        }

        /// <summary>
        /// Converts units of temperature between Celsiur and Kelvin
        /// </summary>
        /// <param name="value">Temperature value in Kelvin</param>
        /// <returns>Temperature value in Celsiur</returns>
        public static float KelvinToCelsiur(float value)
        {
            return value - KELVIN_CELSIUR_ZERO;
        }

        /// <summary>
        /// Converts units of temperature between Celsiur and Fahrenheit
        /// </summary>
        /// <param name="value">Temperature value in Fahrenheit</param>
        /// <returns>Temperature value in Celsiur</returns>
        public static float FahrenheitToCelsiur(float value)
        {
            // The arithmetic runs in double, and the result is narrowed back to float.
            return (float)(1.0 * (value - 32) / 1.8);
        }

        /// <summary>
        /// Converts units of temperature between Fahrenheit and Celsiur
        /// </summary>
        /// <param name="value">Temperature value in Celsiur</param>
        /// <returns>Temperature value in Fahrenheit</returns>
        public static float CelsiurToFahrenheit(float value)
        {
            return (float)(1.8 * value + 32);
        }


        #endregion

        private static string FormatCustomized(float value, string format, TemperatureUnit unit)
        {
                // Example: 25 with pattern F1 in Celsius gives "25.0 ℃", using the current
                // culture's decimal separator.
                string temperatureString = value.ToString(format) + " ";
                switch (unit)
                {
                    case TemperatureUnit.Celsiur:
                        temperatureString +=(CELSIUR_UNIT_STR);
                        break;
                    case TemperatureUnit.Fahrenheit:
                        temperatureString +=(FAHRENHEIT_UNIT_STR);
                        break;
                    case TemperatureUnit.Kelvin:
                        temperatureString +=(KELVIN_UNIT_STR);
                        break;
                }

                return temperatureString;
        }

    }
}
