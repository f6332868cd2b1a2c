using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Base of the test classes that write files: each one under Path.GetTempPath(), deleted after the test.
    /// </summary>
    public abstract class TempFiles : IDisposable
    {
        private readonly List<string> files = new List<string>();

        protected string TempFile(string extension)
        {
            string file = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N") + extension);
            files.Add(file);
            return file;
        }

        public virtual void Dispose()
        {
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A PNG image of one colour.
        /// </summary>
        public static byte[] Png(Color color, int width = 8, int height = 6)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
