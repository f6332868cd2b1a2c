/*
 * Holds the latest min, max and average temperatures of one marker, in Kelvin, with the pixel
 * positions of the extremes. UpdateNumbers first resets the values to defaults. When a marker is
 * attached, it then asks TemperatureCalculator for that marker's statistics, through either a LUT
 * or per-marker thermal parameters. Detach drops the marker, so later updates yield only the
 * defaults.
 */
using System.Drawing;
using Teltario.ThermalImageFile;

namespace Mivatia.AnalyzIRFileSDK
{
    sealed public class MivatiaMarkerTemperatureObject
    {
        public MivatiaMarker Owner { get; private set; }
        public Point MaxPoint { get; private set; }
        public Point MinPoint { get; private set; }

        /// <summary>
        /// The defaults are 40, 20 and 30 ℃ expressed in Kelvin: 313.15, 293.15 and 303.15.
        /// </summary>
        public float Max { get; private set; } = 40.0f + 273.15f;
        public float Min { get; private set; } = 20.0f + 273.15f;
        public float Average { get; private set; } = 30.0f + 273.15f;

        /// <summary>
        /// Shared placeholder with no owner; calling UpdateNumbers on it only restores the
        /// defaults.
        /// </summary>
        public static readonly MivatiaMarkerTemperatureObject Empty = new MivatiaMarkerTemperatureObject(null);

        public MivatiaMarkerTemperatureObject(MivatiaMarker marker)
        {
            Owner = marker;
        }

        public void Detach()
        {
            Owner = null;
        }

        public void UpdateNumbers(IRFileSDK file, LocalThermalParams local)
        {
            Max = 40.0f + 273.15f;
            Min = 20.0f + 273.15f;
            Average = 30.0f + 273.15f;

            // MinPoint and MaxPoint are not reset, so after a failed or ownerless update they keep
            // their previous positions.
            if (Owner == null) return;

            NORVAVANMarkerTemperaturePoint value;
            if (TemperatureCalculator.GetTemperature(file, out value, Owner, local))
            {
                Min = value.Min.Value;
                Max = value.Max.Value;
                Average = value.Avg;
                MinPoint = new Point(value.Min.X, value.Min.Y);
                MaxPoint = new Point(value.Max.X, value.Max.Y);
            }
        }

        public void UpdateNumbers(IRFileSDK file)
        {
            // Builds the LUT from the file's own parameters, then follows the same path as the LUT
            // overload.
            float[] lut = LUTHelper.GetLUT(file);
            this.UpdateNumbers(file, lut);
        }

        public void UpdateNumbers(IRFileSDK file, float[] lut)
        {
            Max = 40.0f + 273.15f;
            Min = 20.0f + 273.15f;
            Average = 30.0f + 273.15f;

            if (Owner == null) return;

            NORVAVANMarkerTemperaturePoint value;
            if (TemperatureCalculator.GetTemperature(file, out value, Owner, lut))
            {
                Min = value.Min.Value;
                Max = value.Max.Value;
                Average = value.Avg;
                MinPoint = new Point(value.Min.X, value.Min.Y);
                MaxPoint = new Point(value.Max.X, value.Max.Y);
            }
        }
    }
}
