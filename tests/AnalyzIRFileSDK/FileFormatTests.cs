/*
 * Tests for the SDK's radiometric JPG and IRS file classes, run against small files that IRFiles
 * builds in temporary paths, plus palette, temperature-parsing and frame-statistics checks. Each
 * file test first writes a file through IRFiles.Create, which calls Open with FileMode.Create,
 * then Write, then Flush. It then reopens the file with NewFile and Open(FileMode.Open), reads it
 * back or changes it, and calls Flush again when the change must reach disk. Files are disposed in
 * using blocks, so each reopen sees only what Flush wrote. The frame tests build OWBIRFrame
 * objects directly from Counts and need no file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Mivatia.AnalyzIRFileSDK;
using Xunit;
using static Tests.AnalyzIRFileSDK.IRFiles;

namespace Tests.AnalyzIRFileSDK
{
    /// <summary>
    /// The radiometric JPG and IRS files through IRFileSDK, JPGIRFileSDK and IRSIRFileSDK.
    /// </summary>
    public class FileFormatTests : TempFiles
    {
        /// <summary>
        /// The grid is kept small so every count can be worked by hand. With Counts, the largest
        /// pixel is (3, 2), whose count is seed + 3000 + 200.
        /// </summary>
        private const int W = 4;
        private const int H = 3;

        /// <summary>
        /// A W x H file of the given frames (seeds) with markers; factory LUT kelvin = 200 + count / 100.
        /// </summary>
        private string Create(string format, int radiationType, params int[] seeds)
        {
            // The factory LUT has offset 200 and step 0.01, so kelvin = 200 + count / 100. For
            // example, seed 10000 at (0, 0) gives 300 K.
            string path = TempFile("." + format);
            IRFiles.Create(path, W, H, FactoryLut(200), radiationType, true, seeds);
            return path;
        }

        /// <summary>
        /// Asserting on Open makes a file that fails to open stop the test here, not at a later
        /// read.
        /// </summary>
        private static IRFileSDK OpenFile(string format, string path)
        {
            IRFileSDK file = NewFile(format);
            Assert.True(file.Open(path, FileMode.Open));
            return file;
        }

        /// <summary>
        /// Reads the frame chosen by FrameIndex as kelvin values indexed [x, y], so callers select
        /// the frame first.
        /// </summary>
        private static float Kelvin(IRFileSDK file, int x, int y)
        {
            float[,] values;
            DateTime time;
            Assert.True(file.GetFrame(out values, out time));
            return values[x, y];
        }

        [Theory]
        [InlineData("jpg")]
        [InlineData("irs")]
        public void RoundTripKeepsHeaderFramesLutMarkersAndVisualImage(string format)
        {
            // Two frames, with seeds 10 and 20, and radiation type 0.
            string path = Create(format, 0, 10, 20);

            using (IRFileSDK file = OpenFile(format, path))
            {
                Assert.Equal("Cam-1", file.CameraName);
                Assert.Equal("SN-42", file.SeriesNo);
                Assert.Equal(W, file.Width);
                Assert.Equal(H, file.Height);
                Assert.Equal(2, file.FrameCount);
                Assert.Equal(FactoryLut(200), file.GetFactoryLUT());

                ushort[,] counts;
                DateTime time;
                // Frame 1 is the second seed. Its time is Shot plus one second because Write
                // spaces frames a second apart.
                Assert.True(file.GetFrame(1, out counts, out time));
                Assert.Equal(Counts(W, H, 20), counts);
                Assert.Equal(Shot.AddSeconds(1), time);

                // Kelvin reads the current frame, so the index must be set before the call below.
                file.FrameIndex = 1;
                // Count 20 + 1000 * 3 + 100 * 2 = 3220 -> 200 + 32.2 K.
                Assert.Equal(232.2f, Kelvin(file, 3, 2), 3);

                // The markers must come back in the order SetMarkerList wrote them.
                List<MivatiaMarker> markers = file.GetMarkerList();
                Assert.Equal(new[] { "S1", "R1", "P1", "D1" }, markers.ConvertAll(m => m.Name).ToArray());
                MivatiaSpotMarker spot = (MivatiaSpotMarker)markers[0];
                Assert.Equal(new Point(1, 2), spot.Point);
                Assert.True(spot.IndependentEmissivity);
                Assert.Equal(0.9f, spot.Emissivity);
                Assert.Equal(new Rectangle(0, 1, 2, 2), ((MivatiaRectangleMarker)markers[1]).Rectangle);
                Assert.Equal(new Point(3, 2), ((MivatiaPolygonMarker)markers[2]).Points[2]);
                MivatiaDeltaMarker delta = (MivatiaDeltaMarker)markers[3];
                Assert.Equal("R1", delta.Marker2Name);
                Assert.Equal(300.5f, delta.Temperature);

                using (MemoryStream dc = new MemoryStream())
                {
                    // For a JPG the expected bytes are the blue visual image, not the green cover.
                    file.GetDCImage().CopyTo(dc);
                    Assert.Equal(Png(Color.Blue), dc.ToArray());
                }
            }
        }

        /// <summary>
        /// With no loss on the way, emissivity e and reflected temperature Tr, the object
        /// temperature of a pixel whose black-body temperature is Tb is, by Stefan-Boltzmann,
        /// ((Tb^4 - (1 - e) Tr^4) / e)^(1/4). The band (SH) law, chosen by the radiation type,
        /// gives another correction in the same direction.
        /// </summary>
        [Theory]
        [InlineData("jpg", 0)]
        [InlineData("irs", 1)]
        public void KelvinFollowsChangedEmissivity(string format, int radiationType)
        {
            // One frame with seed 10000. The JPG case uses radiation type 0 (the Stefan-Boltzmann
            // law) and the IRS case uses type 1 (the band law).
            string path = Create(format, radiationType, 10000);
            // The reflected temperature that the expected Stefan-Boltzmann values below are worked
            // with.
            double tr = 293.15;

            using (IRFileSDK file = OpenFile(format, path))
            {
                float hot = Kelvin(file, 3, 2);     // count 13200 -> 332 K
                float cold = Kelvin(file, 0, 0);    // count 10000 -> 300 K
                Assert.Equal(332.0f, hot, 3);

                file.Emissivity = 0.5f;
                // Worked: 332^4 ≈ 1.2149e10 and 0.5 · 293.15^4 ≈ 3.693e9. Dividing the difference
                // by 0.5 gives ≈ 1.691e10, whose fourth root is about 360.6 K. The cold pixel
                // works out the same way to about 306.4 K.
                double sbHot = Math.Pow((Math.Pow(332.0, 4) - 0.5 * Math.Pow(tr, 4)) / 0.5, 0.25);
                double sbCold = Math.Pow((Math.Pow(300.0, 4) - 0.5 * Math.Pow(tr, 4)) / 0.5, 0.25);
                if (radiationType == 0)
                {
                    Assert.Equal(sbHot, Kelvin(file, 3, 2), 2);
                    Assert.Equal(sbCold, Kelvin(file, 0, 0), 2);
                }
                else
                {
                    // The band law must raise the reading by more than 1 K but still differ from
                    // the Stefan-Boltzmann value by more than 0.5 K, which shows the radiation
                    // type is used.
                    Assert.True(Kelvin(file, 3, 2) > hot + 1 && Math.Abs(Kelvin(file, 3, 2) - sbHot) > 0.5);
                    Assert.True(Kelvin(file, 0, 0) > cold + 1);
                }
                // Without Flush the new emissivity would not be in the file that is reopened
                // below.
                file.Flush();
            }

            using (IRFileSDK file = OpenFile(format, path))
            {
                Assert.Equal(0.5f, file.Emissivity);
                // At emissivity 1 this pixel would read 332 K, so a value above 340 shows the
                // stored 0.5 is applied again after reopening.
                Assert.True(Kelvin(file, 3, 2) > 340);
            }
        }

        [Fact]
        public void PaletteLoadsFromResources()
        {
            // The test expects exactly 16 palettes to be loaded.
            Assert.Equal(16, NORVAVANPalettes.PaletteNames.Count);
            NORVAVANPalette rainbow = NORVAVANPalettes.GetPalette("rainbow");
            Assert.Equal("Rainbow", rainbow.Name);
            Assert.Equal(256, rainbow.NoOfColors);
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), rainbow.Colors[0].ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), rainbow.Colors[255].ToArgb());
            // A 4 x 20 bar of Grey10. The test expects white at the top-left pixel and black at
            // the bottom-right.
            Bitmap bar = (Bitmap)NORVAVANPalettes.GetPalette("Grey10").ToImage(4, 20);
            Assert.Equal(20, bar.Height);
            Assert.Equal(Color.White.ToArgb(), bar.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bar.GetPixel(3, 19).ToArgb());
            // Index 5 must give Grey10, and an unknown name must fall back to Iron.
            Assert.Equal("Grey10", NORVAVANPalettes.GetPalette((byte)5).Name);
            Assert.Equal("Iron", NORVAVANPalettes.GetPalette("no such palette").Name);
        }

        [Theory]
        [InlineData("jpg", "plain")]
        [InlineData("irs", "plain")]
        [InlineData("jpg", "cut")]
        [InlineData("irs", "cut")]
        public void OpenRejectsNonIRAndCutOffFiles(string format, string kind)
        {
            string path;
            // "plain" is a valid JPEG with no IR data, saved under the .irs extension too. "cut"
            // is a real IR file truncated.
            if (kind == "plain")
            {
                path = TempFile("." + format);
                using (Bitmap bitmap = new Bitmap(8, 8))
                {
                    bitmap.Save(path, ImageFormat.Jpeg);
                }
            }
            else
            {
                path = Create(format, 0, 10, 20);
                byte[] bytes = File.ReadAllBytes(path);
                // Keeps the first three quarters of the bytes, so a 1000-byte file becomes 750
                // bytes.
                File.WriteAllBytes(path, new ArraySegment<byte>(bytes, 0, bytes.Length * 3 / 4).ToArray());
            }

            using (IRFileSDK file = NewFile(format))
            {
                // Bad input must make Open return false instead of throwing.
                Assert.False(file.Open(path, FileMode.Open));
            }
        }

        [Theory]
        [InlineData("jpg")]
        [InlineData("irs")]
        public void CreatingOverALongerFileLeavesNoOldBytes(string format)
        {
            // Writing three frames first makes the old file longer than the one-frame file written
            // over it. A shorter result then shows the file was truncated.
            string path = Create(format, 0, 10, 20, 30);
            long longer = new FileInfo(path).Length;
            using (IRFileSDK file = NewFile(format))
            {
                // FileMode.Create on an existing path starts an empty file object, which Write
                // fills just as in IRFiles.Create.
                Assert.True(file.Open(path, FileMode.Create));
                Write(file, W, H, FactoryLut(200), 0, true, 40);
                file.Flush();
            }

            byte[] bytes = File.ReadAllBytes(path);
            Assert.True(bytes.Length < longer);
            if (format == "jpg")
            {
                // The file must end with the JPEG end-of-image marker, so no old bytes follow the
                // new image.
                Assert.Equal(new byte[] { 0xFF, 0xD9 }, new ArraySegment<byte>(bytes, bytes.Length - 2, 2).ToArray());
            }
            else
            {
                // RIFF size (int64 at offset 8) + 16-byte header is the whole file.
                Assert.Equal(bytes.Length, BitConverter.ToInt64(bytes, 8) + 16);
            }
            using (IRFileSDK file = OpenFile(format, path))
            {
                // Only the frame of the new write may remain.
                Assert.Equal(1, file.FrameCount);
            }
        }

        [Fact]
        public void SaveAsOfAnUnchangedJpgWritesTheNewFile()
        {
            string path = Create("jpg", 0, 10);
            string copy = TempFile(".jpg");
            using (IRFileSDK file = OpenFile("jpg", path))
            {
                // SetName followed by Flush must write the whole file to the new path even though
                // nothing was changed.
                file.SetName(copy);
                file.Flush();
            }

            using (IRFileSDK file = OpenFile("jpg", copy))
            {
                Assert.Equal(1, file.FrameCount);
                Assert.Equal(4, file.GetMarkerList().Count);
            }
        }

        [Fact]
        public void SaveAsWritesTheChangeToTheNewFileOnly()
        {
            string path = Create("irs", 0, 10, 20);
            string copy = TempFile(".irs");
            using (IRFileSDK file = OpenFile("irs", path))
            {
                // The change is made before SetName, so it must reach the copy.
                file.Emissivity = 0.5f;
                file.SetName(copy);
                file.Flush();
            }

            using (IRFileSDK file = OpenFile("irs", copy))
            {
                Assert.Equal(0.5f, file.Emissivity);
                Assert.Equal(2, file.FrameCount);
                Assert.Equal(4, file.GetMarkerList().Count);
            }
            using (IRFileSDK file = OpenFile("irs", path))
            {
                // The original still reads 1.0, which shows the changed emissivity went only to
                // the copy.
                Assert.Equal(1.0f, file.Emissivity);
            }
        }

        [Theory]
        [InlineData("jpg")]
        [InlineData("irs")]
        public void FactoryLutSetOnAnOpenedFileIsUsedAndSaved(string format)
        {
            string path = Create(format, 0, 10);
            using (IRFileSDK file = OpenFile(format, path))
            {
                // Replaces the LUT after opening. The count at (0, 0) is 10, so the value is 250 +
                // 0.1 = 250.1.
                file.SetFactoryLUT(FactoryLut(250), 0);
                Assert.Equal(250.1f, Kelvin(file, 0, 0), 3);
                file.Flush();
            }

            using (IRFileSDK file = OpenFile(format, path))
            {
                Assert.Equal(FactoryLut(250), file.GetFactoryLUT());
                Assert.Equal(250.1f, Kelvin(file, 0, 0), 3);
            }
        }

        [Theory]
        [InlineData("jpg")]
        [InlineData("irs")]
        public void RotateKeepsOneTurnedFrame(string format)
        {
            string path = Create(format, 0, 10, 20);
            using (IRFileSDK file = OpenFile(format, path))
            {
                // Rotation runs in a fixed order: BeginRotate, new Width and Height, the turned
                // frames, EndRotate, then Flush to write. Two frames go in and one turned frame
                // comes out.
                Assert.True(file.BeginRotate());
                file.Width = H;
                file.Height = W;
                file.AddRotateFrame(false, Counts(H, W, 50), Shot);
                file.EndRotate();
                file.Flush();
            }

            using (IRFileSDK file = OpenFile(format, path))
            {
                ushort[,] counts;
                DateTime time;
                Assert.Equal(H, file.Width);
                Assert.Equal(W, file.Height);
                Assert.Equal(1, file.FrameCount);
                Assert.True(file.GetFrame(0, out counts, out time));
                Assert.Equal(Counts(H, W, 50), counts);
                // The four markers must survive the rotation.
                Assert.Equal(4, file.GetMarkerList().Count);
            }
        }

        [Fact]
        public void FahrenheitTextAsFormattedParsesBack()
        {
            Temperature temperature;
            TemperatureUnit unit;
            // 212 ℉ is 100 °C, which is 373.15 K.
            Assert.True(Temperature.TryParse("212.0 ℉", out temperature, out unit));
            Assert.Equal(TemperatureUnit.Fahrenheit, unit);
            Assert.Equal(373.15f, temperature.KelvinValue, 3);

            TemperatureDifference difference;
            // A difference of 18 ℉ is 18 · 5 / 9 = 10 K, with no offset, unlike a temperature.
            Assert.True(TemperatureDifference.TryParse("18.0 ℉", out difference, out unit));
            Assert.Equal(TemperatureUnit.Fahrenheit, unit);
            Assert.Equal(10f, difference.KelvinDifference, 3);
        }

        [Fact]
        public void EllipseCountsTheCentreRowOnce()
        {
            // In a 4 x 3 rectangle the ellipse scan takes rows 1 and 2, all four columns.
            OWBIRFrame frame = new OWBIRFrame(Counts(W, H, 10), Shot);
            // The rectangle covers the whole 4 x 3 frame.
            Rectangle rect = new Rectangle(0, 0, W, H);
            NORVAVANMarkerADPoint value;
            List<KeyValuePair<ushort, int>> histogram;

            Assert.True(frame.GetEllipseAD(rect, false, out value));
            // (8 * 10 + 1000 * 6 * 2 + 100 * 3 * 4) / 8 = 1660.
            Assert.Equal(1660, value.Avg);
            Assert.True(frame.GetEllipseHistogramAD(rect, false, out histogram));
            // The histogram must hold the same 8 pixels as the average, with the centre row
            // counted once.
            Assert.Equal(8, histogram.Sum(kvp => kvp.Value));
        }

        [Fact]
        public void SegmentStartingOutsideTheFrameSamplesToItsEnd()
        {
            OWBIRFrame frame = new OWBIRFrame(Counts(W, H, 10), Shot);
            List<ushort> values;
            OWBADPoint max;
            OWBADPoint min;
            float sum;
            int count;

            // Row 1 from x = -2 to 3. The points outside the frame give no value, and x = 0 to 3
            // give 10 + 100 + 1000x.
            Assert.True(frame.GetPolylineAD(new Point(-2, 1), new Point(3, 1), false, out values));
            Assert.Equal(new ushort[] { 110, 1110, 2110, 3110 }, values.ToArray());
            Assert.True(frame.GetPolylineAD(new Point(-2, 1), new Point(3, 1), false, out max, out min, out sum, out count));
            Assert.Equal(4, count);
            // Counts grow with x, so the maximum is the last point sampled.
            Assert.Equal(new Point(3, 1), new Point(max.X, max.Y));
        }

        [Fact]
        public void FrameImageFollowsTheOwnersChangedLut()
        {
            NORVAVANPalette palette = NORVAVANPalettes.GetPalette("Iron");
            OWBIRFrame frame = new OWBIRFrame(Counts(W, H, 10), Shot);
            // Drawn first with LUT offset 200.
            Color before = ((Bitmap)frame.ToImage(0, 255, palette, FactoryLut(200), 240, 200, W, H)).GetPixel(0, 0);

            Color after = ((Bitmap)frame.ToImage(0, 255, palette, FactoryLut(250), 240, 200, W, H)).GetPixel(0, 0);
            // A new frame drawn with the new LUT is the reference. The reused frame must match it,
            // which shows that no image kept from the earlier LUT is drawn.
            Color fresh = ((Bitmap)new OWBIRFrame(Counts(W, H, 10), Shot).ToImage(0, 255, palette, FactoryLut(250), 240, 200, W, H)).GetPixel(0, 0);
            Assert.NotEqual(before.ToArgb(), fresh.ToArgb());
            Assert.Equal(fresh.ToArgb(), after.ToArgb());
        }
    }
}
