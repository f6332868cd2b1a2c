/*
 * Wraps a USB infrared camera device object and adapts it to the OWBRIRCamera base class,
 * serialising every device call on CameraLock. LoginCamera connects and copies the device's model,
 * size, frame rate, calibration flag, range and lens into cached fields. It then builds the
 * temperature lookup table and posts a connect message to the window handle. Property setters
 * write to the device, read the value back into the cache, and rebuild the table when the range or
 * lens changes. GetFrame returns raw readings from the device, or the last stored frame while
 * frozen. LogoutCamera resets the cached values to their defaults.
 */
using System;
using System.Linq;
using NORVAVAN.IRCamera;

namespace NORVAVAN.IRCamera
{
    /// <summary>
    /// Fixed camera type reporting; mirroring, focus, PTZ, restore and reset are stubs, so only
    /// calibration, frame rate, range and lens reach the device.
    /// </summary>
    public class NORVAVANUsbRIRCamera : OWBRIRCamera
    {
        #region 构造函数
        /// <summary>
        /// The device object is created once here and never replaced, so every later call goes to
        /// the same device ID.
        /// </summary>
        public NORVAVANUsbRIRCamera(int deviceID)
            : base(deviceID)
        {
            Camera = new NORVAVAN.UsbSDK.NORVAVANUsbSDK(deviceID);
        }
        #endregion

        #region 字段
        //四路分别为S65-(4、6)，S60-(225、226、228、227)，T65-222，-T80、T90
        public const string S4 = "S4";
        public const string S6 = "S6";
        public const string S225 = "225";
        public const string S226 = "226";
        public const string S222 = "222";
        public const string S228 = "228";
        public const string S227 = "227";
        public const string T80 = "T80";
        public const string T90 = "T90";
        #endregion

        #region 属性
        public override IRCameraType CameraType
        {
            get { return IRCameraType.USB_C228; }
        }

        public override IRSubCameraType SubCameraType
        {
            get { return IRSubCameraType.USBZ628; }
        }

        /// <summary>
        /// Only the constructor assigns this, because the setter is private.
        /// </summary>
        protected NORVAVAN.UsbSDK.NORVAVANUsbSDK Camera { get; private set; }

        #region 自动校正
        private bool _AutoCalibrate;
        private bool AutoCalibrateInner
        {
            get { return _AutoCalibrate; }
            set { _AutoCalibrate = value; }
        }
        /// <summary>
        /// Returns the cached flag. The setter calls the device only on a change, then reads the
        /// flag back, so the cache holds what the device accepted rather than what was requested.
        /// </summary>
        public override bool AutoCalibrate
        {
            get { return AutoCalibrateInner; }
            set
            {
                lock (CameraLock)
                {
                    if (AutoCalibrateInner != value)
                    {
                        Camera.AutoCalibrate = value;
                        AutoCalibrateInner = Camera.AutoCalibrate;
                    }
                }
            }
        }
        #endregion

        #region 帧速
        private float _FrameRate;
        private float FrameRateInner
        {
            get { return _FrameRate; }
            set { _FrameRate = value; }
        }
        /// <summary>
        /// Unlike the other setters, this one compares the new value with the device's current
        /// rate, not with the cache. The read-back after writing keeps the cache equal to the rate
        /// the device actually applied.
        /// </summary>
        public override float FrameRate
        {
            get { return FrameRateInner; }
            set
            {
                lock (CameraLock)
                {
                    if (!NORVAVANMath.Equals(Camera.FrameRate, value))
                    {
                        Camera.FrameRate = value;
                        FrameRateInner = Camera.FrameRate;
                    }
                }
            }
        }
        #endregion

        #region 测温范围和镜头
        private int _TemperatureRangeIndex;
        private int TemperatureRangeIndexInner
        {
            get { return _TemperatureRangeIndex; }
            set { _TemperatureRangeIndex = value; }
        }
        /// <summary>
        /// A change is sent to the device as a short and read back. The lookup table is then
        /// rebuilt because the device returns a different table per range; calling UpdateFactoryLUT
        /// inside this lock works because C# locks are re-entrant.
        /// </summary>
        public override int TemperatureRangeIndex
        {
            get { return TemperatureRangeIndexInner; }
            set
            {
                lock (CameraLock)
                {
                    if (TemperatureRangeIndexInner != value)
                    {
                        Camera.TemperatureIndex = (short)value;
                        TemperatureRangeIndexInner = Camera.TemperatureIndex;
                        UpdateFactoryLUT();
                    }
                }
            }
        }

        private int _LensIndex;
        private int LensIndexInner
        {
            get { return _LensIndex; }
            set { _LensIndex = value; }
        }
        /// <summary>
        /// The cache changes only when SetLensID reports success. The current range index is then
        /// written again and the table rebuilt, so the table matches the new lens and the unchanged
        /// range; on failure nothing else happens.
        /// </summary>
        public override int LensIndex
        {
            get { return LensIndexInner; }
            set
            {
                lock (CameraLock)
                {
                    if (LensIndexInner != value)
                    {
                        if (Camera.SetLensID((byte)value))
                        {
                            LensIndexInner = value;
                            Camera.TemperatureIndex = (short)TemperatureRangeIndexInner;
                            UpdateFactoryLUT();
                        }
                    }
                }
            }
        }
        #endregion

