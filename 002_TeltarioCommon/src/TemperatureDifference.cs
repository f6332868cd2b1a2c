/*
 * Value type for a temperature difference stored in kelvin, with views in Celsius, Fahrenheit and
 * the current difference display unit. It mirrors Temperature but converts through
 * TemperatureDifferenceFormat, which only scales between units and applies no zero-point offsets,
 * since a difference does not depend on where a scale starts.
 */
using System;

namespace Teltario.Common
{
    /// <summary>  
    /// 温差  
    /// </summary>  
    public struct TemperatureDifference
    {
        /// <summary>  
        /// 初始化TemperatureDifference对象的实例  
        /// </summary>  
        /// <param name="value">温差值</param>  
        /// <param name="unit">温度单位</param>  
        public TemperatureDifference(float value, TemperatureUnit unit)
        {
            // A 9 F difference is stored as 5 K, because only the 1.8 scale factor applies.
            this.KelvinDifference = TemperatureDifferenceFormat.Convert(unit, TemperatureUnit.Kelvin, value);
        }

        /// <summary>  
        /// 开氏度数  
        /// </summary>  
        public float KelvinDifference { get; set; }
        /// <summary>  
        /// 当前显示的值  
        /// </summary>  
        public float CurrentDifference
        {
            // Reads and writes follow TemperatureDifferenceFormatInfo.CurrentInfo, which starts as
            // Celsius with one decimal place and is separate from the format used for
            // temperatures.
            get { return TemperatureDifferenceFormat.Convert(TemperatureUnit.Kelvin, TemperatureDifferenceFormatInfo.CurrentInfo.Unit, KelvinDifference); }
            set { KelvinDifference = TemperatureDifferenceFormat.Convert(TemperatureDifferenceFormatInfo.CurrentInfo.Unit, TemperatureUnit.Kelvin, value); }
        }
        /// <summary>  
        /// 摄氏度数  
        /// </summary>  
        public float CelsiurDifference
        {
            // Celsius and kelvin differences are the same size, so this returns the stored number
            // unchanged.
            get { return TemperatureDifferenceFormat.Convert(TemperatureUnit.Kelvin, TemperatureUnit.Celsiur, KelvinDifference); }
            set { KelvinDifference = TemperatureDifferenceFormat.Convert(TemperatureUnit.Celsiur, TemperatureUnit.Kelvin, value); }
        }
        /// <summary>  
        /// 华氏度数  
        /// </summary>  
        public float FahrenheitDifference
        {
            // Multiplies the kelvin difference by 1.8: 5 K gives 9.
            get { return TemperatureDifferenceFormat.Convert(TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit, KelvinDifference); }
            set { KelvinDifference = TemperatureDifferenceFormat.Convert(TemperatureUnit.Fahrenheit, TemperatureUnit.Kelvin, value); }
        }

        public bool Equals(TemperatureDifference value)
        {
            // Equality compares the stored kelvin numbers, in practice exactly, given the
            // float.Epsilon tolerance.
            return Math.Abs(KelvinDifference - value.KelvinDifference) < float.Epsilon;
        }

        public override bool Equals(object obj)
        {
            if (obj is TemperatureDifference)
                return Math.Abs(KelvinDifference - ((TemperatureDifference)obj).KelvinDifference) < float.Epsilon;
            else
                return false;
        }

        public override string ToString()
        {
            // Includes the unit by default; 5 K with the starting format renders as "5.0 ℃".
            return ToString(true);
        }

        public string ToString(bool withUnit)
        {
            return TemperatureDifferenceFormat.Format(this, TemperatureDifferenceFormatInfo.CurrentInfo, withUnit);
        }

        public static bool TryParse(string text, out TemperatureDifference value)
        {
            TemperatureUnit unit;
            return TemperatureDifference.TryParse(text, out value, out unit);
        }

        public static bool TryParse(string text, out TemperatureDifference value, out TemperatureUnit unit)
        {
            return TemperatureDifferenceParse.TryParse(text, out value, out unit);
        }

        public override int GetHashCode()
        {
            // The hash uses the same stored kelvin number that Equals compares.
            return KelvinDifference.GetHashCode();
        }
    }
}
