/*
 * Plays back thermal image files through the file camera class as if they came from a live camera.
 * Each test uses the IRFiles helper to write a 4 x 3 file into a temporary file managed by
 * TempFiles, then logs the camera in on that path and reads frames. Dispose releases the camera
 * before the base class removes the temporary files.
 */
using System;
using System.IO;
using System.Linq;
using Mivatia.AnalyzIRFileSDK;
using NORVAVAN.IRCamera;
using Tests.AnalyzIRFileSDK;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// NORVAVANFileRIRCamera playing back a file written with part 005 (IRFiles): 4 x 3 frames whose
    /// counts are 1000 * frame + 1000 * x + 100 * y, factory LUT 200 K + 0.01 K per count.
    /// </summary>
    [Collection("IRCamera")]
    public class FileCameraTests : TempFiles
    {
        private const int W = 4;
        private const int H = 3;
        private readonly NORVAVANFileRIRCamera camera = new NORVAVANFileRIRCamera(9);

        public override void Dispose()
        {
            camera.Dispose();
            base.Dispose();
        }

        private string Write(string extension, int frames)
        {
            string path = TempFile(extension);
            // Frame f gets 1000 * f added to its counts, and the factory LUT starts at 200 K; the
            // file holds the number of frames passed in.
            IRFiles.Create(path, W, H, IRFiles.FactoryLut(200), RadiationMethod.RADIATION_TYPE_SB, false, Enumerable.Range(0, frames).Select(f => 1000 * f).ToArray());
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
                Assert.Equal("Cam-1", camera.CameraModel);
                Assert.Equal("SN-42", camera.CameraSeriesNo);
                Assert.Equal(W, camera.Width);
                Assert.Equal(H, camera.Height);
                // A high frame rate keeps the three reads below from waiting the default one
                // second each.
                camera.FrameRate = 100;

                for (int i = 0; i < 3; i++)
                {
                    ushort[,] values;
                    DateTime time;
                    Assert.True(camera.GetFrame(out values, out time));
                    // Playback loops: with two frames the reads return frames 0, 1, 0, and the
                    // single JPG frame is read three times.
                    int frame = i % frames;
                    // At x = 3, y = 2 the count is 1000 * frame + 3000 + 200, for example 3200 for
                    // frame 0 and 4200 for frame 1.
                    Assert.Equal(1000 * frame + 1000 * 3 + 100 * 2, values[3, 2]);
                    // The LUT maps a count to Kelvin, for example 200 + 0.01 * 3200 = 232 K.
                    Assert.Equal(200f + 0.01f * values[3, 2], camera.LUT[values[3, 2]], 3);
                }

                camera.LogoutCamera();
                host.WaitFor(2);
                // wParam carries the id 9 given to the constructor; lParam 1 follows login and
                // lParam 2 follows logout.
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
            // A frozen read still waits one frame period, about one second at the default rate.
            Assert.InRange((DateTime.Now - start).TotalMilliseconds, 900, 1500);
            // While frozen, the camera returns the same array instance.
            Assert.Same(first, second);
        }

        [Fact]
        public void OnlyIS5AndJPGFilesThatOpenAreLoggedIn()
        {
            // An .IRS file is refused even though it was written the same way, and an .IS5 path
            // that does not exist is refused as well.
            Assert.False(camera.LoginCamera(Write(".IRS", 1), 0, null, null));
            Assert.False(camera.LoginCamera(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".IS5"), 0, null, null));
            Assert.False(camera.IsConnected);
        }
    }
}
