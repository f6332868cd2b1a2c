using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Temperature results of a marker that covers more than one point.
    /// </summary>
    public interface IMeasurable
    {
        /// <summary>
        /// Highest, lowest and mean temperature, kelvin.
        /// </summary>
        float Max { get; }
        float Min { get; }
        float Avg { get; }

        /// <summary>
        /// Where Max and Min are.
        /// </summary>
        Point HotSpot { get; }
        Point ColdSpot { get; }
    }
}
