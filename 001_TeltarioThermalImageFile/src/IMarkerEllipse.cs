/*
 * Ellipse marker placed by a Rectangle, with temperature results and its enclosed area.
 */
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    public interface IMarkerEllipse : IMarker, IMeasurable
    {
        Rectangle Rectangle { get; set; }

        /// <summary>
        /// Area inside.
        /// </summary>
        float Area { get; }
    }
}
