using System;
using System.Drawing;
using System.IO;

namespace NORVAVAN.IRCamera
{
    /// <summary>
    /// Base of the camera drivers. It holds the state a host reads after LoginCamera (identity,
    /// size, ranges, lenses, the AD-to-kelvin LUT and the last frame). Device functions a camera
    /// lacks answer false with empty outputs.
    /// </summary>
    public abstract class OWBRIRCamera : IDisposable
    {
        /// <summary>
        /// Number of LUT entries: one per 16-bit AD value.
        /// </summary>
        public const int LUT_SIZE = 65536;

        /// <summary>
        /// Serializes all device access of one camera.
        /// </summary>
        protected readonly object CameraLock = new object();

        protected OWBRIRCamera(int deviceID)
        {
            ExternalID = deviceID;
            Sealed = false;
            RawStreamEnabled = true;
            InitProperties();
        }

        #region 状态

        /// <summary>
        /// Window that gets message 1124 (wParam = ExternalID; lParam 1 = connected, 2 =
        /// disconnected). Zero posts nothing.
        /// </summary>
        public static IntPtr HMessage { get; set; }

        /// <summary>
        /// The host's id of this camera, sent as wParam of message 1124.
        /// </summary>
        public int ExternalID { get; set; }

        public string ConnectString { get; protected set; }

        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Set once a connect message was posted, so logout posts the disconnect message once.
        /// </summary>
        protected bool PostDisconnectedMessage { get; set; }

        /// <summary>
        /// Last failure: the device's HTTP status, or 1000/1001 when the stream fails.
        /// </summary>
        public int ErrorCode { get; protected set; }

        /// <summary>
        /// Set before login: a sealed camera must deliver its lens, range and LUT tables.
        /// </summary>
        public bool Sealed { get; set; }

        /// <summary>
        /// Set before login: false logs in without sensor, LUT and stream.
        /// </summary>
        public bool RawStreamEnabled { get; set; }

        public bool DemoKit { get; protected set; }

        /// <summary>
        /// While true, the zUSB, USB2 and file drivers' GetFrame returns the held frame again; the
        /// network driver drops frames, so its GetFrame answers false and Values stays held
        /// (see Freeze/Unfreeze).
        /// </summary>
        public bool IsFreezed { get; protected set; }

        /// <summary>
        /// The last frame, AD values indexed [x, y].
        /// </summary>
        public ushort[,] Values { get; protected set; }

        public DateTime Time { get; protected set; }

        /// <summary>
        /// AD value to temperature in kelvin, LUT_SIZE entries.
        /// </summary>
        public float[] LUT { get; protected set; }

        public int Width { get; protected set; }

        public int Height { get; protected set; }

        public int UpdateCounter { get; protected set; }

        /// <summary>
        /// The ranges of the current lens; TemperatureRangeIndex points into it.
        /// </summary>
        public NORVAVANTemperatureRange[] TemperatureRanges { get; protected set; }

        /// <summary>
        /// Lens names; LensIndex points into it.
        /// </summary>
        public string[] Lens { get; protected set; }

        public string CameraModel { get; protected set; }
        public string CameraSeriesNo { get; protected set; }
        public string CameraSeriesNo1 { get; protected set; }
        public string CameraID { get; protected set; }
        public string CameraTag { get; protected set; }
        public string CameraTag1 { get; protected set; }
        public string CameraTag2 { get; protected set; }
        public string CameraModelVersion { get; protected set; }
        public string CreateDate { get; protected set; }
        public string ModifyDate { get; protected set; }
        public string SealDate { get; protected set; }
        public string Firmware { get; protected set; }
        public string FirmwareVersion { get; protected set; }
        public string FPGA { get; protected set; }
        public string FPGAVersion { get; protected set; }
        public string Hardware { get; protected set; }
        public string HardwareVersion { get; protected set; }
        public string Sensor { get; protected set; }
        public string SensorSeriesNo { get; protected set; }

        #endregion

        #region 驱动实现的成员

        public abstract IRCameraType CameraType { get; }
        public abstract IRSubCameraType SubCameraType { get; }
        public abstract bool AutoCalibrate { get; set; }
        public abstract float FrameRate { get; set; }
        public abstract int TemperatureRangeIndex { get; set; }
        public abstract int LensIndex { get; set; }
        public abstract bool HorizMirror { get; set; }
        public abstract bool VertMirror { get; set; }

