/*
 * Unit and decimal-place settings for span text; the shared, replaceable CurrentInfo defaults to
 * Celsius with one decimal and is read by ToString and by parsing.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    public sealed class TemperatureDifferenceFormatInfo
    {
        public static TemperatureDifferenceFormatInfo CurrentInfo = new TemperatureDifferenceFormatInfo(TemperatureUnit.Celsiur, 1);

        public TemperatureDifferenceFormatInfo(TemperatureUnit unit, int decimalPlaces)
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
                // Builds a .NET fixed-point format string; for example, 1 place gives "F1".
                return "F" + this.DecimalPlaces.ToString();
            }
        }
    }
}