        #region 镜像
        /// <summary>
        /// Mirroring is not supported: both getters always return false and the setters ignore the
        /// value.
        /// </summary>
        public override bool HorizMirror
        {
            get { return false; }
            set { }
        }
        public override bool VertMirror
        {
            get { return false; }
            set { }
        }
        #endregion 镜像

        #endregion

        #region 方法

        /// <summary>
        /// Restores the defaults used while disconnected (auto calibration on, 30 fps, range 0,
        /// lens 0); LogoutCamera calls it so stale device values do not survive a disconnect.
        /// </summary>
        protected override void InitProperties()
        {
            base.InitProperties();
            AutoCalibrateInner = true;
            FrameRateInner = 30.0F;
            TemperatureRangeIndexInner = 0;
            LensIndexInner = 0;
        }

        /// <summary>
        /// An existing connection is closed first, which may post a disconnect message.
        /// ConnectString is stored before the attempt, so it holds the last string tried even if
        /// the login fails.
        /// </summary>
        public override bool LoginCamera(string connectString, int port, string userName, string password)
        {
            lock (CameraLock)
            {
                if (Camera.IsConnected)
                {
                    LogoutCamera();
                }
                this.ConnectString = connectString;
                if (Camera.LoginCamera(connectString))
                {
                    #region 保存登记的信息
                    CameraModel = Camera.DeviceType;
                    CameraSeriesNo = Camera.SerialNo;
                    Width = Camera.Width;
                    Height = Camera.Height;
                    AutoCalibrateInner = Camera.AutoCalibrate;
                    FrameRateInner = Camera.FrameRate;
                    // Ranges must be filled before the index is read so that the index can refer
                    // into this list.
                    TemperatureRanges = GetTemperatureRanges();
                    TemperatureRangeIndexInner = Camera.TemperatureIndex;
                    // The lens list is always these three names, whatever the device reports.
                    Lens = new string[] { "Lens1", "Lens2", "Lens3" };
                    LensIndexInner = Camera.GetLensID();
                    UpdateFactoryLUT();
                    #endregion
                    IsConnected = true;
                    // Message 1124 with 1 signals a connect; PostDisconnectedMessage then lets
                    // LogoutCamera send the matching message with 2 exactly once.
                    NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 1);
                    PostDisconnectedMessage = true;
                    return true;
                }
                // On failure only the device is logged out, not this object, so no disconnect
                // message is posted and the cached properties are not reset.
                Camera.LogoutCamera();
                return false;
            }
        }

