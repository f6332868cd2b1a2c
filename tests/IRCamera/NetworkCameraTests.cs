/*
 * Exercises the network camera class against a simulated network camera on this machine. The tests
 * cover the checks made before login, login itself, frames, settings, calibration and focus,
 * factory provisioning and maintenance. Each test uses camera id 7 and logs in the way a host does
 * through Login. Where the driver gives no answer of its own, a test reads or sets the simulated
 * device's fields by reflection through Device. Dispose ends the static watch, disposes the camera
 * and resets the device to its factory state, so settings written by one test do not carry into
 * the next.
 */
using System;
using System.IO;
using System.Text;
using NORVAVAN.IRCamera;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// NORVAVANNet2RIRCamera against the simulated network camera of the stand-ins (at this
    /// machine): firmware 4.0.2.6, 384 x 288, lens 1 with ranges -20..150, 0..350, 200..650 °C and
    /// lens 2 with the first two. The camera goes back to its factory state after each test.
    /// </summary>
    [Collection("IRCamera")]
    public class NetworkCameraTests : IDisposable
    {
        private const string Host = "127.0.0.1";
        private const int Port = 80;
        private const string User = "admin";
        private const string Password = "admin";
        /// <summary>
        /// The id 7 comes back as wParam in the messages posted to the host window.
        /// </summary>
        private readonly NORVAVANNet2RIRCamera camera = new NORVAVANNet2RIRCamera(7);

        public void Dispose()
        {
            // Cleanup ends the static watch started by Init, in case a test left it running.
            NORVAVANNet2RIRCamera.Cleanup();
            camera.Dispose();
            Device.Factory("Net");
        }

        /// <summary>
        /// As a host logs in: the sealed state first, then the login.
        /// </summary>
        private void Login(NORVAVANNet2RIRCamera target = null)
        {
            target = target ?? camera;
            bool isSealed;
            Assert.True(NORVAVANNet2RIRCamera.GetSealed(Host, Port, User, Password, out isSealed));
            target.Sealed = isSealed;
            // The error code in the assertion message shows why a login failed.
            Assert.True(target.LoginCamera(Host, Port, User, Password), "login, error " + target.ErrorCode);
        }

        private static float Celsius(OWBRIRCamera camera, ushort[,] values, int x, int y)
        {
            // LUT entries are in Kelvin, so 273.15 is taken off to get °C.
            return camera.LUT[values[x, y]] - 273.15f;
        }

        private object Net
        {
            get { return Device.Camera("Net"); }
        }

        [Fact]
        public void PreLoginChecksAnswerOnlyForACameraThatIsThere()
        {
            string bootID;
            string status;
            bool isSealed;
            Assert.True(NORVAVANNet2RIRCamera.GetBootID(Host, Port, User, Password, out bootID));
            // The boot id is Base64 text encoding 16 bytes.
            Assert.Equal(16, Convert.FromBase64String(bootID).Length);
            Assert.True(NORVAVANNet2RIRCamera.GetStatus(Host, Port, User, Password, out status));
            Assert.NotEmpty(status);
            Assert.True(NORVAVANNet2RIRCamera.GetSealed(Host, Port, User, Password, out isSealed));
            // In its factory state, the simulated camera reports itself as sealed.
            Assert.True(isSealed);

            Assert.False(NORVAVANNet2RIRCamera.GetBootID("192.0.2.1", Port, User, Password, out bootID));
            Assert.False(NORVAVANNet2RIRCamera.GetSealed("192.0.2.1", Port, User, Password, out isSealed));
        }

        [Fact]
        public void LoginReadsTheCameraAndPostsConnectThenLogoutPostsDisconnectOnce()
        {
            using (HostWindow host = new HostWindow())
            {
                Login();

                Assert.True(camera.IsConnected);
                Assert.Equal("SIM-NET2-384", camera.CameraModel);
                Assert.Equal("4.0.2.6", camera.FirmwareVersion);
                Assert.Equal(384, camera.Width);
                Assert.Equal(288, camera.Height);
                Assert.Equal(new[] { "LENS-25MM", "LENS-13MM" }, camera.Lens);
                Assert.Equal(3, camera.TemperatureRanges.Length);
                // The third range tops out at 650 °C, which is held in Kelvin as 923.15.
                Assert.Equal(650 + 273.15f, camera.TemperatureRanges[2].RangeMax, 3);
                Assert.False(camera.DemoKit);
                host.WaitFor(1);
                // Login posts one message: wParam 7, the camera's id, and lParam 1.
                Assert.Equal(new[] { "7:1" }, host.Received);

                camera.LogoutCamera();
                // The second logout posts nothing: waiting for three messages times out after 500
                // ms with only two received.
                camera.LogoutCamera();
                host.WaitFor(3, 500);
                Assert.Equal(new[] { "7:1", "7:2" }, host.Received);
                Assert.False(camera.IsConnected);
                // After logout the model reads as an empty string.
                Assert.Equal(string.Empty, camera.CameraModel);
            }
        }

        [Fact]
        public void LoginFailsForAnAbsentCameraAndForASecondSessionOfTheSameCamera()
        {
            using (HostWindow host = new HostWindow())
            {
                Assert.False(camera.LoginCamera("192.0.2.1", Port, User, Password));
                Assert.False(camera.IsConnected);

                Login();
                using (NORVAVANNet2RIRCamera second = new NORVAVANNet2RIRCamera(8))
                {
                    // The simulated camera allows one session, so a second object is refused for
                    // the same address while the first is logged in.
                    Assert.False(second.LoginCamera(Host, Port, User, Password));
                    Assert.False(second.IsConnected);
                }
                // Waiting for two messages only times out. The failed logins posted nothing, and
                // only the successful login posted a message.
                host.WaitFor(2, 500);
                Assert.Equal(new[] { "7:1" }, host.Received);
            }
        }

        [Fact]
        public void WatchMarksALoggedInCameraOfflineWhenItReboots()
        {
            using (HostWindow host = new HostWindow())
            {
                Login();
                // Init starts the static watch that notices when a logged-in camera goes away.
                Assert.True(NORVAVANNet2RIRCamera.Init());
                // The watch starts its detectors on its own thread; they must know the camera
                // before it reboots.
                System.Threading.Thread.Sleep(1500);

                Device.Factory("Net");

                // After the factory reset reboots the camera, the watch must mark it disconnected
                // within 10 s and post the disconnect message.
                Assert.True(Pump.Until(() => !camera.IsConnected, 10000));
                host.WaitFor(2);
                Assert.Equal(new[] { "7:1", "7:2" }, host.Received);
                Assert.True(NORVAVANNet2RIRCamera.Cleanup());
            }
        }

        [Fact]
        public void FramesGiveSceneTemperaturesThroughTheLUTAndFreezeHoldsTheFrame()
        {
            Login();
            ushort[,] values = Pump.Frame(camera);

            // Frames are indexed [x, y]: the first dimension is the width, 384, and the second is
            // the height, 288.
            Assert.Equal(384, values.GetLength(0));
            Assert.Equal(288, values.GetLength(1));
            // The scene runs from 18 °C (left) to 28 °C (right) in the top row.
            Assert.InRange(Celsius(camera, values, 0, 0), 17.5f, 18.5f);
            Assert.InRange(Celsius(camera, values, 383, 0), 27.5f, 28.5f);

            camera.Freeze();
            Assert.True(camera.IsFreezed);
            // Values holds the latest frame; while frozen it keeps the same array instance.
            ushort[,] held = camera.Values;
            System.Threading.Thread.Sleep(300);
            Assert.Same(held, camera.Values);

            camera.Unfreeze();
            // After Unfreeze, a new frame array must arrive within 2 s.
            Assert.True(Pump.Until(() => camera.Values != held, 2000));
        }

        [Fact]
        public void RangeLensFrameRateMirrorAndCalibrationModeReachTheCamera()
        {
            Login();

            camera.TemperatureRangeIndex = 1;
            Assert.Equal(1, camera.TemperatureRangeIndex);
            // The LUT's last entry, count 65535, sits at the top of the selected range, 350 °C.
            Assert.Equal(350 + 273.15f, camera.LUT[ushort.MaxValue], 1);

            camera.LensIndex = 1;
            Assert.Equal(1, camera.LensIndex);
            // Lens 2 offers only two ranges.
            Assert.Equal(2, camera.TemperatureRanges.Length);

            camera.FrameRate = 10;
            Assert.Equal(10f, camera.FrameRate);
            // A rate above the maximum does not take effect, and the rate stays at 10.
            camera.FrameRate = 1000;
            Assert.Equal(10f, camera.FrameRate);

            camera.HorizMirror = true;
            camera.AutoCalibrate = false;
            // Frames already on their way show the scene before the change.
            Pump.Frame(camera);
            Pump.Frame(camera);
            ushort[,] values = Pump.Frame(camera);
            // With the horizontal mirror on, the right end of the scene, 28 °C, appears at x = 0.
            Assert.InRange(Celsius(camera, values, 0, 0), 27.5f, 28.5f);

            // A new session reads the same settings back.
            camera.LogoutCamera();
            // Logging out and in again reads the settings back from the device, which shows they
            // were stored there and not only in the object.
            Login();
            Assert.Equal(1, camera.LensIndex);
            Assert.Equal(1, camera.TemperatureRangeIndex);
            Assert.True(camera.HorizMirror);
            Assert.False(camera.VertMirror);
            Assert.False(camera.AutoCalibrate);
            Assert.Equal(10f, camera.FrameRate);
        }

        [Fact]
        public void RangeIndexIsThePositionInTheLensList()
        {
            Login();
            NORVAVANCameraInfo info = FactoryInfo();
            // Lens 2 offers only the second and third range.
            info.LensTemperatureRangeRelations = new[]
            {
                new NORVAVANLensTemperatureRangeRelation { LensIndex = 0, TemperatureRangeIndices = new[] { 0, 1, 2 } },
                new NORVAVANLensTemperatureRangeRelation { LensIndex = 1, TemperatureRangeIndices = new[] { 1, 2 } },
            };
            Assert.True(camera.SetCameraInfo(info));
            camera.LensIndex = 1;

            // Position 1 in lens 2's list [1, 2] is range 2, 200..650 °C, and not the second range
            // of the camera.
            camera.TemperatureRangeIndex = 1;

            Assert.Equal(650 + 273.15f, camera.TemperatureRanges[camera.TemperatureRangeIndex].RangeMax, 3);
            Assert.Equal(650 + 273.15f, camera.LUT[ushort.MaxValue], 1);
            NORVAVANTemperatureRange[] ranges;
            Assert.True(camera.GetTemperatureRanges(1, out ranges));
            // GetTemperatureRanges for lens 1 returns only the two ranges in its list.
            Assert.Equal(2, ranges.Length);

            // The factory LUT goes to this lens and range.
            Assert.True(camera.SetFactoryLUT(new ushort[] { 1000, 6000 }, new[] { 0f, 50f }));
            camera.LogoutCamera();
            Login();
            Assert.Equal(1, camera.TemperatureRangeIndex);
            Assert.Equal(273.15f + 25f, camera.LUT[3500], 3);
        }

        [Fact]
        public void LoginSelectsTheFirstLensWhenTheSelectedOneHasNoLUT()
        {
            // Only lens 1 has LUTs, lens 2 is selected.
            Device.Set(Net, "LUTPairs", new System.Collections.Generic.List<int[]> { new[] { 1, 1 }, new[] { 1, 2 } });
            Device.Set(Net, "SelectedLens", 2);
            Device.Set(Net, "SelectedRange", 2);

            Login();

            // Login falls back to lens 0 and its first range, which tops out at 150 °C.
            Assert.Equal(0, camera.LensIndex);
            Assert.Equal(0, camera.TemperatureRangeIndex);
            Assert.Equal(2, camera.TemperatureRanges.Length);
            Assert.Equal(150 + 273.15f, camera.LUT[ushort.MaxValue], 1);
        }

        [Fact]
        public void CalibrationAndNUC()
        {
            Login();
            // The device's calibration counter shows that DoCalibrate reached the camera, since
            // the test checks no result from the call.
            int calibrations = (int)Device.Get(Net, "Calibrations");
            camera.DoCalibrate();
            Assert.Equal(calibrations + 1, Device.Get(Net, "Calibrations"));

            CalibrateMode mode;
            Assert.True(camera.SetCalibrateMode(CalibrateMode.Calibrate));
            Assert.True(camera.GetCalibrateMode(out mode));
            Assert.Equal(CalibrateMode.Calibrate, mode);

            bool nuc;
            Assert.True(camera.SetNUC(false));
            Assert.True(camera.GetNUC(out nuc));
            Assert.False(nuc);

            // The second NUC step needs the first.
            Assert.False(camera.PostNUC());
            Assert.True(camera.PreNUC());
            Assert.True(camera.PostNUC());
        }

        [Fact]
        public void FocusCommandsMoveTheLens()
        {
            Login();
            camera.DoAutoFocus();
            camera.DoFarFocus();
            camera.DoFarFocus();
            camera.DoNearFocus();
            camera.DoStopFocus();
            // Starting from auto focus, two far steps and one near step leave the position at 1,
            // and auto focus sets it back to 0.
            Assert.Equal(1, Device.Get(Net, "FocusPosition"));
            camera.DoAutoFocus();
            Assert.Equal(0, Device.Get(Net, "FocusPosition"));
        }

        [Fact]
        public void DeviceIdentityAndLimits()
        {
            Login();
            string text;
            int number;
            Assert.True(camera.GetTempCoreModel(out text));
            Assert.Equal("CORE-SIM-NET2-384", text);
            Assert.True(camera.GetTempCoreFirmware(out text));
            Assert.Equal("ZXJX640", text);
            Assert.True(camera.GetLensTag(1, out text));
            Assert.Equal("LENS-TAG-2", text);
            Assert.True(camera.GetMaxPointNum(out number));
            Assert.Equal(32, number);
            Assert.True(camera.GetMaxFrameRate(out number));
            Assert.Equal(25, number);
            NORVAVANRecipe recipe;
            Assert.True(camera.GetRecipe(out recipe));
            Assert.Equal("default", recipe.Name);
            Assert.Equal("1.0.0.0", recipe.Version);
            OWBOLDC oldc;
            Assert.True(camera.GetOLDC(out oldc));
            Assert.Equal(64, oldc.Full);
            float core;
            Assert.True(camera.GetCoreTemperature(out core));
            // Only a range is checked for the core temperature.
            Assert.InRange(core, 30f, 34f);
        }

        [Fact]
        public void NetworkSettingsAreReadAndWritten()
        {
            Login();
            object value;
            Assert.True(camera.GetConnectInfo(out value));
            // The connect info comes back as an object and is cast to the nested info type.
            NORVAVANNet2RIRCamera.NORVAVANConnectInfo info = (NORVAVANNet2RIRCamera.NORVAVANConnectInfo)value;
            Assert.Equal("127.0.0.1", info.IP);

            info.Netmask = "255.255.0.0";
            info.Gateway = new[] { "127.0.0.254" };
            Assert.True(camera.SetConnectInfo(info));
            Assert.True(camera.GetConnectInfo(out value));
            Assert.Equal("255.255.0.0", ((NORVAVANNet2RIRCamera.NORVAVANConnectInfo)value).Netmask);
            Assert.Equal(new[] { "127.0.0.254" }, ((NORVAVANNet2RIRCamera.NORVAVANConnectInfo)value).Gateway);

            // A value that is not of the connect info type is refused.
            Assert.False(camera.SetConnectInfo("127.0.0.1"));
        }

        private static NORVAVANCameraInfo FactoryInfo()
        {
            // The factory data holds three ranges in Kelvin (-20..150, 0..350 and 200..650 °C) and
            // two lenses, with no lens and range relations set.
            return new NORVAVANCameraInfo
            {
                CameraSeriesNo = "FA-0001",
                CameraSeriesNo1 = "FA-1001",
                CameraModel = "FA-MODEL",
                CameraVersion = "B",
                Hardware = "HW",
                HardwareVersion = "3",
                Sensor = "S",
                SensorSeriesNo = "SS",
                CameraTag = "00",
                CameraTag1 = "00",
                CameraTag2 = "00",
                Recipe = "fa",
                RecipeStream = new MemoryStream(new byte[] { 1, 2, 3 }),
                ModifyDate = "2025-01-02",
                TempCoreModel = "CORE-FA",
                TempCoreSeriesNo = "CFA-1",
                TempSensorSeriesNo = "SFA-1",
                MaxFrameRate = 25,
                NUCRequired = true,
                TemperatureRanges = new[] { new NORVAVANTemperatureRange(253.15f, 423.15f), new NORVAVANTemperatureRange(273.15f, 623.15f), new NORVAVANTemperatureRange(473.15f, 923.15f) },
                Lens = new[] { new NORVAVANLens { Model = "FA-LENS-A", Tag = "TAG-A" }, new NORVAVANLens { Model = "FA-LENS-B", Tag = "TAG-B" } },
            };
        }

        [Fact]
        public void FactoryProvisioningWritesInfoIdSealAndLUT()
        {
            Login();
            Assert.True(camera.SetCameraInfo(FactoryInfo()));
            Assert.Equal("FA-MODEL", camera.CameraModel);
            Assert.Equal("FA-0001", camera.CameraSeriesNo);
            Assert.Equal(new[] { "FA-LENS-A", "FA-LENS-B" }, camera.Lens);
            string text;
            Assert.True(camera.GetTempCoreModel(out text));
            Assert.Equal("CORE-FA", text);
            Assert.True(camera.GetLensTag(1, out text));
            Assert.Equal("TAG-B", text);
            NORVAVANLensTemperatureRangeRelation[] map;
            Assert.True(camera.GetLensTemperatureRangesMap(out map));
            // With no relations given, lens 1 is mapped to all three ranges.
            Assert.Equal(new[] { 0, 1, 2 }, map[1].TemperatureRangeIndices);

            Assert.True(camera.SetCameraID("ID-77", "2025-01-03"));
            Assert.Equal("ID-77", camera.CameraID);

            bool isSealed;
            // Unsealing and then sealing again change the sealed state and store the seal date.
            Assert.True(camera.SetUnseal());
            Assert.True(camera.GetSealed(out isSealed));
            Assert.False(isSealed);
            Assert.True(camera.SetSeal("2025-01-04"));
            Assert.Equal("2025-01-04", camera.SealDate);

            // A factory LUT for the current lens and range: 100 counts per °C from 0 °C at 1000.
            ushort[] v = { 1000, 6000, 11000 };
            float[] t = { 0f, 50f, 100f };
            Assert.True(camera.SetFactoryLUT(v, t));
            ushort[] vBack;
            float[] tBack;
            int precision;
            Assert.True(camera.GetFactoryLUT(false, out vBack, out tBack, out precision));
            Assert.Equal(v, vBack);
            Assert.Equal(t, tBack);
            // UpdateFactoryLUT rebuilds the LUT from the stored points. Count 3500 lies halfway
            // between 1000 and 6000, which gives 25 °C.
            camera.UpdateFactoryLUT();
            Assert.Equal(273.15f + 25f, camera.LUT[3500], 3);
            ushort vMax;
            ushort vMin;
            ushort[] coreV;
            ushort[] coreT;
            int magnification;
            Assert.True(camera.GetCoreFactoryLUT(0, 0, out vMax, out vMin, out coreV, out coreT, out magnification));
            Assert.Equal(v, coreV);
            // The core LUT stores temperatures as 10 * °C, so 0, 50 and 100 °C become 0, 500 and
            // 1000.
            Assert.Equal(new ushort[] { 0, 500, 1000 }, coreT);
        }

        [Fact]
        public void LensTagIsReadWhenALensHasNoLUT()
        {
            Login();
            NORVAVANCameraInfo info = FactoryInfo();
            // Only the first lens gets LUTs.
            info.LensTemperatureRangeRelations = new[]
            {
                new NORVAVANLensTemperatureRangeRelation { LensIndex = 0, TemperatureRangeIndices = new[] { 0, 1, 2 } },
            };
            Assert.True(camera.SetCameraInfo(info));

            string text;
            Assert.True(camera.GetLensTag(0, out text));
            // Lens 0 keeps its tag after the relations leave lens 1 without LUTs.
            Assert.Equal("TAG-A", text);
        }

        [Fact]
        public void MaintenanceFirmwareRestartResetAndRestore()
        {
            Login();
            Assert.True(camera.SetFirmware(new MemoryStream(Encoding.ASCII.GetBytes("firmware"))));
            // A firmware update ends the session, and after the next login the update counter
            // reads 1.
            Assert.False(camera.IsConnected);
            Login();
            Assert.Equal(1, camera.UpdateCounter);

            string before;
            string after;
            NORVAVANNet2RIRCamera.GetBootID(Host, Port, User, Password, out before);
            // Restart ends the session, and the camera comes back with a new boot id.
            Assert.True(camera.Restart());
            Assert.False(camera.IsConnected);
            NORVAVANNet2RIRCamera.GetBootID(Host, Port, User, Password, out after);
            Assert.NotEqual(before, after);

            Login();
            camera.VertMirror = true;
            // Reset drops the settings, so the vertical mirror set before it is off after the next
            // login.
            Assert.True(camera.ResetCamera());
            Assert.False(camera.IsConnected);
            Login();
            Assert.False(camera.VertMirror);

            Assert.True(camera.SetCameraID("ID-99", "2025-01-03"));
            // Restore brings back the factory camera id and clears the update counter, as the next
            // login shows.
            Assert.True(camera.RestoreCamera());
            camera.LogoutCamera();
            Login();
            Assert.Equal("SIMN-ID-0001", camera.CameraID);
            Assert.Equal(0, camera.UpdateCounter);
        }

        [Fact]
        public void WithoutRawStreamOnlyTheIdentityIsRead()
        {
            // With the raw stream off, login reads only the identity: the width stays 0 and no
            // frame arrives.
            camera.RawStreamEnabled = false;
            Login();

            Assert.Equal("SIM-NET2-384", camera.CameraModel);
            Assert.Equal(0, camera.Width);
            ushort[,] values;
            DateTime time;
            Assert.False(camera.GetFrame(out values, out time));
        }
    }
}
