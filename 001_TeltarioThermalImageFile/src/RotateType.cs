namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Clockwise turn of the image, in degrees.
    /// </summary>
    public enum RotateType
    {
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
}
