namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Displayed temperature span (kelvin) and how it is chosen.
    /// </summary>
    public struct Gain
    {
        public static readonly Gain DEFAULT = new Gain
        {
            Mode = GainMode.Auto,
            FixedSpan = false,
            Span = 2.0f
        };

        public GainMode Mode;
        public float Max;
        public float Min;
        /// <summary>
        /// Keep Max - Min at Span.
        /// </summary>
        public bool FixedSpan;
        public float Span;
    }
}
