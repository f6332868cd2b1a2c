namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// How the displayed temperature span is chosen.
    /// </summary>
    public enum GainMode
    {
        /// <summary>
        /// Span set by Gain.Max and Gain.Min.
        /// </summary>
        Manual = 1,
        /// <summary>
        /// Span follows the frame's extremes.
        /// </summary>
        Auto = 2,
        /// <summary>
        /// Span taken once.
        /// </summary>
        OnlyOne = 3
    }
}
