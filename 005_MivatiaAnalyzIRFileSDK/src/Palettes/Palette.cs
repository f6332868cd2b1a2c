/*
 * Holds one colour palette loaded from a file or a stream through PaletteFile, exposing its name,
 * colour count, colours and Maker colour. Copies made with the Palette(Palette…) constructors
 * share the same PaletteFile and may reverse the colour order. Equality and hashing rest on RefNo
 * and the inverted flag, not on the colours. ToImage renders the palette as a stack of horizontal
 * colour bands and caches the last bitmap, disposing it when a different size is requested.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mivatia.AnalyzIRFileSDK.Palettes
{
	internal class Palette
	{
		PaletteFile _paletteData = null;
		Image[] _images = null;
		int _width = 0;
		int _height = 0;

		/// <summary>
		/// Called first by every constructor, so fields start from known defaults before being
		/// filled.
		/// </summary>
		void Init()
		{
			_paletteData = null;
			_images = new Image[2];
			_width = 0;
			_height = 0;
			InvertedPalette = false;
			Name = string.Empty;
			NoOfColors = 0;
			Colors = null;
			Maker = Color.Empty;
		}
		internal Palette(byte refNo, string fileName)
		{
			Init();
			RefNo = refNo;
			_paletteData = new PaletteFile(fileName);
			Name = _paletteData.Name;
			NoOfColors = _paletteData.NoOfColors;
			Colors = _paletteData.Colors.Clone() as Color[];
			Maker = _paletteData.Maker;
		}
		internal Palette(byte refNo, Stream stream)
		{
			Init();
			RefNo = refNo;
			_paletteData = new PaletteFile(stream);
			Name = _paletteData.Name;
			NoOfColors = _paletteData.NoOfColors;
			Colors = _paletteData.Colors.Clone() as Color[];
			Maker = _paletteData.Maker;
		}
		/// <summary>
		/// Shares the PaletteFile of rhs and rebuilds Colors from it, so edits made to rhs.Colors
		/// are not carried over.
		/// </summary>
		internal Palette(Palette rhs)
		{
			Init();
			RefNo = rhs.RefNo;
			_paletteData = rhs._paletteData;
			InvertedPalette = rhs.InvertedPalette;
			Name = _paletteData.Name;
			NoOfColors = _paletteData.NoOfColors;
			Colors = new Color[NoOfColors];
			for (int i = 0; i < NoOfColors; i++)
			{
				Colors[i] = _paletteData.Colors[InvertedPalette == true ? NoOfColors - i - 1 : i];
			}
			Maker = _paletteData.Maker;
		}
		internal Palette(Palette rhs, bool invertedPalette)
		{
			Init();
			RefNo = rhs.RefNo;
			_paletteData = rhs._paletteData;
			InvertedPalette = invertedPalette;
			Name = _paletteData.Name;
			NoOfColors = _paletteData.NoOfColors;
			Colors = new Color[NoOfColors];
			for (int i = 0; i < NoOfColors; i++)
			{
				Colors[i] = _paletteData.Colors[invertedPalette == true ? NoOfColors - i - 1 : i];
			}
			Maker = _paletteData.Maker;
		}

		public byte RefNo { get; private set; }
		public string Name { get; private set; }
		public int NoOfColors { get; set; }
		public Color[] Colors { get; set; }
		public Color Maker { get; private set; }

		internal bool InvertedPalette { get; set; }

		/// <summary>
		/// Gives the conversion of IR image palette to bitmap with certain palette colors
		/// </summary>
		public unsafe Image ToImage(int width, int height)
		{
			if (width <= 0 || height <= 0)
				return null;

			int numberOfColors = NoOfColors;
			// Height is rounded down to a whole number of rows per colour, with at least one row
			// each. With 256 colours, 600 gives 2 rows and a height of 512, while 100 gives 1 row
			// and a height of 256.
			int rowsPerColor = height / numberOfColors;
			if (rowsPerColor == 0)
				rowsPerColor = 1;
			height = rowsPerColor * numberOfColors;//nasobok celkoveho poctu farieb


			int resultIndex = 0;
			// The cache key is the rounded height, so with 256 colours, requests for heights of
			// 520 and 600 return the same bitmap.
			if (_images[resultIndex] != null
				&& _width == width
				&& _height == height)
			{
				return _images[resultIndex];
			}

			// The returned image stays owned by the palette. A later call with another size
			// disposes it, even while a caller is still holding it.
			if (_images[resultIndex] != null)
				_images[resultIndex].Dispose();
			_images[resultIndex] = null;

			var newImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

			var bitmapData = newImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

			// Bitmap rows are padded to a multiple of 4 bytes: a width of 10 needs 30 bytes and a
			// stride of 32, so skip is 2.
			int skip = bitmapData.Stride - width * 3;

			// Colours come from _paletteData, not from the Colors property, so values assigned to
			// Colors do not affect the image.
			Color[] colors = new Color[NoOfColors];

			if (InvertedPalette)
			{
				int counter = 0;
				for (int j = NoOfColors - 1; j >= 0; j--)
				{
					colors[counter] = _paletteData.Colors[j];
					counter++;
				}
			}
			else
			{
				colors = _paletteData.Colors;
			}

			byte* ptr = (byte*)bitmapData.Scan0;

			// Band 0 is written at the top using the last colour, so the first colour ends up in
			// the bottom band.
			for (int band = 0; band < numberOfColors; band++)
			{
				for (int rowIndex = 0; rowIndex < rowsPerColor; rowIndex++)
				{
					// Format24bppRgb stores each pixel in memory as blue, green, red, hence the
					// byte order below.
					for (int column = 0; column < width; column++)
					{
						*ptr = colors[numberOfColors - 1 - band].B; ptr++;
						*ptr = colors[numberOfColors - 1 - band].G; ptr++;
						*ptr = colors[numberOfColors - 1 - band].R; ptr++;
					}
					ptr += skip;
				}
			}

			newImage.UnlockBits(bitmapData);

			_width = width;
			_height = height;
			_images[resultIndex] = newImage;
			return _images[resultIndex];
		}
		/// <summary>
		/// Hashing on RefNo alone stays consistent with Equals, because palettes that compare equal
		/// always share RefNo.
		/// </summary>
		public override int GetHashCode()
		{
			return RefNo.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if (false == obj is Palette)
				return false;
			var other = obj as Palette;
			if (this.RefNo == other.RefNo
				&& this.InvertedPalette == other.InvertedPalette)
				return true;
			return false;
		}
		/// <summary>
		/// object.Equals handles null on either side before calling the Equals override.
		/// </summary>
		public static bool operator ==(Palette t1, Palette t2)
		{
			return object.Equals(t1, t2);
		}
		public static bool operator !=(Palette t1, Palette t2)
		{
			return !object.Equals(t1, t2);
		}
	}
}
