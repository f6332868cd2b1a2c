/*
 * Tests the temperature and distance value types. Temperature converts between Kelvin, Celsiur and
 * Fahrenheit, prints in the unit and decimal count of the shared
 * TemperatureFormatInfo.CurrentInfo, and parses text with or without a unit suffix.
 * TemperatureDifference does the same without the zero offset and follows its own
 * TemperatureDifferenceFormatInfo.CurrentInfo. Distance works in metres and feet through
 * DistanceFormatInfo.CurrentInfo. The tests change these static current infos, so every class
 * joins one xUnit collection and its tests run one after another. The tests expect Celsiur with
 * one decimal as the starting format.
 */
using Teltario.Common;
using Xunit;

namespace Tests.Common
{
    [Collection(FormatCollection.Name)]
    public class TemperatureTests : FormatScope
    {
        [Fact]
        public void ShowsInCurrentUnitAndParsesBack()
        {
            var t = new Temperature(25, TemperatureUnit.Celsiur);
            // The starting format is Celsiur, one decimal and the unit shown, so 25 prints as
            // "25.0 ℃".
            Assert.Equal("25.0 ℃", t.ToString());

            Temperature parsed;
            Assert.True(Temperature.TryParse(t.ToString(), out parsed));
            // 25 ℃ + 273.15 = 298.15 K, so the printed text reads back to the same value.
            Assert.Equal(298.15, parsed.KelvinValue, 3);
        }

        [Theory]
        [InlineData(25f, TemperatureUnit.Celsiur, 298.15, 25.0, 77.0)]
        [InlineData(77f, TemperatureUnit.Fahrenheit, 298.15, 25.0, 77.0)]
        [InlineData(0f, TemperatureUnit.Kelvin, 0.0, -273.15, -459.67)]
        public void ConvertsBetweenUnits(float value, TemperatureUnit unit, double kelvin, double celsius, double fahrenheit)
        {
            var t = new Temperature(value, unit);
            Assert.Equal(kelvin, t.KelvinValue, 2);
            Assert.Equal(celsius, t.CelsiurValue, 2);
            Assert.Equal(fahrenheit, t.FahrenheitValue, 2);
        }

        [Fact]
        public void CurrentValueFollowsTheCurrentUnit()
        {
            TemperatureFormatInfo.CurrentInfo.Unit = TemperatureUnit.Fahrenheit;
            var t = new Temperature(25, TemperatureUnit.Celsiur);
            // CurrentValue reads in the current unit: 25 ℃ is 25 * 9 / 5 + 32 = 77 F.
            Assert.Equal(77.0, t.CurrentValue, 2);

            // The setter also takes its value in the current unit, so 32 F becomes 0 ℃.
            t.CurrentValue = 32;
            Assert.Equal(0.0, t.CelsiurValue, 2);
        }

        [Theory]
        [InlineData(TemperatureUnit.Fahrenheit, 1, true, "77.0 F")]
        [InlineData(TemperatureUnit.Kelvin, 1, true, "298.2 K")]
        [InlineData(TemperatureUnit.Celsiur, 2, false, "25.00")]
        [InlineData((TemperatureUnit)0, 1, true, "298.2")]
        public void FormatsInCurrentUnitAndDecimals(TemperatureUnit unit, int decimals, bool withUnit, string expected)
        {
            TemperatureFormatInfo.CurrentInfo = new TemperatureFormatInfo(unit, decimals);
            // ToString(withUnit) takes the unit and the decimal count from CurrentInfo. Passing
            // false leaves out the suffix, as in "25.00".
            Assert.Equal(expected, new Temperature(25, TemperatureUnit.Celsiur).ToString(withUnit));
        }

        [Theory]
        [InlineData("77 F", TemperatureUnit.Fahrenheit)]
        [InlineData("298.15 K", TemperatureUnit.Kelvin)]
        public void ParsesTextWithAUnitSuffix(string text, TemperatureUnit expectedUnit)
        {
            Temperature t;
            TemperatureUnit unit;
            // The unit found in the text is returned, and the value is converted from that unit:
            // 77 F and 298.15 K both give 298.15 K.
            Assert.True(Temperature.TryParse(text, out t, out unit));
            Assert.Equal(expectedUnit, unit);
            Assert.Equal(298.15, t.KelvinValue, 2);
        }

        [Fact]
        public void TextWithoutUnitIsReadInCurrentUnit()
        {
            TemperatureFormatInfo.CurrentInfo.Unit = TemperatureUnit.Fahrenheit;
            Temperature t;
            TemperatureUnit unit;
            // Text without a suffix is read in the current unit, and that unit is also the one
            // reported back.
            Assert.True(Temperature.TryParse("77", out t, out unit));
            Assert.Equal(TemperatureUnit.Fahrenheit, unit);
            Assert.Equal(25.0, t.CelsiurValue, 2);
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("20℃K")]
        public void RejectsTextThatIsNoTemperature(string text)
        {
            Temperature t;
            Assert.False(Temperature.TryParse(text, out t));
            // When parsing fails, the out value is the default Temperature.
            Assert.Equal(default(Temperature), t);
        }
    }

