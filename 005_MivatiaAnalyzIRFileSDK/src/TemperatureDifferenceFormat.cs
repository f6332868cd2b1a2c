/*
 * Converts and formats temperature spans. Convert picks one of six unit pairs through nested
 * switches. The helpers apply only the scale factor, because a span has no zero point: Celsius and
 * Kelvin spans are equal, and a Fahrenheit span is 1.8 times larger. FormatCustomized then writes
 * the number with the fixed-point pattern from the settings, a space and the unit symbol.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    static class TemperatureDifferenceFormat
    {
        const string CELSIUR_UNIT_STR = "℃";
        const string KELVIN_UNIT_STR = "K";
        const string FAHRENHEIT_UNIT_STR = "℉";

        internal static string Format(TemperatureDifference temperatureDifference, TemperatureDifferenceFormatInfo tfi)
        {
            return FormatCustomized(Convert(TemperatureUnit.Kelvin, tfi.Unit, temperatureDifference.KelvinDifference), tfi.DecimalFormat, tfi.Unit);
        }

        internal static float Convert(TemperatureUnit fromUnit, TemperatureUnit toUnit, float value)
        {
            // Requests for the same unit, and units that are not recognised, fall through every
            // case and return the input unchanged.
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
                            // Example: an 18 ℉ span becomes 18 / 1.8 = 10 ℃, and the
                            // Celsius-to-Kelvin step keeps it at 10 K.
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
                            // Example: a 10 K span stays 10 as Celsius, then becomes 1.8 × 10 = 18
                            // ℉.
                            newValue = CelsiurToFahrenheit(KelvinToCelsiur(value));
                            break;
                    }
                    break;
            }
            return newValue;

        }

        #region Units conversion

        /// <summary>
        /// Identity, because a span of 1 ℃ is a span of 1 K.
        /// </summary>
        private static float CelsiurToKelvin(float value)
        {
            return value;
        }

        private static float KelvinToCelsiur(float value)
        {
            return value;
        }

        private static float FahrenheitToCelsiur(float value)
        {
            return (float)(1.0 * value / 1.8);
        }

        private static float CelsiurToFahrenheit(float value)
        {
            return (float)(1.8 * value);
        }


        #endregion

        private static string FormatCustomized(float value, string format, TemperatureUnit unit)
        {
            // Example: 10 with pattern F1 in Celsius gives "10.0 ℃", using the current culture's
            // decimal separator. A unit outside the three cases leaves the number followed by a
            // trailing space.
            string temperatureString = value.ToString(format) + " ";
            switch (unit)
            {
                case TemperatureUnit.Celsiur:
                    temperatureString += CELSIUR_UNIT_STR;
                    break;
                case TemperatureUnit.Fahrenheit:
                    temperatureString += FAHRENHEIT_UNIT_STR;
                    break;
                case TemperatureUnit.Kelvin:
                    temperatureString += KELVIN_UNIT_STR;
                    break;
            }

            return temperatureString;
        }

    }
}
