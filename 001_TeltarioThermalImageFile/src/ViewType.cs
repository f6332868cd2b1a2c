namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// How the thermal image is shown over the visual one.
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// No blending.
        /// </summary>
        VisualOnly = 1,
        /// <summary>
        /// Thermal blended over the visual image with ViewInfo.Alpha.
        /// </summary>
        Fusion = 2,
        /// <summary>
        /// Only thermal pixels between ViewInfo.Min and ViewInfo.Max over the visual image.
        /// </summary>
        Isotherm = 3
    }
}
