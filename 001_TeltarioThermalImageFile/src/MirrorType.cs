namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Mirror of the image. Vertical (flip line vertical) reverses x, Horizontal reverses y. The
    /// frame reader names the same flips by the direction the pixels move, so FlipVHorizontal is
    /// Vertical and FlipVVertical is Horizontal.
    /// </summary>
    public enum MirrorType
    {
        Vertical = 1,
        Horizontal = 2,
        FlipVHorizontal = Vertical,
        FlipVVertical = Horizontal
    }
}