        /// <summary>
        /// Defaults before login and after logout: disconnected, no frame, identity LUT, one lens
        /// with the default range, empty identity.
        /// </summary>
        protected virtual void InitProperties()
        {
            IsConnected = false;
            ErrorCode = 0;
            DemoKit = false;
            Values = null;
            Time = DateTime.MinValue;
            float[] lut = new float[LUT_SIZE];
            for (int i = 0; i < LUT_SIZE; i++)
            {
                lut[i] = i;
            }
            LUT = lut;
            Width = 0;
            Height = 0;
            UpdateCounter = 0;
            TemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
            Lens = new string[] { "Lens1" };
            CameraModel = string.Empty;
            CameraSeriesNo = string.Empty;
            CameraSeriesNo1 = string.Empty;
            CameraID = string.Empty;
            CameraTag = string.Empty;
            CameraTag1 = string.Empty;
            CameraTag2 = string.Empty;
            CameraModelVersion = string.Empty;
            CreateDate = string.Empty;
            ModifyDate = string.Empty;
            SealDate = string.Empty;
            Firmware = string.Empty;
            FirmwareVersion = string.Empty;
            FPGA = string.Empty;
            FPGAVersion = string.Empty;
            Hardware = string.Empty;
            HardwareVersion = string.Empty;
            Sensor = string.Empty;
            SensorSeriesNo = string.Empty;
        }

        public abstract bool LoginCamera(string connectString, int port, string userName, string password);
        public abstract void LogoutCamera();
        public abstract void UpdateFactoryLUT();
        public abstract bool GetFrame(out ushort[,] values, out DateTime time);
        public abstract void DoCalibrate();
        public abstract void DoAutoFocus();
        public abstract void DoFarFocus();
        public abstract void DoNearFocus();
        public abstract void DoStopFocus();
        public abstract bool RestoreCamera();
        public abstract bool ResetCamera();

        #endregion

        #region 冻结

        /// <summary>
        /// Holds the current frame: GetFrame returns it until Unfreeze.
        /// </summary>
        public void Freeze()
        {
            IsFreezed = true;
        }

        public void Unfreeze()
        {
            IsFreezed = false;
        }

        #endregion

        #region 版本与标签

        /// <summary>
        /// Compares two version numbers part by part: below zero if a is older, zero if equal,
        /// above zero if newer. A missing part counts as older ({4,0} &lt; {4,0,1}).
        /// </summary>
        public static int CompareVersion(int[] a, int[] b)
        {
            if (a == null)
            {
                a = new int[0];
            }
            if (b == null)
            {
                b = new int[0];
            }
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }

        /// <summary>
        /// Byte index of a camera tag (hex text); 0 past its end.
        /// </summary>
        protected byte GetTag(string tag, int index)
        {
            return GetTag(tag, index, 1)[0];
        }

        /// <summary>
        /// length bytes of a camera tag (hex text) from index; bytes past its end are 0.
        /// </summary>
        protected byte[] GetTag(string tag, int index, int length)
        {
            byte[] bytes = NORVAVANString.HexStringToBytes(tag, string.Empty);
            byte[] value = new byte[length];
            for (int i = 0; i < length && index + i < bytes.Length; i++)
            {
                value[i] = bytes[index + i];
            }
            return value;
        }

        /// <summary>
        /// The demo-kit flag byte of CameraTag2: non-zero marks a demo kit.
        /// </summary>
        protected bool IsDemoKit(byte value)
        {
            return value != 0;
        }

        /// <summary>
        /// Region limit from its two-byte big-endian tag field.
        /// </summary>
        protected int GetMaxRegionNum(byte[] value)
        {
            return (value[0] << 8) | value[1];
        }

        protected int GetMaxLineNum(byte[] value)
        {
            return (value[0] << 8) | value[1];
        }

        protected int GetMaxPointNum(byte[] value)
        {
            return (value[0] << 8) | value[1];
        }

        #endregion

        #region 设备功能（默认：不支持）

        public virtual bool PTZControlAll(PTZControlType type, ref int value)
        {
            return false;
        }

        public virtual bool GetMaxFrameRate(out int value) { value = 0; return false; }
        public virtual bool GetMaxPointNum(out int value) { value = 0; return false; }
        public virtual bool GetMaxRegionNum(out int value) { value = 0; return false; }
        public virtual bool GetMaxLineNum(out int value) { value = 0; return false; }
        public virtual bool GetMaxPolicyNum(out int value) { value = 0; return false; }
        public virtual bool GetMaxRawNum(out int value) { value = 0; return false; }
        public virtual bool GetCurrentMaxRawNum(out int value) { value = 0; return false; }
        public virtual bool SetMaxRawNum(int value) { return false; }
        public virtual bool GetMaxPriNum(out int value) { value = 0; return false; }
        public virtual bool GetMaxSubNum(out int value) { value = 0; return false; }
        public virtual bool GetMotor(out int value) { value = 0; return false; }
        public virtual bool GetOLDC(out OWBOLDC value) { value = null; return false; }
        public virtual bool GetMS(out OWBMS value) { value = null; return false; }

        public virtual bool GetSealed(out bool value) { value = false; return false; }
        public virtual bool SetSeal(string sealDate) { return false; }
        public virtual bool SetUnseal() { return false; }

