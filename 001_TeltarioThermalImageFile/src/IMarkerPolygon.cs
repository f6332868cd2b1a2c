/*
 * Polygon marker placed by its points, with temperature results and its enclosed area.
 */
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    public interface IMarkerPolygon : IMarker, IMeasurable
    {
        Point[] Points { get; set; }

        /// <summary>
        /// Area inside.
        /// </summary>
        float Area { get; }
    }
}
