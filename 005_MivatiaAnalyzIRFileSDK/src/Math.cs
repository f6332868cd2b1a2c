using System;

namespace Mivatia.AnalyzIRFileSDK
{
    ///<summary>
    /// Holds global constants and functions used throughout the application.
    /// </summary>
    class Math
    {
        ///<summary>
        /// Relative unit error.
        /// </summary>
        public const double Epsilon = 1e-6;

        ///<summary>
        /// Kelvin threshold used for validating conversion if temperature to Kelvin.
        /// </summary>
        public const float KelvinThreshold = 173.15F;

        ///<summary>
        /// -40 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurMinusForty = 233.15F;

        ///<summary>
        /// -30 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurMinusThirty = 243.15F;

        ///<summary>
        /// -20 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurMinusTwenty = 253.15F;

        ///<summary>
        /// -10 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurMinusTen = 263.15F;

        ///<summary>
        /// 0 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurZero = 273.15F;

        ///<summary>
        /// +10 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurTen = 283.15F;

        ///<summary>
        /// +20 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurTwenty = 293.15F;
        
        ///<summary>
        /// +30 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurThirty = 303.15F;

        ///<summary>
        /// +40 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurForty = 313.15F;

        ///<summary>
        /// +100 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurOneHundred = 373.15F;

        ///<summary>
        /// +150 Celsiur in Kelvin
        /// </summary>
        public const float KelvinCelsiurOneHundredFifty = 423.15F;

        ///<summary>
        /// 0 Farenheit in Kelvin
        /// </summary>
        public const float KelvinFahrenheitZero = 255.37F;

        ///<summary>
        /// 0 Kelvin in Kelvin
        /// </summary>
        public const float KelvinKelvinZero = 0.0F;

        ///<summary>
        /// Temperature resolution.
        /// </summary>
        public const Single KelvinResolution = 0.01F;

        ///<summary>
        /// IR frame width.
        /// </summary>
        public const int IR_WIDTH = 384;
        ///<summary>
        /// IR frame height.
        /// </summary>
        public const int IR_HEIGHT = 288;

        ///<summary>
        /// Implements a log of base 10 guard against 0. If x&lt;=Epsilon, Ulog10(x)=0.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double ULog10(double x)
        {
            // Any x at or below 1e-6 returns 0, including zero and negative inputs. This makes a
            // jump: ULog10(2e-6) is about -5.7, but ULog10(1e-6) is 0.
            if (x > Epsilon)
            {
                return System.Math.Log10(x);
            }
            return 0;

        }// ULog10()

        ///<summary>
        /// Implements a pow(x) guard against 0. If x&lt;=Epsilon, UPow(x)=0.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double UPow(double x,double exponent)
        {
            // Any base at or below 1e-6 gives 0 whatever the exponent is. So UPow(0, 0) is 0, and
            // a negative exponent never divides by a near-zero base.
            if (x > Epsilon)
            {
                return System.Math.Pow(x,exponent);
            }
            return 0;

        }// UPow()

        ///<summary>
        /// Implements a Modulo function. If y is 0, than modulo is 0
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double Mod(double x, double y)
        {
            // This is an exact comparison with zero. A divisor of 0 returns 0 instead of NaN, but
            // a tiny non-zero divisor still divides.
            if (y == 0)
            {
                return 0;
            }
            double quotient = x / y;

            // The result takes the sign of y, not of x. For example, Mod(-1, 3) gives 2 and Mod(5,
            // -3) gives -1.
            return y * (quotient - System.Math.Floor(quotient));
        } //Mod()

        ///<summary>
        /// Implements a Equal function on floats
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool Equals(float x, float y)
        {
            // The tolerance is an absolute 1e-6, not relative to the size of the values. For
            // floats near 300 K the spacing between adjacent values is about 3e-5, so only
            // identical values compare equal there.
            return System.Math.Abs(x - y) < Epsilon;
        }
                
        ///<summary>
        /// Implements a Equal function on doubles
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool Equals(double x, double y)
        {
            // The same absolute tolerance is used for doubles, so near 300 two values must lie
            // within 1e-6 of each other.
            return System.Math.Abs(x - y) < Epsilon;
        }

        // This class hides System.Math in the whole namespace, so the System.Math members that
        // the files call are passed through here.
        public static int Abs(int value)
        {
            return System.Math.Abs(value);
        }

        public static float Abs(float value)
        {
            return System.Math.Abs(value);
        }

        public static double Abs(double value)
        {
            return System.Math.Abs(value);
        }

        public static long Min(long val1, long val2)
        {
            return System.Math.Min(val1, val2);
        }

        public static double Round(double a)
        {
            return System.Math.Round(a);
        }

        public static double Pow(double x, double y)
        {
            return System.Math.Pow(x, y);
        }

        public static double Sqrt(double d)
        {
            return System.Math.Sqrt(d);
        }

        public static double Floor(double d)
        {
            return System.Math.Floor(d);
        }

        public static double Ceiling(double a)
        {
            return System.Math.Ceiling(a);
        }

        public static double Log10(double d)
        {
            return System.Math.Log10(d);
        }

    }
}
