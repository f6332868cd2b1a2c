namespace Teltario.Common
{
    /// <summary>
    /// Numbering starts at 1; the Celsius member is spelled Celsiur throughout and must be
    /// referenced that way.
    /// </summary>
    public enum TemperatureUnit
    {
        /// <summary>
        /// 摄氏温度
        /// </summary>
        Celsiur = 1,
        /// <summary>
        /// 开尔文温度
        /// </summary>
        Kelvin = 2,
        /// <summary>
        /// 华氏温度
        /// </summary>
        Fahrenheit = 3
    }
}
