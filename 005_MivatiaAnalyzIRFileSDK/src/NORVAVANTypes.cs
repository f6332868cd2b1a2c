/*
 * Value types passed around the SDK: single temperature or raw AD readings with their pixel
 * coordinates, and min, max and average summaries built from such readings. It also holds two
 * radiation method constants and an isotherm range. The point and summary types are mutable
 * structs with public fields, each with an all-zero Empty instance. IsothermItem is the only type
 * with rules: it clamps Min to [0, 4999.9] and Max to [0.1, 5000] and keeps Max at least 0.1 above
 * Min.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
	/// <summary>
	/// Температура точки на NORVAVAN.
	/// </summary>
	public struct NORVAVANTemperaturePoint
	{
		public NORVAVANTemperaturePoint (int x, int y, float value)
		{
			X = x;
			Y = y;
			Value = value;
		}
		public int X;
		public int Y;
		public float Value;
		/// <summary>
		/// Empty is all zeros, so a real reading of 0 at (0, 0) equals it field for field.
		/// </summary>
		public static readonly NORVAVANTemperaturePoint Empty = new NORVAVANTemperaturePoint (0, 0, 0);
	}

	/// <summary>
	/// Минимальная, максимальная, средняя температура перемещаемой точки на NORVAVAN.
	/// </summary>
	public struct NORVAVANMarkerTemperaturePoint
	{
		public NORVAVANMarkerTemperaturePoint (NORVAVANTemperaturePoint max, NORVAVANTemperaturePoint min, float avg)
		{
			Max = max;
			Min = min;
			Avg = avg;
		}
		public NORVAVANTemperaturePoint Max;
		public NORVAVANTemperaturePoint Min;
		public float Avg;
		public static readonly NORVAVANMarkerTemperaturePoint Empty = new NORVAVANMarkerTemperaturePoint (NORVAVANTemperaturePoint.Empty, NORVAVANTemperaturePoint.Empty, 0);
	}

	/// <summary>
	/// Метод излучения.
	/// </summary>
	public sealed class RadiationMethod
	{
		/// <summary>
		/// The class holds only these two int codes, 0 and 1, with no instance members.
		/// </summary>
		public const int RADIATION_TYPE_SB = 0;

		public const int RADIATION_TYPE_SH = 1;
	}

	/// <summary>
	/// Изотерма.
	/// </summary>
	public struct IsothermItem
	{
		private bool _Enabled;
		private float _Max;
		private float _Min;
		/// <summary>
		/// This is the smallest gap allowed between Min and Max and also the lowest value Max may
		/// take.
		/// </summary>
		const float MinSpan = 0.1f;

		/// <summary>
		/// Clamps each bound first, then throws if they are still too close. For example, (true,
		/// 10, 20) keeps 10 and 20 and throws because 10 &lt; 20.1, whereas the setters would move
		/// the other bound instead.
		/// </summary>
		public IsothermItem(bool enabled, float max, float min)
		{
			_Enabled = enabled;
			if (max < MinSpan)
				max = MinSpan;
			if (max > 5000)
				max = 5000;
			_Max = max;
			if (min < 0)
				min = 0;
			if (min > 4999.9f)
				min = 4999.9f;
			_Min = min;
			if (_Max < _Min + MinSpan)
				throw new InvalidProgramException();
		}

		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				_Enabled = value;
			}
		}

		public float Max
		{
			get
			{
				return _Max;
			}
			set
			{
				if (value < MinSpan)
					value = MinSpan;
				if (value > 5000)
					value = 5000;
				_Max = value;
				// Pushes Min down rather than rejecting the value. With Min 10, setting Max to 5
				// gives Max 5 and Min 4.9.
				if (_Min > _Max - MinSpan)
					_Min = _Max - MinSpan;
			}
		}

		public float Min
		{
			get
			{
				return _Min;
			}
			set
			{
				if (value < 0)
					value = 0;
				if (value > 4999.9f)
					value = 4999.9f;
				_Min = value;
				// Raises Max to keep the gap. With Max 100, setting Min to 4999.9 lifts Max to
				// about 5000, the cap.
				if (_Max < _Min + MinSpan)
					_Max = _Min + MinSpan;
			}
		}

		/// <summary>
		/// A disabled range from 273.15 to 293.15. default(IsothermItem) skips the constructor and
		/// has both bounds at 0.
		/// </summary>
		public static IsothermItem Empty = new IsothermItem (false, 293.15f, 273.15f);

		/// <summary>
		/// Sums the three field hashes, so items that compare equal also hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Enabled.GetHashCode () + Max.GetHashCode () + Min.GetHashCode ();
		}

		public override bool Equals(object obj)
		{
			if (obj is IsothermItem == false)
				return false;
			var other = (IsothermItem)obj;
			// All three fields must match; an object that is not an IsothermItem, including null,
			// returns false earlier.
			if (Enabled == other.Enabled && Math.Equals (Max, other.Max) && Math.Equals (Min, other.Min))
				return true;
			return false;
		}

		public static bool operator == (IsothermItem t1, IsothermItem t2)
		{
			return t1.Equals (t2);
		}

		public static bool operator != (IsothermItem t1, IsothermItem t2)
		{
			return !t1.Equals (t2);
		}
	
	}

	/// <summary>
	/// Координата и AD-значение точки на изображении
	/// </summary>
	public struct OWBADPoint
	{
		/// <summary>
		/// Value is an unsigned 16-bit reading, 0 to 65535, unlike the float temperature in
		/// NORVAVANTemperaturePoint.
		/// </summary>
		public OWBADPoint (int x, int y, ushort value)
		{
			X = x;
			Y = y;
			Value = value;
		}
		public int X;
		public int Y;
		public ushort Value;
		public static readonly OWBADPoint Empty = new OWBADPoint (0, 0, 0);

	}

	/// <summary>
	/// Минимальное, максимальное, среднее AD-значение перемещаемого маркера
	/// </summary>
	public struct NORVAVANMarkerADPoint
	{
		public NORVAVANMarkerADPoint (OWBADPoint max, OWBADPoint min, ushort avg)
		{
			Max = max;
			Min = min;
			Avg = avg;
		}

		public OWBADPoint Max;
		public OWBADPoint Min;
		/// <summary>
		/// Avg is a ushort, so it holds only a whole-number average.
		/// </summary>
		public ushort Avg;
		public static readonly NORVAVANMarkerADPoint Empty = new NORVAVANMarkerADPoint (OWBADPoint.Empty, OWBADPoint.Empty, 0);

	}
}
