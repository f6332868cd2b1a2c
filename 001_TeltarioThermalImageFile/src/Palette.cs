namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Colour palette of the thermal image.
    /// </summary>
    public struct Palette
    {
        /// <summary>
        /// No preset (RefNo 0) and no colours.
        /// </summary>
        public static readonly Palette DEFAULT = new Palette { RefNo = 0, Inverted = false, Colors = new uint[0] };

        /// <summary>
        /// Number of the preset palette, from 1 (see IPaletteCreator).
        /// </summary>
        public byte RefNo;
        public bool Inverted;
        /// <summary>
        /// Colours from cold to hot, each packed R &lt;&lt; 24 | G &lt;&lt; 16 | B &lt;&lt; 8.
        /// </summary>
        public uint[] Colors;
    }
}
