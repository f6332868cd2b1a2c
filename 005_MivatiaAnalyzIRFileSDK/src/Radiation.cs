using System;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// Radiometric conversion between a factory LUT, which holds for each raw count the
    /// temperature of a black body (emissivity 1, no loss on the way) giving that count, and an
    /// object LUT, which holds the temperature of the measured object under the given conditions.
    /// The camera receives
    ///   W = te * (ta * (e * W(T) + (1 - e) * W(Trefl)) + (1 - ta) * W(Tatm)) + (1 - te) * W(Text)
    /// where e is the emissivity, ta the transmission of the atmosphere over the distance, te the
    /// transmission of the external optics, and W the radiance of a black body at a temperature.
    /// SB takes W from the Stefan-Boltzmann law (T^4); SH from the Sakuma-Hattori law for the
    /// 8-14 um band. All temperatures are in kelvin, the distance in metres and the relative
    /// humidity a fraction 0..1. The LUT entries first..last (inclusive) are converted in place.
    /// </summary>
    public static class Radiation
    {
        /// <summary>
        /// Sakuma-Hattori constants fitted to the black-body radiance of the 8-14 um band
        /// (within 0.03 % from 200 K to 600 K): W(T) = 1 / (exp(C2 / (A * T + B)) - 1).
        /// </summary>
        private const double SH_A = 9.357;
        private const double SH_B = 175.5;
        private const double SH_C2 = 14387.77;

        /// <summary>
        /// Absorption of the 8-14 um band per metre and per g/m3 of water vapour.
        /// </summary>
        private const double WATER_ABSORPTION = 4.0e-5;

        /// <summary>
        /// Object temperatures from a factory LUT, Stefan-Boltzmann radiance.
        /// </summary>
        public static void CalculateFromFactoryLUT_SB(float emissivity, float reflTemp, float atmTemp, float distance, float humidity, float extOptTransmission, float extOptTemp, float[] lut, int first, int last)
        {
            FromFactoryLUT(false, emissivity, reflTemp, atmTemp, distance, humidity, extOptTransmission, extOptTemp, lut, first, last);
        }

        /// <summary>
        /// Object temperatures from a factory LUT, Sakuma-Hattori band radiance.
        /// </summary>
        public static void CalculateFromFactoryLUT_SH(float emissivity, float reflTemp, float atmTemp, float distance, float humidity, float extOptTransmission, float extOptTemp, float[] lut, int first, int last)
        {
            FromFactoryLUT(true, emissivity, reflTemp, atmTemp, distance, humidity, extOptTransmission, extOptTemp, lut, first, last);
        }

        /// <summary>
        /// Factory (black-body) temperatures from a LUT of object temperatures measured under the
        /// given conditions, Stefan-Boltzmann radiance: the inverse of CalculateFromFactoryLUT_SB.
        /// </summary>
        public static void CalculateToFactoryLUT_SB(float emissivity, float reflTemp, float atmTemp, float distance, float humidity, float extOptTransmission, float extOptTemp, float[] lut, int first, int last)
        {
            double ta = AtmosphericTransmission(distance, humidity, atmTemp);
            for (int i = first; i <= last; i++)
            {
                double w = extOptTransmission * (ta * (emissivity * Radiance(false, lut[i]) + (1.0 - emissivity) * Radiance(false, reflTemp))
                    + (1.0 - ta) * Radiance(false, atmTemp))
                    + (1.0 - extOptTransmission) * Radiance(false, extOptTemp);
                lut[i] = (float)Temperature(false, w);
            }
        }

        /// <summary>
        /// Transmission of the atmosphere over the distance, from the water vapour content: the
        /// saturation pressure (Magnus formula, hPa) at the air temperature times the relative
        /// humidity gives the absolute humidity in g/m3.
        /// </summary>
        private static double AtmosphericTransmission(float distance, float humidity, float atmTemp)
        {
            double celsius = atmTemp - 273.15;
            double saturation = 6.1094 * System.Math.Exp(17.625 * celsius / (celsius + 243.04));
            double water = 216.7 * humidity * saturation / atmTemp;
            return System.Math.Exp(-WATER_ABSORPTION * water * distance);
        }

        private static void FromFactoryLUT(bool sh, float emissivity, float reflTemp, float atmTemp, float distance, float humidity, float extOptTransmission, float extOptTemp, float[] lut, int first, int last)
        {
            double ta = AtmosphericTransmission(distance, humidity, atmTemp);
            double wRefl = (1.0 - emissivity) * Radiance(sh, reflTemp);
            double wAtm = (1.0 - ta) * Radiance(sh, atmTemp);
            double wExt = (1.0 - extOptTransmission) * Radiance(sh, extOptTemp);
            for (int i = first; i <= last; i++)
            {
                double w = (Radiance(sh, lut[i]) - wExt) / extOptTransmission;
                w = (w - wAtm) / ta;
                w = (w - wRefl) / emissivity;
                lut[i] = (float)Temperature(sh, w);
            }
        }

        /// <summary>
        /// Black-body radiance at t kelvin, in relative units (the constant factor cancels).
        /// </summary>
        private static double Radiance(bool sh, double t)
        {
            if (sh)
            {
                return 1.0 / (System.Math.Exp(SH_C2 / (SH_A * t + SH_B)) - 1.0);
            }
            return t * t * t * t;
        }

        /// <summary>
        /// The temperature whose black-body radiance is w; 0 K where w leaves no radiance.
        /// </summary>
        private static double Temperature(bool sh, double w)
        {
            if (!(w > 0))
            {
                return 0;
            }
            if (sh)
            {
                return System.Math.Max(0, (SH_C2 / System.Math.Log(1.0 / w + 1.0) - SH_B) / SH_A);
            }
            return System.Math.Sqrt(System.Math.Sqrt(w));
        }
    }
}
