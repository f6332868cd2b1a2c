/*
 * Value type for a distance that stores meters and converts on demand to the unit in
 * DistanceFormatInfo.CurrentInfo for display, formatting and editing. Parsing is handed to
 * DistanceParse and formatting to DistanceFormat, so all three read the same shared current unit.
 */
using System;

namespace Teltario.Common
{
    /// <summary>  
    /// 距离  
    /// </summary>  
    public struct Distance
    {
        /// <summary>  
        /// 初始化Distance对象的实例  
        /// </summary>  
        /// <param name="value">距离值</param>  
        /// <param name="unit">距离单位</param>  
        public Distance(float value, DistanceUnit unit)
        {
            // The value is converted to meters once here; for example 10 feet stores 3.048.
            this.MetersValue = DistanceFormat.Convert(unit, DistanceUnit.Meters, value);
        }

        /// <summary>  
        /// 米数  
        /// </summary>  
        public float MetersValue { get; set; }

        /// <summary>  
        /// 当前显示的值  
        /// </summary>  
        public float CurrentValue
        {
            // Reads and writes depend on the global current unit, so changing CurrentInfo.Unit
            // changes this value without touching MetersValue.
            get { return DistanceFormat.Convert(DistanceUnit.Meters, DistanceFormatInfo.CurrentInfo.Unit, MetersValue); }
            set { MetersValue = DistanceFormat.Convert(DistanceFormatInfo.CurrentInfo.Unit, DistanceUnit.Meters, value); }
        }

        public bool Equals(Distance value)
        {
            // The tolerance is float.Epsilon, so in practice only identical meter values compare
            // equal.
            return Math.Abs(MetersValue - value.MetersValue) < float.Epsilon;
        }

        public override bool Equals(object obj)
        {
            if (obj is Distance)
                return Math.Abs(MetersValue - ((Distance)obj).MetersValue) < float.Epsilon;
            else
                return false;
        }

        public override string ToString()
        {
            return DistanceFormat.Format(this, DistanceFormatInfo.CurrentInfo);
        }

        public static bool TryParse(string text, out Distance value)
        {
            DistanceUnit unit;
            return Distance.TryParse(text, out value, out unit);
        }

        public static bool TryParse(string text, out Distance value, out DistanceUnit unit)
        {
            return DistanceParse.TryParse(text, out value, out unit);
        }

        public override int GetHashCode()
        {
            return MetersValue.GetHashCode();
        }
    }
}
