/*
 * Keeps a static registry of built-in palettes, loaded once from embedded resources into a
 * dictionary keyed by each palette's parsed name and an ordered name list. GetPalette looks a
 * palette up by 1-based number through the list or by case-insensitive name, and unmatched lookups
 * fall back to the "Iron" entry. Callers receive copies, not the registry entries. UpdatePalette
 * applies inversion, scale and isotherm settings to a palette and returns a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teltario.ThermalImageFile;

namespace Mivatia.AnalyzIRFileSDK
{
    public sealed class NORVAVANPalettes
    {
        #region Fields
        
        public static readonly string SYS_PALETTE_GREY = "Grey";
        public static readonly string SYS_PALETTE_IRON = "Iron";
        public static readonly string SYS_PALETTE_RAINBOW = "Rainbow";

        /// <summary>
        /// Ordered names used for number lookups. The dictionary below holds the palettes
        /// themselves, keyed by their parsed names.
        /// </summary>
        static List<string> _PaletteNames;
        static Dictionary<string, NORVAVANPalette> _Palettes;

        #endregion

        #region Properties

        public static List<string> PaletteNames
        {
            get { return _PaletteNames; }
            private set { _PaletteNames = value; }
        }

        static Dictionary<string, NORVAVANPalette> Palettes
        {
            get { return _Palettes; }
            set { _Palettes = value; }
        }

        #endregion
        
        #region Constructor
        
        /// <summary>
        /// Runs once before first use. A resource that fails to parse, or two resources with the
        /// same name, makes this throw, and the type then fails to initialize.
        /// </summary>
        static NORVAVANPalettes()
        {
            PaletteNames = new List<string>();
            Palettes = new Dictionary<string, NORVAVANPalette>();

            Init();
        }
        
        private NORVAVANPalettes()
        {}

        #endregion

        #region Init

        static void Init()
        {
            InitSystemPalettes();         
        }

        /// <summary>
        /// Replaces the order of standard palettes by the list of the presetPalettes.
        /// </summary>
        /// <param name="presetPalettes">The list of presetPalettes.</param>
        public static void UpdatePalettesOrder(List<PresetPalette> presetPalettes)
        {
            // Only the numbering changes and the dictionary keeps the same palettes. A preset name
            // with no matching palette makes GetPalette fall back to Iron.
            PaletteNames.Clear();
            foreach (PresetPalette presetPalette in presetPalettes)
            {
                PaletteNames.Add(presetPalette.Name);
            }
        }

        /// <summary>
        /// The order here sets the initial numbering, so the first resource added is number 1.
        /// </summary>
        static void InitSystemPalettes()
        {
            NORVAVANPalette palette;

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Iron));
                Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Grey));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Iron10));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Rainbow));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Grey10));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Greyred));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Midgrey));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Yellow));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Rain));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Rain10));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Blue));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Glowbow));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);
            
            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Medical));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Midgreen));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);

            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Prism));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);
            
            palette = new NORVAVANPalette(new MemoryStream(Properties.Resources.Medical10));
            Palettes.Add(palette.Name, palette);
            PaletteNames.Add(palette.Name);
        }

        #endregion

        #region Public functions

        /// <summary>
        /// refNO is 1-based, so 1 maps to PaletteNames[0]. For 0 the byte subtraction wraps to 255,
        /// which falls past a list of this size; the name stays empty and the name lookup falls
        /// back to Iron.
        /// </summary>
        public static NORVAVANPalette GetPalette(byte refNO)
        {
            string palName = string.Empty;
            byte index = (byte)(refNO - 1);
            if (index < PaletteNames.Count)
            {
                palName = PaletteNames[index];
            }
            return GetPalette(palName);
        }

        /// <summary>
        /// Names compare case-insensitively, so 'iron' finds 'Iron'. The match is returned as a
        /// deep copy with its own Colors array that shares the parsed file data. Unknown names get
        /// a copy of the entry keyed exactly "Iron".
        /// </summary>
        public static NORVAVANPalette GetPalette(string palName)
        {
            foreach (NORVAVANPalette p in _Palettes.Values)
            {
                if (string.Compare(p.Name, palName, true) == 0)
                {
                    return new NORVAVANPalette(_Palettes[p.Name], true);
                }
            }
            return new NORVAVANPalette(_Palettes[SYS_PALETTE_IRON], true);
        }

        /// <summary>
        /// When no isotherm is enabled in either the new settings or the current palette, the
        /// settings are written into the passed palette itself. A copy is then returned that
        /// rebuilds its colors only if inversion changed and otherwise shares the Colors array. In
        /// every other case, including turning isotherms off, the overlay constructor rebuilds the
        /// colors from the file and paints the enabled ranges.
        /// </summary>
        public static NORVAVANPalette UpdatePalette(NORVAVANPalette palette, bool invertedPalette, float scaleMax, float scaleMin, NORVAVANIsothermItem isothermItem1, NORVAVANIsothermItem isothermItem2, NORVAVANIsothermItem isothermItem3)
        {
            if (!isothermItem1.Enabled && !isothermItem2.Enabled && !isothermItem3.Enabled)
            {
                if (!palette.IsothermItem1.Enabled && !palette.IsothermItem2.Enabled && !palette.IsothermItem3.Enabled)
                {
                    bool updated = false;
                    if (palette.InvertedPalette != invertedPalette)
                        updated = true;

                    palette.InvertedPalette = invertedPalette;
                    palette.ScaleMax = scaleMax;
                    palette.ScaleMin = scaleMin;
                    palette.IsothermItem1 = isothermItem1;
                    palette.IsothermItem2 = isothermItem2;
                    palette.IsothermItem3 = isothermItem3;

                    return new NORVAVANPalette(palette, updated);
                }
            }

            return new NORVAVANPalette(palette, invertedPalette, scaleMax, scaleMin, isothermItem1, isothermItem2, isothermItem3);
        }
        #endregion
    }
}
