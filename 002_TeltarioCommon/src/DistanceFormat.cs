/*
 * Converts distances between meters and feet and renders them as text with a unit suffix. Format
 * converts the stored meters to the format info's unit, applies its fixed-point pattern and
 * appends the unit string, which DistanceParse also uses to recognise suffixes.
 */
using System;
using System.Text;

namespace Teltario.Common
{
    static class DistanceFormat
    {
        public const string METERS_UNIT_STR = "m";
        public const string FEET_UNIT_STR = "ft";

        public static string Format(Distance distance, DistanceFormatInfo formatInfo)
        {
            float value = DistanceFormat.Convert(DistanceUnit.Meters, formatInfo.Unit, distance.MetersValue);
            return FormatCustomized(value, formatInfo.DecimalFormat, formatInfo.Unit);
        }

        /// <summary>
        /// 单位换算方法
        /// </summary>
        /// <param name="fromUnit">原单位</param>
        /// <param name="toUnit">目标单位</param>
        /// <param name="value">原来的值</param>
        /// <returns>转换后的值</returns>
        public static float Convert(DistanceUnit fromUnit, DistanceUnit toUnit, float value)
        {
            float result = value;
            // Any pair without a case, including same-unit conversions, falls through and returns
            // the value unchanged; 10 meters to feet gives about 32.81.
            switch (fromUnit)
            {
                case DistanceUnit.Meters:
                    switch (toUnit)
                    {
                        case DistanceUnit.Feet:
                            result = MetersToFeet(value);
                            break;
                    }
                    break;
                case DistanceUnit.Feet:
                    switch (toUnit)
                    {
                        case DistanceUnit.Meters:
                            result = FeetToMeters(value);
                            break;
                    }
                    break;
            }

            return result;
        }
        private static float FeetToMeters(float value)
        {
            // 0.3048 meters per foot is the international foot; the math runs in double and is
            // then narrowed to float.
            return (float)(value * 0.3048);
        }
        private static float MetersToFeet(float value)
        {
            return (float)(value / 0.3048);
        }
        private static string FormatCustomized(float value, string format, DistanceUnit unit)
        {

            // The space is always appended, so an unknown unit leaves a trailing space; with "F1",
            // 32.808 becomes "32.8 ft".
            string converted = value.ToString(format)+" ";

            switch (unit)
            {
                case DistanceUnit.Meters:
                    converted += METERS_UNIT_STR;
                    break;
                case DistanceUnit.Feet:
                    converted += FEET_UNIT_STR;
                    break;
            }

            return converted;
        }
    }
}
