using System.Collections.Generic;
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The preset palettes a loader offers.
    /// </summary>
    public interface IPaletteCreator
    {
        List<PresetPalette> GetPresetPalettes();

        /// <summary>
        /// Colour bar of the preset palette with that number.
        /// </summary>
        Bitmap GetPresetPaletteImage(byte refNo);
    }
}