        public override void LogoutCamera()
        {
            lock (CameraLock)
            {
                Camera.LogoutCamera();
                IsConnected = false;
                InitProperties();
                if (PostDisconnectedMessage)
                {
                    NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 2);
                }
                PostDisconnectedMessage = false;
            }
        }

        /// <summary>
        /// The timestamp is taken before the device read, so it marks when the request started.
        /// </summary>
        public override bool GetFrame(out ushort[,] values, out DateTime time)
        {
            lock (CameraLock)
            {
                values = null;
                time = DateTime.Now;
                // While frozen, the stored frame is returned only if its size still matches Width
                // by Height. A frame kept from another resolution yields false rather than a
                // mismatched array.
                if (IsFreezed)
                {
                    if (Values != null && Values.GetLength(0) == Width && Values.GetLength(1) == Height)
                    {
                        values = Values;
                        time = Time;
                        return true;
                    }
                    else return false;
                }
                // A null result from the device leaves the stored frame and time unchanged and
                // returns false.
                values = Camera.GetADValues();
                if (values != null)
                {
                    Values = values;
                    Time = time;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the LUT_SIZE-entry table that maps each raw reading to a temperature in kelvin.
        /// It is rebuilt whenever the measuring range or lens changes, because the device returns a
        /// different table for each. If the device call fails, or either array comes back empty, the
        /// existing LUT is kept.
        /// </summary>
        public override void UpdateFactoryLUT()
        {
            lock (CameraLock)
            {
                short[] tableValues = null;
                ushort[] tableLimit = null;
                ushort emissivity = 0;
                // tableLimit holds raw-reading break points and tableValues holds the temperature
                // at each one in tenths of a degree Celsius; the loop below interpolates linearly
                // between them.
                if (Camera.GetADTempTable(ref tableLimit, ref emissivity, ref tableValues))
                {
                    if (tableLimit.Length == 0 || tableValues.Length == 0) { return; }
                    float[] table = new float[LUT_SIZE];
                    int firstLimit = tableLimit[0];
                    int lastLimit = tableLimit[0];
                    // Stops at the first limit that does not increase, so lastLimit ends at the
                    // last point of the rising run. For example, limits {100, 200} with values
                    // {250, 350} give 298.15 K at 100 and 308.15 K at 200. At reading 150 the
                    // value is 298.15 + 10 × 50 / 100 = 303.15 K.
                    for (int i = 0; i < tableLimit.Length - 1; i++)
                    {
                        if (tableLimit[i] >= tableLimit[i + 1]) { break; }
                        int begin = tableLimit[i];
                        int end = tableLimit[i + 1];
                        lastLimit = end;
                        float temp1 = tableValues[i] / 10.0F + 273.15F;
                        float temp2 = tableValues[i+1] / 10.0F + 273.15F;
                        // The end index is inclusive. The next segment starts at that same index
                        // with the same temperature, so the shared point is written twice with one
                        // value.
                        for (int j = begin; j <= end; j++) { table[j] = temp1 + (temp2 - temp1) * (j - begin) / (end - begin); }
                    }
                    // Emissivity arrives as a percentage, so 95 becomes 0.95; only the span
                    // firstLimit..lastLimit is passed on.
                    Planck.CalculateToFactoryLUT(emissivity / 100.0F, 293.15F, 293.15F, 1.0F, 0.5F, 1.0F, 293.15F, table, firstLimit, lastLimit);
                    // Entries below the first break point and above the last one are clamped to
                    // the edge values, so out-of-range readings map to the range limits instead of
                    // zero.
                    for (int i = 0; i < firstLimit; i++) { table[i] = table[firstLimit]; }
                    for (int i = lastLimit + 1; i < LUT_SIZE; i++) { table[i] = table[lastLimit]; }
                    LUT = table;
                }
            }
        }

        public override void DoCalibrate()
        {
            lock (CameraLock)
            {
                Camera.DoCalibrate();
            }
        }

        public override void DoAutoFocus() { }

        public override void DoFarFocus() { }

        public override void DoNearFocus() { }

        public override void DoStopFocus() { }

        /// <summary>
        /// Returns true without changing value, for every control type.
        /// </summary>
        public override bool PTZControlAll(PTZControlType type, ref int value)
        {
            return true;
        }

        /// <summary>
        /// Picks ranges by substring of the device type, tested in the order shown, so a type
        /// string matching two codes takes the earlier branch. Types matching no code get the
        /// single Default range. Bounds are in kelvin, so -20 °C becomes 253.15 K.
        /// </summary>
        public NORVAVANTemperatureRange[] GetTemperatureRanges()
        {
            NORVAVANTemperatureRange[] ranges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };

            if (Camera.GetDeviceType().Contains(S4)) //S65-4
            {
                // If either version number is zero, only two ranges are offered; otherwise a third
                // range up to 650 °C is added.
                if (Camera.MajorVersion == 0 || Camera.MinorVersion == 0)
                {
                    ranges = new NORVAVANTemperatureRange[2];
                    ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                    ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                }
                else
                {
                    ranges = new NORVAVANTemperatureRange[3];
                    ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                    ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                    ranges[2] = new NORVAVANTemperatureRange(0 + 273.15F, 650 + 273.15F);
                }
            }
            else if (Camera.GetDeviceType().Contains(S6)) //S65-6
            {
                // As for S4, but the two-range case offers 0 to 650 °C as its second range instead
                // of 0 to 350 °C.
                if (Camera.MajorVersion == 0 || Camera.MinorVersion == 0)
                {
                    ranges = new NORVAVANTemperatureRange[2];
                    ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                    ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 650 + 273.15F);
                }
                else
                {
                    ranges = new NORVAVANTemperatureRange[3];
                    ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                    ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                    ranges[2] = new NORVAVANTemperatureRange(0 + 273.15F, 650 + 273.15F);
                }
            }
            else if (Camera.GetDeviceType().Contains(S225)) //S60-225
            {
                ranges = new NORVAVANTemperatureRange[2];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(S226)) //S60-226
            {
                ranges = new NORVAVANTemperatureRange[3];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                ranges[2] = new NORVAVANTemperatureRange(200 + 273.15F, 650 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(S222)) //S60-222
            {
                ranges = new NORVAVANTemperatureRange[2];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(S228)) //S60-228/227
            {
                ranges = new NORVAVANTemperatureRange[3];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                ranges[2] = new NORVAVANTemperatureRange(200 + 273.15F, 650 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(S227)) //S60-228/227
            {
                ranges = new NORVAVANTemperatureRange[3];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                ranges[2] = new NORVAVANTemperatureRange(200 + 273.15F, 650 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(T80)) //T65-80
            {
                ranges = new NORVAVANTemperatureRange[3];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                ranges[2] = new NORVAVANTemperatureRange(0 + 273.15F, 650 + 273.15F);
            }
            else if (Camera.GetDeviceType().Contains(T90)) //T65-90
            {
                ranges = new NORVAVANTemperatureRange[3];
                ranges[0] = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                ranges[1] = new NORVAVANTemperatureRange(0 + 273.15F, 350 + 273.15F);
                ranges[2] = new NORVAVANTemperatureRange(0 + 273.15F, 650 + 273.15F);
            }
            return ranges;
        }

        /// <summary>
        /// Restore and reset are not supported and always report failure.
        /// </summary>
        public override bool RestoreCamera()
        {
            return false;
        }

        public override bool ResetCamera()
        {
            return false;
        }

        #endregion        
    }

}
