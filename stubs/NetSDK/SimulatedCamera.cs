// Part of the device stand-ins in stubs/ (no vendor counterpart): one simulated thermal camera,
// the device behind the NetSDK stand-ins (NORVAVANNetSDK, DetectSDK, StreamSDK; instance Net) and
// the ZUsbSDK stand-in (instance ZUsb). It keeps what is written to it and gives it back, holds
// its lens/range/LUT lists (1-based, slot 0 unused, as the drivers read them), renders frames of
// the scene through the LUT of the selected lens and range, and has a sensor core.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace NORVAVAN.NetSDK
{
    internal class SimulatedCamera
    {
        public enum Limit { FPS, Point, Policy, Pri, Raw, Region, Sub, Motor }
        public enum ResetKind { None, Settings, Factory }

        private const Int32 OK = NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK;
        private const Int32 BAD_REQUEST = NORVAVANNetSDK.WELTEZA_DSSP_HTTP_BAD_REQUEST;
        private const Int32 NOT_FOUND = NORVAVANNetSDK.WELTEZA_DSSP_HTTP_NOT_FOUND;

        /// <summary>
        /// The network camera (found at the loopback address).
        /// </summary>
        public static readonly SimulatedCamera Net = new SimulatedCamera("SIM-NET2-384", "SIMN", 384, 288, 25, "iir-fw", new Int32[] { 4, 0, 2, 6 }, 0xfd);
        /// <summary>
        /// The zUSB camera.
        /// </summary>
        public static readonly SimulatedCamera ZUsb = new SimulatedCamera("SIM-ZUSB-256", "SIMZ", 256, 192, 25, "zusb-fw", new Int32[] { 1, 0, 1, 0 }, 0xfe);

        #region Fixed properties.
        /// <summary>
        /// The address both cameras answer at, its netmask and prefix length.
        /// </summary>
        public const String IP = "127.0.0.1";
        private const String NETMASK = "255.0.0.0";
        public const Int32 PREFIX = 8;
        private readonly String Model0;
        private readonly String SeriesPrefix;
        public readonly Int32 Width;
        public readonly Int32 Height;
        private readonly Int32 MaxFPS0;
        private readonly String FirmwareName;
        private readonly Int32[] FirmwareVersion;
        private readonly Int32 FirmwareNameRegister;
        #endregion

        #region State.
        private NORVAVANNetSDK.AdminInfo Info;
        private Boolean Sealed;
        private readonly Dictionary<Limit, Int32> Limits = new Dictionary<Limit, Int32>();
        private Int32 ClipW;
        private Int32 ClipH;
        private String Recipe;
        private String RecipeFile;
        private List<String> Lenses;
        private List<Single[]> Ranges;
        private List<Int32[]> LUTPairs;
        private Dictionary<Int32, NORVAVANNetSDK.SensorLUTItem[]> LUTTables;
        private Int32 SelectedLens;
        private Int32 SelectedRange;
        private Boolean MirrorH;
        private Boolean MirrorV;
        private String CaliMode;
        private Single FPS;
        private NORVAVANNetSDK.PeriPTZFocusOLDC OLDC;
        private NORVAVANNetSDK.MS_Link_Port[] MS;
        private NORVAVANNetSDK.AdminIFacesEth0 Eth0;
        private NORVAVANNetSDK.ISPBadPoints[] ISPBadPoints;
        private Boolean Rootified;
        public Boolean HDMI;
        private readonly Dictionary<String, Byte[]> Files = new Dictionary<String, Byte[]>();
        public SimulatedSensorCore Core { get; private set; }
        public Int32 Calibrations { get; private set; }
        public Int32 FocusPosition { get; private set; }
        private Byte[] BootID0;
        private readonly Byte[] UUID = Guid.NewGuid().ToByteArray();
        private DateTime BootTime;
        private Int32 BootCount;
        #endregion

        private SimulatedCamera(String model, String seriesPrefix, Int32 width, Int32 height, Int32 maxFPS, String firmwareName, Int32[] firmwareVersion, Int32 firmwareNameRegister)
        {
            Model0 = model;
            SeriesPrefix = seriesPrefix;
            Width = width;
            Height = height;
            MaxFPS0 = maxFPS;
            FirmwareName = firmwareName;
            FirmwareVersion = firmwareVersion;
            FirmwareNameRegister = firmwareNameRegister;
            Factory();
            Boot();
        }

        /// <summary>
        /// A copy of a data object (its fields), as a reply or a stored request carries it.
        /// </summary>
        private static T Copy<T>(T value) where T : new()
        {
            T copy = new T();
            foreach (System.Reflection.FieldInfo field in typeof(T).GetFields())
                field.SetValue(copy, field.GetValue(value));
            return copy;
        }

        #region Life cycle.
        private static String Hex(Byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Factory state: identity, calibration lists and user settings.
        /// </summary>
        private void Factory()
        {
            Info = new NORVAVANNetSDK.AdminInfo();
            Info.Create_Date = "2024-03-01";
            Info.Device_ID = SeriesPrefix + "-ID-0001";
            Info.Device_Model = Model0;
            Info.Device_SN0 = SeriesPrefix + "00001";
            Info.Device_SN1 = SeriesPrefix + "10001";
            // Tag0 holds the region, line and point limits as big-endian words at bytes 20, 22
            // and 24; Tag2 byte 0 is the kit flag (0 = not a demo kit).
            Byte[] tag0 = new Byte[32];
            tag0[21] = 16;
            tag0[23] = 8;
            tag0[25] = 32;
            Info.Device_Tag0 = Hex(tag0);
            Info.Device_Tag1 = Hex(new Byte[16]);
            Info.Device_Tag2 = Hex(new Byte[16]);
            Info.Device_Version = "A";
            Info.FPGA = "FPGA-" + Model0;
            Info.FPGA_Version = "1.2.0.0";
            Info.Hardware = "HW-" + Model0;
            Info.Hardware_Version = "2.0";
            Info.Modify_Date = "2024-03-01";
            Info.Seal_Date = "2024-03-02";
            Info.Sensor = "VOX-" + Width + "x" + Height;
            Info.Sensor_SN = SeriesPrefix + "S0001";
            Info.Device_FW = new NORVAVANNetSDK.DeviceFW { Name = FirmwareName, Version = FirmwareVersion };
            Sealed = true;
            Limits[Limit.FPS] = MaxFPS0;
            Limits[Limit.Point] = 32;
            Limits[Limit.Policy] = 8;
            Limits[Limit.Pri] = 4;
            Limits[Limit.Raw] = 2;
            Limits[Limit.Region] = 16;
            Limits[Limit.Sub] = 4;
            Limits[Limit.Motor] = 1;
            ClipW = Width;
            ClipH = Height;
            Recipe = "default";
            RecipeFile = null;
            Lenses = new List<String> { "LENS-25MM", "LENS-13MM" };
            Ranges = new List<Single[]> { new Single[] { -20, 150 }, new Single[] { 0, 350 }, new Single[] { 200, 650 } };
            // Lens 1 has all three ranges, lens 2 the first two.
            LUTPairs = new List<Int32[]> { new Int32[] { 1, 1 }, new Int32[] { 1, 2 }, new Int32[] { 1, 3 }, new Int32[] { 2, 1 }, new Int32[] { 2, 2 } };
            LUTTables = new Dictionary<Int32, NORVAVANNetSDK.SensorLUTItem[]>();
            OLDC = new NORVAVANNetSDK.PeriPTZFocusOLDC { CHN = 1, Culling = 0, Fine = 8, Full = 64 };
            MS = new NORVAVANNetSDK.MS_Link_Port[] { new NORVAVANNetSDK.MS_Link_Port { Link = "", Port = 0 } };
            Eth0 = new NORVAVANNetSDK.AdminIFacesEth0();
            Eth0.IP = IP;
            Eth0.Netmask = NETMASK;
            Eth0.Gateway = new String[0];
            Eth0.DNS = new String[0];
            Eth0.MAC = "00:00:00:00:00:00";
            Eth0.IPv6 = "::1";
            ISPBadPoints = new NORVAVANNetSDK.ISPBadPoints[0];
            Rootified = false;
            Core = new SimulatedSensorCore("CORE-" + Model0, SeriesPrefix + "C0001", "ZXJX640", "1.1.3.0", FirmwareNameRegister);
            Core.SetLensTags(new Int32[] { 3, 2 });
            Settings();
        }

        /// <summary>
        /// User settings back to defaults.
        /// </summary>
        private void Settings()
        {
            SelectedLens = 1;
            SelectedRange = 1;
            MirrorH = false;
            MirrorV = false;
            CaliMode = "auto";
            FPS = Limits[Limit.FPS];
            HDMI = false;
        }

        /// <summary>
        /// A (re)boot gives the camera a new boot id.
        /// </summary>
        private void Boot()
        {
            BootID0 = Guid.NewGuid().ToByteArray();
            BootTime = DateTime.Now;
            BootCount++;
        }

        public Int32 Reboot(ResetKind kind)
        {
            lock (this)
            {
                if (kind == ResetKind.Factory)
                    Factory();
                else if (kind == ResetKind.Settings)
                    Settings();
                Boot();
                return OK;
            }
        }

        public Byte[] BootID
        {
            get { lock (this) return (Byte[])BootID0.Clone(); }
        }
        public Byte[] NodeUUID
        {
            get { return (Byte[])UUID.Clone(); }
        }
        public String SeriesNo
        {
            get { lock (this) return Info.Device_SN0; }
        }
        public String Model
        {
            get { lock (this) return Info.Device_Model; }
        }
        public String StaticIP
        {
            get { lock (this) return Eth0.IP; }
        }
        public String StaticNetmask
        {
            get { lock (this) return Eth0.Netmask; }
        }
        public String NodeVersion
        {
            get { return FirmwareName + "-" + String.Join(".", FirmwareVersion); }
        }
        public Single FrameRate
        {
            get { lock (this) return FPS; }
        }
        #endregion

        #region Admin.
        public NORVAVANNetSDK.AdminInfo GetAdminInfo()
        {
            lock (this)
                return Copy(Info);
        }
        public NORVAVANNetSDK.AdminClip GetAdminClip()
        {
            lock (this)
                return new NORVAVANNetSDK.AdminClip { W = ClipW, H = ClipH };
        }
        public NORVAVANNetSDK.AdminIFacesEth0 GetAdminIFacesEth0()
        {
            lock (this)
                return Copy(Eth0);
        }
        public Int32 PutAdminIFacesEth0(NORVAVANNetSDK.AdminIFacesEth0__IPV6__MAC value)
        {
            lock (this)
            {
                System.Net.IPAddress address;
                if (!value.DHCP && (!System.Net.IPAddress.TryParse(value.IP, out address) || !System.Net.IPAddress.TryParse(value.Netmask, out address)))
                    return BAD_REQUEST;
                Eth0.DHCP = value.DHCP;
                if (value.IP != null)
                    Eth0.IP = value.IP;
                if (value.Netmask != null)
                    Eth0.Netmask = value.Netmask;
                Eth0.Gateway = value.Gateway ?? new String[0];
                Eth0.DNS = value.DNS ?? new String[0];
                return OK;
            }
        }
        public NORVAVANNetSDK.AdminJConfig_GET GetAdminJConfig()
        {
            lock (this)
                return new NORVAVANNetSDK.AdminJConfig_GET { MS = Array.ConvertAll(MS, Copy) };
        }
        public Int32 PutAdminJConfig(NORVAVANNetSDK.MS_Link_Port[] value)
        {
            lock (this)
            {
                MS = Array.ConvertAll(value, Copy);
                return OK;
            }
        }
        public Int32 Max(Limit limit)
        {
            lock (this)
                return Limits[limit];
        }
        public NORVAVANNetSDK.AdminRecipe GetAdminRecipe()
        {
            lock (this)
                return new NORVAVANNetSDK.AdminRecipe { Name = Recipe, Version = new Int32[] { 1, 0, 0, RecipeFile == null ? 0 : Files[RecipeFile].Length } };
        }
        public Boolean GetAdminSealed()
        {
            lock (this)
                return Sealed;
        }
        public Int32 PostAdminSeal(NORVAVANNetSDK.AdminSeal value)
        {
            lock (this)
            {
                if (String.IsNullOrEmpty(value.Seal_Date))
                    return BAD_REQUEST;
                Sealed = true;
                Info.Seal_Date = value.Seal_Date;
                return OK;
            }
        }
        public Int32 PostAdminUnseal()
        {
            lock (this)
            {
                Sealed = false;
                return OK;
            }
        }
        public Int32 PutAdminDevice_ID(NORVAVANNetSDK.AdminDevice_ID value)
        {
            lock (this)
            {
                if (value.Device_ID == null)
                    return BAD_REQUEST;
                Info.Device_ID = value.Device_ID;
                if (value.Create_Date != null)
                    Info.Create_Date = value.Create_Date;
                if (!String.IsNullOrEmpty(value.Recipe))
                    Recipe = value.Recipe;
                return OK;
            }
        }
        private void SetIdentity(String sn0, String sn1, String model, String version, String hardware, String hardwareVersion,
            String sensor, String sensorSN, String tag0, String tag1, String tag2, Int32 maxFPS, String modifyDate)
        {
            Info.Device_SN0 = sn0;
            if (sn1 != null)
                Info.Device_SN1 = sn1;
            Info.Device_Model = model;
            Info.Device_Version = version;
            Info.Hardware = hardware;
            Info.Hardware_Version = hardwareVersion;
            Info.Sensor = sensor;
            Info.Sensor_SN = sensorSN;
            Info.Device_Tag0 = tag0;
            Info.Device_Tag1 = tag1;
            Info.Device_Tag2 = tag2;
            Info.Modify_Date = modifyDate;
            Limits[Limit.FPS] = maxFPS;
            if (FPS > maxFPS)
                FPS = maxFPS;
        }
        public Int32 PutAdminHSI(NORVAVANNetSDK.AdminHSI_V31 value)
        {
            lock (this)
            {
                if (value.Max_FPS <= 0 || value.Recipe_File != null && !Files.ContainsKey(value.Recipe_File))
                    return BAD_REQUEST;
                SetIdentity(value.Device_SN0, value.Device_SN1, value.Device_Model, value.Device_Version, value.Hardware, value.Hardware_Version,
                    value.Sensor, value.Sensor_SN, value.Device_Tag0, value.Device_Tag1, value.Device_Tag2, value.Max_FPS, value.Modify_Date);
                Recipe = value.Recipe;
                RecipeFile = value.Recipe_File;
                return OK;
            }
        }
        public Int32 PutAdminHSI(NORVAVANNetSDK.AdminHSI__Motor value)
        {
            lock (this)
            {
                if (value.Max_FPS <= 0 || value.Sensor_Clip == null)
                    return BAD_REQUEST;
                SetIdentity(value.Device_SN0, value.Device_SN1, value.Device_Model, value.Device_Version, value.Hardware, value.Hardware_Version,
                    value.Sensor, value.Sensor_SN, value.Device_Tag0, value.Device_Tag1, value.Device_Tag2, value.Max_FPS, value.Modify_Date);
                Recipe = value.Recipe;
                ClipW = value.Sensor_Clip.W;
                ClipH = value.Sensor_Clip.H;
                Limits[Limit.Pri] = value.Max_Pri_Num;
                Limits[Limit.Sub] = value.Max_Sub_Num;
                Limits[Limit.Raw] = value.Max_Raw_Num;
                Limits[Limit.Policy] = value.Max_Policy_Num;
                Limits[Limit.Point] = value.Max_Point_Num;
                Limits[Limit.Region] = value.Max_Region_Num;
                if (value is NORVAVANNetSDK.AdminHSI)
                    Limits[Limit.Motor] = ((NORVAVANNetSDK.AdminHSI)value).Motor;
                return OK;
            }
        }
        public Int32 PutAdminHSI(NORVAVANNetSDK.AdminHSI_Max_Raw_Num value)
        {
            lock (this)
            {
                if (value.Max_Raw_Num < 0)
                    return BAD_REQUEST;
                Limits[Limit.Raw] = value.Max_Raw_Num;
                return OK;
            }
        }
        /// <summary>
        /// The zUSB form: no second series number and no recipe.
        /// </summary>
        public Int32 PutAdminHSI(String sn0, String model, String version, String hardware, String hardwareVersion,
            String sensor, String sensorSN, String tag0, String tag1, String tag2, Int32 maxFPS, String modifyDate)
        {
            lock (this)
            {
                if (maxFPS <= 0)
                    return BAD_REQUEST;
                SetIdentity(sn0, null, model, version, hardware, hardwareVersion, sensor, sensorSN, tag0, tag1, tag2, maxFPS, modifyDate);
                return OK;
            }
        }
        public Int32 PostAdminUpdate(Stream value)
        {
            lock (this)
            {
                if (ReadAll(value).Length == 0)
                    return BAD_REQUEST;
                Info.Update_Counter++;
                Boot();
                return OK;
            }
        }
        public Int32 WipeOut()
        {
            lock (this)
            {
                LUTPairs.Clear();
                LUTTables.Clear();
                return OK;
            }
        }
        public Int32 Rootify()
        {
            lock (this)
            {
                Rootified = true;
                return OK;
            }
        }
        private static Byte[] ReadAll(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
        public NORVAVANNetSDK.FileCache PostFile(Stream value)
        {
            lock (this)
            {
                String name = "/tmp/cache/file" + (Files.Count + 1);
                Files[name] = ReadAll(value);
                return new NORVAVANNetSDK.FileCache { Path = name };
            }
        }
        public NORVAVANNetSDK.WDStatus GetWDStatus()
        {
            lock (this)
                return new NORVAVANNetSDK.WDStatus { Boot_Count = BootCount, Uptime = (Int64)(DateTime.Now - BootTime).TotalSeconds };
        }
        public String GetWDWMRStr()
        {
            lock (this)
                return "boot=" + BootCount + ";root=" + (Rootified ? 1 : 0);
        }
        #endregion

        #region Focus, calibration, bad points.
        public Int32 Focus(String direction)
        {
            lock (this)
            {
                switch (direction)
                {
                    case "near":
                        FocusPosition--;
                        return OK;
                    case "far":
                        FocusPosition++;
                        return OK;
                    case "auto":
                        FocusPosition = 0;
                        return OK;
                }
                return BAD_REQUEST;
            }
        }
        public NORVAVANNetSDK.PeriPTZFocusOLDC GetPeriPTZFocusOLDC()
        {
            lock (this)
                return Copy(OLDC);
        }
        public Int32 PutPeriPTZFocusOLDC(NORVAVANNetSDK.PeriPTZFocusOLDC value)
        {
            lock (this)
            {
                OLDC = Copy(value);
                return OK;
            }
        }
        public Int32 PostSensorCali()
        {
            lock (this)
            {
                Calibrations++;
                return OK;
            }
        }
        public String GetSensorCaliMode()
        {
            lock (this)
                return CaliMode;
        }
        public Int32 PutSensorCaliMode(String value)
        {
            lock (this)
            {
                if (value != "auto" && value != "manual")
                    return BAD_REQUEST;
                CaliMode = value;
                return OK;
            }
        }
        public NORVAVANNetSDK.ISPBadPoints[] GetISPBadPoints()
        {
            lock (this)
                return Array.ConvertAll(ISPBadPoints, Copy);
        }
        public Int32 PutISPBadPoints(NORVAVANNetSDK.ISPBadPoints[] value)
        {
            lock (this)
            {
                foreach (NORVAVANNetSDK.ISPBadPoints p in value)
                {
                    if (p.X < 0 || p.X >= Width || p.Y < 0 || p.Y >= Height)
                        return BAD_REQUEST;
                }
                ISPBadPoints = Array.ConvertAll(value, Copy);
                return OK;
            }
        }
        private static Byte[] FromHex(String hex)
        {
            if (hex == null)
                return new Byte[0];
            if (hex.Length % 2 != 0)
                return null;
            Byte[] bytes = new Byte[hex.Length / 2];
            for (Int32 i = 0; i < bytes.Length; i++)
            {
                if (!Byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }
        public Int32 PostSensorCommand(NORVAVANNetSDK.SensorCommand__Timeout command, out NORVAVANNetSDK.SensorData value)
        {
            lock (this)
            {
                value = null;
                Byte[] cmd0 = FromHex(command.CMD0);
                Byte[] cmd1 = FromHex(command.CMD1);
                Byte[] data = FromHex(command.Data);
                if (cmd0 == null || cmd0.Length != 1 || cmd1 == null || cmd1.Length != 1 || data == null)
                    return BAD_REQUEST;
                Byte[] reply;
                Byte status = Core.Command(cmd0[0], cmd1[0], data, SelectedLens - 1, SelectedRange - 1, out reply);
                value = new NORVAVANNetSDK.SensorData { Status = status.ToString("x2"), Data = Hex(reply) };
                return OK;
            }
        }
        #endregion

        #region Sensor.
        public NORVAVANNetSDK.SensorDimension GetSensorDimension()
        {
            return new NORVAVANNetSDK.SensorDimension { W = Width, H = Height };
        }
        /// <summary>
        /// A 1-based list as the drivers read it: slot 0 unused, then one item per entry.
        /// </summary>
        private static T[] OneBased<S, T>(List<S> list, Converter<S, T> convert)
        {
            T[] value = new T[list.Count + 1];
            list.ConvertAll(convert).CopyTo(value, 1);
            return value;
        }
        public NORVAVANNetSDK.SensorLens[] GetSensorLens()
        {
            lock (this)
                return OneBased(Lenses, l => new NORVAVANNetSDK.SensorLens { Model = l });
        }
        public Int32 PutSensorLens(NORVAVANNetSDK.SensorLens[] value)
        {
            lock (this)
            {
                if (value.Length < 2)
                    return BAD_REQUEST;
                Lenses = new List<String>();
                for (Int32 i = 1; i < value.Length; i++)
                    Lenses.Add(value[i].Model);
                return OK;
            }
        }
        public NORVAVANNetSDK.SensorT_Range[] GetSensorT_Range()
        {
            lock (this)
                return OneBased(Ranges, r => new NORVAVANNetSDK.SensorT_Range { Low = r[0], High = r[1] });
        }
        public Int32 PutSensorT_Range(NORVAVANNetSDK.SensorT_Range[] value)
        {
            lock (this)
            {
                if (value.Length < 2)
                    return BAD_REQUEST;
                List<Single[]> ranges = new List<Single[]>();
                for (Int32 i = 1; i < value.Length; i++)
                {
                    if (!(value[i].Low < value[i].High))
                        return BAD_REQUEST;
                    ranges.Add(new Single[] { value[i].Low, value[i].High });
                }
                Ranges = ranges;
                LUTTables.Clear();
                return OK;
            }
        }
        public NORVAVANNetSDK.SensorLUT[] GetSensorLUTs()
        {
            lock (this)
                return OneBased(LUTPairs, p => new NORVAVANNetSDK.SensorLUT { Lens = p[0], T_Range = p[1] });
        }
        public Int32 PutSensorLUTs(NORVAVANNetSDK.SensorLUT[] value)
        {
            lock (this)
            {
                if (value.Length < 2)
                    return BAD_REQUEST;
                List<Int32[]> pairs = new List<Int32[]>();
                for (Int32 i = 1; i < value.Length; i++)
                {
                    if (value[i].Lens < 1 || value[i].Lens > Lenses.Count || value[i].T_Range < 1 || value[i].T_Range > Ranges.Count)
                        return BAD_REQUEST;
                    pairs.Add(new Int32[] { value[i].Lens, value[i].T_Range });
                }
                LUTPairs = pairs;
                LUTTables.Clear();
                return OK;
            }
        }
        public NORVAVANNetSDK.SensorJConfig GetSensorJConfig()
        {
            lock (this)
                return new NORVAVANNetSDK.SensorJConfig { Selected_Lens = SelectedLens, Selected_T_Range = SelectedRange };
        }
        /// <summary>
        /// Either part may be left out (null). Both must name an existing lens / range.
        /// </summary>
        public Int32 PutSensorJConfig(Int32? lens, Int32? range)
        {
            lock (this)
            {
                if (lens.HasValue && (lens.Value < 1 || lens.Value > Lenses.Count) ||
                    range.HasValue && (range.Value < 1 || range.Value > Ranges.Count))
                    return BAD_REQUEST;
                SelectedLens = lens ?? SelectedLens;
                SelectedRange = range ?? SelectedRange;
                return OK;
            }
        }
        private Int32 CurrentLUTIndex()
        {
            return LUTPairs.FindIndex(p => p[0] == SelectedLens && p[1] == SelectedRange) + 1;
        }
        /// <summary>
        /// The table at a 1-based LUT position: as written, or else the detector's factory table
        /// for that lens and range.
        /// </summary>
        private NORVAVANNetSDK.SensorLUTItem[] Table(Int32 index)
        {
            NORVAVANNetSDK.SensorLUTItem[] items;
            if (LUTTables.TryGetValue(index, out items))
                return items;
            Single[] range = Ranges[LUTPairs[index - 1][1] - 1];
            UInt16[] counts;
            Single[] celsius;
            SimulatedScene.MakeTable(range[0], range[1], LUTPairs[index - 1][0] - 1, out counts, out celsius);
            items = new NORVAVANNetSDK.SensorLUTItem[counts.Length];
            for (Int32 i = 0; i < counts.Length; i++)
                items[i] = new NORVAVANNetSDK.SensorLUTItem { R = counts[i], T = celsius[i] };
            return items;
        }
        public Int32 GetSensorCurrentLUTIndex(out Int32 value)
        {
            lock (this)
            {
                value = CurrentLUTIndex();
                return value == 0 ? NOT_FOUND : OK;
            }
        }
        public Int32 GetSensorLUTTable(Int32 index, out NORVAVANNetSDK.SensorLUTItem[] value)
        {
            lock (this)
            {
                value = null;
                if (index < 1 || index > LUTPairs.Count)
                    return NOT_FOUND;
                value = Array.ConvertAll(Table(index), Copy);
                return OK;
            }
        }
        public Int32 PutSensorLUTTable(Int32 index, NORVAVANNetSDK.SensorLUTItem[] value)
        {
            lock (this)
            {
                if (index < 1 || index > LUTPairs.Count)
                    return NOT_FOUND;
                LUTTables[index] = Array.ConvertAll(value, Copy);
                return OK;
            }
        }
        public NORVAVANNetSDK.SensorMirror GetSensorMirror()
        {
            lock (this)
                return new NORVAVANNetSDK.SensorMirror { H = MirrorH, V = MirrorV };
        }
        public Int32 PutSensorMirror(NORVAVANNetSDK.SensorMirror value)
        {
            lock (this)
            {
                MirrorH = value.H;
                MirrorV = value.V;
                return OK;
            }
        }
        #endregion

        #region Stream.
        public Int32 PacketSize
        {
            get { return 2 * Width * Height; }
        }
        public NORVAVANNetSDK.StreamVideoRaw GetStreamVideoRaw()
        {
            lock (this)
                return new NORVAVANNetSDK.StreamVideoRaw { FPS = FPS, Max_Packet_Size = PacketSize, Max_Connection_Num = Limits[Limit.Raw] };
        }
        public Int32 PutStreamVideoRaw(NORVAVANNetSDK.StreamVideoRaw_FPS value)
        {
            lock (this)
            {
                if (!(value.FPS > 0) || value.FPS > Limits[Limit.FPS])
                    return BAD_REQUEST;
                FPS = value.FPS;
                return OK;
            }
        }
        /// <summary>
        /// One frame as the detector sees the scene now, through the LUT of the selected lens and
        /// range (or, if the selection has none, the factory table of the selected range): W * H
        /// 16-bit counts, low byte first, row after row.
        /// </summary>
        public Byte[] RenderFrame()
        {
            UInt16[] counts;
            Single[] celsius;
            Boolean mirrorH;
            Boolean mirrorV;
            lock (this)
            {
                Int32 index = CurrentLUTIndex();
                if (index > 0)
                {
                    NORVAVANNetSDK.SensorLUTItem[] items = Table(index);
                    counts = Array.ConvertAll(items, item => item.R);
                    celsius = Array.ConvertAll(items, item => item.T);
                }
                else
                {
                    Single[] range = Ranges[Math.Min(SelectedRange, Ranges.Count) - 1];
                    SimulatedScene.MakeTable(range[0], range[1], SelectedLens - 1, out counts, out celsius);
                }
                mirrorH = MirrorH;
                mirrorV = MirrorV;
            }
            UInt16[] frame = new UInt16[Width * Height];
            SimulatedScene.Render(frame, Width, Height, mirrorH, mirrorV, SimulatedScene.Now, counts, celsius);
            Byte[] bytes = new Byte[PacketSize];
            Buffer.BlockCopy(frame, 0, bytes, 0, bytes.Length);
            return bytes;
        }
        #endregion
    }
}
