namespace Teltario.Common
{
    /// <summary>  
    /// 温差格式  
    /// </summary>  
    public sealed class TemperatureDifferenceFormatInfo
    {
        /// <summary>  
        /// 初始化TemperatureDifferenceFormatInfo对象的实例  
        /// </summary>  
        /// <param name="unit">温度单位</param>  
        /// <param name="decimalPlaces">小数位数</param>  
        public TemperatureDifferenceFormatInfo(TemperatureUnit unit, int decimalPlaces)
        {
            this.Unit = unit;
            this.DecimalPlaces = decimalPlaces;
        }

        /// <summary>  
        /// 温度单位  
        /// </summary>  
        public TemperatureUnit Unit { get; set; }
        /// <summary>  
        /// 小数位数  
        /// </summary>  
        public int DecimalPlaces { get; set; }

        /// <summary>  
        /// 值转换为字符串的格式  
        /// </summary>  
        public string DecimalFormat
        {
            // DecimalPlaces 2 gives "F2", two fixed decimals. The shared CurrentInfo defaults to
            // Celsius with one decimal, and changing it affects every difference display.
            get { return "F" + DecimalPlaces; }
        }

        /// <summary>  
        /// 当前的温差格式  
        /// </summary>  
        public static TemperatureDifferenceFormatInfo CurrentInfo = new TemperatureDifferenceFormatInfo(TemperatureUnit.Celsiur, 1);
    }
}
