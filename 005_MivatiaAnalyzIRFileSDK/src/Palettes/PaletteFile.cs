namespace Mivatia.AnalyzIRFileSDK.Palettes
{
using System;
using System.Drawing;
using System.IO;

/// <summary>
/// Parses a palette text file made of bracketed section headers, each followed by value lines. Text
/// after '#' is ignored, and blank lines are skipped.
/// </summary>
internal class PaletteFile
{
    /// <summary>
    ///     The character which marks the beginning of a remark.
    /// </summary>
    private static readonly char Remark = '#';

    /// <summary>
    ///     The character which separates red, green and blue.
    /// </summary>
    private static readonly char Separator = ',';

    /// <summary>
    ///     The string which begins the name part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Name = "[name]";

    /// <summary>
    ///     The string which begins the number of colors part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_NoOfColors = "[noOfColors]";

    /// <summary>
    ///     The string which begins the overflow color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Overflow = "[overflow]";

    /// <summary>
    ///     The string which begins the undeflow color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Underflow = "[underflow]";

    /// <summary>
    ///     The string which begins the reserved1 color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Reserved1 = "[reserved1]";

    /// <summary>
    ///     The string which begins the reserved2 color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Reserved2 = "[reserved2]";

    /// <summary>
    ///     The string which begins the isotherm1 color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Isotherm1 = "[isotherm1]";

    /// <summary>
    ///     The string which begins the isotherm2 color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Isotherm2 = "[isotherm2]";

    /// <summary>
    ///     The string which begins the maker color part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Maker = "[maker]";

    /// <summary>
    ///     The string which begins the palette part of a pa2 file.
    /// </summary>
    private static readonly string StreamPart_Palette = "[palette]";

    /// <summary>
    ///     Indices identifying the pa2 file parts.
    /// </summary>
    private const int StreamPart_Name_Index = 0;
    private const int StreamPart_NoOfColors_Index = 1;
    private const int StreamPart_Overflow_Index = 2;
    private const int StreamPart_Underflow_Index = 3;
    private const int StreamPart_Reserved1_Index = 4;
    private const int StreamPart_Reserved2_Index = 5;
    private const int StreamPart_Isotherm1_Index = 6;
    private const int StreamPart_Isotherm2_Index = 7;
    private const int StreamPart_Maker_Index = 8;
    private const int StreamPart_Palette_Index = 9;

    /// <summary>
    ///     Gets the name of the palette.
    /// </summary>
    public string Name
    {
        get; private set;
    }

    /// <summary>
    /// Gets the colors.
    /// </summary>
    /// <value>The colors.</value>
    public Color[] Colors
    {
        get; private set;
    }
    
    /// <summary>
    /// Gets the no of colors.
    /// </summary>
    /// <value>The no of colors.</value>
    public int NoOfColors
    {
        // Throws if the file had no [noOfColors] section, because Colors is then null.
        get { return Colors.GetLength(0); }
    }

    /// <summary>
    /// Gets the isotherm1.
    /// </summary>
    /// <value>The isotherm1.</value>
    public Color ISOTerm1
    {
        get; private set;
    }

    /// <summary>
    /// Gets the isotherm2.
    /// </summary>
    /// <value>The isotherm2.</value>
    public Color ISOTerm2
    {
        get; private set;
    }

    /// <summary>
    /// Gets the maker.
    /// </summary>
    /// <value>The maker.</value>
    public Color Maker
    {
        get; private set;
    }

    /// <summary>
    /// Gets the reserved1.
    /// </summary>
    /// <value>The reserved1.</value>
    public Color Reserved1
    {
        get; private set;
    }

    /// <summary>
    /// Gets the reserved2.
    /// </summary>
    /// <value>The reserved2.</value>
    public Color Reserved2
    {
        get; private set;
    }

    /// <summary>
    /// Gets the underflow.
    /// </summary>
    /// <value>The underflow.</value>
    public Color Underflow
    {
        get; private set;
    }

    /// <summary>
    /// Gets the overflow.
    /// </summary>
    /// <value>The overflow.</value>
    public Color Overflow
    {
        get; private set;
    }

    /// <summary>
    /// Resets all palette values to their defaults.
    /// </summary>
    private void Init()
    {	
        // Sections that never appear in the file keep these defaults. NoOfColors would throw while
        // Colors is still null.
        Name = string.Empty;
        Colors = null;

        ISOTerm1 = Color.Empty;
        ISOTerm2 = Color.Empty;
        Maker = Color.Empty;
        
        Reserved1 = Color.Empty;
        Reserved2 = Color.Empty;
        Underflow = Color.Empty;
        Overflow = Color.Empty;
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="PaletteFile" /> class from a pa2 file stored on disk.
    /// </summary>
    /// <param name="fileName">
    ///     Absolute path to the file to open on disk.
    /// </param>
    /// <exception cref="System.IO.InvalidDataException">
    /// </exception>
    public PaletteFile(string fileName)
    {
        try
        {
            Init();
            // BuildFromStream disposes the stream through its reader once every line has been
            // read; the using closes it when parsing throws.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                BuildFromStream(fs);
            }
        }
        catch
        {
            // Any failure, whether a missing file, bad number or bad colour line, is rethrown as
            // InvalidDataException. The original exception is not kept.
            throw new InvalidDataException("Invalid Palette File");
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PaletteFile" /> class.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <exception cref="System.IO.InvalidDataException">
    /// </exception>
    public PaletteFile(Stream stream)
    {
        try
        {
            Init();
            BuildFromStream(stream);
        }
        catch
        {
            // Handle forwarding exceptions
            throw new InvalidDataException("Invalid Palette Steam");
        }
    }

    /// <summary>
    /// Builds from stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    public void BuildFromStream(Stream stream)
    {
        // Disposing this reader at the end also closes the stream the caller passed in.
        var sr = new StreamReader(stream);

        // Remember current read method
        int streamPart = -1;
        
        // And current repetition
        int repetition = 0;

        // Iterate all lines
        for (string line; (line = sr.ReadLine()) != null; )
        {
            // Trim line
            // At first check of <Remark> character is given in line
            int remarkPos = line.IndexOf(Remark, 0);

            // If a <Remark> character found
            if (remarkPos >= 0)
            {
                // Truncate line
                line = line.Substring(0, remarkPos);
            }

            // Trim line contents
            line = line.Trim();

            // And do no further processing if the line is empty
            if (line == string.Empty)
            {
                continue;
            }

            // Check if current line is a stream identifier               
            if (line == StreamPart_Name)
            {
                streamPart = StreamPart_Name_Index;
                repetition = 0;
            }
            else if (line == StreamPart_NoOfColors)
            {
                streamPart = StreamPart_NoOfColors_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Isotherm1)
            {
                streamPart = StreamPart_Isotherm1_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Isotherm2)
            {
                streamPart = StreamPart_Isotherm2_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Maker)
            {
                streamPart = StreamPart_Maker_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Overflow)
            {
                streamPart = StreamPart_Overflow_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Reserved1)
            {
                streamPart = StreamPart_Reserved1_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Reserved2)
            {
                streamPart = StreamPart_Reserved2_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Underflow)
            {
                streamPart = StreamPart_Underflow_Index;
                repetition = 0;
            }
            else if (line == StreamPart_Palette)
            {
                streamPart = StreamPart_Palette_Index;
                repetition = 0;
            }
            else
            {
                // Each non-header line goes to the current section. In single-value sections a
                // later line overwrites an earlier one.
                BuildFromStreamPart(streamPart, repetition, line);
                repetition++;
            }
        }
        sr.Dispose();
    }

    /// <summary>
    /// Builds from stream part.
    /// </summary>
    /// <param name="streamPart">The stream part.</param>
    /// <param name="repetition">The repetition.</param>
    /// <param name="line">The line.</param>
    private void BuildFromStreamPart(int streamPart, int repetition, string line)
    {
        switch (streamPart)
        {
            case StreamPart_Name_Index:
                {
                    Name = line;
                    break;
                }

            // The count has to appear before [palette], because the colour array only exists once
            // this line has been read. A later [noOfColors] line replaces the array and discards
            // any colours already read.
            case StreamPart_NoOfColors_Index:
                {
                    // A negative count makes the array allocation throw, and the constructor turns
                    // that into InvalidDataException. A count of 0 leaves an empty table.
                    Colors = new Color[int.Parse(line)];
                    break;
                }

            case StreamPart_Isotherm1_Index:
                {
                    ISOTerm1 = ParseColorLine(line);
                    break;
                }

            case StreamPart_Isotherm2_Index:
                {
                    ISOTerm2 = ParseColorLine(line);
                    break;
                }

            case StreamPart_Maker_Index:
                {
                    Maker = ParseColorLine(line);
                    break;
                }

            case StreamPart_Overflow_Index:
                {
                    Overflow = ParseColorLine(line);
                    break;
                }

            case StreamPart_Reserved1_Index:
                {
                    Reserved1 = ParseColorLine(line);
                    break;
                }

            case StreamPart_Reserved2_Index:
                {
                    Reserved2 = ParseColorLine(line);
                    break;
                }

            case StreamPart_Underflow_Index:
                {
                    Underflow = ParseColorLine(line);
                    break;
                }

            // If there are more colour lines than the declared count, the index goes out of range
            // and throws. If there are fewer, the remaining entries stay Color.Empty-like default
            // values (all zero, alpha 0).
            case StreamPart_Palette_Index:
                {
                    Colors[repetition] = ParseColorLine(line);
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Parses the color line.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <returns></returns>
    private Color ParseColorLine(string line)
    {
        // Expects "r,g,b" with each part from 0 to 255, and the parts may have spaces around them.
        // A value above 255 or a line with fewer than three parts throws. Any parts after the
        // third are ignored.
        var parts = line.Split(Separator);
        // The colour always comes out fully opaque, with alpha 255.
        return Color.FromArgb(byte.Parse(parts[0].Trim()), byte.Parse(parts[1].Trim()), byte.Parse(parts[2].Trim()));
    }
}
}
