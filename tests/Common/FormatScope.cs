using System;
using System.Globalization;
using System.Threading;
using Teltario.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// Classes that change the static current format infos share this collection, so they never run in parallel.
    /// </summary>
    [CollectionDefinition(Name)]
    public class FormatCollection
    {
        public const string Name = "Teltario.Common current formats";
    }

    /// <summary>
    /// Gives each test the default format infos and the invariant culture, and puts the old ones back afterwards.
    /// </summary>
    public abstract class FormatScope : IDisposable
    {
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly TemperatureFormatInfo temperatureInfo = TemperatureFormatInfo.CurrentInfo;
        private readonly TemperatureDifferenceFormatInfo differenceInfo = TemperatureDifferenceFormatInfo.CurrentInfo;
        private readonly DistanceFormatInfo distanceInfo = DistanceFormatInfo.CurrentInfo;

        protected FormatScope()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            TemperatureFormatInfo.CurrentInfo = new TemperatureFormatInfo(TemperatureUnit.Celsiur, 1);
            TemperatureDifferenceFormatInfo.CurrentInfo = new TemperatureDifferenceFormatInfo(TemperatureUnit.Celsiur, 1);
            DistanceFormatInfo.CurrentInfo = new DistanceFormatInfo(DistanceUnit.Meters, 1);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            TemperatureFormatInfo.CurrentInfo = temperatureInfo;
            TemperatureDifferenceFormatInfo.CurrentInfo = differenceInfo;
            DistanceFormatInfo.CurrentInfo = distanceInfo;
        }
    }
}
