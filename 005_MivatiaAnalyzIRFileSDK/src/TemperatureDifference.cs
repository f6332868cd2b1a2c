/*
 * Value type for a temperature span, stored in Kelvin. Conversion, formatting and parsing go
 * through TemperatureDifferenceFormat and TemperatureDifferenceParse, which scale without the
 * zero-point offsets, so a 10 K span is 10 ℃ and 18 ℉. ToString and parsing without a unit use
 * TemperatureDifferenceFormatInfo.CurrentInfo. That setting is kept apart from the one used for
 * absolute temperatures.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
    public struct TemperatureDifference
    {
        public float KelvinDifference;

        public TemperatureDifference(float value, TemperatureUnit unit)
        {
            this.KelvinDifference = TemperatureDifferenceFormat.Convert(unit, TemperatureUnit.Kelvin, value);
        }

        public bool Equals(TemperatureDifference value)
        {
            // The tolerance is the smallest positive float, so in practice only identical spans
            // compare equal.
            return Math.Abs(this.KelvinDifference - value.KelvinDifference) < Single.Epsilon;
        }

        public override bool Equals(object obj)
        {
            return (obj is TemperatureDifference)
                && (Math.Abs(this.KelvinDifference - ((TemperatureDifference)obj).KelvinDifference) < Single.Epsilon);
        }

        public override string ToString()
        {
            return TemperatureDifferenceFormat.Format(this,TemperatureDifferenceFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// unit default value TemperatureDifferenceFormatInfo.CurrentInfo.Unit
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParse(string text, out TemperatureDifference value)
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
        public static bool TryParse(string text, out TemperatureDifference value, out TemperatureUnit unit)
        {
            return TemperatureDifferenceParse.TryParse(text, out value,out unit);
        }

        public override int GetHashCode()
        {
            return KelvinDifference.GetHashCode();
        }
    }
}
