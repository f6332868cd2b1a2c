/*
 * Stores a temperature as a single Kelvin float and converts it to and from Celsius and Fahrenheit
 * for display, parsing and arithmetic. Two static fields are shared by every instance: Unit sets
 * the display unit and Decimal sets the number of decimals. CurTemperature, ToString and the
 * one-argument TryParse all read those fields, so changing them changes how every value reads and
 * writes. Parsing and construction go through Convert into Kelvin. Comparisons and subtraction
 * work on Kelvin directly, and the KelvinSubstract helpers rescale a Kelvin difference into
 * another unit.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// 温度类型
    /// </summary>
    public struct NORVAVANTemperature
    {
        /// <summary>
        /// 默认温度单位
        /// </summary>
        public static TemperatureUnit Unit;

        /// <summary>
        /// 温度小数点位数
        /// </summary>
        public static int Decimal;

        /// <summary>
        /// 绝对零度
        /// </summary>
        public readonly static NORVAVANTemperature Zero;

        /// <summary>
        /// 实体温度
        /// 以开尔文温度为单位
        /// </summary>
        public float Kelvin;

        /// <summary>
        /// 摄氏度单位
        /// </summary>
        public const string CelsiurUnitStr = "℃";

        /// <summary>
        /// 开尔文度单位
        /// </summary>
        public const string KelvinUnitStr = "K";

        /// <summary>
        /// 华氏度单位
        /// </summary>
        public const string FahrenheitUnitStr = "F";

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static NORVAVANTemperature()
        {
            // Zero is absolute zero, Kelvin 0, the same as default(NORVAVANTemperature).
            Zero = new NORVAVANTemperature(0, TemperatureUnit.Kelvin);
            // These defaults apply until a caller assigns Unit or Decimal. With them, every
            // instance displays in Celsius with one decimal.
            Unit = TemperatureUnit.Celsiur;
            Decimal = 1;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        public NORVAVANTemperature(float value, TemperatureUnit unit)
        {
            // Only the Kelvin value is kept and the unit passed in is discarded. For example,
            // (25.5, Celsiur) stores 298.65, and a later read follows whatever Unit is set at that
            // time.
            this.Kelvin = Convert(unit, TemperatureUnit.Kelvin, value);
        }

        /// <summary>
        /// 小数格式
        /// </summary>
        public static string DecimalFormat
        {
            get
            {
                // Builds a standard fixed-point format string from Decimal, so Decimal 1 gives
                // "F1" and Decimal 0 gives "F0". A negative Decimal would produce a string like
                // "F-1".
                return "F" + Decimal.ToString();
            }
        }

        /// <summary>
        /// 获取当前温度单位零度对应的开尔文值
        /// </summary>
        public static float CurUnitZero
        {
            get
            {
                // Returns the Kelvin value of zero in the current display unit. 0 °F is (0 − 32) /
                // 1.8 + 273.15 ≈ 255.37 K. Any unit other than Kelvin or Fahrenheit falls to the
                // Celsius value.
                switch (Unit)
                {
                    case TemperatureUnit.Kelvin:
                        return 0;
                    case TemperatureUnit.Fahrenheit:
                        return 255.37f;
                    case TemperatureUnit.Celsiur:
                    default:
                        return 273.15f;
                }
            }
        }

        /// <summary>
        /// 获取以当前温度单位表示的温度值
        /// </summary>
        public float CurTemperature
        {
            get
            {
                // Reads Unit on every access, so the same instance reports a different number
                // after Unit changes. For example, 298.65 K reads as 25.5 in Celsius and about
                // 77.9 in Fahrenheit.
                return Convert(TemperatureUnit.Kelvin, Unit, Kelvin);
            }

            set
            {
                // The value is taken to be in the current Unit. Assigning 77 while Unit is
                // Fahrenheit stores 298.15 K.
                Kelvin = Convert(Unit, TemperatureUnit.Kelvin, value);
            }
        }

        /// <summary>
        /// 判断当前实例是否与传入的实例相等
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public bool Equals(NORVAVANTemperature t)
        {
            return this == t;
        }

        /// <summary>
        /// 获取格式化后的温度文本
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the shared Unit and Decimal. With the defaults, 298.65 K becomes "25.5 ℃", with
            // a space between number and symbol.
            return ToString(CurTemperature, Unit, DecimalFormat);
        }

        /// <summary>
        /// 以当前温度单位将温度值转化为文本格式
        /// </summary>
        /// <param name="withoutUnit">是否不包含温度单位符号</param>
        /// <returns></returns>
        public string ToString(bool withoutUnit)
        {
            // Produces the bare number in the same format, such as "25.5", for callers that show
            // the unit elsewhere.
            if (withoutUnit)
                return ToString(CurTemperature, DecimalFormat);
            return ToString(CurTemperature, Unit, DecimalFormat);
        }

        /// <summary>
        /// 以当前温度单位尝试将文本格式转化为OWBTemperature值
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParse(string text, out NORVAVANTemperature value)
        {
            // Text without a recognised suffix is read in the current Unit.
            return TryParse(text, out value, Unit);
        }

        /// <summary>
        /// 将文本格式以指定的温度单位转化为OWBTemperature值
        /// 其中温度单位以字符显示
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool TryParse(string text, out NORVAVANTemperature value, TemperatureUnit unit)
        {
            // On failure the out value is Zero (Kelvin 0). A null text throws at
            // EndsWith instead of returning false.
            value = Zero;
            // A recognised suffix overrides the unit argument. The check is case-sensitive and
            // runs in the order ℃, F, K, so "300K" is read as Kelvin while "300k" keeps its suffix
            // and fails to parse.
            if (text.EndsWith(CelsiurUnitStr))
            {
                text = text.Substring(0, text.Length - CelsiurUnitStr.Length);
                unit = TemperatureUnit.Celsiur;
            }
            else if (text.EndsWith(FahrenheitUnitStr))
            {
                text = text.Substring(0, text.Length - FahrenheitUnitStr.Length);
                unit = TemperatureUnit.Fahrenheit;
            }
            else if (text.EndsWith(KelvinUnitStr))
            {
                text = text.Substring(0, text.Length - KelvinUnitStr.Length);
                unit = TemperatureUnit.Kelvin;
            }
            // float.TryParse with default styles accepts the trailing space that ToString puts
            // before the symbol, so "25.5 ℃" parses back to 298.65 K. Both directions use the
            // current culture for the decimal separator.
            float temp = 0;
            if (float.TryParse(text, out temp))
            {
                value = new NORVAVANTemperature(temp, unit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将温度单位字符转化为温度单位枚举
        /// </summary>
        /// <param name="temperatureUnit"></param>
        /// <returns></returns>
        public static TemperatureUnit ToTemperatureUnit(string temperatureUnit)
        {
            // Matching ignores case, so "f" and "k" are accepted. Null, empty or any other string
            // falls back to Celsius instead of failing.
            if (CelsiurUnitStr.Equals(temperatureUnit, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Celsiur;
            }
            if (KelvinUnitStr.Equals(temperatureUnit, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Kelvin;
            }
            if (FahrenheitUnitStr.Equals(temperatureUnit, StringComparison.OrdinalIgnoreCase))
            {
                return TemperatureUnit.Fahrenheit;
            }
            return TemperatureUnit.Celsiur;
        }

        public override bool Equals(object obj)
        {
            // A null or any boxed value of another type returns false. Otherwise the result is the
            // same tolerance-based comparison that == uses.
            return obj is NORVAVANTemperature && this == (NORVAVANTemperature)obj;
        }

        public override int GetHashCode()
        {
            // Hashes the raw Kelvin float.
            return Kelvin.GetHashCode();
        }

        public static float operator -(NORVAVANTemperature t1, NORVAVANTemperature t2)
        {
            // Returns a plain Kelvin difference, not a temperature. To show it in another unit,
            // pass it to KelvinSubstract(value, unit).
            return t1.Kelvin - t2.Kelvin;
        }

        public static bool operator >(NORVAVANTemperature t1, NORVAVANTemperature t2)
        {
            return t1.Kelvin > t2.Kelvin;
        }

        public static bool operator <(NORVAVANTemperature t1, NORVAVANTemperature t2)
        {
            return t1.Kelvin < t2.Kelvin;
        }

        public static bool operator ==(NORVAVANTemperature t1, NORVAVANTemperature t2)
        {
            // Math.Equals here is the Math.cs compare with an absolute tolerance of 1e-6, so near
            // 300 K it is exact in practice, and NaN compares unequal. A value converted through
            // another unit can be off by one rounding step and compare unequal.
            return Math.Equals(t1.Kelvin, t2.Kelvin);
        }

        public static bool operator !=(NORVAVANTemperature t1, NORVAVANTemperature t2)
        {
            return !(t1 == t2);
        }

        /// <summary>
        /// 将温度单位枚举转化为温度单位字符
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string ToString(TemperatureUnit unit)
        {
            switch (unit)
            {
                case TemperatureUnit.Celsiur:
                    return CelsiurUnitStr;
                case TemperatureUnit.Fahrenheit:
                    return FahrenheitUnitStr;
                case TemperatureUnit.Kelvin:
                    return KelvinUnitStr;
                default:
                    break;
            }
            // Any enum value other than the three handled units ends here. That includes the
            // format and display overloads, which call this method for the symbol.
            throw new InvalidProgramException();
        }

        /// <summary>
        /// 以指定的温度单位将温度值转化为文本格式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string ToString(float value, TemperatureUnit unit)
        {
            // Formats with the shared DecimalFormat, but the unit comes from the argument rather
            // than from Unit.
            return value.ToString(DecimalFormat) + " " + ToString(unit);
        }

        /// <summary>
        /// 以指定的温度单位将温度值转化为文本格式
        /// 其中小数格式化方式以参数提供
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string ToString(float value, TemperatureUnit unit, string format)
        {
            // The format can be any numeric format string, so "F2" turns 25.5 into "25.50 ℃".
            return value.ToString(format) + " " + ToString(unit);
        }

        /// <summary>
        /// 将温度值按小数格式转化为文本格式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string ToString(float value, string format)
        {
            // Formats the number only, with no unit symbol.
            return value.ToString(format);
        }

        /// <summary>
        /// 开尔文度减法结果转换到指定温度单位
        /// </summary>
        /// <param name="value1">温度1(开尔文度)</param>
        /// <param name="value2">温度2(开尔文度)</param>
        /// <param name="unit">目标温度单位</param>
        /// <returns>指定单位的差值</returns>
        public static float KelvinSubstract(float value1, float value2, TemperatureUnit unit)
        {
            // A temperature difference has no offset between units. A Celsius step equals a Kelvin
            // step and a Fahrenheit step is 1.8 times smaller. So 310 K − 300 K gives 10 for
            // Celsius or Kelvin and 18 for Fahrenheit.
            if (unit == TemperatureUnit.Fahrenheit)
            {
                return (float)(1.8 * (value1 - value2));
            }
            return (value1 - value2);
        }

        /// <summary>
        /// 开尔文差值转化为指定温度单位
        /// </summary>
        /// <param name="value">开尔文差值</param>
        /// <param name="unit">目标温度单位</param>
        /// <returns>指定单位的差值</returns>
        public static float KelvinSubstract(float value, TemperatureUnit unit)
        {
            if (unit == TemperatureUnit.Fahrenheit)
            {
                // Same scaling as the two-argument form, applied to a difference the caller has
                // already computed, such as the result of the subtraction operator.
                return (float)(1.8 * (value));
            }
            return value;
        }

        /// <summary>
        /// 减法运算值转化为开尔文度
        /// </summary>
        /// <param name="value">差值</param>
        /// <param name="unit">差值单位</param>
        /// <returns>开尔文度</returns>
        public static float SubstractToKelvin(float value, TemperatureUnit unit)
        {
            if (unit == TemperatureUnit.Fahrenheit)
            {
                // Inverse of KelvinSubstract. A difference of 18 in Fahrenheit becomes 10 Kelvin,
                // and Celsius or Kelvin differences pass through unchanged.
                return (float)(value / 1.8);
            }
            return value;
        }

        /// <summary>
        /// 摄氏度转化为开尔文度
        /// </summary>
        /// <param name="value">摄氏度</param>
        /// <returns>开尔文度</returns>
        public static float CelsiurToKelvin(float value)
        {
            // Adds the fixed 273.15 offset. All Kelvin conversions, including those from
            // Fahrenheit, go through this method or KelvinToCelsiur.
            return value + 273.15f;
        }

        /// <summary>
        /// 开尔文度转化为摄氏度
        /// </summary>
        /// <param name="value">开尔文度</param>
        /// <returns>摄氏度</returns>
        public static float KelvinToCelsiur(float value)
        {
            return value - 273.15f;
        }

        /// <summary>
        /// 华氏度转摄氏度
        /// </summary>
        /// <param name="value">华氏度</param>
        /// <returns>摄氏度</returns>
        public static float FahrenheitToCelsiur(float value)
        {
            // The arithmetic is done in double and narrowed to float. For example, 98.6 °F gives
            // (98.6 − 32) / 1.8 = 37 °C.
            return (float)((value - 32) / 1.8);
        }

        /// <summary>
        /// 摄氏度转华氏度
        /// </summary>
        /// <param name="value">摄氏度</param>
        /// <returns>华氏度</returns>
        public static float CelsiurToFahrenheit(float value)
        {
            // 37 °C gives 1.8 × 37 + 32 = 98.6 °F.
            return (float)(1.8 * value + 32);
        }

        /// <summary>
        /// 温度单位转化
        /// </summary>
        /// <param name="fromUnit">转换前单位</param>
        /// <param name="toUnit">转换后单位</param>
        /// <param name="value"></param>
        /// <returns>转换后温度绝对值</returns>
        public static float Convert(TemperatureUnit fromUnit, TemperatureUnit toUnit, float value)
        {
            // Starts from the input so that a same-unit pair, or any unit pair the switches do not
            // list, returns the value unchanged.
            float resullt = value;

            switch (fromUnit)
            {
                case TemperatureUnit.Celsiur:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Kelvin:
                            resullt = CelsiurToKelvin(value);
                            break;
                        case TemperatureUnit.Fahrenheit:
                            resullt = CelsiurToFahrenheit(value);
                            break;
                    }
                    break;
                case TemperatureUnit.Fahrenheit:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            resullt = FahrenheitToCelsiur(value);
                            break;
                        case TemperatureUnit.Kelvin:
                            // Fahrenheit to Kelvin goes through Celsius. For example, 98.6 °F
                            // becomes 37 °C and then 310.15 K.
                            resullt = CelsiurToKelvin(FahrenheitToCelsiur(value));
                            break;
                    }
                    break;
                case TemperatureUnit.Kelvin:
                    switch (toUnit)
                    {
                        case TemperatureUnit.Celsiur:
                            resullt = KelvinToCelsiur(value);
                            break;
                        case TemperatureUnit.Fahrenheit:
                            // Kelvin to Fahrenheit also goes through Celsius. For example, 310.15
                            // K becomes 37 °C and then 98.6 °F. Each hop rounds to float, so a
                            // value converted out and back may differ from the original in its
                            // last bits.
                            resullt = CelsiurToFahrenheit(KelvinToCelsiur(value));
                            break;
                    }
                    break;
            }
            return resullt;
        }
    }
}