    [Collection(FormatCollection.Name)]
    public class TemperatureDifferenceTests : FormatScope
    {
        [Fact]
        public void DifferenceOfTwoTemperatures()
        {
            // A difference has a scale but no offset, so 10 K equals 10 ℃ and 10 * 9 / 5 = 18 F.
            TemperatureDifference d = new Temperature(30, TemperatureUnit.Celsiur) - new Temperature(20, TemperatureUnit.Celsiur);
            Assert.Equal(10.0, d.KelvinDifference, 3);
            Assert.Equal(10.0, d.CelsiurDifference, 3);
            Assert.Equal(18.0, d.FahrenheitDifference, 3);
            Assert.Equal("10.0 ℃", d.ToString());
        }

        [Theory]
        [InlineData(TemperatureUnit.Fahrenheit, 1, true, "18.0 F")]
        [InlineData(TemperatureUnit.Kelvin, 2, true, "10.00 K")]
        [InlineData(TemperatureUnit.Fahrenheit, 0, false, "18")]
        public void FormatsInItsOwnCurrentInfo(TemperatureUnit unit, int decimals, bool withUnit, string expected)
        {
            // The temperature format is set to Kelvin with three decimals to show that a
            // difference ignores it and follows only TemperatureDifferenceFormatInfo.
            TemperatureFormatInfo.CurrentInfo = new TemperatureFormatInfo(TemperatureUnit.Kelvin, 3);
            TemperatureDifferenceFormatInfo.CurrentInfo = new TemperatureDifferenceFormatInfo(unit, decimals);
            Assert.Equal(expected, new TemperatureDifference(10, TemperatureUnit.Celsiur).ToString(withUnit));
        }

        [Theory]
        [InlineData("18 F", TemperatureUnit.Fahrenheit)]
        [InlineData("10.0 ℃", TemperatureUnit.Celsiur)]
        [InlineData("10K", TemperatureUnit.Kelvin)]
        [InlineData("18", TemperatureUnit.Fahrenheit)]
        public void ParsesWithoutOffset(string text, TemperatureUnit expectedUnit)
        {
            TemperatureFormatInfo.CurrentInfo.Unit = TemperatureUnit.Kelvin;
            TemperatureDifferenceFormatInfo.CurrentInfo.Unit = TemperatureUnit.Fahrenheit;
            TemperatureDifference d;
            TemperatureUnit unit;
            Assert.True(TemperatureDifference.TryParse(text, out d, out unit));
            Assert.Equal(expectedUnit, unit);
            // Parsing applies no 273.15 or 32 offset, so each case comes out as the same 10 K
            // step.
            Assert.Equal(10.0, d.KelvinDifference, 3);
        }

        [Fact]
        public void RejectsTextThatIsNoDifference()
        {
            TemperatureDifference d;
            Assert.False(TemperatureDifference.TryParse("abc", out d));
        }

        [Fact]
        public void CurrentDifferenceFollowsTheCurrentUnit()
        {
            TemperatureDifferenceFormatInfo.CurrentInfo.Unit = TemperatureUnit.Fahrenheit;
            var d = new TemperatureDifference(5, TemperatureUnit.Kelvin);
            // A 5 K step is a 5 * 1.8 = 9 F step.
            Assert.Equal(9.0, d.CurrentDifference, 3);
            // Setting 36 in Fahrenheit gives 36 / 1.8 = 20 K.
            d.CurrentDifference = 36;
            Assert.Equal(20.0, d.KelvinDifference, 3);
        }
    }

    [Collection(FormatCollection.Name)]
    public class DistanceTests : FormatScope
    {
        [Fact]
        public void ShowsInCurrentUnitAndParsesBack()
        {
            var d = new Distance(10, DistanceUnit.Meters);
            // Distances start in metres with one decimal.
            Assert.Equal("10.0 m", d.ToString());

            Distance parsed;
            Assert.True(Distance.TryParse(d.ToString(), out parsed));
            Assert.Equal(10.0, parsed.MetersValue, 4);
        }

        [Fact]
        public void ConvertsAndFormatsInCurrentUnit()
        {
            DistanceFormatInfo.CurrentInfo = new DistanceFormatInfo(DistanceUnit.Feet, 1);
            var d = new Distance(10, DistanceUnit.Feet);
            // 10 ft * 0.3048 = 3.048 m.
            Assert.Equal(3.048, d.MetersValue, 4);
            Assert.Equal("10.0 ft", d.ToString());
        }

        [Fact]
        public void CurrentValueFollowsTheCurrentUnit()
        {
            DistanceFormatInfo.CurrentInfo.Unit = DistanceUnit.Feet;
            var d = new Distance(3.048f, DistanceUnit.Meters);
            // 3.048 m read in feet, the current unit, is 10 ft.
            Assert.Equal(10.0, d.CurrentValue, 3);
            d.CurrentValue = 1;
            Assert.Equal(0.3048, d.MetersValue, 4);
        }

        [Theory]
        [InlineData("32.8 ft", DistanceUnit.Feet, 9.99744)]
        [InlineData("10", DistanceUnit.Feet, 3.048)]
        public void ParsesWithOrWithoutUnit(string text, DistanceUnit expectedUnit, double meters)
        {
            DistanceFormatInfo.CurrentInfo.Unit = DistanceUnit.Feet;
            Distance d;
            DistanceUnit unit;
            Assert.True(Distance.TryParse(text, out d, out unit));
            Assert.Equal(expectedUnit, unit);
            Assert.Equal(meters, d.MetersValue, 4);
        }

        [Fact]
        public void RejectsTextThatIsNoDistance()
        {
            Distance d;
            // The suffix must match in case, so "FT" is not accepted.
            Assert.False(Distance.TryParse("10 FT", out d));
        }
    }
}