        public virtual bool GetTempCoreModel(out string value) { value = string.Empty; return false; }
        public virtual bool GetTempCoreSeriesNo(out string value) { value = string.Empty; return false; }
        public virtual bool GetTempCoreHardware(out string value) { value = string.Empty; return false; }
        public virtual bool GetTempCoreFirmware(out string value) { value = string.Empty; return false; }
        public virtual bool GetTempCoreFirmwareVersion(out string value) { value = string.Empty; return false; }
        public virtual bool GetTempSensorSeriesNo(out string value) { value = string.Empty; return false; }
        public virtual bool GetWMR(out string value) { value = string.Empty; return false; }

        public virtual bool GetConnectInfo(out object value) { value = null; return false; }
        public virtual bool SetConnectInfo(object value) { return false; }
        public virtual bool SetCameraID(string cameraID, string createDate) { return false; }
        public virtual bool GetRecipe(out NORVAVANRecipe value) { value = null; return false; }
        public virtual bool SetCameraInfo(NORVAVANCameraInfo cameraInfo) { return false; }
        public virtual bool GetSensorClip(out NORVAVANClip value) { value = null; return false; }
        public virtual bool GetBadPoints(out Point[] value) { value = new Point[0]; return false; }
        public virtual bool SetBadPoints(Point[] value) { return false; }
        public virtual bool GetCoreTemperature(out float value) { value = 0; return false; }
        public virtual bool Restart() { return false; }

        public virtual bool GetNUC(out bool value) { value = false; return false; }
        public virtual bool SetNUC(bool value) { return false; }
        public virtual bool PreNUC() { return false; }
        public virtual bool PostNUC() { return false; }
        public virtual bool GetCalibrateMode(out CalibrateMode value) { value = CalibrateMode.Normal; return false; }
        public virtual bool SetCalibrateMode(CalibrateMode value) { return false; }

        /// <summary>
        /// Returns -1 when the camera has no such parameters.
        /// </summary>
        public virtual int Get_FID_VSK_Gain_INT(int lensIndex, int temperatureRangeIndex, out int FID, out int VSK, out int Gain, out int INT)
        {
            FID = 0;
            VSK = 0;
            Gain = 0;
            INT = 0;
            return -1;
        }

        public virtual bool GetFID(out int value) { value = 0; return false; }
        public virtual bool GetVSK(out int value) { value = 0; return false; }
        public virtual bool GetGain(out int value) { value = 0; return false; }
        public virtual bool GetINT(out int value) { value = 0; return false; }

        public virtual bool GetFactoryLUT(bool allowEmptyLUT, out ushort[] vTable, out float[] tTable, out int precision)
        {
            vTable = new ushort[0];
            tTable = new float[0];
            precision = -1;
            return false;
        }

        public virtual bool GetFactoryLUT(int index, out ushort[] vTable, out float[] tTable, out int precision)
        {
            vTable = new ushort[0];
            tTable = new float[0];
            precision = -1;
            return false;
        }

        public virtual bool GetCoreFactoryLUT(int lensIndex, int temperatureRangeIndex, out ushort vMax, out ushort vMin, out ushort[] vTable, out ushort[] tTable, out int magnification)
        {
            vMax = 0;
            vMin = 0;
            vTable = new ushort[0];
            tTable = new ushort[0];
            magnification = 0;
            return false;
        }

        public virtual bool SetFactoryLUT(ushort[] vTable, float[] tTable) { return false; }
        public virtual bool GetLUTs(out OWBLUT[] luts) { luts = new OWBLUT[0]; return false; }
        public virtual bool SetFirmware(Stream value) { return false; }

        public virtual bool GetBaseTemperature(out float value) { value = 0; return false; }
        public virtual bool GetBaseTemperature(int lensIndex, int temperatureRangeIndex, out float value) { value = 0; return false; }
        public virtual bool SetBaseTemperature(float value) { return false; }
        public virtual bool InitCore() { return false; }
        public virtual bool InitCore(int lensIndex, int temperatureRangeIndex) { return false; }
        public virtual bool InitCamera() { return false; }

        public virtual bool GetTemperatureRanges(out NORVAVANTemperatureRange[] value) { value = new NORVAVANTemperatureRange[0]; return false; }
        public virtual bool GetTemperatureRanges(int lensIndex, out NORVAVANTemperatureRange[] value) { value = new NORVAVANTemperatureRange[0]; return false; }
        public virtual bool GetLensTemperatureRangesMap(out NORVAVANLensTemperatureRangeRelation[] value) { value = new NORVAVANLensTemperatureRangeRelation[0]; return false; }
        public virtual bool GetLensTag(int lensIndex, out string tag) { tag = string.Empty; return false; }
        public virtual bool Rootify() { return false; }
        public virtual bool GetCameraSeriesNo1Writable(out bool value) { value = false; return false; }

        #endregion

        /// <summary>
        /// Logs out (which posts the disconnect message if a connect was posted).
        /// </summary>
        public virtual void Dispose()
        {
            LogoutCamera();
        }
    }
}
