/*
 * Parses a line-based text palette. A '#' starts a comment, blank lines are skipped, and bracketed
 * header lines choose which field the following lines fill. Under [palette], the nth data line
 * becomes color n, so [noOfColors] must come first to allocate the array. Colors are written as
 * comma-separated red, green and blue bytes. Both constructors turn any failure into
 * InvalidDataException.
 */
using System;
using System.IO;
using System.Drawing;

namespace Mivatia.AnalyzIRFileSDK
{
    class NORVAVANPaletteFile
    {
        #region Fields
        /// <summary>
        /// Everything from a '#' to the end of a line is dropped, including in name and color
        /// lines.
        /// </summary>
        private static readonly char Remark = '#';
        private static readonly char Separator = ',';

        /// <summary>
        /// A header must equal a whole trimmed line exactly, case included.
        /// </summary>
        private static readonly string StreamPart_Name = "[name]";
        private static readonly string StreamPart_NoOfColors = "[noOfColors]";
        private static readonly string StreamPart_Overflow = "[overflow]";
        private static readonly string StreamPart_Underflow = "[underflow]";
        private static readonly string StreamPart_Reserved1 = "[reserved1]";
        private static readonly string StreamPart_Reserved2 = "[reserved2]";
        private static readonly string StreamPart_Isotherm1 = "[isotherm1]";
        private static readonly string StreamPart_Isotherm2 = "[isotherm2]";
        private static readonly string StreamPart_Maker = "[maker]";
        private static readonly string StreamPart_Palette = "[palette]";

        /// <summary>
        /// Section numbers used as switch labels in BuildFromStreamPart; the starting value of -1
        /// matches none of them.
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

        string _Name;
        Color[] _Colors;
        Color _ISOTerm1;
        Color _ISOTerm2;
        Color _Maker;
        Color _Reserved1;
        Color _Reserved2;
        Color _Underflow;
        Color _Overflow;

        #endregion

        #region Properties

        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }

        public Color[] Colors
        {
            get { return _Colors; }
            private set { _Colors = value; }
        }

        /// <summary>
        /// Derived from the array allocated by the [noOfColors] section, so it needs that section
        /// to have been read.
        /// </summary>
        public int NoOfColors
        {
            get { return Colors.GetLength(0); }
        }

        public Color ISOTerm1
        {
            get { return _ISOTerm1; }
            private set { _ISOTerm1 = value; }
        }

        public Color ISOTerm2
        {
            get { return _ISOTerm2; }
            private set { _ISOTerm2 = value; }
        }

        public Color Maker
        {
            get { return _Maker; }
            private set { _Maker = value; }
        }

        public Color Reserved1
        {
            get { return _Reserved1; }
            private set { _Reserved1 = value; }
        }

        public Color Reserved2
        {
            get { return _Reserved2; }
            private set { _Reserved2 = value; }
        }

        public Color Underflow
        {
            get { return _Underflow; }
            private set { _Underflow = value; }
        }

        public Color Overflow
        {
            get { return _Overflow; }
            private set { _Overflow = value; }
        }

        #endregion

        #region Init
        private void Init()
        {
            Name = String.Empty;
            Colors = null;
            ISOTerm1 = Color.Empty;
            ISOTerm2 = Color.Empty;
            Maker = Color.Empty;
            Reserved1 = Color.Empty;
            Reserved2 = Color.Empty;
            Underflow = Color.Empty;
            Overflow = Color.Empty;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Opens the file read-only and parses it. Any failure, including a missing file, is
        /// rethrown as InvalidDataException and the original exception is not kept.
        /// </summary>
        public NORVAVANPaletteFile(string fileName)
        {
            try
            {
                Init();

                // Disposing the reader after the last line closes the stream; the using closes it
                // when parsing throws.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    BuildFromStream(fileStream);
                }
            }
            catch
            {
                throw new InvalidDataException("Invalid Palette File");
            }
        }

        /// <summary>
        /// Parses from the stream's current position. BuildFromStream disposes its reader, which
        /// closes the caller's stream once parsing finishes.
        /// </summary>
        public NORVAVANPaletteFile(Stream stream)
        {
            try
            {
                Init();

                BuildFromStream(stream);
            }
            catch
            {
                throw new InvalidDataException("Invalid Palette Steam");
            }
        }

        #endregion
        
        #region Build

        /// <summary>
        /// Reads line by line, tracking the current section and how many data lines it has seen.
        /// Header lines switch the section and reset that count; all other lines go to
        /// BuildFromStreamPart.
        /// </summary>
        public void BuildFromStream(Stream stream)
        {
            StreamReader streamReader = new StreamReader(stream);
            
            int streamPart = -1;
            int repetition = 0;
            string line;

            while ((line = streamReader.ReadLine()) != null)
            {
                // For example, '12, 34, 56   # text' becomes '12, 34, 56' after the cut and trim.
                int remark = line.IndexOf(Remark, 0);
                if (remark >= 0)
                    line = line.Substring(0, remark);

                line = line.Trim();

                // Blank and comment-only lines don't advance repetition, so palette indices count
                // only data lines.
                if (line == String.Empty)
                    continue;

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
                    // Lines before any header arrive with section -1 and are ignored by the
                    // switch. They still advance repetition, but the next header resets it.
                    BuildFromStreamPart(streamPart, repetition, line);

                    repetition++;
                }
            }

            // Disposing the reader also closes the underlying stream.
            streamReader.Dispose();
        }

        /// <summary>
        /// For single-value sections, each data line overwrites the field, so the last one wins.
        /// </summary>
        private void BuildFromStreamPart(int streamPart, int repetition, string line)
        {
            switch (streamPart)
            {
                case StreamPart_Name_Index:
                    Name = line;
                    break;
                case StreamPart_NoOfColors_Index:
                    // A non-integer or negative count throws. A repeated [noOfColors] section
                    // allocates a new array and discards the colors read so far.
                    Colors = new Color[int.Parse(line)];
                    break;
                case StreamPart_Isotherm1_Index:
                    ISOTerm1 = ParseColorLine(line);
                    break;
                case StreamPart_Isotherm2_Index:
                    ISOTerm2 = ParseColorLine(line);
                    break;
                case StreamPart_Maker_Index:
                    Maker = ParseColorLine(line);
                    break;
                case StreamPart_Overflow_Index:
                    Overflow = ParseColorLine(line);
                    break;
                case StreamPart_Reserved1_Index:
                    Reserved1 = ParseColorLine(line);
                    break;
                case StreamPart_Reserved2_Index:
                    Reserved2 = ParseColorLine(line);
                    break;
                case StreamPart_Underflow_Index:
                    Underflow = ParseColorLine(line);
                    break;
                case StreamPart_Palette_Index:
                    // More palette lines than the count throw IndexOutOfRangeException. Fewer
                    // lines leave the remaining entries as Color.Empty.
                    Colors[repetition] = ParseColorLine(line);
                    break;
            }
        }

        /// <summary>
        /// Reads the first three comma-separated fields as red, green and blue bytes from 0 to 255,
        /// with full alpha; '12, 34 ,56' gives (12, 34, 56). Extra fields are ignored, while fewer
        /// than three fields or an out-of-range value throw.
        /// </summary>
        private Color ParseColorLine(string line)
        {
            string[] parts = line.Split(new char[] { Separator });
            
            return Color.FromArgb(Convert.ToInt32(byte.Parse(parts[0].Trim())),
                                  Convert.ToInt32(byte.Parse(parts[1].Trim())),
                                  Convert.ToInt32(byte.Parse(parts[2].Trim())));
        }

        #endregion
    }
}
