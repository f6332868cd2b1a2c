/*
 * Draws a bitmap stretched into a new bitmap of the given size, 120 by 90 by default, ignoring
 * aspect ratio; the caller must dispose the result.
 */
using System.Drawing;

namespace Teltario.Common
{
    public static class BitmapExtension
    {
        public static Bitmap Resize(this Bitmap bitmap, int width = 120, int height = 90)
        {
            //背景
            Bitmap reBitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(reBitmap))
            {
                g.DrawImage(bitmap, 0, 0, width, height);
            }
            return reBitmap;
        }
    }
}
