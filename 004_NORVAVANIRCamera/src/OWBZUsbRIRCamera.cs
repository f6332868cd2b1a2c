/*
 * Wraps one USB-connected infrared camera behind the base camera class. LoginCamera opens an SDK
 * handle, reads the device info, sizes an unmanaged frame buffer and loads the lens,
 * temperature-range and mirror settings; LogoutCamera frees the buffer and handle and resets the
 * cached state. The property setters and most Get/Set methods take CameraLock, send one or more
 * SDK calls or raw sensor commands, and change cached fields only when the device reports success
 * (200 for most calls, and a first Status byte of 0 for raw commands). The lens-to-range map, the
 * full range list and the current indices are shared state that LensIndex, TemperatureRangeIndex,
 * UpdateTemperatureRanges and UpdateFactoryLUT must keep in step. UpdateFactoryLUT turns the
 * device's current calibration table into a temperature lookup indexed by AD value, and GetFrame
 * paces itself to FrameRate and unpacks 16-bit pixels from the buffer that login allocated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Drawing;
using System.Threading;

using NORVAVAN;
using NORVAVAN.UsbSDK;
using NORVAVAN.ZUsbSDK;
using NORVAVAN.NetSDK;

namespace NORVAVAN.IRCamera
{
    #region 类声明
    /// <summary>
    /// Holds an SDK handle and an unmanaged frame buffer, and caches the device's lens, range,
    /// calibration and mirror settings in private fields, so the getters need no device round trip.
    /// Device-side lens and range numbers start at 1 and device lists carry an unused element 0, so
    /// the conversions below add or subtract one.
    /// </summary>
    public class OWBZUsbRIRCamera : OWBRIRCamera
    {
        /// <summary>
        /// IntPtr.Zero means no session. LoginCamera tests it to decide whether to log out first,
        /// and LogoutCamera sets it back to zero after closing.
        /// </summary>
        private IntPtr _HRest;               // 相机属性设置上下文。
        /// <summary>
        /// Allocated with Marshal.AllocHGlobal during login and released with FreeHGlobal in
        /// LogoutCamera, Dispose or a repeated login; GetFrame reads pixels straight out of it.
        /// </summary>
        private IntPtr _GBuffer;             // 相机数据缓冲区。
        /// <summary>
        /// Passed to the SDK's GetFrame as the buffer length. Depending on the firmware version it
        /// is either the USB endpoint's maximum packet size or Width * Height * 2.
        /// </summary>
        private int _GSize;                  // 相机数据缓冲区大小（字节）。
        /// <summary>
        /// Filled from the device firmware version during login and RefreshCameraInfo.
        /// InitProperties resets it to four zeros, which is what CompareVersion compares against
        /// before a login.
        /// </summary>
        private int[] _FirmwareVersionNumber;      // 相机固件版本号数组。

        /// <summary>
        /// Built from the device range list with element 0 dropped. Each range is converted to
        /// Kelvin and its Tag is set to its own index in this array.
        /// </summary>
        private NORVAVANTemperatureRange[] _FullTemperatureRanges;   // 相机完整支持的温度范围列表。
        /// <summary>
        /// Zero-based; the device receives this value plus one as Selected_T_Range.
        /// </summary>
        private int _FullTemperatureRangeIndex;                       // 相机正在使用的完整温度范围列表索引。
        /// <summary>
        /// Keys are zero-based lens indices. Each list holds zero-based indices into
        /// _FullTemperatureRanges, in the order the device's LUT list gives them.
        /// </summary>
        private Dictionary<int, List<int>> _LensTemperatureRangesMap;  // 镜头与温度范围对照表。
        private bool _AutoCalibrate;                // 自动校正标志。
        private float _FrameRate;            // 帧率（每秒钟帧数）。
        /// <summary>
        /// A position in the current lens's TemperatureRanges list, not in the full list;
        /// _FullTemperatureRangeIndex holds the matching full-list index.
        /// </summary>
        private int _TemperatureRangeIndex;         // 温度范围索引。
        private int _LensIndex;              // 镜头索引。
        private bool _HorizMirror;          // 水平镜像标志。
        private bool _VertMirror;           // 垂直镜像标志。
        /// <summary>
        /// Holds the raw tag bytes read by GetLensTag. Null makes the next GetLensTag read and
        /// check the device tag again, and SetCameraInfo sets it to null after writing a new tag.
        /// </summary>
        private byte[] _LensBuffer;            // 镜头与温度范围相关信息缓冲区。
        /// <summary>
        /// Set by each GetFrame call and used to space the following call according to FrameRate.
        /// </summary>
        private DateTime _LastGetFrameTime;     // 上次获取图像帧的时间。
        
        private IntPtr HRest
        {
            get { return _HRest; }
            set { _HRest = value; }
        }
        private IntPtr GBuffer
        {
            get { return _GBuffer; }
            set { _GBuffer = value; }
        }
        private int GSize
        {
            get { return _GSize; }
            set { _GSize = value; }
        }
        private int[] FirmwareVersionNumber
        {
            get { return _FirmwareVersionNumber; }
            set { _FirmwareVersionNumber = value; }
        }
        private NORVAVANTemperatureRange[] FullTemperatureRanges
        {
            get { return _FullTemperatureRanges; }
            set { _FullTemperatureRanges = value; }
        }
        /// <summary>
        /// 完整温度范围列表索引。
        /// </summary>
        private int FullTemperatureRangeIndex
        {
            get { return _FullTemperatureRangeIndex; }
            set { _FullTemperatureRangeIndex = value; }
        }
        private Dictionary<int, List<int>> LensTemperatureRangesMap
        {
            get { return _LensTemperatureRangesMap; }
            set { _LensTemperatureRangesMap = value; }
        }
        /// <summary>
        /// Backing value for the public getter. Login and InitProperties assign it directly,
        /// without a device call.
        /// </summary>
        private bool AutoCalibrateInner
        {
            get { return _AutoCalibrate; }
            set { _AutoCalibrate = value; }
        }
        /// <summary>
        /// Setting the value sends the string "auto" or "manual". This SDK call signals success
        /// with 0 rather than the 200 used elsewhere. The cache changes only on success, so after a
        /// failed write the getter still shows the old mode. Setting the value that is already
        /// cached sends nothing.
        /// </summary>
        public override bool AutoCalibrate
        {
            get
            {
                return AutoCalibrateInner;
            }
            set
            {
                lock (CameraLock)
                {
                    if (AutoCalibrateInner != value)
                    {
                        if (OWBZUsbSDK.PutSensorCaliMode(HRest, value ? "auto" : "manual") == 0)
                        {
                            AutoCalibrateInner = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stored only on the host; no device call is made. GetFrame uses it to space its calls,
        /// and login replaces it with the device's maximum FPS.
        /// </summary>
        public override float FrameRate
        {
            get { return _FrameRate; }
            set { _FrameRate = value; }
        }
        private int TemperatureRangeIndexInner
        {
            get { return _TemperatureRangeIndex; }
            set { _TemperatureRangeIndex = value; }
        }
        /// <summary>
        /// value is a position in the current lens's TemperatureRanges list; an index outside that
        /// list throws before any device call. On success the full-list index is taken from the
        /// range's Tag and UpdateFactoryLUT reloads the lookup. On failure none of the cached
        /// indices change.
        /// </summary>
        public override int TemperatureRangeIndex
        {
            get
            {
                return TemperatureRangeIndexInner;
            }
            set
            {
                lock (CameraLock)
                {
                    if (TemperatureRangeIndexInner != value)
                    {
                        OWBZUsbSDK.SensorJConfig_Selected_T_Range config = new OWBZUsbSDK.SensorJConfig_Selected_T_Range();
                        // value is a position in the current lens's range list; the device takes
                        // the range's index in the full list (its Tag), numbered from 1.
                        config.Selected_T_Range = (int)TemperatureRanges[value].Tag + 1;
                        // The cached indices are updated only after the device accepts the new
                        // selection with 200.
                        if (OWBZUsbSDK.PutSensorJConfig(HRest, config) == 200)
                        {
                            FullTemperatureRangeIndex = (int)TemperatureRanges[value].Tag;
                            TemperatureRangeIndexInner = value;
                            // Runs after the device has switched ranges, because UpdateFactoryLUT
                            // asks the device which table is current.
                            UpdateFactoryLUT();
                        }
                    }
                }
            }
        }
        private int LensIndexInner
        {
            get { return _LensIndex; }
            set { _LensIndex = value; }
        }
        /// <summary>
        /// value must be a key of LensTemperatureRangesMap, or the lookup throws
        /// KeyNotFoundException. If the current full range is allowed for the new lens, only the
        /// lens is sent; otherwise the lens is sent together with the first range listed for it. In
        /// both cases UpdateTemperatureRanges then rebuilds the per-lens list and UpdateFactoryLUT
        /// reloads the lookup.
        /// </summary>
        public override int LensIndex
        {
            get
            {
                return LensIndexInner;
            }
            set
            {
                lock (CameraLock)
                {
                    if (LensIndexInner != value)
                    {
                        bool containTemperatureRangeIndex = false;
                        List<int> temperatureRangeIndices = LensTemperatureRangesMap[value];
                        // A linear scan of the new lens's range list. It keeps going after a
                        // match, which does not change the result.
                        for (int i = 0; i < temperatureRangeIndices.Count; i++)
                        {
                            if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                            {
                                containTemperatureRangeIndex = true;
                            }
                        }
                        if (containTemperatureRangeIndex)
                        {
                            OWBZUsbSDK.SensorJConfig_Selected_Lens config2 = new OWBZUsbSDK.SensorJConfig_Selected_Lens();
                            // Device lens numbers start at 1, so lens index 0 is sent as 1.
                            config2.Selected_Lens = value + 1;
                            if (OWBZUsbSDK.PutSensorJConfig(HRest, config2) == 200)
                            {
                                LensIndexInner = value;
                                // UpdateTemperatureRanges reads LensIndex, so LensIndexInner must
                                // be set first. It also finds the unchanged full range's new
                                // position: with map {0: [0, 1], 1: [1, 2]} and full index 1,
                                // switching to lens 1 gives the list [range 1, range 2] and
                                // position 0.
                                UpdateTemperatureRanges();
                                UpdateFactoryLUT();
                            }
                        }
                        else
                        {
                            OWBZUsbSDK.SensorJConfig config = new OWBZUsbSDK.SensorJConfig();
                            config.Selected_Lens = value + 1;
                            // Example: if lens 1 allows full ranges [2, 3] and the current full
                            // range is 0, the device gets Selected_Lens 2 and Selected_T_Range 3.
                            config.Selected_T_Range = temperatureRangeIndices[0] + 1;
                            if (OWBZUsbSDK.PutSensorJConfig(HRest, config) == 200)
                            {
                                LensIndexInner = value;
                                // Set before UpdateTemperatureRanges so that its scan finds
                                // position 0 in the new lens's list.
                                FullTemperatureRangeIndex = temperatureRangeIndices[0];
                                UpdateTemperatureRanges();
                                UpdateFactoryLUT();
                            }
                        }
                    }
                }
            }
        }
        private bool HorizMirrorInner
        {
            get { return _HorizMirror; }
            set { _HorizMirror = value; }
        }
        /// <summary>
        /// The mirror flags are written as one pair. The vertical flag is taken from the cache, so
        /// it goes out unchanged.
        /// </summary>
        public override bool HorizMirror
        {
            get
            {
                return HorizMirrorInner;
            }
            set
            {
                lock (CameraLock)
                {
                    if (HorizMirrorInner != value)
                    {
                        OWBZUsbSDK.SensorMirror mirror = new OWBZUsbSDK.SensorMirror();
                        mirror.H = value;
                        mirror.V = VertMirrorInner;
                        if (OWBZUsbSDK.PutSensorMirror(HRest, mirror) == 200)
                        {
                            HorizMirrorInner = value;
                        }
                    }
                }
            }
        }
        private bool VertMirrorInner
        {
            get { return _VertMirror; }
            set { _VertMirror = value; }
        }
        /// <summary>
        /// Same pairing as HorizMirror: the cached horizontal flag is sent again along with the new
        /// vertical one.
        /// </summary>
        public override bool VertMirror
        {
            get
            {
                return VertMirrorInner;
            }
            set
            {
                lock (CameraLock)
                {
                    if (VertMirrorInner != value)
                    {
                        OWBZUsbSDK.SensorMirror mirror = new OWBZUsbSDK.SensorMirror();
                        mirror.H = HorizMirrorInner;
                        mirror.V = value;
                        if (OWBZUsbSDK.PutSensorMirror(HRest, mirror) == 200)
                        {
                            VertMirrorInner = value;
                        }
                    }
                }
            }
        }
        private byte[] LensBuffer
        {
            get { return _LensBuffer; }
            set { _LensBuffer = value; }
        }
        private DateTime LastGetFrameTime
        {
            get { return _LastGetFrameTime; }
            set { _LastGetFrameTime = value; }
        }
        
        /// <summary>
        /// Only clears the handle and buffer fields. The cached settings are set by InitProperties,
        /// which LoginCamera and LogoutCamera call.
        /// </summary>
        public OWBZUsbRIRCamera(int deviceID)
            : base(deviceID)
        {
            HRest = IntPtr.Zero;
            GBuffer = IntPtr.Zero;
            GSize = 0;
        }

        #endregion
        
        #region 相机基本信息

        /// <summary>
        /// 获取相机类型。
        /// </summary>
        public override IRCameraType CameraType
        {
            get
            {
                return IRCameraType.USB_User;
            }
        }

        /// <summary>
        /// A fixed sub-type; it does not depend on what the connected device reports.
        /// </summary>
        public override IRSubCameraType SubCameraType
        {
            get
            {
                return IRSubCameraType.IR;
            }
        }
        
        #endregion

        #region 相机固件版本检测

        /// <summary>
        /// Delegates to the base comparison using the cached firmware version. LoginCamera reads a
        /// result of zero or more as "at least this version". Before login the cached version is
        /// the four zeros set by InitProperties.
        /// </summary>
        public int CompareVersion(int[] version)
        {
            return OWBRIRCamera.CompareVersion(FirmwareVersionNumber, version);
        }

        #endregion

        #region 属性初始化

        /// <summary>
        /// Resets the cached settings to one lens (key 0) with one default range, full and per-lens
        /// indices of 0, auto-calibration on, 30 fps and no mirroring. LoginCamera calls it before
        /// reading the device and LogoutCamera calls it after closing, so anything login does not
        /// manage to read keeps these defaults.
        /// </summary>
        protected override void InitProperties()
        {
            base.InitProperties();
            FullTemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
            LensTemperatureRangesMap = new Dictionary<int, List<int>>();
            LensTemperatureRangesMap[0] = new List<int>();
            LensTemperatureRangesMap[0].Add(0);
            FullTemperatureRangeIndex = 0;
            AutoCalibrateInner = true;
            FrameRate = 30.0f;
            TemperatureRangeIndexInner = 0;
            LensIndexInner = 0;
            HorizMirrorInner = false;
            VertMirrorInner = false;
            FirmwareVersionNumber = new int[4];
            LensBuffer = null;
            LastGetFrameTime = DateTime.MinValue;
        }

        #endregion

        #region USB接口初始温度表更新

        /// <summary>
        /// Rebuilds the base LUT array, indexed by raw AD value, from the device's current
        /// calibration table. The table's points (R is the AD value, T the temperature) are joined
        /// by straight lines, temperatures are shifted by 273.15 to Kelvin, and AD values outside
        /// the covered span take the temperature at the nearer end. On an SDK failure ErrorCode is
        /// set and LUT keeps its previous array.
        /// </summary>
        public override void UpdateFactoryLUT()
        {
            lock (CameraLock)
            {
                int lutIndex = 0;

                // 返回值为0的话表示出错，相机没有初始温度表。
                int ret = OWBZUsbSDK.GetSensorCurrentLUTIndex(HRest, ref lutIndex);
                if (ret != 200)
                {
                    ErrorCode = ret;
                    return;
                }

                OWBZUsbSDK.SensorLUTItem[] lutItems = null;
                ret = OWBZUsbSDK.GetSensorLUTTable(HRest, lutIndex, ref lutItems);
                // At least two points are needed to form a segment.
                if (ret != 200 || lutItems == null || lutItems.Length < 2)
                {
                    ErrorCode = ret;
                    return;
                }

                LUT = new float[LUT_SIZE];

                int minV = lutItems[0].R;
                int maxV = lutItems[0].R;
                // Walks consecutive pairs of points only while R strictly increases. The first
                // flat or descending pair ends the walk and later points are ignored; maxV ends as
                // the last R reached. AD values are used as array indices, so each R must be below
                // LUT_SIZE.
                for (int i = 0; i < lutItems.Length - 1 && lutItems[i].R < lutItems[i + 1].R; i++)
                {
                    // 一段的起始与结束AD值与温度值。
                    int v1 = lutItems[i].R;
                    int v2 = lutItems[i + 1].R;
                    maxV = v2;
                    float t1 = lutItems[i].T + 273.15f;
                    float t2 = lutItems[i + 1].T + 273.15f;

                    // 将单段内的温度值存储到各AD值处（差值）。
                    for (int v = v1; v <= v2; v++)
                    {
                        // Example: points (1000, 20) and (1100, 30) become 293.15 K and 303.15 K,
                        // so AD 1050 maps to 293.15 + 10 * 50 / 100 = 298.15 K. A point shared by
                        // two segments is written twice with the same value.
                        LUT[v] = t1 + (t2 - t1) * (v - v1) / (v2 - v1);
                    }
                }

                // 将小于第一段起始AD值的AD值置为第一段起始AD值处的温度值。
                for (int i = 0; i < minV; i++)
                {
                    // With the example above, AD 0 through 999 all read 293.15 K.
                    LUT[i] = LUT[minV];
                }

                // 将大于最后段结束AD值的AD值置为最后段结束AD值处的温度值。
                for (int i = maxV + 1; i < LUT_SIZE; i++)
                {
                    // With the example above, every AD value from 1101 up to LUT_SIZE - 1 reads
                    // 303.15 K.
                    LUT[i] = LUT[maxV];
                }
            }
        }

        #endregion

        #region 镜头切换过程中温度范围管理

        /// <summary>
        /// 更新当前镜头的温度范围列表和索引，必须确保LensIndex已经更新过。
        /// </summary>
        private void UpdateTemperatureRanges()
        {
            // LensIndex must be a key of the map. TemperatureRangeIndexInner changes only if the
            // current full range appears in the lens's list; otherwise it keeps its old value.
            // Example: list [2, 3] with full index 3 gives TemperatureRanges [full[2], full[3]]
            // and position 1.
            List<int> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
            TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
            for (int i = 0; i < temperatureRangeIndices.Count; i++)
            {
                TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                {
                    TemperatureRangeIndexInner = i;
                }
            }
        }

        #endregion

        #region 相机根据操作执行

        /// <summary>
        /// The four focus methods send fixed sensor commands and ignore both the SDK return code
        /// and the response, so callers get no failure signal.
        /// </summary>
        public override void DoStopFocus()
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();

                command.CMD0 = "00";
                command.CMD1 = "61";
                command.Data = "0000";

                OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData);
            }
        }

        public override void DoNearFocus()
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();

                command.CMD0 = "00";
                command.CMD1 = "61";
                command.Data = "0002";

                OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData);
            }
        }

        public override void DoFarFocus()
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();

                command.CMD0 = "00";
                command.CMD1 = "61";
                command.Data = "0001";

                OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData);
            }
        }

        public override void DoAutoFocus()
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();

                command.CMD0 = "00";
                command.CMD1 = "60";
                command.Data = "00ff";

                OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData);
            }
        }

        /// <summary>
        /// Starts a calibration through the SDK; the result is not checked.
        /// </summary>
        public override void DoCalibrate()
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.PostSensorCali(HRest);
            }
        }

        #endregion

        #region 相机连接/断开

        // 相机连接并获取相机属性配置和数据。
        public override bool LoginCamera(string connectString, int port, string userName, string password)
        {
            // The order matters. Any open session is closed first and InitProperties resets the
            // cache. Then the device info, frame geometry, buffer, frame rate, calibration mode,
            // lens and range tables and mirror flags are read in turn. The factory LUT is loaded
            // last because it follows the device's current selection. connectString is only stored
            // in ConnectString; the SDK login takes just the USB type.
            lock (CameraLock)
            {
                if (HRest != IntPtr.Zero)
                {
                    LogoutCamera();
                }

                InitProperties();

                ConnectString = connectString;

                OWBZUsbSDK.UsbType usbType = OWBZUsbSDK.UsbType.Z;
                HRest = OWBZUsbSDK.LoginCamera(ref usbType);
                if (HRest != IntPtr.Zero) // 连接成功。
                {  
                    // 获取基本信息。
                    OWBZUsbSDK.AdminInfo adminInfo = null;
                    // Each mandatory read below returns false with ErrorCode set to the SDK code
                    // if it fails. IsConnected is set only after all of them have succeeded.
                    int ret = OWBZUsbSDK.GetAdminInfo(HRest, ref adminInfo);
                    if (ret != 200)
                    {
                        ErrorCode = ret;
                        return false;
                    }

                    CreateDate = adminInfo.Create_Date;
                    Firmware = adminInfo.Device_FW.Name;
                    FirmwareVersionNumber = adminInfo.Device_FW.Version.Clone() as Int32[];
                    string firmwareVersion = string.Empty;
                    for (int i = 0; i < adminInfo.Device_FW.Version.Length; i++)
                    {
                        if (i == 0)
                        {
                            firmwareVersion += adminInfo.Device_FW.Version[i].ToString();
                        }
                        else
                        {
                            firmwareVersion += "." + adminInfo.Device_FW.Version[i].ToString();
                        }
                    }
                    FirmwareVersion = firmwareVersion;
                    CameraID = adminInfo.Device_ID;
                    CameraModel = adminInfo.Device_Model;
                    CameraSeriesNo = adminInfo.Device_SN0;
                    CameraSeriesNo1 = adminInfo.Device_SN1;
                    CameraTag = adminInfo.Device_Tag0;
                    CameraTag1 = adminInfo.Device_Tag1;
                    CameraTag2 = adminInfo.Device_Tag2;
                    CameraModelVersion = adminInfo.Device_Version;
                    FPGA = adminInfo.FPGA;
                    FPGAVersion = adminInfo.FPGA_Version;
                    Hardware = adminInfo.Hardware;
                    HardwareVersion = adminInfo.Hardware_Version;
                    ModifyDate = adminInfo.Modify_Date;
                    SealDate = adminInfo.Seal_Date;
                    Sensor = adminInfo.Sensor;
                    SensorSeriesNo = adminInfo.Sensor_SN;
                    UpdateCounter = adminInfo.Update_Counter;

                    // Image geometry, buffers and sensor settings are read only when the raw
                    // stream is enabled; otherwise the camera connects with the InitProperties
                    // defaults.
                    if (RawStreamEnabled)
                    {
                        // 获取图像平面宽度与高度。
                        OWBZUsbSDK.SensorDimension sensorDimension = null;
                        ret = OWBZUsbSDK.GetSensorDimension(HRest, ref sensorDimension);
                        if (ret != 200)
                        {
                            ErrorCode = ret;
                            return false;
                        }
                        Width = sensorDimension.W;
                        Height = sensorDimension.H;

                        // 分配数据缓冲区。
                        if (GBuffer != IntPtr.Zero)
                        {
                            // A buffer left from an earlier session is released before a new one
                            // is sized.
                            Marshal.FreeHGlobal(GBuffer);
                        }

                        // Firmware at or above VERSION_1_0_1_0 reports its USB endpoint, and the
                        // buffer then matches the endpoint's maximum packet size. For older
                        // firmware the buffer holds one frame of 16-bit pixels, for example 384 x
                        // 288 x 2 = 221184 bytes.
                        if (CompareVersion(OWBZUsbSDK.VERSION_1_0_1_0) >= 0)
                        {
                            OWBZUsbSDK.StreamUsb endpoint = null;
                            ret = OWBZUsbSDK.GetStreamUsb(HRest, ref endpoint);
                            if (ret != 200)
                            {
                                OWBZUsbSDK.PostAndroidUnlock(HRest);
                                ErrorCode = ret;
                                return false;
                            }
                            GSize = endpoint.Max_Packet_Size;
                        }
                        else
                        {
                            GSize = Width * Height * 2;
                        }
                        GBuffer = Marshal.AllocHGlobal(GSize);

                        // 获取帧率。
                        int value = 0;
                        ret = OWBZUsbSDK.GetAdminMaxFPS(HRest, ref value);
                        if (ret != 200)
                        {
                            // A failed read gives 0, so FrameRate falls back to 30 fps, as it does
                            // for a zero or negative value.
                            value = 0;
                        }

                        // A device maximum of 25 sets FrameRate to 25, so GetFrame spaces its
                        // calls about 40 ms apart.
                        if (value > 0)
                        {
                            FrameRate = value;
                        }
                        else
                        {
                            FrameRate = 30.0f;
                        }

                        // 获取校正模式。
                        string sensorCaliMode = string.Empty;
                        ret = OWBZUsbSDK.GetSensorCaliMode(HRest, ref sensorCaliMode);
                        if (ret != 200)
                        {
                            ErrorCode = ret;
                            return false;
                        }

                        // Any mode string other than "auto" is taken as manual calibration.
                        AutoCalibrateInner = (sensorCaliMode == "auto");

                        // 获取镜头列表。
                        OWBZUsbSDK.SensorLens[] sensorLensArray = null;
                        ret = OWBZUsbSDK.GetSensorLens(HRest, ref sensorLensArray);
                        // On an unsealed camera the lens, range, LUT-map and selection reads are
                        // optional: a failure skips the rest of this chain and keeps the defaults.
                        // When Sealed is true, each of them must succeed or login fails.
                        if (Sealed && (ret != 200 || sensorLensArray == null)) // 封装状态下出错返回
                        {
                            ErrorCode = ret;
                            return false;
                        }

                        if (ret == 200 && sensorLensArray != null)
                        {
                            // Device lists have an unused element 0, so n entries from the SDK
                            // give n - 1 lenses, copied from index 1 onward.
                            Lens = new string[sensorLensArray.Length - 1];
                            for (int i = 1; i < sensorLensArray.Length; i++)
                            {
                                Lens[i - 1] = sensorLensArray[i].Model;
                            }

                            // 获取温度范围列表。
                            OWBZUsbSDK.SensorT_Range[] sensorT_RangeArray = null;
                            ret = OWBZUsbSDK.GetSensorT_Range(HRest, ref sensorT_RangeArray);
                            if (Sealed && (ret != 200 || sensorT_RangeArray == null)) // 封装状态下出错返回
                            {
                                ErrorCode = ret;
                                return false;
                            }

                            if (ret == 200 && sensorT_RangeArray != null)
                            {
                                FullTemperatureRanges = new NORVAVANTemperatureRange[sensorT_RangeArray.Length - 1];
                                for (int i = 1; i < sensorT_RangeArray.Length; i++)
                                {

                                    // Device ranges arrive in Celsius and are stored in Kelvin:
                                    // Low -20 and High 150 become 253.15 and 423.15.
                                    FullTemperatureRanges[i - 1] = new NORVAVANTemperatureRange(sensorT_RangeArray[i].Low + 273.15f,
                                                                                    sensorT_RangeArray[i].High + 273.15f);
                                    // Tag records the range's full-list index, so a range taken
                                    // from a per-lens list can be mapped back; the
                                    // TemperatureRangeIndex setter reads it.
                                    FullTemperatureRanges[i - 1].Tag = i - 1;
                                }

                                // 获取镜头温度范围映射对照表。
                                OWBZUsbSDK.SensorLUT[] sensorLUTs = null;
                                ret = OWBZUsbSDK.GetSensorLUTs(HRest, ref sensorLUTs);
                                if (Sealed && (ret != 200 || sensorLUTs == null)) // 封装状态下出错返回
                                {
                                    ErrorCode = ret;
                                    return false;
                                }

                                if (ret == 200 && sensorLUTs != null)
                                {
                                    // The default single-lens map is dropped only once the device
                                    // list has been read. Each LUT entry adds its range to its
                                    // lens's list, so a lens without entries has no key and a
                                    // repeated pair is added twice. Example: entries (1, 1), (1,
                                    // 2), (2, 2) give {0: [0, 1], 1: [1]}.
                                    LensTemperatureRangesMap.Clear();
                                    for (int i = 1; i < sensorLUTs.Length; i++)
                                    {
                                        int lensIndex = sensorLUTs[i].Lens - 1;
                                        int temperatureRangeIndex = sensorLUTs[i].T_Range - 1;
                                        if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                                        {
                                            LensTemperatureRangesMap[lensIndex] = new List<int>();
                                        }
                                        LensTemperatureRangesMap[lensIndex].Add(temperatureRangeIndex);
                                    }

                                    // 获取镜头与温度范围配置。
                                    OWBZUsbSDK.SensorJConfig sensorJConfig = null;
                                    ret = OWBZUsbSDK.GetSensorJConfig(HRest, ref sensorJConfig);
                                    if (Sealed && (ret != 200 || sensorJConfig == null)) // 封装状态下出错返回
                                    {
                                        ErrorCode = ret;
                                        return false;
                                    }

                                    if (ret == 200 && sensorJConfig != null)
                                    {
                                        // If the selected lens has no key in the map, the device
                                        // is set to lens 1 and range 1, and that pair is used
                                        // below in place of the one it reported.
                                        if (!LensTemperatureRangesMap.ContainsKey(sensorJConfig.Selected_Lens - 1))
                                        {
                                            OWBZUsbSDK.SensorJConfig config = new OWBZUsbSDK.SensorJConfig();
                                            config.Selected_Lens = 1;
                                            config.Selected_T_Range = 1;
                                            ret = OWBZUsbSDK.PutSensorJConfig(HRest, config);
                                            if (ret != 200)
                                            {
                                                ErrorCode = ret;
                                                return false;
                                            }
                                            sensorJConfig = config;
                                        }

                                        // The same rebuild as UpdateTemperatureRanges, but it also
                                        // records whether the selected full range belongs to the
                                        // lens.
                                        LensIndexInner = sensorJConfig.Selected_Lens - 1;
                                        FullTemperatureRangeIndex = sensorJConfig.Selected_T_Range - 1;
                                        bool containTemperatureRangeIndex = false;
                                        List<int> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
                                        TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                                        for (int i = 0; i < temperatureRangeIndices.Count; i++)
                                        {
                                            TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                                            if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                                            {
                                                TemperatureRangeIndexInner = i;
                                                containTemperatureRangeIndex = true;
                                            }
                                        }
                                        // If the selected range is not allowed for the lens, the
                                        // device is switched to the lens's first listed range,
                                        // which then becomes position 0.
                                        if (!containTemperatureRangeIndex)
                                        {
                                            OWBZUsbSDK.SensorJConfig_Selected_T_Range config = new OWBZUsbSDK.SensorJConfig_Selected_T_Range();
                                            config.Selected_T_Range = temperatureRangeIndices[0] + 1;
                                            ret = OWBZUsbSDK.PutSensorJConfig(HRest, config);
                                            if (ret != 200)
                                            {
                                                ErrorCode = ret;
                                                return false;
                                            }

                                            FullTemperatureRangeIndex = temperatureRangeIndices[0];
                                            TemperatureRangeIndexInner = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // 获取镜像状态。
                        OWBZUsbSDK.SensorMirror mirror = null;
                        // The mirror state is mandatory: if this read fails, login fails.
                        ret = OWBZUsbSDK.GetSensorMirror(HRest, ref mirror);
                        if (ret != 200)
                        {
                            ErrorCode = ret;
                            return false;
                        }

                        HorizMirrorInner = mirror.H;
                        VertMirrorInner = mirror.V;

                        // 更新初始温度表。
                        UpdateFactoryLUT();

                        DemoKit = IsDemoKit(GetTag(CameraTag2, 0));
                    }

                    // IsConnected and the connect message are reached only after every mandatory
                    // read above has succeeded.
                    IsConnected = true;

                    // 发出连接成功消息。
                    NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 1);
                    // Arms the disconnect message, so LogoutCamera posts it once for this
                    // connection and then clears the flag.
                    PostDisconnectedMessage = true;

                    return true;
                }
                else // 连接失败。
                {
                    // The SDK returned no handle. The state stays as InitProperties left it and no
                    // message is posted.
                    return false;
                }
            }
        }

        /// <summary>
        /// Frees the buffer, closes the SDK handle and resets the cached state. It posts the
        /// disconnect message only if a connect message was posted earlier. A second call finds
        /// both pointers zero and the flag cleared, so it only resets state again.
        /// </summary>
        public override void LogoutCamera()
        {
            lock (CameraLock)
            {
                // 释放数据缓冲区。
                if (GBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(GBuffer);
                    GSize = 0;
                    GBuffer = IntPtr.Zero;
                }

                // 释放相机属性设置上下文。
                if (HRest != IntPtr.Zero)
                {
                    OWBZUsbSDK.LogoutCamera(HRest);
                    HRest = IntPtr.Zero;
                }

                IsConnected = false;

                InitProperties();

                if (PostDisconnectedMessage)
                {
                    // 发出断开连接消息。
                    NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 2);
                }
                PostDisconnectedMessage = false;
            }
        }

        #endregion

        #region 图像数据读取

        /// <summary>
        /// Paces calls to FrameRate, then either returns the frozen frame or reads a new one. At 30
        /// fps the period is 33.3 ms: if 10 ms have passed since the last call, the thread sleeps
        /// (int)23.3 = 23 ms, and if more than the period has passed it does not sleep. The sleep
        /// happens while CameraLock is held, so other device calls wait as well.
        /// </summary>
        public override bool GetFrame(out UInt16[,] values, out DateTime time)
        {
            lock (CameraLock)
            {
                //设置帧率
                double sleepTime = (int)(1000.0 / FrameRate - (DateTime.Now - LastGetFrameTime).TotalMilliseconds);
                //设置休眠时间
                if (sleepTime > 1)
                    Thread.Sleep((int)sleepTime);
                values = null;
                time = DateTime.Now;
                // The time stamp is taken after the sleep, so the next period is measured from
                // here even if the read below fails.
                LastGetFrameTime = time;
                // 如果图像已经冻结(调用了Freeze方法)，获取最后一帧图像，不再进行实际的查询与获取操作。
                if (IsFreezed)
                {
                    // A frozen frame is reused only while its dimensions still match Width and
                    // Height; otherwise the method returns false and values stays null.
                    if (Values != null && Values.GetLength(0) == Width && Values.GetLength(1) == Height)
                    {
                        values = Values;
                        time = Time;

                        return true;
                    }
                    return false;
                }

                // 获取实际图像数据。
                if (OWBZUsbSDK.GetFrame(HRest, GBuffer, (uint) GSize) == 0)
                {
                    // The SDK's GetFrame returns 0 on success. values is indexed [x, y].
                    values = new ushort[Width, Height];

                    unsafe
                    {
                        // Pixels are stored row by row, two bytes each, low byte first. C#
                        // evaluates the two *buffer++ reads left to right, so the bytes 0x34, 0x12
                        // give 0x1234.
                        byte* buffer = (byte*)GBuffer.ToPointer();
                        for (int j = 0; j < Height; j++)
                        {
                            for (int i = 0; i < Width; i++)
                            {
                                values[i, j] = (UInt16)((*buffer++) | (*buffer++) << 8);
                            }
                        }
                    }

                    // Values and Time are kept for the frozen-frame path above.
                    Values = values;
                    Time = time;

                    return true;
                }

                return false;
            }
        }

        #endregion
        
        #region 相机工作模式管理

        /// <summary>
        /// Does nothing on the device and reports success.
        /// </summary>
        public override bool RestoreCamera()
        {
            // 恢复图像输出，相当于设置工作模式为真实图像模式。
            return true;
        }

        #endregion
        
        #region 相机重置

        /// <summary>
        /// Reboots the device. Only if the SDK accepts the request is the local session closed,
        /// which also posts the disconnect message.
        /// </summary>
        public override bool ResetCamera()
        {
            lock (CameraLock)
            {
                int ret = OWBZUsbSDK.PostAdminReboot(HRest);
                if (ret != 200)
                {
                    ErrorCode = ret;
                    return false;
                }

                LogoutCamera();

                return true;
            }
        }

        #endregion

        #region 资源释放

        /// <summary>
        /// The base cleanup runs first. The frame buffer is then freed here, and the pointer is
        /// cleared so that a later LogoutCamera does not free it a second time.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // 释放包含压缩码流数据的缓冲区。
            if (GBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(GBuffer);
                GBuffer = IntPtr.Zero;
                GSize = 0;
            }
        }

        #endregion

        #region 相机基本信息描述

        /// <summary>
        /// Queries the device on each call; value stays 0 when the call fails.
        /// </summary>
        public override bool GetMaxFrameRate(out int value)
        {
            lock (CameraLock)
            {
                value = 0;
                if (OWBZUsbSDK.GetAdminMaxFPS(HRest, ref value) == 200)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// These counts come from parts of CameraTag selected by GetTag with the given numbers and
        /// decoded by the base helpers; the device is not queried.
        /// </summary>
        public override bool GetMaxRegionNum(out int value)
        {
            value = GetMaxRegionNum(GetTag(CameraTag, 20, 2));
            return true;
        }
        public override bool GetMaxLineNum(out int value)
        {
            value = GetMaxLineNum(GetTag(CameraTag, 22, 2));
            return true;
        }
        public override bool GetMaxPointNum(out int value)
        {
            value = GetMaxPointNum(GetTag(CameraTag, 24, 2));
            return true;
        }
        /// <summary>
        /// The policy, raw, primary and sub counts are fixed at 0 for this camera.
        /// </summary>
        public override bool GetMaxPolicyNum(out int value)
        {
            value = 0;
            return true;
        }
        public override bool GetMaxRawNum(out int value)
        {
            value = 0;
            return true;
        }
        /// <summary>
        /// Accepts any value and reports success; nothing is stored or sent.
        /// </summary>
        public override bool SetMaxRawNum(int value)
        {
            value = 0;
            return true;
        }
        public override bool GetMaxPriNum(out int value)
        {
            value = 0;
            return true;
        }
        public override bool GetMaxSubNum(out int value)
        {
            value = 0;
            return true;
        }

        #endregion
        
        #region 相机封装功能

        /// <summary>
        /// value starts as true before the SDK call fills it.
        /// </summary>
        public override bool GetSealed(out bool value)
        {
            lock (CameraLock)
            {
                value = true;
                if (OWBZUsbSDK.GetAdminSealed(HRest, ref value) == 200)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// After a successful seal, RefreshCameraInfo reloads the device info and the lens and
        /// range tables, so SealDate and the cached lens state follow the device.
        /// </summary>
        public override bool SetSeal(string sealDate)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.AdminSeal adminSeal = new OWBZUsbSDK.AdminSeal();
                adminSeal.Seal_Date = sealDate;
                if (OWBZUsbSDK.PostAdminSeal(HRest, adminSeal) == 200)
                {
                    // 刷新相机基本信息。
                    RefreshCameraInfo();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same refresh after a successful unseal; the cache is left alone on failure.
        /// </summary>
        public override bool SetUnseal()
        {
            lock (CameraLock)
            {
                if (OWBZUsbSDK.PostAdminUnseal(HRest) == 200)
                {
                    // 刷新相机基本信息。
                    RefreshCameraInfo();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The core info getters share this pattern: post one sensor command, decode the hex Status
        /// and require its first byte to be 0, then decode the hex Data and read it as a UTF-8
        /// string. value stays empty on failure.
        /// </summary>
        public override bool GetTempCoreModel(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "00";
                command.CMD1 = "fb";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }

                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }

        /// <summary>
        /// Same pattern as GetTempCoreModel, with its own CMD1.
        /// </summary>
        public override bool GetTempCoreSeriesNo(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "00";
                command.CMD1 = "f8";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }

                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }

        /// <summary>
        /// Same pattern as GetTempCoreModel, with its own CMD1.
        /// </summary>
        public override bool GetTempCoreHardware(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "00";
                command.CMD1 = "f9";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }

                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }

        /// <summary>
        /// Same pattern as GetTempCoreModel, with its own CMD1.
        /// </summary>
        public override bool GetTempCoreFirmware(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "00";
                command.CMD1 = "fe";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }

                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }

        /// <summary>
        /// Same pattern as GetTempCoreModel; the version comes back as text, not as numbers.
        /// </summary>
        public override bool GetTempCoreFirmwareVersion(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "00";
                command.CMD1 = "fc";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }

                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }

        /// <summary>
        /// Same pattern, but this command uses a different CMD0 from the other core getters.
        /// </summary>
        public override bool GetTempSensorSeriesNo(out string value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                command.CMD0 = "a0";
                command.CMD1 = "f7";

                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200)
                {
                    return false;
                }
                
                if (NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty), Encoding.UTF8);

                return true;
            }
        }
        
        /// <summary>
        /// Reports success with an empty string; nothing is read from the device.
        /// </summary>
        public override bool GetConnectInfo(out object value)
        {
            lock (CameraLock)
            {
                value = string.Empty;

                return true;
            }
        }
        
        /// <summary>
        /// Writes the ID and the creation date in one call, and refreshes the cached info only if
        /// the device accepts it.
        /// </summary>
        public override bool SetCameraID(string cameraID, string createDate)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.AdminDevice_ID device_ID = new OWBZUsbSDK.AdminDevice_ID();
                device_ID.Device_ID = cameraID;
                device_ID.Create_Date = createDate;

                if (OWBZUsbSDK.PutAdminDevice_ID(HRest, device_ID) == 200)
                {
                    // 刷新相机基本信息。
                    RefreshCameraInfo();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a recipe with null name and version, without contacting the device.
        /// </summary>
        public override bool GetRecipe(out NORVAVANRecipe value)
        {
            value = new NORVAVANRecipe();
            value.Name = null;
            value.Version = null;
            return true;
        }
        
        /// <summary>
        /// Writes the whole device description in a fixed order and returns false at the first
        /// failure, leaving the earlier steps applied. The order is: main info, range list, lens
        /// list, lens-range LUT map, selection of lens 1 and range 1, the core's text fields and
        /// NUC flag, a command with no data, two core firmware reads, then the core's internal lens
        /// tag. The cache is refreshed only when every step succeeds.
        /// </summary>
        public override bool SetCameraInfo(NORVAVANCameraInfo cameraInfo)
        {
            lock (CameraLock)
            {
                // 设置主要参数。
                OWBZUsbSDK.AdminHSI_V100 hsi = new OWBZUsbSDK.AdminHSI_V100();
                hsi.Device_SN0 = cameraInfo.CameraSeriesNo;
                hsi.Device_Model = cameraInfo.CameraModel;
                hsi.Device_Version = cameraInfo.CameraVersion;
                hsi.Hardware = cameraInfo.Hardware;
                hsi.Hardware_Version = cameraInfo.HardwareVersion;
                hsi.Sensor = cameraInfo.Sensor;
                hsi.Sensor_SN = cameraInfo.SensorSeriesNo;
                hsi.Device_Tag0 = cameraInfo.CameraTag;
                hsi.Device_Tag1 = cameraInfo.CameraTag1;
                hsi.Device_Tag2 = cameraInfo.CameraTag2;
                hsi.Max_FPS = cameraInfo.MaxFrameRate;
                hsi.Modify_Date = cameraInfo.ModifyDate;
                if (OWBZUsbSDK.PutAdminHSI(HRest, hsi) != 200)
                {
                    return false;
                }

                // 设置温度范围列表。
                OWBZUsbSDK.SensorT_Range[] temperatureRanges = new OWBZUsbSDK.SensorT_Range[cameraInfo.TemperatureRanges.Length + 1];
                // Slot 0 stays null because device lists start at 1. Ranges are converted back
                // from Kelvin to Celsius, so 423.15 becomes 150.
                for (int i = 0; i < cameraInfo.TemperatureRanges.Length; i++)
                {
                    temperatureRanges[i + 1] = new OWBZUsbSDK.SensorT_Range();
                    temperatureRanges[i + 1].High = cameraInfo.TemperatureRanges[i].RangeMax - 273.15f;
                    temperatureRanges[i + 1].Low = cameraInfo.TemperatureRanges[i].RangeMin - 273.15f;
                }
                if (OWBZUsbSDK.PutSensorT_Range(HRest, temperatureRanges) != 200)
                {
                    return false;
                }

                // 设置镜头列表。
                OWBZUsbSDK.SensorLens[] lenses = new OWBZUsbSDK.SensorLens[cameraInfo.Lens.Length + 1];
                for (int i = 0; i < cameraInfo.Lens.Length; i++)
                {
                    lenses[i + 1] = new OWBZUsbSDK.SensorLens();
                    lenses[i + 1].Model = cameraInfo.Lens[i].Model;
                }
                if (OWBZUsbSDK.PutSensorLens(HRest, lenses) != 200)
                {
                    return false;
                }

                // 设置镜头温度范围映射关系。
                OWBZUsbSDK.SensorLUT[] luts = null;
                // With explicit relations, one LUT entry is written for each lens and range pair,
                // shifted to one-based numbers. Example: a relation for lens 0 with ranges [0, 2]
                // gives the entries (1, 1) and (1, 3).
                if (cameraInfo.LensTemperatureRangeRelations != null)
                {
                    int count = 0;
                    for (int i = 0; i < cameraInfo.LensTemperatureRangeRelations.Length; i++)
                    {
                        count += cameraInfo.LensTemperatureRangeRelations[i].TemperatureRangeIndices.Length;
                    }
                    luts = new OWBZUsbSDK.SensorLUT[count + 1];
                    int k = 1;
                    for (int i = 0; i < cameraInfo.LensTemperatureRangeRelations.Length; i++)
                    {
                        NORVAVANLensTemperatureRangeRelation relation = cameraInfo.LensTemperatureRangeRelations[i];
                        for (int j = 0; j < relation.TemperatureRangeIndices.Length; j++)
                        {
                            luts[k] = new OWBZUsbSDK.SensorLUT();
                            luts[k].Lens = relation.LensIndex + 1;
                            luts[k].T_Range = relation.TemperatureRangeIndices[j] + 1;
                            k++;
                        }
                    }
                }
                else
                {
                    // Without relations every lens gets every range, ordered lens by lens: 2
                    // lenses and 3 ranges give 6 entries plus the empty slot 0.
                    luts = new OWBZUsbSDK.SensorLUT[(lenses.Length - 1) * (temperatureRanges.Length - 1) + 1];
                    int k = 1;
                    for (int i = 1; i < lenses.Length; i++)
                    {
                        for (int j = 1; j < temperatureRanges.Length; j++)
                        {
                            luts[k] = new OWBZUsbSDK.SensorLUT();
                            luts[k].Lens = i;
                            luts[k].T_Range = j;
                            k++;
                        }
                    }
                }
                if (OWBZUsbSDK.PutSensorLUTs(HRest, luts) != 200)
                {
                    return false;
                }

                // 设置默认的镜头与温度范围。
                OWBZUsbSDK.SensorJConfig config = new OWBZUsbSDK.SensorJConfig();
                config.Selected_Lens = 1;
                config.Selected_T_Range = 1;
                if (OWBZUsbSDK.PutSensorJConfig(HRest, config) != 200)
                {
                    return false;
                }

                // 设置机芯型号。
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "7b";
                // Text fields are encoded as UTF-8 by StringToBytes with a fixed length (32 here
                // and for the series number, 16 for the sensor number) and sent as lowercase hex.
                // Each of these core writes must return 200 and also a first Status byte of 0.
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempCoreModel, 32, Encoding.UTF8), "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // 设置机芯系列号。
                command.CMD0 = "a0";
                // The same command and response objects are reused for the following writes; only
                // CMD0, CMD1 and Data are reassigned.
                command.CMD1 = "78";
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempCoreSeriesNo, 32, Encoding.UTF8), "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // 设置机芯传感器系列号。
                command.CMD0 = "a0";
                command.CMD1 = "77";
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempSensorSeriesNo, 16, Encoding.UTF8), "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // 设置NUC功能是否支持。
                command.CMD0 = "a0";
                command.CMD1 = "6a";
                // The same flag word that SetNUC sends.
                if (cameraInfo.NUCRequired)
                {
                    command.Data = "0001";
                }
                else
                {
                    command.Data = "0000";
                }
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // 请求N70完成各相关数据的写入操作。
                command.CMD0 = "a0";
                command.CMD1 = "6f";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // Both core firmware queries must succeed before the lens tag is written.
                string firmware = string.Empty;
                string firmwareVersion = string.Empty;
                if (!GetTempCoreFirmware(out firmware) || !GetTempCoreFirmwareVersion(out firmwareVersion))
                {
                    return false;
                }
                
                // 设置机芯内部标签。
                byte[] tag = new byte[256];
                int index = 0;
                // Tag layout: byte 0 holds the lens count, followed by one 16-byte block per lens
                // starting at byte 1. A block's first byte holds the lens's range count, and its
                // next 15 bytes receive the lens tag text when one is set. 256 bytes fit 15 full
                // lens blocks; 16 would need 257.
                tag[index] = (byte)cameraInfo.Lens.Length;
                index ++;
                for (int i = 0; i < cameraInfo.Lens.Length; i++)
                {
                    // 温度范围数。
                    if (cameraInfo.LensTemperatureRangeRelations != null)
                    {
                        // Uses the first relation found for this lens. A lens without a relation
                        // keeps a count of 0, which is what GetLensTag expects for a lens with no
                        // map entry.
                        for (int j = 0; j < cameraInfo.LensTemperatureRangeRelations.Length; j++)
                        {
                            NORVAVANLensTemperatureRangeRelation relation = cameraInfo.LensTemperatureRangeRelations[j];
                            if (relation.LensIndex == i)
                            {
                                tag[index] = (byte)relation.TemperatureRangeIndices.Length;
                                break;
                            }
                        }
                    }
                    else
                    {
                        tag[index] = (byte)cameraInfo.TemperatureRanges.Length;
                    }
                    
                    // 校正参数标志。
                    tag[index + 1] = 0;
                    // 分辨率参数标志。
                    tag[index + 2] = 0;
                    // 镜头串码。
                    if (cameraInfo.Lens[i].Tag != null)
                    {
                        // The 15 ASCII bytes are copied from the block's second byte, the same
                        // offset that GetLensTag reads back.
                        Array.Copy(NORVAVANString.StringToBytes(cameraInfo.Lens[i].Tag, 15, Encoding.ASCII), 0, tag, index + 1, 15);
                    }
                    index += 16;
                }
                // The whole 256-byte tag goes out as 512 lowercase hex characters.
                command.CMD0 = "a0";
                command.CMD1 = "4a";
                command.Data = NORVAVANString.BytesToHexString(tag, "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                // 刷新缓冲区，强制驱动重新读取内部标签。
                LensBuffer = null;

                // 刷新相机基本信息。
                RefreshCameraInfo();
                
                return true;
            }
        }
        
        /// <summary>
        /// Reports a zero-sized clip without contacting the device.
        /// </summary>
        public override bool GetSensorClip(out NORVAVANClip value)
        {
            value = new NORVAVANClip();
            value.Width = 0;
            value.Height = 0;
            return true;
        }
        
        /// <summary>
        /// Reads the bad-pixel map as a bitmap with one bit per pixel, using a fixed sequence of
        /// sensor commands: two before the page reads, one read for each 256-byte page, and one
        /// after. If any step fails the method returns false and value stays null. Each row takes
        /// Width / 8 bytes, so rows line up only when Width is a multiple of 8.
        /// </summary>
        public override bool GetBadPoints(out Point[] value)
        {
            lock (CameraLock)
            {
                value = null;

                // 获取坏点表。
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "c9";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                // Fresh command and response objects are built for each step, so no Data or Status
                // carries over from the previous step.
                command = new OWBZUsbSDK.SensorCommand__Timeout();
                sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "75";
                command.CMD1 = "e0";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                // Example: Width 384 and Height 288 give 48 bytes per row, 13824 bytes in all, and
                // 54 pages.
                int bytesPerLine = Width / 8;
                int pages = (bytesPerLine * Height) / 256;
                byte[] data = new byte[bytesPerLine * Height];
                for (int i = 0; i < pages; i++)
                {
                    command = new OWBZUsbSDK.SensorCommand__Timeout();
                    sensorData = new OWBZUsbSDK.SensorData();
                    command.CMD0 = "75";
                    command.CMD1 = "e1";
                    command.Data = null;
                    if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                    {
                        return false;
                    }
                    byte[] buffer = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    // Each page must decode to exactly 256 bytes; page i fills data from offset i
                    // * 256.
                    if (buffer.Length != 256)
                    {
                        return false;
                    }
                    Array.Copy(buffer, 0, data, i * 0x100, 0x100);
                }
                command = new OWBZUsbSDK.SensorCommand__Timeout();
                sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "75";
                command.CMD1 = "e2";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                List<Point> points = new List<Point>();
                for (int i = 0; i < data.Length; i++)
                {
                    // Byte i covers 8 neighbouring pixels of one row, most significant bit first.
                    // With 48 bytes per row, byte 50 is row 1, pixels 16 to 23: bit 0x80 marks
                    // (16, 1) and bit 0x01 marks (23, 1). Points outside Width and Height are
                    // dropped.
                    int x = (i % bytesPerLine) * 8;
                    int y = i / bytesPerLine;
                    if ((data[i] & 0x80) == 0x80)
                    {
                        int xx = x;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x40) == 0x40)
                    {
                        int xx = x + 1;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x20) == 0x20)
                    {
                        int xx = x + 2;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x10) == 0x10)
                    {
                        int xx = x + 3;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x08) == 0x08)
                    {
                        int xx = x + 4;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x04) == 0x04)
                    {
                        int xx = x + 5;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x02) == 0x02)
                    {
                        int xx = x + 6;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                    if ((data[i] & 0x01) == 0x01)
                    {
                        int xx = x + 7;
                        if (xx >= 0 && xx < Width && y >= 0 && y < Height)
                        {
                            points.Add(new Point(xx, y));
                        }
                    }
                }

                // The points come out ordered by row, and by column within a row.
                value = points.ToArray();

                return true;
            }
        }
        
        /// <summary>
        /// Packs the points into the same bitmap layout, most significant bit first, that
        /// GetBadPoints reads, and writes it page by page with one command before the pages and two
        /// after. A duplicate point sets a bit that is already set, so it has no further effect.
        /// </summary>
        public override bool SetBadPoints(Point[] value)
        {
            lock (CameraLock)
            {
                int bytesPerLine = Width / 8;
                int pages = (bytesPerLine * Height) / 256;
                byte[] data = new byte[bytesPerLine * Height];
                for (int i = 0; i < value.Length; i++)
                {
                    int x = value[i].X;
                    int offset = value[i].Y * bytesPerLine + x / 8;
                    // Shift binds more loosely than subtraction, so this is 1 << (7 - x % 8).
                    // Example: (19, 2) with 48 bytes per row sets bit 0x10 in byte 2 * 48 + 19 / 8
                    // = 98.
                    data[offset] |= (byte)(1 << 7 - x % 8);
                }
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "75";
                command.CMD1 = "c0";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                for (int i = 0; i < pages; i++)
                {
                    byte[] page = new byte[256];
                    // Page i carries bitmap bytes i * 256 to i * 256 + 255, hex-encoded.
                    Array.Copy(data, i * 0x100, page, 0, 0x100);
                    command = new OWBZUsbSDK.SensorCommand__Timeout();
                    sensorData = new OWBZUsbSDK.SensorData();
                    command.CMD0 = "75";
                    command.CMD1 = "c7";
                    command.Data = NORVAVANString.BytesToHexString(page, "x2", string.Empty);
                    if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                    {
                        return false;
                    }
                }
                command = new OWBZUsbSDK.SensorCommand__Timeout();
                sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "75";
                command.CMD1 = "c8";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                command = new OWBZUsbSDK.SensorCommand__Timeout();
                sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "49";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 获取机芯温度。
        /// </summary>
        /// <param name="value">机芯温度。</param>
        /// <returns>操作是否成功。</returns>
        public override bool GetCoreTemperature(out float value)
        {
            lock (CameraLock)
            {
                value = 0.0f;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "f4";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    if ((data[0] & 0x80) == 0x80)
                    {
                        // Byte 0 is a signed whole part in two's complement and byte 1 an unsigned
                        // 1/256 fraction added to it. FE 80 gives -2 + 0.5 = -1.5, and 19 40 gives
                        // 25 + 0.25 = 25.25.
                        value = -((byte)~data[0] + 1);
                    }
                    else
                    {
                        value = data[0];
                    }
                    value += data[1] / 256.0f;
                    return true;
                }
                return false;
            }
        }
		
		/// <summary>
        /// 重启相机。
        /// </summary>
        /// <returns>操作是否成功。</returns>
        public override bool Restart()
        {
            // Unlike ResetCamera, the reboot result is ignored and the session is closed in every
            // case.
            lock (CameraLock)
            {
                OWBZUsbSDK.PostAdminReboot(HRest);
                LogoutCamera();
                return true;
            }
        }
		
		/// <summary>
		/// Reports true only for the data word 00 01. Any other two-byte reply reads as false but
		/// still counts as success.
		/// </summary>
		public override bool GetNUC(out bool value)
        {
            lock (CameraLock)
            {
                value = false;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "ea";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    value = (data[0] == 0 && data[1] == 1);
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Sends the flag as the word 0001 or 0000; SetCameraInfo sends the same command.
        /// </summary>
        public override bool SetNUC(bool value)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "6a";
                if (value)
                {
                    command.Data = "0001";
                }
                else
                {
                    command.Data = "0000";
                }
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                
                return true;
            }
        }
        
        /// <summary>
        /// The lock is held only for the SDK call. The status is checked after the lock is
        /// released, using the local sensorData.
        /// </summary>
        public override bool PreNUC()
        {
            int ret = 200;
            OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
            OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
            command.CMD0 = "a0";
            command.CMD1 = "65";
            command.Data = "00f1";
            lock (CameraLock)
            {
                ret = OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData);
            }
            if (ret != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Sends the same command code as PreNUC with another data word, but uses the timed command
        /// type with Timeout set to 60.
        /// </summary>
        public override bool PostNUC()
        {
            OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand command = new OWBZUsbSDK.SensorCommand();
                command.CMD0 = "a0";
                command.CMD1 = "65";
                command.Data = "00f2";
                command.Timeout = 60;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                
                return true;
            }
        }
        
        /// <summary>
        /// Data 00 00 maps to Normal and any other two-byte reply to Calibrate; value stays Normal
        /// on failure.
        /// </summary>
        public override bool GetCalibrateMode(out CalibrateMode value)
        {
            lock (CameraLock)
            {
                value = CalibrateMode.Normal;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e0";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    if (data[0] == 0 && data[1] == 0)
                    {
                        value = CalibrateMode.Normal;
                    }
                    else
                    {
                        value = CalibrateMode.Calibrate;
                    }
                    return true;
                }
                return false;
            }
        }
        
        public override bool SetCalibrateMode(CalibrateMode value)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "60";
                switch (value)
                {
                    case CalibrateMode.Normal:
                        command.Data = "0000";
                        break;
                    case CalibrateMode.Calibrate:
                        command.Data = "00ff";
                        break;
                }
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                
                return true;
            }
        }
        
        /// <summary>
        /// The request data is the lens and range indices as two lowercase hex digits each; lens 1
        /// and range 10 give "010a". The indices go out as given, with no one-based shift. The
        /// result is 1 on success and 0 otherwise, not a bool.
        /// </summary>
        public override int Get_FID_VSK_Gain_INT(int lensIndex, int temperatureRangeIndex, out int FID, out int VSK, out int Gain, out int INT)
        {
            lock (CameraLock)
            {
                FID = 0;
                VSK = 0;
                Gain = 0;
                INT = 0;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e3";
                command.Data = string.Concat(lensIndex.ToString("x2"), temperatureRangeIndex.ToString("x2"));
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 8)
                    {
                        return 0;
                    }
                    // The 8-byte reply holds FID in bytes 0-1 and VSK in bytes 2-3, both
                    // big-endian; Gain is byte 4 and INT is read big-endian from bytes 5-6.
                    // NetworkToHostOrder swaps a big-endian field on a little-endian host, and the
                    // UInt16 cast keeps it unsigned: bytes 01 2C give 300.
                    FID = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    VSK = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 2));
                    Gain = data[4];
                    INT = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 5));
                    return 1;
                }
                return 0;
            }
        }
        
        /// <summary>
        /// The four single getters share one shape: a two-byte big-endian reply read as an unsigned
        /// 16-bit number, or value 0 and false on any failure.
        /// </summary>
        public override bool GetFID(out int value)
        {
            lock (CameraLock)
            {
                value = 0;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e6";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Same shape as GetFID, with its own CMD1.
        /// </summary>
        public override bool GetVSK(out int value)
        {
            lock (CameraLock)
            {
                value = 0;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e7";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Gain here is the whole two-byte word, unlike the single byte that Get_FID_VSK_Gain_INT
        /// reads.
        /// </summary>
        public override bool GetGain(out int value)
        {
            lock (CameraLock)
            {
                value = 0;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e8";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Same shape as GetFID, with its own CMD1.
        /// </summary>
        public override bool GetINT(out int value)
        {
            lock (CameraLock)
            {
                value = 0;
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e9";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Copies the device's current table without interpolation: vTable gets R and tTable gets T
        /// as the device stores it, the same T to which UpdateFactoryLUT adds 273.15. precision is
        /// set to -1 in every case. When allowEmptyLUT is set, a 404 from the current-index query
        /// counts as success with empty tables.
        /// </summary>
        public override bool GetFactoryLUT(bool allowEmptyLUT, out UInt16[] vTable, out float[] tTable, out int precision)
        {
            lock (CameraLock)
            {
                precision = -1;
                vTable = new UInt16[0];
                tTable = new float[0];
                int lutIndex = 0;
                
                int ret = OWBZUsbSDK.GetSensorCurrentLUTIndex(HRest, ref lutIndex);
                if (ret != 200)
                {
                    if (allowEmptyLUT && ret == 404)
                    {
                        return true;
                    }
                    return false;
                }

                OWBZUsbSDK.SensorLUTItem[] lutItems = null;
                if (OWBZUsbSDK.GetSensorLUTTable(HRest, lutIndex, ref lutItems) != 200)
                {
                    return false;
                }
                
                // A successful call that returns no items also leaves both tables empty.
                if (lutItems != null)
                {
                    vTable = new UInt16[lutItems.Length];
                    tTable = new float[lutItems.Length];

                    for (int i = 0; i < lutItems.Length; i++)
                    {
                        vTable[i] = lutItems[i].R;
                        tTable[i] = lutItems[i].T;
                    }
                }

                return true;
            }
        }
        
        /// <summary>
        /// index is zero-based; the device table number is index + 1.
        /// </summary>
        public override bool GetFactoryLUT(int index, out UInt16[] vTable, out float[] tTable, out int precision)
        {
            lock (CameraLock)
            {
                precision = -1;
                vTable = new UInt16[0];
                tTable = new float[0];

                OWBZUsbSDK.SensorLUTItem[] lut = null;
                if (OWBZUsbSDK.GetSensorLUTTable(HRest, index + 1, ref lut) != 200)
                {
                    return false;
                }

                if (lut != null)
                {
                    vTable = new UInt16[lut.Length];
                    tTable = new float[lut.Length];
                    for (int i = 0; i < lut.Length; i++)
                    {
                        vTable[i] = lut[i].R;
                        tTable[i] = lut[i].T;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the table stored in the core for a lens and range pair, sent as raw indices as in
        /// Get_FID_VSK_Gain_INT. The 256-byte reply must echo both indices. The remaining fields
        /// are big-endian 16-bit numbers: vMax at 2, vMin at 4, the V values from 6, the count at
        /// 131 and the T values from 133. magnification stays 0, and the defaults are returned on
        /// failure.
        /// </summary>
        public override bool GetCoreFactoryLUT(int lensIndex, int temperatureRangeIndex, out UInt16 vMax, out UInt16 vMin, 
            out UInt16[] vTable, out UInt16[] tTable, out int magnification)
        {
            lock (CameraLock)
            {
                magnification = 0;
                vMax = 0xffff;
                vMin = 0;
                vTable = new UInt16[0];
                tTable = new UInt16[0];

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "f3";
                command.Data = string.Concat(lensIndex.ToString("x2"), temperatureRangeIndex.ToString("x2"));
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 256)
                    {
                        return false;
                    }
                    int index = 0;
                    // Example with count 3: the V values take bytes 6 to 11 and the T values bytes
                    // 133 to 138.
                    if (data[index] != lensIndex)
                    {
                        return false;
                    }
                    index = 1;
                    if (data[index] != temperatureRangeIndex)
                    {
                        return false;
                    }
                    index = 2;
                    vMax = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    index = 4;
                    vMin = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    index = 131;
                    UInt16 count = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    vTable = new UInt16[count];
                    tTable = new UInt16[count];
                    index = 6;
                    for (int i = 0; i < count; i++)
                    {
                        vTable[i] = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                        index += 2;
                    }
                    index = 133;
                    for (int i = 0; i < count; i++)
                    {
                        tTable[i] = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                        index += 2;
                    }
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Writes the given table into two stores for the current lens and range. First the SDK
        /// table at the matching position in the device LUT list is written, then the current
        /// selection is sent again, then a 256-byte block is posted to the core. tTable must be at
        /// least as long as vTable, or the copy loop throws.
        /// </summary>
        public override bool SetFactoryLUT(UInt16[] vTable, float[] tTable)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorLUT[] sensorLUTs = null;
                if (OWBZUsbSDK.GetSensorLUTs(HRest, ref sensorLUTs) != 200)
                {
                    return false;
                }

                int lutIndex = 0;
                bool found = false;
                // The search starts at 1 because element 0 of the device list is unused, and the
                // matching position i is the table number written below. Example: list [-, (1,1),
                // (1,2), (2,1)] with lens 0 and full range 1 gives table 2.
                for (int i = 1; i < sensorLUTs.Length; i++)
                {
                    if (sensorLUTs[i].Lens - 1 == LensIndex && sensorLUTs[i].T_Range - 1 == FullTemperatureRangeIndex)
                    {
                        lutIndex = i;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }

                OWBZUsbSDK.SensorLUTItem[] lut = new OWBZUsbSDK.SensorLUTItem[vTable.Length];
                for (int i = 0; i < vTable.Length; i++)
                {
                    lut[i] = new OWBZUsbSDK.SensorLUTItem();
                    lut[i].R = vTable[i];
                    lut[i].T = tTable[i];
                }

                OWBZUsbSDK.SensorJConfig jConfig = new OWBZUsbSDK.SensorJConfig();
                jConfig.Selected_Lens = LensIndex + 1;
                jConfig.Selected_T_Range = FullTemperatureRangeIndex + 1;

                // Both writes must return 200. Because || short-circuits, the selection is sent
                // only after the table has been stored.
                if (OWBZUsbSDK.PutSensorLUTTable(HRest, lutIndex, lut) != 200 ||
                    OWBZUsbSDK.PutSensorJConfig(HRest, jConfig) != 200)
                {
                    return false;
                }
                
                ushort[] coreVTable = new ushort[vTable.Length];
                for (int i = 0; i < vTable.Length; i++)
                {
                    coreVTable[i] = vTable[i];
                }

                // Core block layout, as big-endian 16-bit fields: max V at 0, min V at 2, the V
                // values from 4, the number 100 at 128, the T count at 130 and the T values from
                // 132. Each T is multiplied by 10 and rounded, so 25.34 becomes 253. The V values
                // up to offset 128 and the T values up to 256 each leave room for 62 entries.
                byte[] tag = new byte[256];
                ushort max = 0;
                // max starts at 0 and min at 0xffff, so the first value replaces both; an empty
                // table leaves them at these starting values.
                ushort min = 0xffff;
                for (int i = 0; i < coreVTable.Length; i++)
                {
                    if (max < coreVTable[i])
                    {
                        max = coreVTable[i];
                    }
                    if (min > coreVTable[i])
                    {
                        min = coreVTable[i];
                    }
                }

                int index = 0;
                // NetworkToHostOrder followed by GetBytes writes the value big-endian whatever the
                // host's byte order is.
                BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)max)).CopyTo(tag, index);
                index += 2;
                BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)min)).CopyTo(tag, index);
                index += 2;
                for (int i = 0; i < coreVTable.Length; i++)
                {
                    BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)coreVTable[i])).CopyTo(tag, index);
                    index += 2;
                }

                index = 128;
                BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)100)).CopyTo(tag, index);
                index += 2;
                BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)tTable.Length)).CopyTo(tag, index);
                index += 2;
                for (int i = 0; i < tTable.Length; i++)
                {
                    BitConverter.GetBytes((ushort)IPAddress.NetworkToHostOrder((short)Math.Round(tTable[i] * 10.0f))).CopyTo(tag, index);
                    index += 2;
                }
                
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "72";
                command.Data = NORVAVANString.BytesToHexString(tag, "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Lists every lens and full-range pair in the cached map, in the map's enumeration order,
        /// as zero-based indices; nothing is read from the device.
        /// </summary>
        public override bool GetLUTs(out OWBLUT[] luts)
        {
            lock (CameraLock)
            {
                List<OWBLUT> mappings = new List<OWBLUT>();
                foreach (KeyValuePair<int, List<int>> kvp in LensTemperatureRangesMap)
                {
                    List<int> temperatureRangeIndices = kvp.Value;
                    for (int i = 0; i < temperatureRangeIndices.Count; i++)
                    {
                        OWBLUT mapping = new OWBLUT();
                        mapping.LensIndex = kvp.Key;
                        mapping.TemperatureIndex = temperatureRangeIndices[i];
                        mappings.Add(mapping);
                    }
                }
                luts = mappings.ToArray();
                return true;
            }
        }

        #endregion
        
        #region 固件升级

        /// <summary>
        /// Reports success without reading the stream or contacting the device.
        /// </summary>
        public override bool SetFirmware(Stream value)
        {
            lock (CameraLock)
            {
                return true;
            }
        }

        #endregion
                
        #region 相机连接辅助方法
        
        // 刷新相机基本信息。
        private void RefreshCameraInfo()
        {
            // Takes no lock itself; SetSeal, SetUnseal, SetCameraID and SetCameraInfo call it
            // while holding CameraLock. If the info read fails it is skipped without an error, and
            // the info fields keep their old values.
            OWBZUsbSDK.AdminInfo adminInfo = null;
            if (OWBZUsbSDK.GetAdminInfo(HRest, ref adminInfo) == 200)
            {
                CreateDate = adminInfo.Create_Date;
                Firmware = adminInfo.Device_FW.Name;
                FirmwareVersionNumber = adminInfo.Device_FW.Version.Clone() as Int32[];
                string firmwareVersion = string.Empty;
                for (int i = 0; i < adminInfo.Device_FW.Version.Length; i++)
                {
                    if (i == 0)
                    {
                        firmwareVersion += adminInfo.Device_FW.Version[i].ToString();
                    }
                    else
                    {
                        firmwareVersion += "." + adminInfo.Device_FW.Version[i].ToString();
                    }
                }
                FirmwareVersion = firmwareVersion;
                CameraID = adminInfo.Device_ID;
                CameraModel = adminInfo.Device_Model;
                CameraSeriesNo = adminInfo.Device_SN0;
                CameraSeriesNo1 = adminInfo.Device_SN1;
                CameraTag = adminInfo.Device_Tag0;
                CameraTag1 = adminInfo.Device_Tag1;
                CameraTag2 = adminInfo.Device_Tag2;
                CameraModelVersion = adminInfo.Device_Version;
                FPGA = adminInfo.FPGA;
                FPGAVersion = adminInfo.FPGA_Version;
                Hardware = adminInfo.Hardware;
                HardwareVersion = adminInfo.Hardware_Version;
                ModifyDate = adminInfo.Modify_Date;
                SealDate = adminInfo.Seal_Date;
                Sensor = adminInfo.Sensor;
                SensorSeriesNo = adminInfo.Sensor_SN;
                UpdateCounter = adminInfo.Update_Counter;
            }

            // Unlike LoginCamera, the lens and range state is first reset to one lens with one
            // default range, and every later read is optional. A failure keeps the defaults, or
            // whatever lists were read before it, and sets no error code.
            if (RawStreamEnabled)
            {
                Lens = new string[] { "Lens1" };
                FullTemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
                LensTemperatureRangesMap.Clear();
                LensTemperatureRangesMap[0] = new List<int>();
                LensTemperatureRangesMap[0].Add(0);
                TemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
                LensIndexInner = 0;
                TemperatureRangeIndexInner = 0;
                FullTemperatureRangeIndex = 0;
                
                // 获取镜头列表。
                OWBZUsbSDK.SensorLens[] sensorLensArray = null;
                if (OWBZUsbSDK.GetSensorLens(HRest, ref sensorLensArray) == 200 && sensorLensArray != null)
                {
                    Lens = new string[sensorLensArray.Length - 1];
                    for (int i = 1; i < sensorLensArray.Length; i++)
                    {
                        Lens[i - 1] = sensorLensArray[i].Model;
                    }

                    // 获取温度范围列表。
                    OWBZUsbSDK.SensorT_Range[] sensorT_RangeArray = null;
                    if (OWBZUsbSDK.GetSensorT_Range(HRest, ref sensorT_RangeArray) == 200 && sensorT_RangeArray != null)
                    {
                        FullTemperatureRanges = new NORVAVANTemperatureRange[sensorT_RangeArray.Length - 1];
                        for (int i = 1; i < sensorT_RangeArray.Length; i++)
                        {

                            FullTemperatureRanges[i - 1] = new NORVAVANTemperatureRange(sensorT_RangeArray[i].Low + 273.15f,
                                                                            sensorT_RangeArray[i].High + 273.15f);
                            FullTemperatureRanges[i - 1].Tag = i - 1;
                        }

                        // 获取镜头温度范围映射对照表。
                        OWBZUsbSDK.SensorLUT[] sensorLUTs = null;
                        if (OWBZUsbSDK.GetSensorLUTs(HRest, ref sensorLUTs) == 200 && sensorLUTs != null)
                        {
                            LensTemperatureRangesMap.Clear();
                            for (int i = 1; i < sensorLUTs.Length; i++)
                            {
                                int lensIndex = sensorLUTs[i].Lens - 1;
                                int temperatureRangeIndex = sensorLUTs[i].T_Range - 1;
                                if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                                {
                                    LensTemperatureRangesMap[lensIndex] = new List<int>();
                                }
                                LensTemperatureRangesMap[lensIndex].Add(temperatureRangeIndex);
                            }

                            // 获取镜头与温度范围配置。
                            OWBZUsbSDK.SensorJConfig sensorJConfig = null;
                            if (OWBZUsbSDK.GetSensorJConfig(HRest, ref sensorJConfig) == 200 && sensorJConfig != null)
                            {
                                LensIndexInner = sensorJConfig.Selected_Lens - 1;
                                FullTemperatureRangeIndex = sensorJConfig.Selected_T_Range - 1;
                                bool containTemperatureRangeIndex = false;
                                List<int> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
                                TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                                for (int i = 0; i < temperatureRangeIndices.Count; i++)
                                {
                                    TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                                    if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                                    {
                                        TemperatureRangeIndexInner = i;
                                        containTemperatureRangeIndex = true;
                                    }
                                }
                                if (!containTemperatureRangeIndex)
                                {
                                    OWBZUsbSDK.SensorJConfig_Selected_T_Range config = new OWBZUsbSDK.SensorJConfig_Selected_T_Range();
                                    config.Selected_T_Range = temperatureRangeIndices[0] + 1;
                                    // Only if the device accepts the switch are the indices moved
                                    // to the lens's first range.
                                    if (OWBZUsbSDK.PutSensorJConfig(HRest, config) == 200)
                                    {
                                        FullTemperatureRangeIndex = temperatureRangeIndices[0];
                                        TemperatureRangeIndexInner = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        #endregion
        
        #region 机芯基准温度

        /// <summary>
        /// Same two-byte format as GetCoreTemperature: signed whole degrees plus a 1/256 fraction.
        /// </summary>
        public override bool GetBaseTemperature(out float value)
        {
            lock (CameraLock)
            {
                value = 0.0f;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e1";
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 2)
                    {
                        return false;
                    }
                    if ((data[0] & 0x80) == 0x80)
                    {
                        value = -((byte)~data[0] + 1);
                    }
                    else
                    {
                        value = data[0];
                    }
                    value += data[1] / 256.0f;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Lens and range go out as raw two-digit hex indices. In the 4-byte reply, bytes 2 and 3
        /// carry the temperature in the same format, and bytes 0 and 1 are not read.
        /// </summary>
        public override bool GetBaseTemperature(int lensIndex, int temperatureRangeIndex, out float value)
        {
            lock (CameraLock)
            {
                value = 0.0f;

                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "e2";
                command.Data = string.Concat(lensIndex.ToString("x2"), temperatureRangeIndex.ToString("x2"));
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) == 200 && NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] == 0)
                {
                    byte[] data = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                    if (data.Length != 4)
                    {
                        return false;
                    }
                    if ((data[2] & 0x80) == 0x80)
                    {
                        value = -((byte)~data[2] + 1);
                    }
                    else
                    {
                        value = data[2];
                    }
                    value += data[3] / 256.0f;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Encodes the value in the whole-plus-1/256 form that the getters decode, sent as
        /// lowercase hex. Negative values take the first branch and others the second.
        /// </summary>
        public override bool SetBaseTemperature(float value)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "61";
                byte[] baseTemperature = new byte[2];
                if (value < 0.0f)
                {
                    baseTemperature[0] = (byte)(value - 1.0f);
                    ushort fraction = (ushort)((1.0f - (int)value + value) * 256);
                    if (fraction >= 256)
	                {
                        baseTemperature[0] ++;
                        baseTemperature[1] = (byte)(fraction - 256);
                    }
	                else
	                {
                        baseTemperature[1] = (byte)fraction;
                    }
                }
                else
                {
                    // Example: 25.75 gives a whole part of 25 and a fraction of 0.75 * 256 = 192,
                    // so the bytes 19 c0 are sent as "19c0".
                    baseTemperature[0] = (byte)value;
                    baseTemperature[1] = (byte)((value - (int)value) * 256);
                }
                command.Data = NORVAVANString.BytesToHexString(baseTemperature, "x2", string.Empty);
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region 机芯操作

        /// <summary>
        /// The parameterless form reports success without contacting the device.
        /// </summary>
        public override bool InitCore()
        {
            return true;
        }

        /// <summary>
        /// Two steps: a command with the lens, the range and a zero word, then a timed command
        /// (Timeout 60) whose data is "00f0" followed by lens and range; lens 0 and range 2 give
        /// "00f00002". The indices are sent as given, without the one-based shift. The second step
        /// is skipped if the first fails.
        /// </summary>
        public override bool InitCore(int lensIndex, int temperatureRangeIndex)
        {
            lock (CameraLock)
            {
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "62";
                command.Data = string.Concat(lensIndex.ToString("x2"), temperatureRangeIndex.ToString("x2"), "0000");
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                OWBZUsbSDK.SensorCommand timedCommand = new OWBZUsbSDK.SensorCommand();
                sensorData = new OWBZUsbSDK.SensorData();
                timedCommand.CMD0 = "a0";
                timedCommand.CMD1 = "65";
                timedCommand.Data = string.Concat("00f0", lensIndex.ToString("x2"), temperatureRangeIndex.ToString("x2"));
                timedCommand.Timeout = 60;
                if (OWBZUsbSDK.PostSensorCommand(HRest, timedCommand, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reports success without contacting the device.
        /// </summary>
        public override bool InitCamera()
        {
            return true;
        }

        #endregion
        
        #region 温度范围与镜头

        /// <summary>
        /// Returns the cached array itself, not a copy, so writing into the returned array changes
        /// the cached list.
        /// </summary>
        public override bool GetTemperatureRanges(out NORVAVANTemperatureRange[] value)
        {
            lock (CameraLock)
            {
                value = FullTemperatureRanges;
                return true;
            }
        }

        /// <summary>
        /// An unknown lens gives an empty array and false; otherwise the ranges come back in the
        /// map's order for that lens.
        /// </summary>
        public override bool GetTemperatureRanges(int lensIndex, out NORVAVANTemperatureRange[] value)
        {
            lock (CameraLock)
            {
                if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                {
                    value = new NORVAVANTemperatureRange[0];
                    return false;
                }
                List<int> temperatureRangeIndices = LensTemperatureRangesMap[lensIndex];
                value = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                for (int i = 0; i < temperatureRangeIndices.Count; i++)
                {
                    value[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                }
                return true;
            }
        }

        /// <summary>
        /// Each list is copied into a new array, so changing the result does not change the cached
        /// map.
        /// </summary>
        public override bool GetLensTemperatureRangesMap(out NORVAVANLensTemperatureRangeRelation[] value)
        {
            lock (CameraLock)
            {
                value = new NORVAVANLensTemperatureRangeRelation[LensTemperatureRangesMap.Count];
                int index = 0;
                foreach (KeyValuePair<int, List<int>> kvp in LensTemperatureRangesMap)
                {
                    value[index] = new NORVAVANLensTemperatureRangeRelation();
                    value[index].LensIndex = kvp.Key;
                    value[index].TemperatureRangeIndices = new int[kvp.Value.Count];
                    for (int i = 0; i < kvp.Value.Count; i++)
                    {
                        value[index].TemperatureRangeIndices[i] = kvp.Value[i];
                    }
                    index++;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the core's internal lens tag once and caches it in LensBuffer until SetCameraInfo
        /// clears it. The tag is accepted only if its lens count equals Lens.Length and each lens
        /// block's range count equals that lens's entry count in the map.
        /// </summary>
        public override bool GetLensTag(int lensIndex, out string tag)
        {
            tag = string.Empty;
            int i = 0;

            if (LensBuffer == null)
            {
                // 获取内部标签。
                OWBZUsbSDK.SensorCommand__Timeout command = new OWBZUsbSDK.SensorCommand__Timeout();
                OWBZUsbSDK.SensorData sensorData = new OWBZUsbSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "ca";
                command.Data = null;
                if (OWBZUsbSDK.PostSensorCommand(HRest, command, ref sensorData) != 200 || NORVAVANString.HexStringToBytes(sensorData.Status, string.Empty)[0] != 0)
                {
                    return false;
                }
                byte[] buffer = NORVAVANString.HexStringToBytes(sensorData.Data, string.Empty);
                i = 0;
                // Example for two lenses with 2 and 3 ranges: byte 0 must be 2, byte 1 must be 2,
                // and byte 17 must be 3.
                if (buffer[i] != Lens.Length)
                {
                    return false;
                }
                i ++;
                for (int j = 0; j < Lens.Length; j++)
                {
                    // A lens with no LUT entry has no ranges, as SetCameraInfo writes it.
                    if (buffer[i] != (LensTemperatureRangesMap.ContainsKey(j) ? LensTemperatureRangesMap[j].Count : 0))
                    {
                        return false;
                    }
                    i += 16;
                }
                LensBuffer = buffer;
            }

            // Each lens block is 16 bytes after the lens-count byte, and the 15-byte tag text
            // starts one byte into the block.
            i = 1 + lensIndex * 16;
            // Example: lensIndex 1 reads the tag text from bytes 18 to 32.
            byte[] tagBytes = new byte[15];
            Array.Copy(LensBuffer, i + 1, tagBytes, 0, 15);
            tag = NORVAVANString.BytesToString(tagBytes, Encoding.ASCII);

            return true;
        }
        
        #endregion
        
        #region 封装机验证信息解析

        /// <summary>
        /// 获取封装状态。
        /// </summary>
        /// <param name="connectString">连接字符串</param>
        /// <param name="port">端口。</param>
        /// <param name="userName">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="value">封装状态。true表示已封装，false表示未封装。</param>
        /// <returns>操作是否成功。</returns>
        public static bool GetSealed(string connectString, int port, string userName, string password, out bool value)
        {
            // A static check that opens its own short SDK session, independent of any camera
            // object, and logs it out in the finally block even when the login fails. value starts
            // as true and stays true if the login fails.
            value = true;
            IntPtr hRest = IntPtr.Zero;

            try
            {
                OWBZUsbSDK.UsbType usbType = OWBZUsbSDK.UsbType.Z;
                hRest = OWBZUsbSDK.LoginCamera(ref usbType);
                if (hRest != IntPtr.Zero) // 连接成功。
                {
                    value = true;
                    if (OWBZUsbSDK.GetAdminSealed(hRest, ref value) == 200)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                OWBZUsbSDK.LogoutCamera(hRest);
            }

            return false;
        }
        #endregion

        #region 相机操作验证机制
        /// <summary>
        /// Reports that the second serial number is not writable, without contacting the device.
        /// </summary>
        public override bool GetCameraSeriesNo1Writable(out bool value)
        {
            value = false;
            return true;
        }
        /// <summary>
        /// Sends the flag through the SDK's HDMI call and returns true only on 200.
        /// </summary>
        public bool PutHDMI(bool value)
        {
            lock (CameraLock)
            {
                if (OWBZUsbSDK.PutAdminHDMI(HRest, value) == 200)
                    return true;

                return false;

            }
        }

        /// <summary>
        /// value starts as true before the SDK call fills it.
        /// </summary>
        private bool GetHDMI(out bool value)
        {
            lock (CameraLock)
            {
                value = true;

                if (OWBZUsbSDK.GetAdminHDMI(HRest, ref value) == 200)
                {
                    return true;
                }
                return false;
            }
        }



        #endregion

        #region 执行相机脚本

        /// <summary>
        /// Runs fileName as a child process with steps as its argument line and waits for it to
        /// finish. The method is static, so it needs no camera session or lock.
        /// </summary>
        static public string ScriptsExecute(string fileName, string steps)
        {
            try
            {
                // Example: steps "  -a b " becomes " " + steps and then "-a b" after Trim.
                string sArguments = "";
                sArguments += " " + steps;
                sArguments = sArguments.Trim();
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo(fileName, sArguments);
                process.StartInfo = processStartInfo;

                // Redirecting both output streams requires UseShellExecute to be false; no console
                // window is shown.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Standard error is read and dropped in the background, so a script that writes
                // much to it does not block on a full pipe.
                process.BeginErrorReadLine();

                // 读取控制台输出。
                System.IO.StreamReader sOut = process.StandardOutput;
                // Each line of standard output is joined with CRLF. Any exception returns an empty
                // string.
                string result = sOut.ReadLine() + "\r\n";

                // The first line is read before the loop, so even empty output yields a single
                // CRLF.
                while (!sOut.EndOfStream)
                {
                    result += sOut.ReadLine() + "\r\n";
                }
                // The output is read to the end before waiting for the process to exit; then the
                // process and its streams are released.
                process.WaitForExit();
                process.Dispose();
                return result;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
