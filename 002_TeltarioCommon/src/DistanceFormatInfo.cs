/*
 * Describes how distances are shown, as a unit and a number of decimal places, plus one shared
 * instance that every Distance reads for display and as the parsing default.
 */
namespace Teltario.Common
{
    /// <summary>  
    /// 距离格式  
    /// </summary>  
    public sealed class DistanceFormatInfo
    {
        /// <summary>  
        /// 初始化DistanceFormatInfo对象的实例  
        /// </summary>  
        /// <param name="unit">距离单位</param>  
        /// <param name="decimalPlaces">小数位数</param>  
        public DistanceFormatInfo(DistanceUnit unit, int decimalPlaces)
        {
            // Instances are mutable; changing Unit or DecimalPlaces on CurrentInfo affects every
            // later Distance conversion and ToString call.
            this.Unit = unit;
            this.DecimalPlaces = decimalPlaces;
        }

        /// <summary>  
        /// 距离单位  
        /// </summary>  
        public DistanceUnit Unit { get; set; }
        /// <summary>  
        /// 小数位数  
        /// </summary>  
        public int DecimalPlaces { get; set; }

        /// <summary>  
        /// 值转换为字符串的格式  
        /// </summary>  
        public string DecimalFormat
        {
            // Builds a standard fixed-point pattern; DecimalPlaces 2 gives "F2", so 3.14159
            // renders as "3.14".
            get { return "F" + DecimalPlaces; }
        }

        /// <summary>  
        /// 当前的距离格式  
        /// </summary>  
        public static DistanceFormatInfo CurrentInfo = new DistanceFormatInfo(DistanceUnit.Meters, 1);

        /// <summary>  
        /// 获取距离单位的字符串  
        /// </summary>  
        /// <returns></returns>  
        public string GetDistanceUnitName()
        {
            return GetDistanceUnitName(this.Unit);
        }

        /// <summary>  
        /// 获取距离单位的字符串  
        /// </summary>  
        /// <param name="unit">距离单位</param>  
        public static string GetDistanceUnitName(DistanceUnit unit)
        {
            // Returns the same strings as DistanceFormat's suffix constants, and an empty string
            // for any other unit value.
            switch (unit)
            {
                case DistanceUnit.Meters:
                    return "m";
                case DistanceUnit.Feet:
                    return "ft";
            }

            return string.Empty;
        }
    }
}
