using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Mivatia.AnalyzIRFileSDK;
using Xunit;

namespace Tests.AnalyzIRFileSDK
{
    /// <summary>
    /// Radiometric JPG and IRS files written with the SDK's own calls, for the tests of parts 004 and 005.
    /// </summary>
    internal static class IRFiles
    {
        public static readonly DateTime Shot = new DateTime(2022, 3, 4, 5, 6, 7, 890);

        /// <summary>
        /// A JPG file object for a name ending in "jpg" (any case), else an IRS one.
        /// </summary>
        public static IRFileSDK NewFile(string name)
        {
            if (name.EndsWith("jpg", StringComparison.OrdinalIgnoreCase))
            {
                return new JPGIRFileSDK(MivatiaFileCreateMode.LUT);
            }
            return new IRSIRFileSDK(MivatiaFileCreateMode.LUT);
        }

        /// <summary>
        /// Factory LUT: kelvin = offset + step * count.
        /// </summary>
        public static float[] FactoryLut(float offset, float step = 0.01f)
        {
            float[] lut = new float[IRFileSDK.LUT_SIZE];
            for (int i = 0; i < lut.Length; i++)
            {
                lut[i] = offset + step * i;
            }
            return lut;
        }

        /// <summary>
        /// counts[x, y] = seed + 1000 x + 100 y.
        /// </summary>
        public static ushort[,] Counts(int width, int height, int seed)
        {
            ushort[,] counts = new ushort[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    counts[x, y] = (ushort)(seed + 1000 * x + 100 * y);
                }
            }
            return counts;
        }

        /// <summary>
        /// Creates the file at path (see Write).
        /// </summary>
        public static void Create(string path, int width, int height, float[] lut, int radiationType, bool markers, params int[] seeds)
        {
            using (IRFileSDK file = NewFile(path))
            {
                Assert.True(file.Open(path, FileMode.Create));
                Write(file, width, height, lut, radiationType, markers, seeds);
                file.Flush();
            }
        }

        /// <summary>
        /// A width x height file of camera "Cam-1" "SN-42" with one frame per seed (Counts) a second
        /// apart from Shot, no loss on the way (distance 0, so kelvin = factory LUT at emissivity 1),
        /// an embedded blue 8 x 6 visual image, a green 8 x 6 cover for a JPG and, if asked, the
        /// markers S1, R1, P1 and D1.
        /// </summary>
        public static void Write(IRFileSDK file, int width, int height, float[] lut, int radiationType, bool markers, params int[] seeds)
        {
            file.Width = width;
            file.Height = height;
            file.CameraName = "Cam-1";
            file.SeriesNo = "SN-42";
            file.Distance = 0;
            file.SetFactoryLUT(lut, radiationType);
            for (int i = 0; i < seeds.Length; i++)
            {
                file.AddFrame(Counts(width, height, seeds[i]), Shot.AddSeconds(i));
            }
            if (markers)
            {
                file.SetMarkerList(new List<MivatiaMarker>
                {
                    new MivatiaSpotMarker("S1", true, 0.9f, new Point(1, 2)),
                    new MivatiaRectangleMarker("R1", false, 1.0f, new Rectangle(0, 1, 2, 2)),
                    new MivatiaPolygonMarker("P1", false, 1.0f, new[] { new Point(0, 0), new Point(3, 0), new Point(3, 2) }),
                    new MivatiaDeltaMarker("D1", MivatiaDeltaMarkerType.Marker, "S1", MivatiaTemperatureType.Max, "R1", MivatiaTemperatureType.Min, 300.5f, new Point(2, 1)),
                });
            }
            file.EmbededDCImage = true;
            file.SetDCImage(new MemoryStream(TempFiles.Png(Color.Blue)));
            if (file is JPGIRFileSDK)
            {
                ((JPGIRFileSDK)file).CoverImage = new Bitmap(new MemoryStream(TempFiles.Png(Color.Green)));
            }
        }
    }
}
