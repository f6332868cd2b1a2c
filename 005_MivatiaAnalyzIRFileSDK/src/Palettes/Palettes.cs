/*
 * Builds a fixed registry of preset palettes once, in the static constructor, by loading each one
 * from an embedded resource stream and storing it under the RefNo it reports. Reference numbers
 * are handed out consecutively from 1 in load order, and the numbers of the iron, grey and rainbow
 * palettes are kept in static fields. Lookups by number or by name scan the list in order and fall
 * back to the iron palette when nothing matches. The constructor is private and every other member
 * is static, so the class is used only through its static members.
 */
namespace Mivatia.AnalyzIRFileSDK.Palettes
{
using Properties;
using System.Collections.Generic;
using System.IO;

internal sealed class Palettes
{	
    /// <summary>
    /// Assigned once in the static constructor from the loaded palette's RefNo; iron is passed id
    /// 1, grey id 2 and rainbow id 4.
    /// </summary>
    public static readonly byte SYS_PALETTE_IRON;
    public static readonly byte SYS_PALETTE_GREY;
    public static readonly byte SYS_PALETTE_RAINBOW;

    static Palettes()
    {
        // Initialize preset palettes
        Palettes.PresetPalettes = new List<KeyValuePair<byte, Palette>>();

        // The post-increment passes the current id and then raises it, so the sixteen presets are
        // passed 1 through 16 in the order they appear below.
        var id = (byte)1;
        var pal = new Palette(id++,
            new MemoryStream(Resources.Iron));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));
        SYS_PALETTE_IRON = pal.RefNo;

        pal = new Palette(id++,
            new MemoryStream(Resources.Grey));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));
        SYS_PALETTE_GREY = pal.RefNo;

        // Iron10 is loaded between grey and rainbow, which is why rainbow is passed 4 rather than
        // 3.
        pal = new Palette(id++,
            new MemoryStream(Resources.Iron10));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Rainbow));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));
        SYS_PALETTE_RAINBOW = pal.RefNo;

        pal = new Palette(id++,
            new MemoryStream(Resources.Grey10));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Greyred));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Midgrey));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Yellow));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Rain));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Rain10));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Blue));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Glowbow));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Medical));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Midgreen));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Prism));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));

        pal = new Palette(id++,
            new MemoryStream(Resources.Medical10));
        PresetPalettes.Add(new KeyValuePair<byte, Palette>(pal.RefNo, pal));
    }

    private Palettes()
    {
    }

    /// <summary>
    /// Gets the palette keys.
    /// </summary>
    /// <value>The palette keys.</value>
    public static List<byte> PaletteKeys
    {
        get
        {
            // A new list is built on every read, in load order, so callers that change it leave
            // the registry untouched.
            List<byte> refNos = new List<byte>();
            foreach (KeyValuePair<byte, Palette> p in PresetPalettes)
            {
                refNos.Add(p.Key);
            }

            return refNos;
        }
    }     

    /// <summary>
    /// Gets or sets the preset palettes.
    /// </summary>
    /// <value>The preset palettes.</value>
    private static List<KeyValuePair<byte, Palette>> PresetPalettes
    {
        // Assigned only in the static constructor; the registry is never replaced afterwards.
        get; set;
    }

    /// <summary>
    /// Gets the palette.
    /// </summary>
    /// <param name="refNo">The reference no.</param>
    /// <returns>Palette.</returns>
    public static Palette GetPalette(byte refNo)
    {
        // First matching key wins; an unknown number falls through to the iron fallback, which
        // indexes the list at SYS_PALETTE_IRON - 1 and so expects iron, passed id 1, to sit at
        // position 0.
        foreach (KeyValuePair<byte, Palette> p in PresetPalettes)
        {
            if (p.Key == refNo)
            {
                return p.Value;
            }
        }
		
        // Return iron palette as default
		return PresetPalettes[SYS_PALETTE_IRON - 1].Value;
    }

    /// <summary>
    /// Gets the palette.
    /// </summary>
    /// <param name="palName">Name of the pal.</param>
    /// <returns>Palette.</returns>
    public static Palette GetPalette(string palName)
    {
        foreach (KeyValuePair<byte, Palette> p in PresetPalettes)
        {
            // Names are compared ordinally, ignoring letter case, so "IRON" and "iron" find the
            // same palette.
            if (p.Value.Name.Equals(palName, System.StringComparison.OrdinalIgnoreCase))
            {
                return p.Value;
            }
        }

        // Return iron palette as default
		return PresetPalettes[SYS_PALETTE_IRON - 1].Value;
    }

    /// <summary>
    /// Updates the palette.
    /// </summary>
    /// <param name="palette">The palette.</param>
    /// <param name="invertedPalette">if set to <c>true</c> [inverted palette].</param>
    /// <returns>Palette.</returns>
    public static Palette UpdatePalette(Palette palette, bool invertedPalette)
    {
        // Returns a new Palette built from the given one; the registry list itself is not changed
        // here.
        return new Palette(palette, invertedPalette);
    }
}
}
