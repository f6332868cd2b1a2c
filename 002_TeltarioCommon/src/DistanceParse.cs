/*
 * Parses text such as "3.5 ft" into a Distance by stripping a trailing unit suffix and reading the
 * rest as a float.
 */
using System;

namespace Teltario.Common
{
    static class DistanceParse
    {
        internal static bool TryParse(string text, out Distance value, out DistanceUnit unit)
        {
            value = default(Distance);
            // Text without a suffix is read in the current display unit; text must not be null,
            // since EndsWith is called on it.
            unit = DistanceFormatInfo.CurrentInfo.Unit;

            if (text.EndsWith(DistanceFormat.METERS_UNIT_STR))
            {
                text = text.Substring(0, text.Length - DistanceFormat.METERS_UNIT_STR.Length);
                unit = DistanceUnit.Meters;
            }
            else if (text.EndsWith(DistanceFormat.FEET_UNIT_STR))
            {
                text = text.Substring(0, text.Length - DistanceFormat.FEET_UNIT_STR.Length);
                unit = DistanceUnit.Feet;
            }

            float number = 0;
            // float.TryParse uses the current culture and allows trailing whitespace, so the space
            // left from "3.5 ft" is accepted; 3.5 feet then stores 1.0668 meters.
            if (float.TryParse(text, out number))
            {
                value = new Distance(number, unit);
                return true;
            }

            return false;
        }
    }
}
