/*
 * Unit and decimal-place settings for absolute temperature text. The shared CurrentInfo defaults
 * to Celsius with one decimal. Changing it changes what every Temperature returns from
 * CurrentValue and ToString, and how parsing without a unit reads text.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    public sealed class TemperatureFormatInfo
    {
        public static TemperatureFormatInfo CurrentInfo = new TemperatureFormatInfo(TemperatureUnit.Celsiur, 1);

        public TemperatureFormatInfo(TemperatureUnit unit, int decimalPlaces)
        {
            this.Unit = unit;
            this.DecimalPlaces = decimalPlaces;
        }

        public TemperatureUnit Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public string DecimalFormat
        {
            get
            {
                // For example, DecimalPlaces 2 gives the fixed-point pattern "F2".
                return "F" + this.DecimalPlaces.ToString();
            }
        }
    }
}
