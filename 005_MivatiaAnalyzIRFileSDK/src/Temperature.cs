/*
 * Temperature value type that stores Kelvin and converts on the way in and out through
 * TemperatureFormat. CurrentValue, ToString and parsing without a unit use the process-wide
 * TemperatureFormatInfo.CurrentInfo unit. Subtracting two temperatures yields a
 * TemperatureDifference, whose Kelvin span equals its Celsius span.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
    public struct Temperature
    {
        public float KelvinValue;

        public Temperature(float value, TemperatureUnit unit)
        {
            this.KelvinValue = TemperatureFormat.Convert(unit, TemperatureUnit.Kelvin, value);
        }

        public float CurrentValue
        {
            // Example: with the default Celsius setting, a KelvinValue of 298.15 reads as about
            // 25. Changing CurrentInfo.Unit changes what this returns but leaves the stored value
            // as it is.
            get { return TemperatureFormat.Convert(TemperatureUnit.Kelvin, TemperatureFormatInfo.CurrentInfo.Unit, this.KelvinValue); }
            set
            {
                this.KelvinValue =
                    TemperatureFormat.Convert(TemperatureFormatInfo.CurrentInfo.Unit, TemperatureUnit.Kelvin, value);
            }
        }

        public bool Equals(Temperature value)
        {
            // The tolerance is the smallest positive float, so in practice only identical Kelvin
            // values count as equal.
            return Math.Abs(this.KelvinValue - value.KelvinValue) < Single.Epsilon;
        }

        public override bool Equals(object obj)
        {
            return (obj is Temperature) && (Math.Abs(this.KelvinValue - ((Temperature) obj).KelvinValue) < Single.Epsilon);
        }

        public override string ToString()
        {
            return TemperatureFormat.Format(this, TemperatureFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// unit default value TemperatureFormatInfo.CurrentInfo.Unit
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParse(string text, out Temperature value)
        {
            TemperatureUnit unit;
            return TryParse(text, out value, out unit);
        }

        /// <summary>
        /// return the unit left in text
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool TryParse(string text, out Temperature value, out TemperatureUnit unit)
        {
            return TemperatureParse.TryParse(text, out value, out unit);
        }

        public override int GetHashCode()
        {
            return KelvinValue.GetHashCode();
        }

        public static TemperatureDifference operator -(Temperature t1, Temperature t2)
        {
            // Example: 30 ℃ minus 20 ℃ is 303.15 - 293.15 = 10 K, which formats as 10.0 ℃ under
            // the default difference settings.
            return new TemperatureDifference(t1.KelvinValue - t2.KelvinValue, TemperatureUnit.Kelvin);
        }
    }
}
