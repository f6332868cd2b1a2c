/*
 * Drives two simulated USB camera classes through their public API: logging in, reading frames,
 * changing range, lens, mirror, focus, frame rate and calibration, and checking which settings are
 * still there after a logout and a new login. Shared simulated device state is read and written
 * through the Device helpers, partly by reflection. Dispose disposes both cameras and writes the
 * Usb2 device fields back to their starting values. This matters because that device keeps range,
 * lens and frame rate across logins, and every test in the collection starts from it.
 */
using System;
using System.Threading.Tasks;
using Mivatia.AnalyzIRFileSDK;
using NORVAVAN.IRCamera;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// OWBZUsbRIRCamera (simulated zUSB camera: 256 x 192, firmware 1.0.1.0, the lenses and
    /// ranges of the network camera) and NORVAVANUsbRIRCamera (simulated USB2 camera "S4-SIM-USB2",
    /// 160 x 120, three ranges, three lenses, tables for 95 % emissivity).
    /// </summary>
    [Collection("IRCamera")]
    public class UsbCameraTests : IDisposable
    {
        /// <summary>
        /// The constructor number becomes the prefix of this camera's posted messages; the host
        /// expects "5:1" and "5:2".
        /// </summary>
        private readonly OWBZUsbRIRCamera zusb = new OWBZUsbRIRCamera(5);
        /// <summary>
        /// Number 3 shows up as "3:1" and "3:2" in the connect test below.
        /// </summary>
        private readonly NORVAVANUsbRIRCamera usb2 = new NORVAVANUsbRIRCamera(3);

        public void Dispose()
        {
            zusb.Dispose();
            usb2.Dispose();
            Device.Factory("ZUsb");
            object device = Device.Usb2;
            // The casts match each field's type, because reflection does not narrow a boxed int
            // into a short or a byte. Without this reset, a test that runs after
            // Usb2RangeLensFrameRateAndCalibration would log in with range 1, lens 2 and 10 fps.
            device.GetType().GetField("TemperatureIndex").SetValue(device, (short)0);
            device.GetType().GetField("LensID").SetValue(device, (byte)0);
            device.GetType().GetField("FrameRate").SetValue(device, 25f);
            device.GetType().GetField("AutoCalibrate").SetValue(device, true);
        }

        /// <summary>
        /// Reads the sealed state with an empty address, port 0 and null credentials, and stores it
        /// on the camera before the login call. A failed login reports the camera's ErrorCode.
        /// </summary>
        private void LoginZUsb()
        {
            bool isSealed;
            Assert.True(OWBZUsbRIRCamera.GetSealed("", 0, null, null, out isSealed));
            zusb.Sealed = isSealed;
            Assert.True(zusb.LoginCamera("", 0, null, null), "login, error " + zusb.ErrorCode);
        }

        /// <summary>
        /// The LUT maps a raw pixel value to kelvin. For example, an entry of 291.15 gives 18 °C.
        /// Frames are indexed [x, y], so the first index runs over the width.
        /// </summary>
        private static float Celsius(OWBRIRCamera camera, ushort[,] values, int x, int y)
        {
            return camera.LUT[values[x, y]] - 273.15f;
        }

        [Fact]
        public void ZUsbConnectsAndPostsConnectAndDisconnect()
        {
            using (HostWindow host = new HostWindow())
            {
                LoginZUsb();
                Assert.True(zusb.Sealed);
                Assert.True(zusb.IsConnected);
                Assert.Equal("SIM-ZUSB-256", zusb.CameraModel);
                Assert.Equal(256, zusb.Width);
                Assert.Equal(192, zusb.Height);
                Assert.Equal(25f, zusb.FrameRate);
                Assert.Equal(2, zusb.Lens.Length);

                zusb.LogoutCamera();
                host.WaitFor(2);
                // Login posts the code 1 and logout posts the code 2. WaitFor(2) holds until both
                // have arrived.
                Assert.Equal(new[] { "5:1", "5:2" }, host.Received);
                Assert.False(zusb.IsConnected);
            }
        }

        [Fact]
        public void ZUsbFramesGiveSceneTemperaturesAndFreezeReturnsTheHeldFrame()
        {
            LoginZUsb();
            ushort[,] values = Pump.Frame(zusb);
            Assert.Equal(256, values.GetLength(0));
            // The simulated scene runs from about 18 °C at the left edge to about 28 °C at the
            // right edge.
            Assert.InRange(Celsius(zusb, values, 0, 0), 17.5f, 18.5f);
            Assert.InRange(Celsius(zusb, values, 255, 0), 27.5f, 28.5f);

            // While frozen, each GetFrame returns the same array and the same timestamp. After
            // Unfreeze, a new array is returned.
            zusb.Freeze();
            ushort[,] held;
            DateTime heldTime;
            ushort[,] again;
            DateTime againTime;
            Assert.True(zusb.GetFrame(out held, out heldTime));
            Assert.True(zusb.GetFrame(out again, out againTime));
            Assert.Same(held, again);
            Assert.Equal(heldTime, againTime);

            zusb.Unfreeze();
            Assert.True(zusb.GetFrame(out again, out againTime));
            Assert.NotSame(held, again);
        }

        [Fact]
        public void ZUsbRangeLensMirrorCalibrationAndFocusReachTheCamera()
        {
            // Lens 2 offers the second and third range only.
            Device.Set(Device.Camera("ZUsb"), "LUTPairs", new System.Collections.Generic.List<int[]> { new[] { 1, 1 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 2 }, new[] { 2, 3 } });
            // The LUTPairs set just above are 1-based (lens, range) pairs. Lens 1 has ranges 1 to
            // 3, and lens 2 has ranges 2 and 3.
            LoginZUsb();
            zusb.TemperatureRangeIndex = 2;
            Assert.Equal(650 + 273.15f, zusb.LUT[ushort.MaxValue], 1);
            // Range indices count within the selected lens's own list. Range 3 is the second entry
            // for lens 2, so the index becomes 1.
            zusb.LensIndex = 1;
            Assert.Equal(1, zusb.TemperatureRangeIndex);
            // Index 0 under lens 2 is overall range 2, whose top is 350 °C.
            zusb.TemperatureRangeIndex = 0;
            Assert.Equal(350 + 273.15f, zusb.TemperatureRanges[0].RangeMax, 3);
            Assert.Equal(350 + 273.15f, zusb.LUT[ushort.MaxValue], 1);
            // A factory LUT goes to the entry of the selected lens and range (lens 2, range 2).
            Assert.True(zusb.SetFactoryLUT(new ushort[] { 1000, 11000 }, new[] { 0f, 100f }));
            // The two points 1000 → 0 °C and 11000 → 100 °C are linear. Raw 6000 lies halfway,
            // which gives 50 °C.
            zusb.UpdateFactoryLUT();
            Assert.Equal(50 + 273.15f, zusb.LUT[6000], 1);
            zusb.AutoCalibrate = false;
            zusb.VertMirror = true;

            // Lens, auto-calibration and mirror survive the logout and new login, so the device
            // holds them rather than the session.
            zusb.LogoutCamera();
            LoginZUsb();
            Assert.Equal(1, zusb.LensIndex);
            Assert.False(zusb.AutoCalibrate);
            Assert.True(zusb.VertMirror);

            object core = Device.Get(Device.Camera("ZUsb"), "Core");
            // The simulated core records the focus direction: -1 for near, 1 for far and 0 for
            // stop.
            zusb.DoNearFocus();
            Assert.Equal(-1, Device.Get(core, "FocusMotion"));
            zusb.DoFarFocus();
            Assert.Equal(1, Device.Get(core, "FocusMotion"));
            zusb.DoStopFocus();
            Assert.Equal(0, Device.Get(core, "FocusMotion"));

            int calibrations = (int)Device.Get(Device.Camera("ZUsb"), "Calibrations");
            zusb.DoCalibrate();
            Assert.Equal(calibrations + 1, Device.Get(Device.Camera("ZUsb"), "Calibrations"));
        }

        [Fact]
        public void ZUsbLimitsComeFromTheCameraTag()
        {
            LoginZUsb();
            int value;
            Assert.True(zusb.GetMaxRegionNum(out value));
            Assert.Equal(16, value);
            Assert.True(zusb.GetMaxLineNum(out value));
            Assert.Equal(8, value);
            Assert.True(zusb.GetMaxPointNum(out value));
            Assert.Equal(32, value);
            string text;
            Assert.True(zusb.GetTempCoreFirmware(out text));
            Assert.Equal("ZXJX640", text);
        }

        [Fact]
        public void ZUsbResetRebootsAndEndsTheSession()
        {
            LoginZUsb();
            // A reset drops the connection, and a fresh login must still succeed.
            Assert.True(zusb.ResetCamera());
            Assert.False(zusb.IsConnected);
            LoginZUsb();
        }

        [Fact]
        public async Task ZUsbScriptOutputComesBackWhileTheScriptWritesMuchToStandardError()
        {
            // 200000 bytes go to standard error before "done" goes to standard output. That is
            // more than a pipe usually buffers, so the call can only finish if standard error is
            // drained while standard output is read.
            Task<string> run = Task.Run(() => OWBZUsbRIRCamera.ScriptsExecute("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo done\""));
            // WhenAny with a 10-second delay turns a hang into a failed assertion instead of a
            // blocked test run.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
            Assert.Equal("done\r\n", await run);
        }

        [Fact]
        public void Usb2ConnectsWithItsRangesAndPostsConnectAndDisconnect()
        {
            using (HostWindow host = new HostWindow())
            {
                Assert.True(usb2.LoginCamera("127.0.0.1", 0, null, null));
                Assert.Equal("S4-SIM-USB2", usb2.CameraModel);
                Assert.Equal(160, usb2.Width);
                Assert.Equal(new[] { "Lens1", "Lens2", "Lens3" }, usb2.Lens);
                Assert.Equal(3, usb2.TemperatureRanges.Length);
                Assert.Equal(650 + 273.15f, usb2.TemperatureRanges[2].RangeMax, 3);

                // One device, one session.
                using (NORVAVANUsbRIRCamera other = new NORVAVANUsbRIRCamera(4))
                {
                    // A second instance on the same device is refused while the first session is
                    // open.
                    Assert.False(other.LoginCamera("127.0.0.1", 0, null, null));
                }

                usb2.LogoutCamera();
                host.WaitFor(2);
                Assert.Equal(new[] { "3:1", "3:2" }, host.Received);
            }
        }

        [Fact]
        public void Usb2LUTHoldsBlackBodyTemperaturesOfTheEmissivityTable()
        {
            Assert.True(usb2.LoginCamera("127.0.0.1", 0, null, null));
            ushort[,] values = Pump.Frame(usb2);
            // The second dimension is the height, 120.
            Assert.Equal(120, values.GetLength(1));

            // Back to object temperatures at the table's 95 % emissivity: the scene again.
            float[] objectLUT = (float[])usb2.LUT.Clone();
            // Converts the black-body LUT copy in place, over every index, to object temperatures
            // at 0.95 emissivity. The frame values then read as the scene temperatures again.
            Radiation.CalculateFromFactoryLUT_SB(0.95f, 293.15f, 293.15f, 1.0f, 0.5f, 1.0f, 293.15f, objectLUT, 0, objectLUT.Length - 1);
            Assert.InRange(objectLUT[values[0, 0]] - 273.15f, 17.5f, 18.5f);
            Assert.InRange(objectLUT[values[159, 0]] - 273.15f, 27.5f, 28.5f);
            // The table's top (150 °C at 95 %) is a cooler black body.
            Assert.Equal(150f, objectLUT[ushort.MaxValue] - 273.15f, 1);
            // The same top entry as a black body lies below 150 °C, because the emitted radiation
            // of a 95 % emitter matches a cooler black body.
            Assert.InRange(usb2.LUT[ushort.MaxValue] - 273.15f, 140f, 149f);
        }

        [Fact]
        public void Usb2RangeLensFrameRateAndCalibration()
        {
            Assert.True(usb2.LoginCamera("127.0.0.1", 0, null, null));
            float top = usb2.LUT[ushort.MaxValue];
            usb2.TemperatureRangeIndex = 1;
            Assert.Equal(1, usb2.TemperatureRangeIndex);
            // Range 1's top is more than 100 K above range 0's top.
            Assert.True(usb2.LUT[ushort.MaxValue] > top + 100);
            usb2.LensIndex = 2;
            Assert.Equal(2, usb2.LensIndex);
            usb2.FrameRate = 10;
            Assert.Equal(10f, usb2.FrameRate);
            usb2.AutoCalibrate = false;
            Assert.False(usb2.AutoCalibrate);
            int calibrations = (int)Device.Get(Device.Usb2, "Calibrations");
            usb2.DoCalibrate();
            Assert.Equal(calibrations + 1, Device.Get(Device.Usb2, "Calibrations"));

            // All four settings persist across the new login, which is why Dispose writes them
            // back.
            usb2.LogoutCamera();
            Assert.True(usb2.LoginCamera("127.0.0.1", 0, null, null));
            Assert.Equal(1, usb2.TemperatureRangeIndex);
            Assert.Equal(2, usb2.LensIndex);
            Assert.Equal(10f, usb2.FrameRate);
        }
    }
}
