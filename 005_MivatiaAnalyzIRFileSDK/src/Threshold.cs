/*
 * Holds an enabled flag and a temperature band whose limits are clamped: max to 0.1–5000 and min
 * to 0–4999.9, with max kept at least 0.1 above min. The constructor throws when the clamped
 * values break that gap, while the setters move the other limit instead. Equality compares the
 * flag exactly and the limits through MathEx.Equals, which ToImage uses to tell whether a cached
 * threshold image still matches.
 */
namespace Mivatia.AnalyzIRFileSDK
{
	/// <summary>
	/// 阀值信息
	/// </summary>
	internal struct Threshold
	{
		//最小阀值
		const float MIN_VALUE = 0f;
		//最小阀差
		const float MIN_SPAN = 0.1f;
		//最大阀值
		const float MAX_VALUE = 5000f;

		bool _enabled;
		float _max;
		float _min;

		public Threshold(bool enabled, float max, float min)
		{
			this._enabled = enabled;
			if (max < MIN_SPAN)
				max = MIN_SPAN;
			if (max > MAX_VALUE)
				max = MAX_VALUE;
			this._max = max;
			if (min < MIN_VALUE)
				min = MIN_VALUE;
			if (min > (MAX_VALUE - MIN_SPAN))
				min = (MAX_VALUE - MIN_SPAN);
			this._min = min;
			// For example, Threshold(true, 10, 10) throws, since 10 < 10.1.
			if (this._max < this._min + MIN_SPAN)
				throw new System.ArgumentException("max must be at least 0.1 above min");
		}

		/// <summary>
		/// 是否启用
		/// </summary>
		public bool Enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				this._enabled = value;
			}
		}

		/// <summary>
		/// 阀值上限
		/// </summary>
		public float Max
		{
			get
			{
				return this._max;
			}
			set
			{
				if (value < MIN_SPAN)
					value = MIN_SPAN;

				if (value > MAX_VALUE)
					value = MAX_VALUE;

				this._max = value;

				// Lowering Max below Min + 0.1 drags Min down: with Min at 25, setting Max to 20
				// leaves Min at 19.9.
				if (this._min > this._max - MIN_SPAN)
					this._min = this._max - MIN_SPAN;
			}
		}

		/// <summary>
		/// 阀值下限
		/// </summary>
		public float Min
		{
			get
			{
				return this._min;
			}
			set
			{
				if (value < MIN_VALUE)
					value = MIN_VALUE;

				if (value > (MAX_VALUE - MIN_SPAN))
					value = (MAX_VALUE - MIN_SPAN);

				this._min = value;

				if (this._max < this._min + MIN_SPAN)
					this._max = this._min + MIN_SPAN;
			}
		}

		public override int GetHashCode()
		{
			// Max and Min are left out: floats that MathEx.Equals treats as equal may differ in
			// their bits, and equal thresholds must hash the same.
			return Enabled.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Threshold))
				return false;
			Threshold rhs = (Threshold)obj;
			if (Enabled == rhs.Enabled && MathEx.Equals(Max, rhs.Max) && MathEx.Equals(Min, rhs.Min))
				return true;
			return false;
		}
		public static bool operator ==(Threshold t1, Threshold t2)
		{
			return t1.Equals(t2);
		}
		public static bool operator !=(Threshold t1, Threshold t2)
		{
			return !(t1.Equals(t2));
		}


		public static Threshold Empty = new Threshold(false, 293.15f, 273.15f);
	}
}
