/*
 * Shared numeric helpers: Kelvin values for common Celsius and Fahrenheit points, the IR frame
 * size, and log, power, modulo and tolerance-comparison functions that return 0 rather than NaN or
 * infinity for degenerate input.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
	class MathEx
	{
		public const double Epsilon = 1e-06;

		public const float KelvinThreshold = 173.15f;
		public const float KelvinCelsiurMinusForty = 233.15f;
		public const float KelvinCelsiurMinusThirty = 243.15f;
		public const float KelvinCelsiurMinusTwenty = 253.15f;
		public const float KelvinCelsiurMinusTen = 263.15f;
		public const float KelvinCelsiurZero = 273.15f;
		public const float KelvinCelsiurTen = 283.15f;
		public const float KelvinCelsiurTwenty = 293.15f;
		public const float KelvinCelsiurThirty = 303.15f;
		public const float KelvinCelsiurForty = 313.15f;
		public const float KelvinCelsiurOneHundred = 373.15f;
		public const float KelvinCelsiurOneHundredFifty = 423.15f;

		public const float KelvinFahrenheitZero = 255.37f;
		public const float KelvinKelvinZero = 0.0f;
		public const float KelvinResolution = 0.01f;

		public const int IR_WIDTH = 384;
		public const int IR_HEIGHT = 288;

		/// <summary>
		/// Any x at or below 1e-6, including zero and negatives, gives 0 rather than negative
		/// infinity or NaN.
		/// </summary>
		public static double ULog10(double x)
		{
			if (x > Epsilon)
			{
				return Math.Log10(x);
			}
			else
			{
				return 0;
			}
		}
		/// <summary>
		/// Same guard: UPow(0, 2) and UPow(-8, 1.0/3) both return 0, and so does UPow(0, 0), where
		/// Math.Pow would give 1.
		/// </summary>
		public static double UPow(double x, double exponent)
		{
			if (x > Epsilon)
			{
				return Math.Pow(x, exponent);
			}
			else
			{
				return 0;
			}
		}
		/// <summary>
		/// Floored modulo, so the result takes the sign of y. Mod(-1, 3): quotient -0.333, floor
		/// -1, 3 * 0.667 = 2, whereas -1 % 3 gives -1. A zero divisor returns 0.
		/// </summary>
		public static double Mod(double x, double y)
		{
			if (y == 0)
			{
				return 0;
			}

			double quotient = x / y;
			return y * (quotient - Math.Floor(quotient));
		}
		/// <summary>
		/// Absolute tolerance of 1e-6, so for large float values this is nearly as strict as exact
		/// comparison.
		/// </summary>
		public static bool Equals(float x, float y)
		{
			return Math.Abs(x - y) < Epsilon;
		}
		public static bool Equals(double x, double y)
		{
			return Math.Abs(x - y) < Epsilon;
		}
	}
}
