/*
 * Holds one color palette for rendering: the name, color count, color array and maker color come
 * from a parsed palette file. Copies can reverse the colors and paint up to three isotherm ranges
 * over them. Each range is mapped from the ScaleMin to ScaleMax span onto color indices. ToImage
 * draws the palette as a vertical strip and caches the bitmap by size. Copies made from another
 * palette keep a reference to the same parsed file object. Every constructor calls Init first and
 * then overwrites only the fields it copies.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivatia.AnalyzIRFileSDK
{
    public class NORVAVANPalette
    {
        #region Fields

        /// <summary>
        /// Fixed colors painted over the first, second and third isotherm ranges. The overlay
        /// constructor applies them in that order, so where ranges overlap the later item's color
        /// wins.
        /// </summary>
        public static readonly Color IsothermItem1Color = Color.Red;
        public static readonly Color IsothermItem2Color = Color.Green;
        public static readonly Color IsothermItem3Color = Color.Blue;

        /// <summary>
        /// Parsed palette file. The copy and overlay constructors take rhs's reference rather than
        /// parsing again, so all copies of a palette share this object.
        /// </summary>
        NORVAVANPaletteFile _PaletteData;
        /// <summary>
        /// ToImage keeps its last bitmap in slot 0, and Width and Height record the size that
        /// bitmap was rendered at.
        /// </summary>
        Image[] _Images;
        int _Width;
        int _Height;
        bool _InvertedPalette;
        float _ScaleMax;
        float _ScaleMin;
        NORVAVANIsothermItem _IsothermItem1;
        NORVAVANIsothermItem _IsothermItem2;
        NORVAVANIsothermItem _IsothermItem3;
        string _Name;
        int _NoOfColors;
        Color[] _Colors;
        Color _Maker;

        #endregion

        #region Init

        /// <summary>
        /// Resets every field to a default. Fields a constructor doesn't set keep these values; for
        /// example, the file and stream constructors leave the scale at 273.15 to 283.15 and all
        /// three isotherms empty.
        /// </summary>
        void Init()
        {
            PaletteData = null;
            Images = new Image[2];
            Width = 0;
            Height = 0;
            InvertedPalette = false;
            ScaleMax = 283.15F;
            ScaleMin = 273.15F;
            IsothermItem1 = NORVAVANIsothermItem.Empty;
            IsothermItem2 = NORVAVANIsothermItem.Empty;
            IsothermItem3 = NORVAVANIsothermItem.Empty;
            Name = String.Empty;
            NoOfColors = 0;
            Colors = null;
            Maker = Color.Empty;

        }

        #endregion

        #region Constructors

        internal NORVAVANPalette(string fileName)
        {
            Init();

            // NORVAVANPaletteFile rethrows any read or parse failure as InvalidDataException, so a
            // bad file makes this constructor throw.
            this.PaletteData = new NORVAVANPaletteFile(fileName);
            this.Name = PaletteData.Name;
            this.NoOfColors = PaletteData.NoOfColors;
            // Clone gives this palette its own array, so later writes to Colors leave the parsed
            // file's array unchanged.
            this.Colors = PaletteData.Colors.Clone() as Color[];
            this.Maker = PaletteData.Maker;
        }

        internal NORVAVANPalette(Stream stream)
        {
            Init();

            this.PaletteData = new NORVAVANPaletteFile(stream);
            this.Name = PaletteData.Name;
            this.NoOfColors = PaletteData.NoOfColors;
            this.Colors = PaletteData.Colors.Clone() as Color[];
            this.Maker = PaletteData.Maker;
        }

        /// <summary>
        /// Copies rhs's settings. With deepCopy, the colors are rebuilt from the parsed file and
        /// reversed when rhs is inverted, so any isotherm overlay painted into rhs.Colors is not
        /// carried over. Without deepCopy, the new palette shares rhs's Colors array, and a write
        /// through either palette shows in both.
        /// </summary>
        internal NORVAVANPalette(NORVAVANPalette rhs, bool deepCopy)
        {
            Init();

            this.PaletteData = rhs.PaletteData;
            this.InvertedPalette = rhs.InvertedPalette;
            this.ScaleMax = rhs.ScaleMax;
            this.ScaleMin = rhs.ScaleMin;
            this.IsothermItem1 = rhs.IsothermItem1;
            this.IsothermItem2 = rhs.IsothermItem2;
            this.IsothermItem3 = rhs.IsothermItem3;
            // Name and count are read from the shared file data, not from rhs.
            this.Name = PaletteData.Name;
            this.NoOfColors = PaletteData.NoOfColors;

            if (deepCopy)
            {
                this.Colors = new Color[NoOfColors];

                // InvertedPalette was already copied from rhs above, so this tests rhs's flag.
                if (InvertedPalette)
                {
                    for (int i = 0; i < NoOfColors; i++)
                        this.Colors[i] = PaletteData.Colors[NoOfColors - i - 1];
                }
                else
                {
                    for (int i = 0; i < NoOfColors; i++)
                        this.Colors[i] = PaletteData.Colors[i];
                }
            }
            else
            {
                this.Colors = rhs.Colors;
            }
            this.Maker = PaletteData.Maker;
        }

        /// <summary>
        /// Builds a fresh color array from the file data, reversed when invertedPalette is set. It
        /// then paints each enabled isotherm's range in that item's fixed color.
        /// </summary>
        internal NORVAVANPalette(NORVAVANPalette rhs, bool invertedPalette, float scaleMax, float scaleMin, NORVAVANIsothermItem isothermItem1, NORVAVANIsothermItem isothermItem2, NORVAVANIsothermItem isothermItem3)
        {
            Init();

            this.PaletteData = rhs.PaletteData;
            this.InvertedPalette = invertedPalette;
            this.ScaleMax = scaleMax;
            this.ScaleMin = scaleMin;
            this.IsothermItem1 = isothermItem1;
            this.IsothermItem2 = isothermItem2;
            this.IsothermItem3 = isothermItem3;
            this.Name = PaletteData.Name;
            this.NoOfColors = PaletteData.NoOfColors;

            this.Colors = new Color[NoOfColors];

            if (invertedPalette)
            {
                for (int i = 0; i < NoOfColors; i++)
                    this.Colors[i] = PaletteData.Colors[NoOfColors - i - 1];
            }
            else
            {
                for (int i = 0; i < NoOfColors; i++)
                    this.Colors[i] = PaletteData.Colors[i];
            }
            this.Maker = PaletteData.Maker;

            // The 0.01 floor keeps the divisions below finite and non-negative when ScaleMax is at
            // or below ScaleMin.
            float scaleDelta = ScaleMax - ScaleMin;
            if (scaleDelta < 0.01F)
                scaleDelta = 0.01F;

            float dTmp = 0.0F;
            byte colorIndexMin = 0;
            byte colorIndexMax = 0;

            NORVAVANIsothermItem[] isothermItems = new NORVAVANIsothermItem[] { IsothermItem1, IsothermItem2, IsothermItem3 };
            Color[] isothermColors = new Color[] { IsothermItem1Color, IsothermItem2Color, IsothermItem3Color };

            for (int i = 0; i < isothermItems.Length; i++)
            {
                NORVAVANIsothermItem isothermItem = isothermItems[i];

                // An item is drawn only if its range reaches into the scale: Min must be below
                // ScaleMax here, and Max above ScaleMin below.
                if (isothermItem.Enabled && (isothermItem.Min < ScaleMax))
                {
                    dTmp = isothermItem.Min - ScaleMin;
                    if (dTmp < 0.0F)
                        dTmp = 0.0F;

                    // A Min below ScaleMin clamps to index 0, and Convert.ToByte rounds to the
                    // nearest index. With 256 colors on the default 273.15 to 283.15 scale, a Min
                    // of 275.15 gives 2 * 255 / 10 = 51. A result above 255 makes Convert.ToByte
                    // throw OverflowException.
                    colorIndexMin = Convert.ToByte((dTmp * (NoOfColors - 1)) / scaleDelta);

                    if (isothermItem.Max > ScaleMin)
                    {
                        dTmp = isothermItem.Max - ScaleMin;
                        if (dTmp > scaleDelta)
                            dTmp = scaleDelta;

                        // A Max above ScaleMax clamps to the last index. Continuing the example, a
                        // Max of 277.15 gives about 4 * 255 / 10 = 102, so indices 51 to 102 are
                        // painted.
                        colorIndexMax = Convert.ToByte((dTmp * (NoOfColors - 1)) / scaleDelta);

                        // The range is inclusive. If Min maps above Max, the loop runs zero times
                        // and nothing is painted.
                        for (int j = colorIndexMin; j <= colorIndexMax; j++)
                        {
                            this.Colors[j] = isothermColors[i];
                        }
                    }
                }
            }
        }

        #endregion

        #region Properties

        NORVAVANPaletteFile PaletteData
        {
            get { return _PaletteData; }
            set
            {
                _PaletteData = value;
            }
        }

        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }

        public int NoOfColors
        {
            get { return _NoOfColors; }
            set { _NoOfColors = value; }
        }

        public Color[] Colors
        {
            get { return _Colors; }
            set { _Colors = value; }
        }

        public Color Maker
        {
            get { return _Maker; }
            private set { _Maker = value; }
        }

        Image[] Images
        {
            get { return _Images; }
            set { _Images = value; }
        }

        int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        internal bool InvertedPalette
        {
            get { return _InvertedPalette; }
            set { _InvertedPalette = value; }
        }

        internal NORVAVANIsothermItem IsothermItem1
        {
            get { return _IsothermItem1; }
            set { _IsothermItem1 = value; }
        }

        internal NORVAVANIsothermItem IsothermItem2
        {
            get { return _IsothermItem2; }
            set { _IsothermItem2 = value; }
        }

        internal NORVAVANIsothermItem IsothermItem3
        {
            get { return _IsothermItem3; }
            set { _IsothermItem3 = value; }
        }

        internal float ScaleMax
        {
            get { return _ScaleMax; }
            set { _ScaleMax = value; }
        }

        internal float ScaleMin
        {
            get { return _ScaleMin; }
            set { _ScaleMin = value; }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Returns null for a non-positive size. A call whose width and rounded height match the
        /// cached bitmap returns that same instance, so callers share it. When the size changes,
        /// the previous bitmap is disposed.
        /// </summary>
        public Image ToImage(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return null;

            int noOfColors = this.NoOfColors;
            // Height is rounded down to whole rows per color, with at least one row each;
            // NoOfColors must be positive for this division. With 256 colors, a height of 600
            // gives 2 rows each and a 512-row image, while 100 gives 1 row each and a 256-row
            // image taller than asked.
            int rowsPerColor = height / noOfColors;

            if (rowsPerColor == 0)
                rowsPerColor = 1;

            height = rowsPerColor * noOfColors;

            int imageIndex = 0;

            // The check compares against the rounded height, so with 256 colors, heights of 600
            // and 767 both hit the same 512-row bitmap.
            if (Images[imageIndex] != null && this.Width == width && this.Height == height)
                return Images[imageIndex];

            if (Images[imageIndex] != null)
                Images[imageIndex].Dispose();

            Images[imageIndex] = null;

            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            // Each row of locked bitmap memory is padded out to Stride bytes, and the extra bytes
            // are skipped at the end of every row. For width 10, 30 pixel bytes in a 32-byte
            // stride leave 2.
            int noOfDummyBytes = imageData.Stride - width * 3;

            
            // The strip is drawn from the parsed file's colors, reversed when inverted, rather
            // than from Colors.
            Color[] colors = new Color[NoOfColors];

            if (InvertedPalette)
            {
                int j = 0;
                for (int i = NoOfColors - 1; i >= 0; i--)
                {
                    colors[j] = PaletteData.Colors[i];
                    j++;
                }
            }
            else
            {
                colors = PaletteData.Colors;
            }

            unsafe
            {
                byte* pImage = (byte*)imageData.Scan0;

                for (int i = 0; i < noOfColors; i++)
                {
                    for (int j = 0; j < rowsPerColor; j++)
                    {
                        for (int k = 0; k < width; k++)
                        {
                            // 24bpp pixels are stored blue, green, red. Using index noOfColors - 1
                            // - i as i counts down from the top row puts the last color at the
                            // top.
                            pImage[0] = colors[noOfColors - 1 - i].B;
                            pImage[1] = colors[noOfColors - 1 - i].G;
                            pImage[2] = colors[noOfColors - 1 - i].R;

                            pImage += 3;
                        }

                        pImage += noOfDummyBytes;
                    }
                }
            }

            // Unlocking commits the written pixels to the bitmap before it is cached.
            image.UnlockBits(imageData);

            this.Width = width;
            this.Height = height;

            Images[imageIndex] = image;

            return Images[imageIndex];
        }

        #endregion
    }
}
