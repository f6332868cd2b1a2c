/*
 * Value type for a temperature stored in kelvin, with views in Celsius, Fahrenheit and the shared
 * current display unit from TemperatureFormatInfo.CurrentInfo. Conversions go through
 * TemperatureFormat, parsing through TemperatureParse, and subtracting two temperatures yields a
 * TemperatureDifference.
 */
using System;

namespace Teltario.Common
{
    /// <summary>  
    /// 温度  
    /// </summary>  
    public struct Temperature
    {
        /// <summary>  
        /// 初始化Temperature对象的实例  
        /// </summary>  
        /// <param name="value">温度值</param>  
        /// <param name="unit">温度单位</param>  
        public Temperature(float value, TemperatureUnit unit)
        {
            // Storing one base unit lets every view convert from it; 25 ℃ is stored as 298.15 K.
            this.KelvinValue = TemperatureFormat.Convert(unit, TemperatureUnit.Kelvin, value);
        }

        /// <summary>  
        /// 开氏度数  
        /// </summary>  
        public float KelvinValue { get; set; }
        /// <summary>  
        /// 当前显示的值  
        /// </summary>  
        public float CurrentValue
        {
            // Follows the global current unit, so the same stored kelvin reads differently once
            // CurrentInfo.Unit changes.
            get { return TemperatureFormat.Convert(TemperatureUnit.Kelvin, TemperatureFormatInfo.CurrentInfo.Unit, KelvinValue); }
            set { KelvinValue = TemperatureFormat.Convert(TemperatureFormatInfo.CurrentInfo.Unit, TemperatureUnit.Kelvin, value); }
        }
        /// <summary>  
        /// 摄氏度数  
        /// </summary>  
        public float CelsiurValue
        {
            get { return TemperatureFormat.Convert(TemperatureUnit.Kelvin, TemperatureUnit.Celsiur, KelvinValue); }
            set { KelvinValue = TemperatureFormat.Convert(TemperatureUnit.Celsiur, TemperatureUnit.Kelvin, value); }
        }
        /// <summary>  
        /// 华氏度数  
        /// </summary>  
        public float FahrenheitValue
        {
            // Kelvin goes through Celsius first: 298.15 K gives 25 ℃ and then 1.8 * 25 + 32 = 77
            // F.
            get { return TemperatureFormat.Convert(TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit, KelvinValue); }
            set { KelvinValue = TemperatureFormat.Convert(TemperatureUnit.Fahrenheit, TemperatureUnit.Kelvin, value); }
        }

        public bool Equals(Temperature value)
        {
            // With a float.Epsilon tolerance this is in practice an exact comparison of the stored
            // kelvin values.
            return Math.Abs(KelvinValue - value.KelvinValue) < float.Epsilon;
        }

        public override bool Equals(object obj)
        {
            if (obj is Temperature)
                return Math.Abs(KelvinValue - ((Temperature)obj).KelvinValue) < float.Epsilon;
            else
                return false;
        }

        public override string ToString()
        {
            // Includes the unit suffix; ToString(false) gives the bare number in the current
            // format.
            return ToString(true);
        }

        public string ToString(bool withUnit)
        {
            return TemperatureFormat.Format(this, TemperatureFormatInfo.CurrentInfo, withUnit);
        }

        public static bool TryParse(string text, out Temperature value)
        {
            TemperatureUnit unit;
            return Temperature.TryParse(text, out value, out unit);
        }

        public static bool TryParse(string text, out Temperature value, out TemperatureUnit unit)
        {
            return TemperatureParse.TryParse(text, out value, out unit);
        }

        public override int GetHashCode()
        {
            return KelvinValue.GetHashCode();
        }

        public static TemperatureDifference operator -(Temperature t1, Temperature t2)
        {
            // The difference is built in kelvin, so 30 ℃ minus 25 ℃ gives 5 K, which equals a 5 ℃
            // difference.
            return new TemperatureDifference(t1.KelvinValue - t2.KelvinValue, TemperatureUnit.Kelvin);
        }
    }
}
