namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// How the thermal image is shown over the visual one.
    /// </summary>
    public struct ViewInfo
    {
        public static readonly ViewInfo DEFAULT = new ViewInfo { Type = ViewType.VisualOnly, Alpha = 100 };

        public ViewType Type;
        /// <summary>
        /// Isotherm limits, kelvin.
        /// </summary>
        public float Max;
        public float Min;
        /// <summary>
        /// Opacity of the thermal image in percent, 0..100.
        /// </summary>
        public byte Alpha;
    }
}
