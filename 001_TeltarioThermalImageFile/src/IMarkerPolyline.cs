using System.Drawing;

namespace Teltario.ThermalImageFile
{
    public interface IMarkerPolyline : IMarker, IMeasurable
    {
        Point[] Points { get; set; }

        /// <summary>
        /// Length of the line.
        /// </summary>
        float Length { get; }
    }
}
