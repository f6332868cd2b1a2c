using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Mivatia.AnalyzIRFileSDK;
using NORVAVAN.IRCamera;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// NORVAVANFileRIRCamera playing back a file written with part 005: 4 x 3 frames whose counts
    /// are 1000 * frame + 10 * x + y, factory LUT 200 K + 0.01 K per count.
    /// </summary>
    [Collection("IRCamera")]
    public class FileCameraTests : IDisposable
    {
        private const int W = 4;
        private const int H = 3;
        private readonly List<string> files = new List<string>();
        private readonly NORVAVANFileRIRCamera camera = new NORVAVANFileRIRCamera(9);

        public void Dispose()
        {
            camera.Dispose();
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        private string Write(string extension, int frames)
        {
            string path = Path.Combine(Path.GetTempPath(), "ircamera-" + Guid.NewGuid().ToString("N") + extension);
            files.Add(path);
            IRFileSDK file = extension == ".JPG" ? (IRFileSDK)new JPGIRFileSDK(MivatiaFileCreateMode.LUT) : new IRSIRFileSDK(MivatiaFileCreateMode.LUT);
            Assert.True(file.Open(path, FileMode.Create));
            file.Width = W;
            file.Height = H;
            file.CameraName = "Recorder";
            file.SeriesNo = "REC-1";
            float[] lut = new float[65536];
            for (int i = 0; i < lut.Length; i++)
            {
                lut[i] = 200f + 0.01f * i;
            }
            file.SetFactoryLUT(lut, RadiationMethod.RADIATION_TYPE_SB);
            for (int f = 0; f < frames; f++)
            {
                ushort[,] counts = new ushort[W, H];
                for (int x = 0; x < W; x++)
                {
                    for (int y = 0; y < H; y++)
                    {
                        counts[x, y] = (ushort)(1000 * f + 10 * x + y);
                    }
                }
                file.AddFrame(counts, DateTime.Now);
            }
            if (file is JPGIRFileSDK)
            {
                ((JPGIRFileSDK)file).CoverImage = new Bitmap(W, H);
            }
            file.Flush();
            file.Close();
            return path;
        }

        [Theory]
        [InlineData(".IS5", 2)]
        [InlineData(".JPG", 1)]
        public void PlaysTheFileInALoopAsACamera(string extension, int frames)
        {
            string path = Write(extension, frames);
            using (HostWindow host = new HostWindow())
            {
                Assert.True(camera.LoginCamera(path, 0, null, null));
                Assert.True(camera.IsConnected);
                Assert.Equal("Recorder", camera.CameraModel);
                Assert.Equal("REC-1", camera.CameraSeriesNo);
                Assert.Equal(W, camera.Width);
                Assert.Equal(H, camera.Height);
                camera.FrameRate = 100;

                for (int i = 0; i < 3; i++)
                {
                    ushort[,] values;
                    DateTime time;
                    Assert.True(camera.GetFrame(out values, out time));
                    int frame = i % frames;
                    Assert.Equal(1000 * frame + 10 * 3 + 2, values[3, 2]);
                    Assert.Equal(200f + 0.01f * values[3, 2], camera.LUT[values[3, 2]], 3);
                }

                camera.LogoutCamera();
                host.WaitFor(2);
                Assert.Equal(new[] { "9:1", "9:2" }, host.Received);
                Assert.False(camera.IsConnected);
            }
        }

        [Fact]
        public void FreezeRepeatsTheFrameAndTheDefaultRateIsOneFramePerSecond()
        {
            Assert.True(camera.LoginCamera(Write(".IS5", 2), 0, null, null));
            ushort[,] first;
            ushort[,] second;
            DateTime time;
            Assert.True(camera.GetFrame(out first, out time));
            camera.Freeze();
            DateTime start = DateTime.Now;
            Assert.True(camera.GetFrame(out second, out time));
            Assert.InRange((DateTime.Now - start).TotalMilliseconds, 900, 1500);
            Assert.Same(first, second);
        }

        [Fact]
        public void OnlyIS5AndJPGFilesThatOpenAreLoggedIn()
        {
            Assert.False(camera.LoginCamera(Write(".IRS", 1), 0, null, null));
            Assert.False(camera.LoginCamera(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".IS5"), 0, null, null));
            Assert.False(camera.IsConnected);
        }
    }
}
