using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Where the thermal image lies on the visual image.
    /// </summary>
    public struct MappingInfo
    {
        /// <summary>
        /// No visual image; the thermal image covers the whole area.
        /// </summary>
        public static readonly MappingInfo DEFAULT = new MappingInfo
        {
            VisualSize = Size.Empty,
            MappingArea = new RectangleF(0, 0, 1, 1)
        };

        /// <summary>
        /// Pixel size of the visual image.
        /// </summary>
        public Size VisualSize;
        /// <summary>
        /// Area of the visual image covered by the thermal image, as fractions 0..1.
        /// </summary>
        public RectangleF MappingArea;
    }
}
