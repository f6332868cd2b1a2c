using System.Drawing;

namespace Teltario.ThermalImageFile
{
    public interface IMarkerSpot : IMarker
    {
        Point Point { get; set; }

        /// <summary>
        /// Temperature at the point, kelvin.
        /// </summary>
        float Value { get; }
    }
}
