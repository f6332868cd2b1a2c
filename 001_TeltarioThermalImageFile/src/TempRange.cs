namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Measuring range of the camera, kelvin.
    /// </summary>
    public struct TempRange
    {
        public static readonly TempRange DEFAULT = new TempRange();

        public float Max;
        public float Min;
    }
}
