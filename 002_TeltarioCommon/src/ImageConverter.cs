/*
 * Copies System.Drawing bitmaps, whole or a rectangle of them, into WPF BitmapSource objects at 96
 * DPI. Each method locks the pixels in a format that matches a WPF pixel layout, copies them with
 * BitmapSource.Create and unlocks them, returning null when anything fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Teltario.Common
{
    public class ImageConverter
    {
        /// <summary>
        /// Windows DPI
        /// </summary>
        public const double DEFAULT_DPI_X = 96;
        public const double DEFAULT_DPI_Y = 96;

        /// <summary>
        /// 将图像对象转为位图源对象
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static ImageSource ToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            try
            {
                // Any format other than 32bppArgb is locked as 24bppRgb, so GDI+ converts it and
                // alpha is dropped; GDI+ stores these as blue, green, red (and alpha) bytes, which
                // is why the WPF formats are Bgr24 and Bgra32.
                PixelFormat formatSource = PixelFormat.Format24bppRgb;
                System.Windows.Media.PixelFormat formatTarget = System.Windows.Media.PixelFormats.Bgr24;
                if (bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                {
                    formatSource = PixelFormat.Format32bppArgb;
                    formatTarget = System.Windows.Media.PixelFormats.Bgra32;
                }

                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, formatSource);
                // BitmapSource.Create copies the buffer, so the result stays valid after
                // UnlockBits; the size is one full stride per row.
                BitmapSource result = BitmapSource.Create(bitmapData.Width, bitmapData.Height, DEFAULT_DPI_X, DEFAULT_DPI_Y, formatTarget, null,
                    bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
                bitmap.UnlockBits(bitmapData);

                return result;
            }
            catch (Exception)
            {
                // Failures such as an invalid bitmap give null, the same as a null input.
                return null;
            }
        }

        /// <summary>
        /// 将图像文件中的指定部分转为位图源图像
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="srcRectangle"></param>
        /// <returns></returns>
        public static ImageSource ToBitmapSource(Bitmap bitmap, Rectangle srcRectangle)
        {
            // A null bitmap or a rectangle outside the bitmap makes a call inside throw, so this
            // overload also returns null for them.
            try
            {
                PixelFormat formatSource = PixelFormat.Format24bppRgb;
                System.Windows.Media.PixelFormat formatTarget = System.Windows.Media.PixelFormats.Bgr24;
                // Bytes per pixel of the locked format, needed to size the last row below.
                int bytesPerPixel = 3;
                if (bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                {
                    formatSource = PixelFormat.Format32bppArgb;
                    formatTarget = System.Windows.Media.PixelFormats.Bgra32;
                    bytesPerPixel = 4;
                }

                BitmapData bitmapData = bitmap.LockBits(srcRectangle, ImageLockMode.ReadOnly, formatSource);

                // The last row is read only up to the rectangle's width: Scan0 may point into the
                // bitmap's own rows, where a full last stride would run past its end.
                BitmapSource result;
                try
                {
                    // Example: a 10 by 5 rectangle at 24 bits with stride 300 needs 300 * 4 + 10 *
                    // 3 = 1230 bytes.
                    result = BitmapSource.Create(bitmapData.Width, bitmapData.Height, DEFAULT_DPI_X, DEFAULT_DPI_Y, formatTarget, null,
                        bitmapData.Scan0, bitmapData.Stride * (bitmapData.Height - 1) + bitmapData.Width * bytesPerPixel, bitmapData.Stride);
                }
                finally
                {
                    // Unlocking in finally keeps the bitmap usable even when Create throws.
                    bitmap.UnlockBits(bitmapData);
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
