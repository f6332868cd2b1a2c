using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Creates markers of a file; they take effect when added to its Markers.
    /// </summary>
    public interface IMarkerFactory
    {
        IMarkerSpot CreateMarkerSpot(string name, LocalThermalParams thermalParams, Point point);

        IMarkerRectangle CreateMarkerRectangle(string name, LocalThermalParams thermalParams, Rectangle rectangle);

        IMarkerEllipse CreateMarkerEllipse(string name, LocalThermalParams thermalParams, Rectangle rectangle);

        IMarkerPolygon CreateMarkerPolygon(string name, LocalThermalParams thermalParams, Point[] points);

        IMarkerPolyline CreateMarkerPolyline(string name, LocalThermalParams thermalParams, Point[] points);
    }
}
