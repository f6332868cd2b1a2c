namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Shape of a marker.
    /// </summary>
    public enum MarkerType
    {
        Spot = 1,
        Rectangle = 2,
        Ellipse = 3,
        Polyline = 4,
        Polygon = 5
    }
}
