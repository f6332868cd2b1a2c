/*
 * Controls one networked infrared camera per instance through the NORVAVANNetSDK request API and a
 * StreamSDK raw video stream, and watches the local IPv4 interfaces for cameras going online or
 * offline. LoginCamera reads device info and, when raw streaming is enabled, also reads the lens
 * and temperature range tables, the current selection and the factory LUT. It then starts a stream
 * whose callback, DoGrabber, stores each frame; GetFrame hands that frame out after waiting on
 * FrameEvent. A static detector task runs one background thread that keeps one native detector per
 * local IPv4 address; its online and offline callbacks look cameras up in the static
 * BootIDIRCameraMap, which LoginCamera fills and LogoutCamera empties, and post window message
 * 1124. Most instance operations take CameraLock, many settings are short hex sensor commands
 * whose reply counts only when its first status byte is 0, and the cached firmware version chooses
 * between request variants.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Mivatia.AnalyzIRFileSDK;
using NORVAVAN.FACamera;

using NORVAVAN.NetSDK;

namespace NORVAVAN.IRCamera
{
    /// <summary>
    /// Each instance holds one camera's host:port, credentials, cached settings and native stream
    /// handle. The detector task and BootIDIRCameraMap are static, so every instance shares them.
    /// </summary>
    public class NORVAVANNet2RIRCamera : OWBRIRCamera
    {
        /// <summary>
        /// Pairs one local IPv4 address with the native detector handle opened on it. Tag is the
        /// mark the scan thread uses to decide whether the address still exists.
        /// </summary>
        private class NORVAVANDetector
        {
            /// <summary>
            /// The address bytes are packed with BitConverter, so the number depends on host byte
            /// order. It stays consistent within one run, which is all the equality test in the
            /// scan needs.
            /// </summary>
            public UInt32 IP;
            public IntPtr H;
            /// <summary>
            /// Null means the address was not seen in the current scan pass. The task's shared tag
            /// object means it was seen.
            /// </summary>
            public Object Tag;
            public NORVAVANDetector(UInt32 ip, IntPtr h, Object tag)
            {
                IP = ip;
                H = h;
                Tag = tag;
            }
        }
        /// <summary>
        /// Owns the background thread that keeps one native detector per local IPv4 address. It
        /// forwards the detectors' online and offline events to cameras registered in
        /// BootIDIRCameraMap.
        /// </summary>
        private class NORVAVANDetectorTask
        {
            /// <summary>
            /// Shared marker object. Any detector whose Tag holds this reference after a pass was
            /// seen on that pass; only the identity of the object matters, not its content.
            /// </summary>
            private Object tag = new Object();

            #region Properties.
            /// <summary>
            /// Set to true to ask the scan loop to end. The loop reads it at the top of each pass
            /// and again after the sweep.
            /// </summary>
            private Boolean _Done;
            private Boolean Done
            {
                get { return _Done; }
                set { _Done = value; }
            }
            private Thread _DetectorThread;
            private Thread DetectorThread
            {
                get { return _DetectorThread; }
                set { _DetectorThread = value; }
            }
            /// <summary>
            /// Only the scan thread, Start and Stop touch this list, and Start and Stop touch it
            /// only after they have joined the thread.
            /// </summary>
            private List<NORVAVANDetector> _HDetectors;
            private List<NORVAVANDetector> HDetectors
            {
                get { return _HDetectors; }
                set { _HDetectors = value; }
            }
            /// <summary>
            /// The delegates are held in fields so they stay reachable by the garbage collector for
            /// as long as native detectors may call them.
            /// </summary>
            private DetectSDK.detectsdk_cb_device_online _OnlineCallback;
            private DetectSDK.detectsdk_cb_device_online OnlineCallback
            {
                get { return _OnlineCallback; }
                set { _OnlineCallback = value; }
            }
            private DetectSDK.detectsdk_cb_device_offline _OfflineCallback;
            private DetectSDK.detectsdk_cb_device_offline OfflineCallback
            {
                get { return _OfflineCallback; }
                set { _OfflineCallback = value; }
            }
            #endregion

            #region Constructors and Destructor.
            public NORVAVANDetectorTask()
            {
                Done = false;
                DetectorThread = null;
                HDetectors = new List<NORVAVANDetector>();
                // Both callbacks are built once here and reused for every detector, so all
                // detectors report to the same two handlers.
                OnlineCallback = new DetectSDK.detectsdk_cb_device_online(DoOnline);
                OfflineCallback = new DetectSDK.detectsdk_cb_device_offline(DoOffline);
            }
            #endregion

            #region Methods.
            /// <summary>
            /// Restarting stops any running scan thread and joins it before destroying its
            /// detectors and clearing the list, so two threads never share HDetectors.
            /// </summary>
            public Boolean Start()
            {
                if (DetectorThread != null)
                {
                    Done = true;
                    DetectorThread.Interrupt();
                    DetectorThread.Join();
                    DetectorThread = null;
                }
                // Native handles left from the previous run are stopped and then destroyed. The
                // list is then cleared, so the new thread starts with no detectors and creates
                // fresh ones on its first pass.
                for (Int32 i = 0; i < HDetectors.Count; i++)
                {
                    DetectSDK.detectsdk_stop_detector(HDetectors[i].H);
                    DetectSDK.detectsdk_destroy_detector(HDetectors[i].H);
                }
                HDetectors.Clear();

                // Done is reset only after the old thread has been joined, so the old loop cannot
                // see false again and keep running beside the new one.
                Done = false;
                DetectorThread = new Thread(DetectorCallback);
                DetectorThread.Name = "DetectorCallback";
                // Returns true as soon as the thread is launched. Detector creation failures
                // inside the thread are not reported to the caller.
                DetectorThread.Start();

                return true;
            }
            public Boolean Stop()
            {
                // Interrupt wakes the thread if it is inside Thread.Sleep. The loop's empty catch
                // absorbs the resulting ThreadInterruptedException, and the loop then sees Done
                // and exits.
                if (DetectorThread != null)
                {
                    Done = true;
                    DetectorThread.Interrupt();
                    DetectorThread.Join();
                    DetectorThread = null;
                }
                // The scan thread has ended, so the native detectors still in the list are
                // stopped and destroyed here before the list is cleared.
                for (Int32 i = 0; i < HDetectors.Count; i++)
                {
                    DetectSDK.detectsdk_stop_detector(HDetectors[i].H);
                    DetectSDK.detectsdk_destroy_detector(HDetectors[i].H);
                }
                HDetectors.Clear();

                return true;
            }
            /// <summary>
            /// Each pass is a mark and sweep: clear every mark, then mark or create a detector for
            /// each current IPv4 address, then destroy the detectors whose address has disappeared.
            /// After that it sleeps DETECT_TIMEOUT_MS and repeats until Done.
            /// </summary>
            private void DetectorCallback()
            {
                while (!Done)
                {
                    // Mark reset. Any detector not re-marked further down in this pass is treated
                    // as gone.
                    for (Int32 i = 0; i < HDetectors.Count; i++)
                        HDetectors[i].Tag = null;

                    // The local addresses are read again on every pass, so adapters added or
                    // removed while the program runs are picked up within one pass.
                    IPAddress[] ipAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                    for (Int32 i = 0; i < ipAddresses.Length; i++)
                    {
                        // Only IPv4 addresses get detectors; IPv6 and other families are skipped.
                        if (ipAddresses[i].AddressFamily == AddressFamily.InterNetwork)
                        {
                            IntPtr h = IntPtr.Zero;

                            // For example, address bytes {1, 2, 3, 4} read as 0x04030201 on a
                            // little-endian host.
                            UInt32 ip = BitConverter.ToUInt32(ipAddresses[i].GetAddressBytes(), 0);
                            Boolean found = false;
                            for (Int32 j = 0; j < HDetectors.Count; j++)
                            {
                                // Each IPv4 address packs to a distinct UInt32, so comparing the
                                // packed values is enough to find an existing detector.
                                if (HDetectors[j].IP == ip)
                                {
                                    HDetectors[j].Tag = tag;
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                // Create, start and attaching the offline listener must all
                                // succeed before the detector is kept. The start call registers
                                // OnlineCallback and the listener call registers OfflineCallback,
                                // both with no user data.
                                if (DetectSDK.detectsdk_create_detector(ipAddresses[i].ToString(), DETECT_TIMEOUT_MS, out h) == DetectSDK.DETECTSDK_OK)
                                {
                                    if (DetectSDK.detectsdk_start_detector(h, DETECT_INTERVAL_MS, OnlineCallback, IntPtr.Zero) == DetectSDK.DETECTSDK_OK &&
                                        DetectSDK.detectsdk_set_device_offline_listener(h, OfflineCallback, IntPtr.Zero) == DetectSDK.DETECTSDK_OK)
                                    {
                                        // New entries are added with the mark already set, so the
                                        // sweep below keeps them on this same pass.
                                        HDetectors.Add(new NORVAVANDetector(ip, h, tag));
                                    }
                                    else
                                    {
                                        // If start or the listener fails, the created handle is
                                        // stopped and destroyed and nothing is added, so the same
                                        // address is tried again on the next pass.
                                        DetectSDK.detectsdk_stop_detector(h);
                                        DetectSDK.detectsdk_destroy_detector(h);
                                    }
                                }
                                else
                                {
                                    DetectSDK.detectsdk_destroy_detector(h);
                                }
                            }
                        }
                    }

                    // The loop walks backwards so that RemoveAt(i) does not shift entries that
                    // have yet to be visited.
                    for (Int32 i = HDetectors.Count - 1; i >= 0; i--)
                    {
                        if (HDetectors[i].Tag == null)
                        {
                            IntPtr h = HDetectors[i].H;
                            DetectSDK.detectsdk_stop_detector(h);
                            // Detectors for vanished addresses are stopped, refreshed and
                            // destroyed in that order. The Start and Stop teardown skips the
                            // refresh call.
                            DetectSDK.detectsdk_refresh(h);
                            DetectSDK.detectsdk_destroy_detector(h);

                            // The entry is removed only after its native handle has been released,
                            // so the list never keeps a handle that was already destroyed.
                            HDetectors.RemoveAt(i);
                        }
                    }

                    // This check lets Stop end the thread without waiting out the sleep when Done
                    // was set during the pass.
                    if (Done)
                        break;

                    // The sleep uses the same 10000 ms value that is passed as the create timeout.
                    // An Interrupt from Start or Stop cuts it short.
                    try { Thread.Sleep(DETECT_TIMEOUT_MS); }
                    catch { }
                }
            }
            /// <summary>
            /// Native callback for a device coming online. The node's boot id bytes are encoded as
            /// Base64 and looked up in BootIDIRCameraMap, which LoginCamera keys with the text
            /// GetAdminBootID returned, so a camera matches only when those two texts are equal.
            /// </summary>
            private void DoOnline(ref DetectSDK.detectsdk_st_node_info node, IntPtr user_data)
            {
                lock (BootIDIRCameraMap)
                {
                    // Base64 turns the raw boot id bytes into the string key of the map.
                    String boot_id = Convert.ToBase64String(node.node_boot_id);
                    // A message is posted only on a change from offline to online, so repeated
                    // online reports for a camera already marked connected are ignored.
                    if (BootIDIRCameraMap.ContainsKey(boot_id) && !BootIDIRCameraMap[boot_id].IsConnected)
                    {
                        BootIDIRCameraMap[boot_id].IsConnected = true;
                        // Posts message 1124 with the camera's ExternalID as wParam and 1 as
                        // lParam, the same pair LoginCamera posts after a successful login.
                        NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)BootIDIRCameraMap[boot_id].ExternalID, 1);
                    }
                }
            }
            /// <summary>
            /// Mirror of DoOnline. It posts lParam 2 only on a change from online to offline, the
            /// same value LogoutCamera posts.
            /// </summary>
            private void DoOffline(ref DetectSDK.detectsdk_st_node_info node, IntPtr user_data)
            {
                lock (BootIDIRCameraMap)
                {
                    String boot_id = Convert.ToBase64String(node.node_boot_id);
                    if (BootIDIRCameraMap.ContainsKey(boot_id) && BootIDIRCameraMap[boot_id].IsConnected)
                    {
                        BootIDIRCameraMap[boot_id].IsConnected = false;
                        NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)BootIDIRCameraMap[boot_id].ExternalID, 2);
                    }
                }
            }
            #endregion
        }

        #region Fields.
        private String _Server;
        private String _UserName;
        private String _Password;
        private String _BootID;
        /// <summary>
        /// The firmware version read at login, as an array of parts, compared against version
        /// constants to pick request variants. It is all zeros until a login succeeds, so every
        /// version gate takes its older branch before then.
        /// </summary>
        private Int32[] _FirmwareVersionNumber;
        /// <summary>
        /// Held in a field so the delegate given to the stream library stays reachable for as long
        /// as the stream runs.
        /// </summary>
        private StreamSDK.streamsdk_cb_grabber _GrabberCallback;
        private IntPtr _HStream;
        /// <summary>
        /// DoGrabber sets this after storing each frame and GetFrame waits on it. Because it is
        /// auto-reset, each signal releases one wait.
        /// </summary>
        private AutoResetEvent _FrameEvent;
        /// <summary>
        /// One scan task for the whole process, created when the class is first used. Init starts
        /// it and Cleanup stops it.
        /// </summary>
        private static NORVAVANDetectorTask DetectorTask = new NORVAVANDetectorTask();
        #endregion

        #region Properties.
        /// <summary>
        /// Every temperature range the camera defines, in Kelvin and in the camera's order. Each
        /// element's Tag holds its own 0-based position in this array.
        /// </summary>
        private NORVAVANTemperatureRange[] _FullTemperatureRanges;
        private NORVAVANTemperatureRange[] FullTemperatureRanges
        {
            get { return _FullTemperatureRanges; }
            set { _FullTemperatureRanges = value; }
        }
        /// <summary>
        /// The 0-based index into FullTemperatureRanges of the range currently selected on the
        /// camera. The camera itself is sent this value plus one.
        /// </summary>
        private Int32 _FullTemperatureRangeIndex;
        private Int32 FullTemperatureRangeIndex
        {
            get { return _FullTemperatureRangeIndex; }
            set { _FullTemperatureRangeIndex = value; }
        }
        /// <summary>
        /// Maps each lens index to the full range indices that have a LUT for that lens, built from
        /// the camera's LUT list. For example, entries (lens 1, range 1), (lens 1, range 2) and
        /// (lens 2, range 3) give {0: [0, 1], 1: [2]}.
        /// </summary>
        private Dictionary<Int32, List<Int32>> _LensTemperatureRangesMap;
        private Dictionary<Int32, List<Int32>> LensTemperatureRangesMap
        {
            get { return _LensTemperatureRangesMap; }
            set { _LensTemperatureRangesMap = value; }
        }
        private Boolean _AutoCalibrate;
        private Boolean AutoCalibrateInner
        {
            get { return _AutoCalibrate; }
            set { _AutoCalibrate = value; }
        }
        /// <summary>
        /// The cached flag changes only when the camera accepts the new mode. A failed request
        /// leaves the getter's value unchanged and reports nothing to the caller.
        /// </summary>
        public override Boolean AutoCalibrate
        {
            get { return AutoCalibrateInner; }
            set
            {
                // CameraLock serializes this request with every other camera call that takes the
                // same lock.
                lock (CameraLock)
                {
                    if (AutoCalibrateInner != value)
                    {
                        // true is sent as "auto" and false as "manual", the same strings
                        // LoginCamera compares against when it reads the mode.
                        if (NORVAVANNetSDK.PutSensorCaliMode(Server, UserName, Password, value ? "auto" : "manual") == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            AutoCalibrateInner = value;
                    }
                }
            }
        }
        private Single _FrameRate;
        private Single FrameRateInner
        {
            get { return _FrameRate; }
            set { _FrameRate = value; }
        }
        /// <summary>
        /// After a successful write, the rate is read back from the camera and that reading is
        /// cached, not value itself. If the read-back fails, the old cached rate stays even though
        /// the write went through.
        /// </summary>
        public override Single FrameRate
        {
            get { return FrameRateInner; }
            set
            {
                lock (CameraLock)
                {
                    if (!NORVAVANMath.Equals(FrameRateInner, value))
                    {
                        NORVAVANNetSDK.StreamVideoRaw_FPS pPara = new NORVAVANNetSDK.StreamVideoRaw_FPS();
                        pPara.FPS = value;

                        if (NORVAVANNetSDK.PutStreamVideoRaw(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        {
                            NORVAVANNetSDK.StreamVideoRaw pValue = new NORVAVANNetSDK.StreamVideoRaw();
                            if (NORVAVANNetSDK.GetStreamVideoRaw(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                                FrameRateInner = pValue.FPS;
                        }
                    }
                }
            }
        }
        private Int32 _TemperatureRangeIndex;
        private Int32 TemperatureRangeIndexInner
        {
            get { return _TemperatureRangeIndex; }
            set { _TemperatureRangeIndex = value; }
        }
        public override Int32 TemperatureRangeIndex
        {
            get { return TemperatureRangeIndexInner; }
            set
            {
                lock (CameraLock)
                {
                    // No request is sent when the index is unchanged.
                    if (TemperatureRangeIndexInner != value)
                    {
                        NORVAVANNetSDK.SensorJConfig_Selected_T_Range pPara = new NORVAVANNetSDK.SensorJConfig_Selected_T_Range();
                        // value is a position in the current lens's list; the camera takes the
                        // range's 1-based index in the full list (its Tag). The LUT is refreshed
                        // only after the camera accepts the change.
                        pPara.Selected_T_Range = (Int32)TemperatureRanges[value].Tag + 1;

                        if (NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        {
                            // Example: for a lens list of [2, 4], value 1 selects
                            // TemperatureRanges[1], whose Tag is 4. The camera is sent 5 and
                            // FullTemperatureRangeIndex becomes 4.
                            FullTemperatureRangeIndex = (Int32)TemperatureRanges[value].Tag;
                            TemperatureRangeIndexInner = value;
                            UpdateFactoryLUT();
                        }
                    }
                }
            }
        }
        private Int32 _LensIndex;
        private Int32 LensIndexInner
        {
            get { return _LensIndex; }
            set { _LensIndex = value; }
        }
        /// <summary>
        /// Switching lens keeps the current range if the new lens has a LUT for it. Otherwise the
        /// new lens's first listed range is selected in the same request. value must be a key of
        /// LensTemperatureRangesMap, or the indexer throws KeyNotFoundException.
        /// </summary>
        public override Int32 LensIndex
        {
            get { return LensIndexInner; }
            set
            {
                lock (CameraLock)
                {
                    if (LensIndexInner != value)
                    {
                        Boolean found = false;
                        List<Int32> temperatureRangeIndices = LensTemperatureRangesMap[value];
                        // Scans the new lens's range list for the range selected now. Setting
                        // found does not end the loop, but the result is the same either way.
                        for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
                        {
                            if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                            {
                                found = true;
                            }
                        }

                        if (found)
                        {
                            NORVAVANNetSDK.SensorJConfig_Selected_Lens pPara = new NORVAVANNetSDK.SensorJConfig_Selected_Lens();
                            // Only the lens is sent, 1-based, so lens index 0 goes out as 1.
                            pPara.Selected_Lens = value + 1;

                            if (NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            {
                                LensIndexInner = value;

                                // The per-lens range list is rebuilt for the new lens first, and
                                // then the LUT is fetched again from the camera for the new
                                // selection.
                                UpdateTemperatureRanges();
                                UpdateFactoryLUT();
                            }
                        }
                        else
                        {
                            // Lens and range go out together in one SensorJConfig, so the pair the
                            // camera receives always has an entry in the map. Example: with map
                            // {0: [0, 1], 1: [2]} and current range 1, value 1 finds 1 missing
                            // from [2], so it sends lens 2 and range 3, and
                            // FullTemperatureRangeIndex becomes 2.
                            NORVAVANNetSDK.SensorJConfig pPara = new NORVAVANNetSDK.SensorJConfig();
                            pPara.Selected_Lens = value + 1;
                            pPara.Selected_T_Range = temperatureRangeIndices[0] + 1;

                            if (NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            {
                                LensIndexInner = value;
                                FullTemperatureRangeIndex = temperatureRangeIndices[0];

                                UpdateTemperatureRanges();
                                UpdateFactoryLUT();
                            }
                        }
                    }
                }
            }
        }
        private Boolean _HorizMirror;
        private Boolean HorizMirrorInner
        {
            get { return _HorizMirror; }
            set { _HorizMirror = value; }
        }
        /// <summary>
        /// Both axes are sent on every change, the new horizontal value together with the cached
        /// vertical one, so changing one axis does not reset the other.
        /// </summary>
        public override Boolean HorizMirror
        {
            get { return HorizMirrorInner; }
            set
            {
                lock (CameraLock)
                {
                    lock (CameraLock)
                    {
                        if (HorizMirrorInner != value)
                        {
                            NORVAVANNetSDK.SensorMirror pPara = new NORVAVANNetSDK.SensorMirror();
                            pPara.H = value;
                            pPara.V = VertMirrorInner;

                            if (NORVAVANNetSDK.PutSensorMirror(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                                HorizMirrorInner = value;
                        }
                    }
                }
            }
        }
        private Boolean _VertMirror;
        private Boolean VertMirrorInner
        {
            get { return _VertMirror; }
            set { _VertMirror = value; }
        }
        /// <summary>
        /// Same as HorizMirror with the axes swapped: the cached horizontal value goes out with the
        /// new vertical one.
        /// </summary>
        public override Boolean VertMirror
        {
            get { return VertMirrorInner; }
            set
            {
                lock (CameraLock)
                {
                    if (VertMirrorInner != value)
                    {
                        NORVAVANNetSDK.SensorMirror pPara = new NORVAVANNetSDK.SensorMirror();
                        pPara.H = HorizMirrorInner;
                        pPara.V = value;

                        if (NORVAVANNetSDK.PutSensorMirror(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            VertMirrorInner = value;
                    }
                }
            }
        }
        /// <summary>
        /// Cached raw reply of the lens tag read done by GetLensTag. Null means it has not been
        /// read yet; SetCameraInfo sets it back to null after writing new tags.
        /// </summary>
        private Byte[] _LensBuffer;
        private Byte[] LensBuffer
        {
            get { return _LensBuffer; }
            set { _LensBuffer = value; }
        }
        /// <summary>
        /// The host:port text built by LoginCamera. It is passed together with UserName and
        /// Password to every NetSDK request this instance makes.
        /// </summary>
        public String Server
        {
            get { return _Server; }
            private set { _Server = value; }
        }
        public String UserName
        {
            get { return _UserName; }
            private set { _UserName = value; }
        }
        public String Password
        {
            get { return _Password; }
            private set { _Password = value; }
        }
        private String BootID
        {
            get { return _BootID; }
            set { _BootID = value; }
        }
        private Int32[] FirmwareVersionNumber
        {
            get { return _FirmwareVersionNumber; }
            set { _FirmwareVersionNumber = value; }
        }
        private StreamSDK.streamsdk_cb_grabber GrabberCallback
        {
            get { return _GrabberCallback; }
            set { _GrabberCallback = value; }
        }
        private IntPtr HStream
        {
            get { return _HStream; }
            set { _HStream = value; }
        }
        private AutoResetEvent FrameEvent
        {
            get { return _FrameEvent; }
            set { _FrameEvent = value; }
        }

        public override IRCameraType CameraType { get { return IRCameraType.NORVAVANNet2RIRCamera; } }
        public override IRSubCameraType SubCameraType { get { return IRSubCameraType.NORVAVANNet2RIRCamera; } }
        #endregion

        #region Constructors and Destructor.
        /// <summary>
        /// The callbacks and the frame event are created once per instance. Connection state comes
        /// from InitProperties, which LoginCamera and LogoutCamera call.
        /// </summary>
        public NORVAVANNet2RIRCamera(Int32 deviceID)
            : base(deviceID)
        {
            Server = String.Empty;
            UserName = String.Empty;
            Password = String.Empty;
            GrabberCallback = new StreamSDK.streamsdk_cb_grabber(DoGrabber);
            HStream = IntPtr.Zero;
            // Starts signalled, so the first GetFrame wait returns at once and then checks
            // whatever Values currently holds.
            FrameEvent = new AutoResetEvent(true);
        }
        #endregion

        #region Methods.
        /// <summary>
        /// Compares the cached firmware version with version through the two-array CompareVersion
        /// overload. A result of 0 or more is what the version gates below read as "this version or
        /// later".
        /// </summary>
        public Int32 CompareVersion(Int32[] version)
        {
            return CompareVersion(FirmwareVersionNumber, version);
        }
        /// <summary>
        /// Resets to a one-lens, one-range state using the default range, auto calibration and 1
        /// fps, with both mirrors off. It clears the boot id and the cached lens tags and sets the
        /// firmware version to 0.0.0.0.
        /// </summary>
        protected override void InitProperties()
        {
            base.InitProperties();

            FullTemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
            LensTemperatureRangesMap = new Dictionary<Int32, List<Int32>>();
            LensTemperatureRangesMap[0] = new List<Int32>();
            LensTemperatureRangesMap[0].Add(0);

            FullTemperatureRangeIndex = 0;
            AutoCalibrateInner = true;
            FrameRateInner = 1.0f;
            TemperatureRangeIndexInner = 0;
            LensIndexInner = 0;
            HorizMirrorInner = false;
            VertMirrorInner = false;

            BootID = String.Empty;
            FirmwareVersionNumber = new Int32[] { 0, 0, 0, 0 };
            LensBuffer = null;
        }
        /// <summary>
        /// Builds a Kelvin value for every raw pixel value from the camera's current LUT table,
        /// interpolating linearly between consecutive table points and carrying the end values out
        /// to both ends of the array. On a failed request, ErrorCode is set and LUT keeps its
        /// previous content.
        /// </summary>
        public override void UpdateFactoryLUT()
        {
            lock (CameraLock)
            {
                Int32 precision = 0;
                // The number returned into precision is passed as the table index to
                // GetSensorLUTTable below.
                Int32 ret = NORVAVANNetSDK.GetSensorCurrentLUTIndex(Server, UserName, Password, out precision);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    ErrorCode = ret;
                    return;
                }

                NORVAVANNetSDK.SensorLUTItem[] pValue = null;
                ret = NORVAVANNetSDK.GetSensorLUTTable(Server, UserName, Password, precision, out pValue);
                // Interpolation needs at least two points; a shorter or missing table leaves LUT
                // as it was.
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValue == null || pValue.Length < 2)
                {
                    ErrorCode = ret;
                    return;
                }

                // A new array is allocated on each call, so a reference held to the old LUT keeps
                // its old values.
                LUT = new Single[LUT_SIZE];
                UInt16 pixelMin = pValue[0].R;
                UInt16 pixelMax = pValue[0].R;
                // The loop stops at the first pair whose raw values do not increase, so only the
                // leading strictly increasing run of the table is used. pixelMax ends at the last
                // raw value reached.
                for (Int32 i = 0; i < pValue.Length - 1 && pValue[i].R < pValue[i + 1].R; i++)
                {
                    UInt16 p1 = pValue[i].R;
                    UInt16 p2 = pValue[i + 1].R;
                    pixelMax = p2;

                    // Table temperatures are in Celsius; adding 273.15 converts them to Kelvin.
                    Single t1 = pValue[i].T + 273.15f;
                    Single t2 = pValue[i + 1].T + 273.15f;
                    // Worked example: points (R 100, T 20) and (R 200, T 30) give t1 = 293.15 and
                    // t2 = 303.15, so LUT[150] = 293.15 + 10 * 50 / 100 = 298.15. The endpoint the
                    // two neighbouring segments share gets the same value from each of them.
                    for (Int32 j = p1; j <= p2; j++)
                        LUT[j] = t1 + (t2 - t1) * (j - p1) / (p2 - p1);
                }
                // Raw values below the first table point take that point's temperature. In the
                // example above, LUT[0] to LUT[99] become LUT[100] = 293.15.
                for (Int32 i = 0; i < pixelMin; i++)
                    LUT[i] = LUT[pixelMin];
                // Raw values above the last point used take that point's temperature, up to the
                // end of the array.
                for (Int32 i = pixelMax + 1; i < LUT_SIZE; i++)
                    LUT[i] = LUT[pixelMax];
            }
        }
        /// <summary>
        /// Rebuilds TemperatureRanges as the part of FullTemperatureRanges listed for the current
        /// lens, and points TemperatureRangeIndexInner at the selected range's position in that
        /// list. If the selected range is not in the list, the position is left unchanged.
        /// </summary>
        private void UpdateTemperatureRanges()
        {
            List<Int32> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
            TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
            for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
            {
                TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];

                if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                    TemperatureRangeIndexInner = i;
            }
        }
        /// <summary>
        /// Does nothing; focus moves go out only through DoNearFocus, DoFarFocus and DoAutoFocus.
        /// </summary>
        public override void DoStopFocus()
        {
        }
        public override void DoNearFocus()
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                {
                    NORVAVANNetSDK.PostPeriPTZFocus2(Server, UserName, Password, "near");
                    return;
                }

                NORVAVANNetSDK.PostPeriPTZFocus(Server, UserName, Password, "near");
            }
        }
        public override void DoFarFocus()
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                {
                    NORVAVANNetSDK.PostPeriPTZFocus2(Server, UserName, Password, "far");
                    return;
                }

                NORVAVANNetSDK.PostPeriPTZFocus(Server, UserName, Password, "far");
            }
        }
        public override void DoAutoFocus()
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                {
                    NORVAVANNetSDK.PostISPPTZAF(Server, UserName, Password);
                    return;
                }

                NORVAVANNetSDK.PostPeriPTZAF(Server, UserName, Password);
            }
        }
        /// <summary>
        /// Triggers a calibration on the camera; the result is not checked.
        /// </summary>
        public override void DoCalibrate()
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.PostSensorCali(Server, UserName, Password);
            }
        }
        /// <summary>
        /// Stream callback, run on whatever thread the stream library calls it from. It turns each
        /// raw frame of 16-bit values into a [column, row] array, stores it with its time in Values
        /// and Time, and signals FrameEvent so GetFrame can return it.
        /// </summary>
        private unsafe void DoGrabber(int error, ref StreamSDK.streamsdk_st_buffer buffer, IntPtr user_data)
        {
            // While frozen, incoming frames are dropped and the last stored frame stays in place.
            if (IsFreezed) return;

            // A stream error clears Values, so GetFrame returns false until a good frame arrives.
            if (error != StreamSDK.RTSPCLIENT_SOK)
            {
                Values = null;
                return;
            }

            // Width and Height are read once, so the size check and the copy use the same values.
            Int32 w = Width;
            Int32 h = Height;
            // Only frames of exactly two bytes per pixel at the current size are taken; for
            // example, 640 x 512 needs 655360 bytes. Any other size is skipped without signalling.
            if ((Int64)buffer.buf_size != 2 * w * h)
                return;

            try
            {
                // The array is indexed [x, y] while the buffer is row-major, so pixel number k = j
                // * w + i lands in values[i, j].
                UInt16[,] values = new UInt16[w, h];
                // The time is taken before the copy, so it marks when the frame was handled rather
                // than when the copy ended.
                DateTime time = DateTime.Now;

                UInt16* p = (UInt16*)(IntPtr)buffer.buf_ptr;
                Int32 k = 0;
                for (Int32 j = 0; j < h; j++)
                {
                    for (Int32 i = 0; i < w; i++)
                        values[i, j] = p[k++];
                }

                // Values is replaced before FrameEvent is set, so a waiter released by the signal
                // sees the new frame.
                Values = values;
                Time = time;
                FrameEvent.Set();
            }
            catch { }
        }
        /// <summary>
        /// Waits for the next frame signal and returns the stored frame if it matches the current
        /// Width and Height. It returns false on timeout, after a stream error, or when the sizes
        /// differ.
        /// </summary>
        public override Boolean GetFrame(out UInt16[,] values, out DateTime time)
        {
            lock (CameraLock)
            {
                // The outputs are set first so they are defined on every return path; time is the
                // call time when no frame is returned.
                values = null;
                time = DateTime.Now;

                // The timeout is 2.5 frame periods: 2500 ms at 1 fps and 100 ms at 25 fps.
                if (!FrameEvent.WaitOne((Int32)(2.5f * 1000 / FrameRate)))
                    return false;

                // The size check rejects a frame stored under an older Width or Height.
                if (Values != null && Values.GetLength(0) == Width && Values.GetLength(1) == Height)
                {
                    values = Values;
                    time = Time;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Connects to connectString:port and refuses a camera whose boot id is already registered,
        /// then reads device info. When raw streaming is enabled it also reads sensor size,
        /// calibration mode, the lens, range and LUT tables, the selection, mirror and frame rate,
        /// builds the LUT and starts the raw stream. On success it registers the instance in
        /// BootIDIRCameraMap and posts the connected message.
        /// </summary>
        public override Boolean LoginCamera(String connectString, Int32 port, String userName, String password)
        {
            lock (CameraLock)
            {
                // An existing session is torn down first, so its stream and map entry are released
                // before this instance is reused.
                if (IsConnected)
                    LogoutCamera();

                // Each login starts from defaults, so values left by a previous camera do not
                // carry over.
                InitProperties();

                ConnectString = connectString;

                // For example, connect string "cam" and port 80 give "cam:80".
                Server = ConnectString + ":" + port;
                UserName = userName;
                Password = password;

                String pValue = String.Empty;
                Int32 ret = NORVAVANNetSDK.GetAdminBootID(Server, UserName, Password, out pValue);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    ErrorCode = ret;
                    return false;
                }

                // A boot id already in the map means another instance holds this camera. Login
                // then fails before BootID is stored and without setting ErrorCode.
                lock (BootIDIRCameraMap)
                {
                    if (BootIDIRCameraMap.ContainsKey(pValue))
                        return false;
                }

                BootID = pValue;

                NORVAVANNetSDK.AdminInfo pInfo = null;
                ret = NORVAVANNetSDK.GetAdminInfo(Server, UserName, Password, out pInfo);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    ErrorCode = ret;
                    return false;
                }
                CreateDate = pInfo.Create_Date;
                Firmware = pInfo.Device_FW.Name;
                // A copy of the version array is kept for CompareVersion.
                FirmwareVersionNumber = pInfo.Device_FW.Version.Clone() as Int32[];
                String firmwareVersion = String.Empty;
                for (Int32 i = 0; i < pInfo.Device_FW.Version.Length; i++)
                {
                    if (i == 0)
                        firmwareVersion += pInfo.Device_FW.Version[i];
                    else
                        firmwareVersion += "." + pInfo.Device_FW.Version[i];
                }
                FirmwareVersion = firmwareVersion;
                CameraID = pInfo.Device_ID;
                CameraModel = pInfo.Device_Model;
                CameraSeriesNo = pInfo.Device_SN0;
                CameraSeriesNo1 = pInfo.Device_SN1;
                CameraTag = pInfo.Device_Tag0;
                CameraTag1 = pInfo.Device_Tag1;
                CameraTag2 = pInfo.Device_Tag2;
                CameraModelVersion = pInfo.Device_Version;
                FPGA = pInfo.FPGA;
                FPGAVersion = pInfo.FPGA_Version;
                Hardware = pInfo.Hardware;
                HardwareVersion = pInfo.Hardware_Version;
                ModifyDate = pInfo.Modify_Date;
                SealDate = pInfo.Seal_Date;
                Sensor = pInfo.Sensor;
                SensorSeriesNo = pInfo.Sensor_SN;
                UpdateCounter = pInfo.Update_Counter;

                // Without raw streaming, only identity fields are read and no stream is opened,
                // and the login still succeeds.
                if (RawStreamEnabled)
                {
                    NORVAVANNetSDK.SensorDimension pValueSensorDimension = null;
                    ret = NORVAVANNetSDK.GetSensorDimension(Server, UserName, Password, out pValueSensorDimension);
                    if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    {
                        ErrorCode = ret;
                        return false;
                    }
                    // Width and Height set here decide which frame size DoGrabber and GetFrame
                    // accept.
                    Width = pValueSensorDimension.W;
                    Height = pValueSensorDimension.H;

                    String pValueCaliMode = String.Empty;
                    ret = NORVAVANNetSDK.GetSensorCaliMode(Server, UserName, Password, out pValueCaliMode);
                    if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    {
                        ErrorCode = ret;
                        return false;
                    }
                    // Any reply other than "auto" counts as manual.
                    AutoCalibrateInner = pValueCaliMode == "auto";

                    NORVAVANNetSDK.SensorLens[] pValueSensorLen = null;
                    ret = NORVAVANNetSDK.GetSensorLens(Server, UserName, Password, out pValueSensorLen);
                    // When the camera is sealed, each table read below must succeed. When it is
                    // not sealed, a failed read just skips that table and the defaults from
                    // InitProperties stay.
                    if (Sealed && (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValueSensorLen == null))
                    {
                        ErrorCode = ret;
                        return false;
                    }
                    if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK && pValueSensorLen != null)
                    {
                        // Element 0 of each list from the camera is skipped, so a reply of n + 1
                        // entries gives n lenses. The range and LUT lists below follow the same
                        // rule.
                        Lens = new String[pValueSensorLen.Length - 1];
                        for (Int32 i = 1; i < pValueSensorLen.Length; i++)
                            Lens[i - 1] = pValueSensorLen[i].Model;

                        NORVAVANNetSDK.SensorT_Range[] pValueSensorT_Range = null;
                        ret = NORVAVANNetSDK.GetSensorT_Range(Server, UserName, Password, out pValueSensorT_Range);
                        if (Sealed && (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValueSensorT_Range == null))
                        {
                            ErrorCode = ret;
                            return false;
                        }
                        if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK && pValueSensorT_Range != null)
                        {
                            FullTemperatureRanges = new NORVAVANTemperatureRange[pValueSensorT_Range.Length - 1];
                            for (Int32 i = 1; i < pValueSensorT_Range.Length; i++)
                            {
                                // Camera ranges are in Celsius and are stored in Kelvin; for
                                // example, -20 to 150 becomes 253.15 to 423.15. Tag records the
                                // 0-based full index that the TemperatureRangeIndex setter sends
                                // to the camera.
                                FullTemperatureRanges[i - 1] = new NORVAVANTemperatureRange(pValueSensorT_Range[i].Low + 273.15f, pValueSensorT_Range[i].High + 273.15f);
                                FullTemperatureRanges[i - 1].Tag = i - 1;
                            }

                            NORVAVANNetSDK.SensorLUT[] pValueSensorLUTs = null;
                            ret = NORVAVANNetSDK.GetSensorLUTs(Server, UserName, Password, out pValueSensorLUTs);
                            if (Sealed && (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValueSensorLUTs == null))
                            {
                                ErrorCode = ret;
                                return false;
                            }
                            if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK && pValueSensorLUTs != null)
                            {
                                // The map is rebuilt from scratch: LUT entry i adds range T_Range
                                // - 1 to lens Lens - 1, in reply order.
                                LensTemperatureRangesMap.Clear();
                                for (Int32 i = 1; i < pValueSensorLUTs.Length; i++)
                                {
                                    Int32 lensIndex = pValueSensorLUTs[i].Lens - 1;
                                    Int32 temperatureRangeIndex = pValueSensorLUTs[i].T_Range - 1;
                                    if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                                        LensTemperatureRangesMap[lensIndex] = new List<Int32>();
                                    LensTemperatureRangesMap[lensIndex].Add(temperatureRangeIndex);
                                }

                                NORVAVANNetSDK.SensorJConfig pValueSensorJConfig = null;
                                ret = NORVAVANNetSDK.GetSensorJConfig(Server, UserName, Password, out pValueSensorJConfig);
                                if (Sealed && (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValueSensorJConfig == null))
                                {
                                    ErrorCode = ret;
                                    return false;
                                }
                                if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK && pValueSensorJConfig != null)
                                {
                                    // If the camera's selected lens has no LUT entry, lens 1 and
                                    // range 1 are written to the camera and used as the selection
                                    // instead.
                                    if (!LensTemperatureRangesMap.ContainsKey(pValueSensorJConfig.Selected_Lens - 1))
                                    {
                                        NORVAVANNetSDK.SensorJConfig config = new NORVAVANNetSDK.SensorJConfig();
                                        config.Selected_Lens = 1;
                                        config.Selected_T_Range = 1;
                                        ret = NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, config);
                                        if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                                        {
                                            ErrorCode = ret;
                                            return false;
                                        }
                                        pValueSensorJConfig = config;
                                    }

                                    // The camera's 1-based selection becomes 0-based here.
                                    LensIndexInner = pValueSensorJConfig.Selected_Lens - 1;
                                    FullTemperatureRangeIndex = pValueSensorJConfig.Selected_T_Range - 1;

                                    Boolean found = false;
                                    // Same rebuild as UpdateTemperatureRanges, but it also records
                                    // whether the selected range belongs to the lens.
                                    List<Int32> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
                                    TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                                    for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
                                    {
                                        TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                                        if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                                        {
                                            TemperatureRangeIndexInner = i;
                                            found = true;
                                        }
                                    }

                                    // If the selected range is missing from the lens's list, the
                                    // first listed range is written and selected. For example,
                                    // list [2, 4] selects full index 2 and sends 3.
                                    if (!found)
                                    {
                                        NORVAVANNetSDK.SensorJConfig_Selected_T_Range pValueSensorJConfig_Selected_T_Range = new NORVAVANNetSDK.SensorJConfig_Selected_T_Range();
                                        pValueSensorJConfig_Selected_T_Range.Selected_T_Range = temperatureRangeIndices[0] + 1;
                                        ret = NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, pValueSensorJConfig_Selected_T_Range);
                                        if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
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

                    // Mirror settings are read whether or not the camera is sealed, and a failure
                    // here fails the login.
                    NORVAVANNetSDK.SensorMirror pValueSensorMirror = null;
                    ret = NORVAVANNetSDK.GetSensorMirror(Server, UserName, Password, out pValueSensorMirror);
                    if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    {
                        ErrorCode = ret;
                        return false;
                    }
                    HorizMirrorInner = pValueSensorMirror.H;
                    VertMirrorInner = pValueSensorMirror.V;

                    // Runs after the lens and range selection is final, so the LUT is fetched for
                    // that selection. A failure only sets ErrorCode and does not stop the login.
                    UpdateFactoryLUT();

                    NORVAVANNetSDK.StreamVideoRaw pValueStreamVideoRaw = null;
                    ret = NORVAVANNetSDK.GetStreamVideoRaw(Server, UserName, Password, out pValueStreamVideoRaw);
                    if (Sealed && (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK || pValueStreamVideoRaw == null))
                    {
                        ErrorCode = ret;
                        return false;
                    }
                    if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK && pValueStreamVideoRaw != null)
                    {
                        // The raw stream's frame rate and maximum packet size come from the same
                        // reply.
                        FrameRateInner = pValueStreamVideoRaw.FPS;

                        IntPtr hStream = IntPtr.Zero;
                        // The stream opens on the admin port plus one; for example, admin port 80
                        // streams on 81. A failure sets ErrorCode 1000.
                        if (StreamSDK.streamsdk_create_stream(ConnectString, (UInt16)(port + 1), out hStream) != StreamSDK.RTSPCLIENT_SOK)
                        {
                            ErrorCode = 1000;
                            return false;
                        }
                        HStream = hStream;
                        // Frames then arrive through GrabberCallback into DoGrabber; a start
                        // failure sets ErrorCode 1001.
                        if (StreamSDK.streamsdk_start_stream(HStream, "/video/raw", pValueStreamVideoRaw.Max_Packet_Size, GrabberCallback, IntPtr.Zero) != StreamSDK.RTSPCLIENT_SOK)
                        {
                            // The handle was stored in HStream before the start attempt. It is
                            // cleared after the destroy so that LogoutCamera does not use it again.
                            StreamSDK.streamsdk_destroy_stream(HStream);
                            HStream = IntPtr.Zero;
                            ErrorCode = 1001;
                            return false;
                        }
                    }

                    DemoKit = IsDemoKit(GetTag(CameraTag2, 0));
                }

                // The instance is registered only after every step has succeeded, so a failed
                // login leaves no map entry.
                IsConnected = true;
                lock (BootIDIRCameraMap)
                    BootIDIRCameraMap.Add(BootID, this);
                // Posts message 1124 with lParam 1. PostDisconnectedMessage lets LogoutCamera post
                // the matching lParam 2 later.
                NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 1);
                PostDisconnectedMessage = true;

                return true;
            }
        }
        /// <summary>
        /// Stops and releases the stream, unregisters the boot id and restores defaults. The
        /// disconnect message is posted only when a login had posted a connect, so a second call
        /// sends nothing.
        /// </summary>
        public override void LogoutCamera()
        {
            lock (CameraLock)
            {
                // The stream is stopped before it is destroyed, and the handle is zeroed so a
                // later logout skips this block.
                if (HStream != IntPtr.Zero)
                {
                    StreamSDK.streamsdk_stop_stream(HStream);
                    StreamSDK.streamsdk_destroy_stream(HStream);
                    HStream = IntPtr.Zero;
                }

                IsConnected = false;
                // Removing a boot id that is not in the map has no effect.
                lock (BootIDIRCameraMap)
                    BootIDIRCameraMap.Remove(BootID);
                // Defaults are restored only after the map removal, because InitProperties clears
                // BootID.
                InitProperties();

                // The flag pairs each connect message with at most one disconnect message.
                if (PostDisconnectedMessage)
                    NORVAVANShellWinMsg.PostMessage(HMessage, 1124u, (uint)ExternalID, 2);
                PostDisconnectedMessage = false;
            }
        }
        /// <summary>
        /// Requests a factory reset and reports whether the camera accepted it; the local session
        /// stays logged in.
        /// </summary>
        public override Boolean RestoreCamera()
        {
            lock (CameraLock)
            {
                Int32 ret = NORVAVANNetSDK.PostAdminResetFactory(Server, UserName, Password);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    ErrorCode = ret;
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Requests a reset-restore and, if the camera accepts it, logs out locally before
        /// returning true.
        /// </summary>
        public override Boolean ResetCamera()
        {
            lock (CameraLock)
            {
                Int32 ret = NORVAVANNetSDK.PostAdminResetRestore(Server, UserName, Password);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    ErrorCode = ret;
                    return false;
                }
                LogoutCamera();
                return true;
            }
        }
        /// <summary>
        /// Starts or restarts the shared detector thread. Online and offline messages for logged-in
        /// cameras come only from the detectors this thread creates.
        /// </summary>
        public static Boolean Init()
        {
            return DetectorTask.Start();
        }
        /// <summary>
        /// Stops the detector thread and releases every native detector it created.
        /// </summary>
        public static Boolean Cleanup()
        {
            return DetectorTask.Stop();
        }
        private Int32[] StringToVersion(String versionStr)
        {
            String[] splitStr = versionStr.Split('.');
            Int32[] version = new Int32[splitStr.Length];
            for (Int32 i = 0; i < splitStr.Length; i++)
                version[i] = Convert.ToInt32(splitStr[i]);
            return version;
        }
        /// <summary>
        /// Reads the camera's maximum frame rate and returns true only when the request succeeds.
        /// </summary>
        public override Boolean GetMaxFrameRate(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (NORVAVANNetSDK.GetAdminMaxFPS(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;

                return false;
            }
        }
        public override Boolean GetMaxPointNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    if (NORVAVANNetSDK.GetAdminMaxPointNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                if (NORVAVANNetSDK.GetISPInstrumentMaxPointNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;
                return false;
            }
        }
        public override Boolean GetMaxRegionNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    if (NORVAVANNetSDK.GetAdminMaxRegionNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                if (NORVAVANNetSDK.GetISPInstrumentMaxRegionNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Reports 0 and success without contacting the camera.
        /// </summary>
        public override Boolean GetMaxLineNum(out Int32 value)
        {
            value = 0;
            return true;
        }
        public override Boolean GetMaxPolicyNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    if (NORVAVANNetSDK.GetAdminMaxPolicyNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                if (NORVAVANNetSDK.GetNUTMaxPolicyNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;
                return false;
            }
        }
        public override Boolean GetMaxRawNum(out Int32 value)
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    value = 0;
                    if (NORVAVANNetSDK.GetAdminMaxRawNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                value = 0;

                NORVAVANNetSDK.StreamVideoRaw pValue = null;
                if (NORVAVANNetSDK.GetStreamVideoRaw(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value = pValue.Max_Connection_Num;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Reads Max_Connection_Num from the raw stream settings whatever the firmware version, and
        /// value stays 0 if the read fails.
        /// </summary>
        public override Boolean GetCurrentMaxRawNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.StreamVideoRaw pValue = null;
                if (NORVAVANNetSDK.GetStreamVideoRaw(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value = pValue.Max_Connection_Num;
                    return true;
                }

                return false;
            }
        }
        public override Boolean SetMaxRawNum(Int32 value)
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                    return true;

                NORVAVANNetSDK.AdminHSI_Max_Raw_Num pPara = new NORVAVANNetSDK.AdminHSI_Max_Raw_Num();
                pPara.Max_Raw_Num = value;
                if (NORVAVANNetSDK.PutAdminHSI(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;
                return false;
            }
        }
        public override Boolean GetMaxPriNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    value = 0;
                    if (NORVAVANNetSDK.GetAdminMaxPriNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                NORVAVANNetSDK.StreamVideoPri pValue = null;
                if (NORVAVANNetSDK.GetStreamVideoPri(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value = pValue.Max_Connection_Num;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same split as GetMaxPriNum, using the sub stream settings for firmware before 3.1.0.0.
        /// </summary>
        public override Boolean GetMaxSubNum(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    value = 0;
                    if (NORVAVANNetSDK.GetAdminMaxSubNum(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return true;
                    return false;
                }

                NORVAVANNetSDK.StreamVideoSub pValue = null;
                if (NORVAVANNetSDK.GetStreamVideoSub(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value = pValue.Max_Connection_Num;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Reads the motor value straight from the admin request.
        /// </summary>
        public override Boolean GetMotor(out Int32 value)
        {
            value = 0;
            if (NORVAVANNetSDK.GetAdminMotor(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                return true;
            return false;
        }
        /// <summary>
        /// value is a new, empty OWBOLDC when the read fails, and the four focus fields are copied
        /// only on success.
        /// </summary>
        public override Boolean GetOLDC(out OWBOLDC value)
        {
            lock (CameraLock)
            {
                value = new OWBOLDC();

                NORVAVANNetSDK.PeriPTZFocusOLDC pValue = null;
                if (NORVAVANNetSDK.GetPeriPTZFocusOLDC(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value.Channel = pValue.CHN;
                    value.Culling = pValue.Culling;
                    value.Fine = pValue.Fine;
                    value.Full = pValue.Full;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Only the first MS entry is copied. An empty or missing list still returns true, with
        /// value left empty.
        /// </summary>
        public override Boolean GetMS(out OWBMS value)
        {
            lock (CameraLock)
            {
                value = new OWBMS();

                NORVAVANNetSDK.AdminJConfig_GET pValue = null;
                if (NORVAVANNetSDK.GetAdminJConfig(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    // The null and length checks keep a reply without MS entries from causing an
                    // index error.
                    if (pValue.MS != null && pValue.MS.Length > 0)
                    {
                        value.Link = pValue.MS[0].Link;
                        value.Port = pValue.MS[0].Port;
                    }
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns the camera's sealed flag; false means the request failed, not that the camera is
        /// unsealed.
        /// </summary>
        public override Boolean GetSealed(out Boolean value)
        {
            lock (CameraLock)
            {
                value = true;
                if (NORVAVANNetSDK.GetAdminSealed(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// On success, camera info is read again so SealDate and the lens and range tables reflect
        /// the camera.
        /// </summary>
        public override Boolean SetSeal(String sealDate)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.AdminSeal pPara = new NORVAVANNetSDK.AdminSeal();
                pPara.Seal_Date = sealDate;
                if (NORVAVANNetSDK.PostAdminSeal(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    RefreshCameraInfo();
                    return true;
                }

                return false;
            }
        }
        public override Boolean SetUnseal()
        {
            lock (CameraLock)
            {
                if (NORVAVANNetSDK.PostAdminUnseal(Server, UserName, Password) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    RefreshCameraInfo();
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Sends a sensor command with no data. A reply whose first status byte is 0 counts as
        /// success, and its hex data is turned into bytes and then UTF-8 text. value stays empty on
        /// failure.
        /// </summary>
        public override Boolean GetTempCoreModel(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "00";
                pPara.CMD1 = "fb";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same request and decode as GetTempCoreModel with command pair 00/f8. PostNUC and
        /// InitCore poll with this same pair while they wait for the sensor to answer again.
        /// </summary>
        public override Boolean GetTempCoreSeriesNo(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "00";
                pPara.CMD1 = "f8";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same pattern as GetTempCoreModel with command pair 00/f9.
        /// </summary>
        public override Boolean GetTempCoreHardware(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "00";
                pPara.CMD1 = "f9";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same pattern with command pair 00/fd. SetCameraInfo and GetLensTag use its text,
        /// together with GetTempCoreFirmwareVersion, to decide whether lens tags are written or
        /// read.
        /// </summary>
        public override Boolean GetTempCoreFirmware(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "00";
                pPara.CMD1 = "fd";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same pattern with command pair 00/fc. The text is parsed by StringToVersion, so it must
        /// be dotted numbers for the lens tag checks.
        /// </summary>
        public override Boolean GetTempCoreFirmwareVersion(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "00";
                pPara.CMD1 = "fc";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same pattern with command pair a0/f7.
        /// </summary>
        public override Boolean GetTempSensorSeriesNo(out String value)
        {
            lock (CameraLock)
            {
                value = String.Empty;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "f7";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    value = NORVAVANString.BytesToString(NORVAVANString.HexStringToBytes(pValue.Data, String.Empty), Encoding.UTF8);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// value is always a NORVAVANConnectInfo. It is left empty when the read fails, and every
        /// field, MAC and IPv6 included, is filled only from a successful read.
        /// </summary>
        public override Boolean GetConnectInfo(out Object value)
        {
            lock (CameraLock)
            {
                value = new NORVAVANConnectInfo();

                NORVAVANNetSDK.AdminIFacesEth0 pValue = null;
                if (NORVAVANNetSDK.GetAdminIFacesEth0(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    NORVAVANConnectInfo info = value as NORVAVANConnectInfo;
                    info.DHCP = pValue.DHCP;
                    info.IP = pValue.IP;
                    info.Netmask = pValue.Netmask;
                    info.Gateway = pValue.Gateway;
                    info.DNS = pValue.DNS;
                    info.MAC = pValue.MAC;
                    info.IPv6 = pValue.IPv6;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Copies the settings into an eth0 request and sends them. It returns false when the
        /// camera does not accept the request.
        /// </summary>
        public override Boolean SetConnectInfo(Object value)
        {
            lock (CameraLock)
            {
                // Anything other than NORVAVANConnectInfo is rejected with no request sent.
                if (!(value is NORVAVANConnectInfo))
                    return false;

                NORVAVANConnectInfo info = value as NORVAVANConnectInfo;

                // Only DHCP, address, netmask, gateways and DNS go into the request; MAC and IPv6
                // are not copied.
                NORVAVANNetSDK.AdminIFacesEth0__IPV6__MAC pValue = new NORVAVANNetSDK.AdminIFacesEth0__IPV6__MAC();
                pValue.DHCP = info.DHCP;
                pValue.IP = info.IP;
                pValue.Netmask = info.Netmask;
                pValue.Gateway = info.Gateway;
                pValue.DNS = info.DNS;
                if (NORVAVANNetSDK.PutAdminIFacesEth0(Server, UserName, Password, pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// The recipe is sent as an empty string along with the id and date. On success, camera
        /// info is read again.
        /// </summary>
        public override Boolean SetCameraID(String cameraID, String createDate)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.AdminDevice_ID pPara = new NORVAVANNetSDK.AdminDevice_ID();
                pPara.Device_ID = cameraID;
                pPara.Create_Date = createDate;
                pPara.Recipe = "";
                if (NORVAVANNetSDK.PutAdminDevice_ID(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    RefreshCameraInfo();
                    return true;
                }

                return false;
            }
        }
        public override Boolean GetRecipe(out NORVAVANRecipe value)
        {
            lock (CameraLock)
            {
                value = new NORVAVANRecipe();

                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    NORVAVANNetSDK.AdminRecipe pValue = new NORVAVANNetSDK.AdminRecipe();
                    if (NORVAVANNetSDK.GetAdminRecipe(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    {
                        value.Name = pValue.Name;

                        String version = String.Empty;
                        for (Int32 i = 0; i < pValue.Version.Length; i++)
                        {
                            if (i == 0)
                                version += pValue.Version[i];
                            else
                                version += "." + pValue.Version[i];
                        }
                        value.Version = version;

                        return true;
                    }

                    return false;
                }

                String pValueString = String.Empty;
                if (NORVAVANNetSDK.GetAdminRecipe(Server, UserName, Password, out pValueString) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value.Name = pValueString;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Writes a full camera description in a fixed order: hardware info, temperature ranges,
        /// lenses, the lens/range LUT list, selection of lens 1 and range 1, optional OLDC and MS
        /// settings, then sensor commands for core model, serial numbers, the NUC flag and one
        /// command without data, and lens tags when the core firmware allows them. It returns false
        /// at the first failed step, leaving earlier writes in place.
        /// </summary>
        public override Boolean SetCameraInfo(NORVAVANCameraInfo cameraInfo)
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    NORVAVANNetSDK.FileCache pValue = null;
                    if (NORVAVANNetSDK.PostFile(Server, UserName, Password, cameraInfo.RecipeStream, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return false;

                    NORVAVANNetSDK.AdminHSI_V31 pPara = new NORVAVANNetSDK.AdminHSI_V31();
                    pPara.Device_SN0 = cameraInfo.CameraSeriesNo;
                    pPara.Device_SN1 = cameraInfo.CameraSeriesNo1;
                    pPara.Device_Model = cameraInfo.CameraModel;
                    pPara.Device_Version = cameraInfo.CameraVersion;
                    pPara.Hardware = cameraInfo.Hardware;
                    pPara.Hardware_Version = cameraInfo.HardwareVersion;
                    pPara.Sensor = cameraInfo.Sensor;
                    pPara.Sensor_SN = cameraInfo.SensorSeriesNo;
                    pPara.Device_Tag0 = cameraInfo.CameraTag;
                    pPara.Device_Tag1 = cameraInfo.CameraTag1;
                    pPara.Device_Tag2 = cameraInfo.CameraTag2;
                    pPara.Recipe = cameraInfo.Recipe;
                    // Recipe_File takes the path that the upload reply returned.
                    pPara.Recipe_File = pValue.Path;
                    pPara.Max_FPS = cameraInfo.MaxFrameRate;
                    pPara.Modify_Date = cameraInfo.ModifyDate;
                    if (NORVAVANNetSDK.PutAdminHSI(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return false;
                }
                else
                {
                    // On older firmware, the motor type is sent only when Motor is set. When Motor
                    // is null, the request type without a Motor assignment is used, and the other
                    // fields are the same.
                    if (cameraInfo.Motor != null)
                    {
                        NORVAVANNetSDK.AdminHSI pPara = new NORVAVANNetSDK.AdminHSI();
                        pPara.Device_SN0 = cameraInfo.CameraSeriesNo;
                        pPara.Device_SN1 = cameraInfo.CameraSeriesNo1;
                        pPara.Device_Model = cameraInfo.CameraModel;
                        pPara.Device_Version = cameraInfo.CameraVersion;
                        pPara.Hardware = cameraInfo.Hardware;
                        pPara.Hardware_Version = cameraInfo.HardwareVersion;
                        pPara.Sensor = cameraInfo.Sensor;
                        pPara.Sensor_SN = cameraInfo.SensorSeriesNo;
                        pPara.Device_Tag0 = cameraInfo.CameraTag;
                        pPara.Device_Tag1 = cameraInfo.CameraTag1;
                        pPara.Device_Tag2 = cameraInfo.CameraTag2;
                        pPara.Recipe = cameraInfo.Recipe;
                        pPara.Sensor_Clip = new NORVAVANNetSDK.AdminClip();
                        pPara.Sensor_Clip.W = cameraInfo.SensorClip.Width;
                        pPara.Sensor_Clip.H = cameraInfo.SensorClip.Height;
                        pPara.Max_FPS = cameraInfo.MaxFrameRate;
                        pPara.Max_Pri_Num = cameraInfo.MaxPrimaryStreamNum;
                        pPara.Max_Sub_Num = cameraInfo.MaxSubStreamNum;
                        pPara.Max_Raw_Num = cameraInfo.MaxRawStreamNum;
                        pPara.Max_Policy_Num = cameraInfo.MaxPolicyNum;
                        pPara.Max_Point_Num = cameraInfo.MaxPointNum;
                        pPara.Max_Region_Num = cameraInfo.MaxRegionNum;
                        pPara.Motor = cameraInfo.Motor.Type;
                        pPara.Modify_Date = cameraInfo.ModifyDate;
                        if (NORVAVANNetSDK.PutAdminHSI(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            return false;
                    }
                    else
                    {
                        NORVAVANNetSDK.AdminHSI__Motor pPara = new NORVAVANNetSDK.AdminHSI__Motor();
                        pPara.Device_SN0 = cameraInfo.CameraSeriesNo;
                        pPara.Device_SN1 = cameraInfo.CameraSeriesNo1;
                        pPara.Device_Model = cameraInfo.CameraModel;
                        pPara.Device_Version = cameraInfo.CameraVersion;
                        pPara.Hardware = cameraInfo.Hardware;
                        pPara.Hardware_Version = cameraInfo.HardwareVersion;
                        pPara.Sensor = cameraInfo.Sensor;
                        pPara.Sensor_SN = cameraInfo.SensorSeriesNo;
                        pPara.Device_Tag0 = cameraInfo.CameraTag;
                        pPara.Device_Tag1 = cameraInfo.CameraTag1;
                        pPara.Device_Tag2 = cameraInfo.CameraTag2;
                        pPara.Recipe = cameraInfo.Recipe;
                        pPara.Sensor_Clip = new NORVAVANNetSDK.AdminClip();
                        pPara.Sensor_Clip.W = cameraInfo.SensorClip.Width;
                        pPara.Sensor_Clip.H = cameraInfo.SensorClip.Height;
                        pPara.Max_FPS = cameraInfo.MaxFrameRate;
                        pPara.Max_Pri_Num = cameraInfo.MaxPrimaryStreamNum;
                        pPara.Max_Sub_Num = cameraInfo.MaxSubStreamNum;
                        pPara.Max_Raw_Num = cameraInfo.MaxRawStreamNum;
                        pPara.Max_Policy_Num = cameraInfo.MaxPolicyNum;
                        pPara.Max_Point_Num = cameraInfo.MaxPointNum;
                        pPara.Max_Region_Num = cameraInfo.MaxRegionNum;
                        pPara.Modify_Date = cameraInfo.ModifyDate;
                        if (NORVAVANNetSDK.PutAdminHSI(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            return false;
                    }
                }

                // Lists sent to the camera keep element 0 empty and start the data at 1, matching
                // how login reads them. Ranges are converted back to Celsius, so 273.15 K goes out
                // as 0.
                NORVAVANNetSDK.SensorT_Range[] sensorT_Ranges = new NORVAVANNetSDK.SensorT_Range[cameraInfo.TemperatureRanges.Length + 1];
                for (Int32 i = 0; i < cameraInfo.TemperatureRanges.Length; i++)
                {
                    sensorT_Ranges[i + 1] = new NORVAVANNetSDK.SensorT_Range();
                    sensorT_Ranges[i + 1].High = cameraInfo.TemperatureRanges[i].RangeMax - 273.15f;
                    sensorT_Ranges[i + 1].Low = cameraInfo.TemperatureRanges[i].RangeMin - 273.15f;
                }
                if (NORVAVANNetSDK.PutSensorT_Range(Server, UserName, Password, sensorT_Ranges) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                // Lens models are written with the same empty element 0.
                NORVAVANNetSDK.SensorLens[] sensorLens = new NORVAVANNetSDK.SensorLens[cameraInfo.Lens.Length + 1];
                for (Int32 i = 0; i < cameraInfo.Lens.Length; i++)
                {
                    sensorLens[i + 1] = new NORVAVANNetSDK.SensorLens();
                    sensorLens[i + 1].Model = cameraInfo.Lens[i].Model;
                }
                if (NORVAVANNetSDK.PutSensorLens(Server, UserName, Password, sensorLens) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                NORVAVANNetSDK.SensorLUT[] sensorLUTs = null;
                // With explicit relations, one LUT entry is written per listed lens and range
                // pair.
                if (cameraInfo.LensTemperatureRangeRelations != null)
                {
                    Int32 configCount = 0;
                    for (Int32 i = 0; i < cameraInfo.LensTemperatureRangeRelations.Length; i++)
                        configCount += cameraInfo.LensTemperatureRangeRelations[i].TemperatureRangeIndices.Length;
                    // configCount counts every listed pair; the extra slot is element 0, left
                    // null.
                    sensorLUTs = new NORVAVANNetSDK.SensorLUT[configCount + 1];

                    Int32 index = 1;
                    for (Int32 i = 0; i < cameraInfo.LensTemperatureRangeRelations.Length; i++)
                    {
                        NORVAVANLensTemperatureRangeRelation lensTemperatureRangeRelation = cameraInfo.LensTemperatureRangeRelations[i];
                        for (Int32 j = 0; j < lensTemperatureRangeRelation.TemperatureRangeIndices.Length; j++)
                        {
                            sensorLUTs[index] = new NORVAVANNetSDK.SensorLUT();
                            // Indices become 1-based here. For example, a relation for lens 0 with
                            // ranges [0, 2] gives entries (1, 1) and (1, 3).
                            sensorLUTs[index].Lens = lensTemperatureRangeRelation.LensIndex + 1;
                            sensorLUTs[index].T_Range = lensTemperatureRangeRelation.TemperatureRangeIndices[j] + 1;
                            index++;
                        }
                    }
                }
                else
                {
                    // Without relations, every lens gets every range. 2 lenses and 3 ranges give 6
                    // entries plus the empty slot 0, ordered lens 1 with ranges 1 to 3, then lens
                    // 2 with ranges 1 to 3.
                    sensorLUTs = new NORVAVANNetSDK.SensorLUT[(sensorLens.Length - 1) * (sensorT_Ranges.Length - 1) + 1];

                    Int32 index = 1;
                    for (Int32 i = 1; i < sensorLens.Length; i++)
                    {
                        for (Int32 j = 1; j < sensorT_Ranges.Length; j++)
                        {
                            sensorLUTs[index] = new NORVAVANNetSDK.SensorLUT();
                            sensorLUTs[index].Lens = i;
                            sensorLUTs[index].T_Range = j;
                            index++;
                        }
                    }
                }
                if (NORVAVANNetSDK.PutSensorLUTs(Server, UserName, Password, sensorLUTs) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                // After the tables change, the selection is reset to lens 1 and range 1.
                NORVAVANNetSDK.SensorJConfig jConfig = new NORVAVANNetSDK.SensorJConfig();
                jConfig.Selected_Lens = 1;
                jConfig.Selected_T_Range = 1;
                if (NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, jConfig) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                if (cameraInfo.OLDC != null)
                {
                    NORVAVANNetSDK.PeriPTZFocusOLDC pPara = new NORVAVANNetSDK.PeriPTZFocusOLDC();
                    pPara.CHN = cameraInfo.OLDC.Channel;
                    pPara.Culling = cameraInfo.OLDC.Culling;
                    pPara.Fine = cameraInfo.OLDC.Fine;
                    pPara.Full = cameraInfo.OLDC.Full;
                    if (NORVAVANNetSDK.PutPeriPTZFocusOLDC(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        return false;
                }
                if (cameraInfo.MS != null)
                {
                    if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                    {
                        NORVAVANNetSDK.AdminJConfig_PUT_V31 pPara = new NORVAVANNetSDK.AdminJConfig_PUT_V31();
                        pPara.MS = new NORVAVANNetSDK.MS_Link_Port[1];
                        pPara.MS[0] = new NORVAVANNetSDK.MS_Link_Port();
                        pPara.MS[0].Link = cameraInfo.MS.Link;
                        pPara.MS[0].Port = cameraInfo.MS.Port;
                        if (NORVAVANNetSDK.PutAdminJConfig(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            return false;
                    }
                    else
                    {
                        NORVAVANNetSDK.AdminJConfig_PUT pPara = new NORVAVANNetSDK.AdminJConfig_PUT();
                        pPara.MS = new NORVAVANNetSDK.MS_Link_Port();
                        pPara.MS.Link = cameraInfo.MS.Link;
                        pPara.MS.Port = cameraInfo.MS.Port;
                        if (NORVAVANNetSDK.PutAdminJConfig(Server, UserName, Password, pPara) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                            return false;
                    }
                }

                // One command object is reused for each sensor write below, with its fields
                // overwritten each time.
                NORVAVANNetSDK.SensorCommand__Timeout command = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData sensorData = new NORVAVANNetSDK.SensorData();
                command.CMD0 = "a0";
                command.CMD1 = "7b";
                // The model text is packed into a fixed 32-byte field and sent as two lowercase
                // hex digits per byte.
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempCoreModel, 32, Encoding.UTF8), "x2", String.Empty);
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                    return false;

                command.CMD0 = "a0";
                command.CMD1 = "78";
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempCoreSeriesNo, 32, Encoding.UTF8), "x2", String.Empty);
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                    return false;

                command.CMD0 = "a0";
                command.CMD1 = "77";
                // The sensor serial number uses a 16-byte field instead of 32.
                command.Data = NORVAVANString.BytesToHexString(NORVAVANString.StringToBytes(cameraInfo.TempSensorSeriesNo, 16, Encoding.UTF8), "x2", String.Empty);
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                    return false;

                command.CMD0 = "a0";
                command.CMD1 = "6a";
                // Same payload as SetNUC: "0001" when NUC is required and "0000" otherwise.
                if (cameraInfo.NUCRequired)
                    command.Data = "0001";
                else
                    command.Data = "0000";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                    return false;

                command.CMD0 = "a0";
                command.CMD1 = "6f";
                // Data is cleared so this command goes out without the payload left by the
                // previous write.
                command.Data = null;
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                    return false;

                String tempCoreFirmwareStr = String.Empty;
                String tempCoreFirmwareVersionStr = String.Empty;
                // If the core firmware cannot be read, the whole call fails, even though every
                // earlier write succeeded.
                if (!GetTempCoreFirmware(out tempCoreFirmwareStr) || !GetTempCoreFirmwareVersion(out tempCoreFirmwareVersionStr))
                    return false;

                Boolean succeeded = false;
                switch (tempCoreFirmwareStr)
                {
                    case ZXJX80:
                        if (CompareVersion(StringToVersion(tempCoreFirmwareVersionStr), ZXJX80_VERSION_1_0_3_4) < 0)
                            break;

                        succeeded = true;
                        break;
                    case ZXJX640:
                        if (CompareVersion(StringToVersion(tempCoreFirmwareVersionStr), ZXJX640_VERSION_1_1_3_0) >= 0)
                            succeeded = true;

                        break;
                }

                if (succeeded)
                {
                    // Layout: byte 0 is the lens count. Then, for each lens at a stride of 16,
                    // there is a count byte of its ranges followed by a 15-byte ASCII tag.
                    Byte[] tag = new Byte[256];
                    Int32 index = 0;
                    // Byte 0 holds the lens count, cast to a byte.
                    tag[index] = (Byte)cameraInfo.Lens.Length;
                    index++;
                    for (Int32 i = 0; i < cameraInfo.Lens.Length; i++)
                    {
                        // With relations, the count comes from the first relation that names this
                        // lens, and a lens with none keeps 0. Without relations, every lens gets
                        // the full range count.
                        if (cameraInfo.LensTemperatureRangeRelations != null)
                        {
                            for (Int32 j = 0; j < cameraInfo.LensTemperatureRangeRelations.Length; j++)
                            {
                                NORVAVANLensTemperatureRangeRelation lensTemperatureRangeRelation = cameraInfo.LensTemperatureRangeRelations[j];
                                if (lensTemperatureRangeRelation.LensIndex == i)
                                {
                                    tag[index] = (Byte)lensTemperatureRangeRelation.TemperatureRangeIndices.Length;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            tag[index] = (Byte)cameraInfo.TemperatureRanges.Length;
                        }
                        // The tag copy overwrites these bytes when Tag is set, so an untagged lens
                        // keeps all 15 tag bytes at zero.
                        tag[index + 1] = 0;
                        tag[index + 2] = 0;
                        if (cameraInfo.Lens[i].Tag != null)
                            Array.Copy(NORVAVANString.StringToBytes(cameraInfo.Lens[i].Tag, 15, Encoding.ASCII), 0, tag, index + 1, 15);
                        // Example with two lenses: byte 0 is 2, the counts sit at bytes 1 and 17,
                        // the tags at bytes 2 to 16 and 18 to 32, and the rest of the 256 bytes
                        // stays 0.
                        index += 16;
                    }
                    command.CMD0 = "a0";
                    command.CMD1 = "4a";
                    command.Data = NORVAVANString.BytesToHexString(tag, "x2", String.Empty);
                    if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, command, out sensorData) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                        NORVAVANString.HexStringToBytes(sensorData.Status, String.Empty)[0] != 0)
                        return false;

                    // The cached tag reply is dropped so the next GetLensTag reads the new tags.
                    LensBuffer = null;
                }

                // Camera info and the lens and range tables are read again, so this instance
                // reflects what was just written.
                RefreshCameraInfo();
                return true;
            }
        }
        public override Boolean GetSensorClip(out NORVAVANClip value)
        {
            lock (CameraLock)
            {
                value = new NORVAVANClip();
                if (CompareVersion(NORVAVANNetSDK.VERSION_3_1_0_0) >= 0)
                {
                    NORVAVANNetSDK.AdminClip pValue = null;
                    if (NORVAVANNetSDK.GetAdminClip_V31(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    {
                        value.Width = pValue.W;
                        value.Height = pValue.H;
                        return true;
                    }

                    return false;
                }

                NORVAVANNetSDK.AdminClip pValueClip = null;
                if (NORVAVANNetSDK.GetAdminClip(Server, UserName, Password, out pValueClip) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    value.Width = pValueClip.W;
                    value.Height = pValueClip.H;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// A successful read with no list gives an empty array rather than null.
        /// </summary>
        public override Boolean GetBadPoints(out Point[] value)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.ISPBadPoints[] pValue = null;
                value = null;
                if (NORVAVANNetSDK.GetISPBadPoints(Server, UserName, Password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    if (pValue == null)
                        value = new Point[0];
                    else
                    {
                        value = new Point[pValue.Length];
                        for (Int32 i = 0; i < pValue.Length; i++)
                            value[i] = new Point(pValue[i].X, pValue[i].Y);
                    }
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Every point is sent in one request as the full list.
        /// </summary>
        public override Boolean SetBadPoints(Point[] value)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.ISPBadPoints[] pPara = new NORVAVANNetSDK.ISPBadPoints[value.Length];
                for (Int32 i = 0; i < value.Length; i++)
                {
                    pPara[i] = new NORVAVANNetSDK.ISPBadPoints();
                    pPara[i].X = value[i].X;
                    pPara[i].Y = value[i].Y;
                }
                if (NORVAVANNetSDK.PutISPBadpoints(Server, UserName, Password, pPara) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// The reply must be exactly two bytes: the first is the integer part, read as signed, and
        /// the second counts 1/256ths. For example, 0x19 0x40 gives 25 + 64/256 = 25.25.
        /// </summary>
        public override Boolean GetCoreTemperature(out Single value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "f4";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    // For a byte with the top bit set, ~data[0] + 1 works on the byte after
                    // promotion to int, and the cast back to Byte gives 256 - data[0]. For
                    // example, 0xFE gives 2, so value is -2, and 0x80 in the second byte adds 0.5
                    // for -1.5.
                    if ((data[0] & 0x80) == 0x80)
                        value = -(Byte)(~data[0] + 1);
                    else
                        value = data[0];
                    // The fraction is always added, even for negative integer parts, as the -1.5
                    // example shows.
                    value += data[1] / 256.0f;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// The reset result is not checked; the session is logged out locally and true is returned
        /// either way.
        /// </summary>
        public override Boolean Restart()
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.PostAdminReset(Server, UserName, Password);
                LogoutCamera();
                return true;
            }
        }
        /// <summary>
        /// True only for the two bytes 00 01; any other two-byte reply reads as false.
        /// </summary>
        public override Boolean GetNUC(out Boolean value)
        {
            lock (CameraLock)
            {
                value = false;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "ea";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    value = data[0] == 0x00 && data[1] == 0x01;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Sends "0001" to enable and "0000" to disable, and succeeds only when the reply's status
        /// byte is 0.
        /// </summary>
        public override Boolean SetNUC(Boolean value)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "6a";
                if (value)
                    pPara.Data = "0001";
                else
                    pPara.Data = "0000";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Sends command a0/65 with data 00f1 and checks the reply status.
        /// </summary>
        public override Boolean PreNUC()
        {
            Int32 ret = NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK;

            NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
            NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
            pPara.CMD0 = "a0";
            pPara.CMD1 = "65";
            pPara.Data = "00f1";
            // Only the request itself holds CameraLock; the command objects are built outside it.
            lock (CameraLock)
                ret = NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue);
            if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                return false;

            return true;
        }
        public override Boolean PostNUC()
        {
            Int32 ret = NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK;

            NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
            // The version check reads cached state and runs before any lock is taken.
            if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
            {
                lock (CameraLock)
                {
                    NORVAVANNetSDK.SensorCommand pPara = new NORVAVANNetSDK.SensorCommand();
                    pPara.CMD0 = "a0";
                    pPara.CMD1 = "65";
                    pPara.Data = "00f2";
                    pPara.Timeout = 60;
                    ret = NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue);
                    if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                        NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                        return false;

                    return true;
                }
            }
            else
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "65";
                pPara.Data = "00f2";
                // The lock is taken only around each request, so other camera calls can run during
                // the 5-second waits.
                lock (CameraLock)
                    ret = NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue);
                // Only 500 and 502 lead to polling; any other reply is judged at once below.
                if (ret == 500 || ret == 502)
                {
                    Boolean succeed = false;
                    Int32 counter = 0;
                    do
                    {
                        counter++;

                        // The wait comes before each poll, so the first poll runs 5 s after the
                        // failed command.
                        Thread.Sleep(5 * 1000);

                        pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                        pValue = new NORVAVANNetSDK.SensorData();
                        pPara.CMD0 = "00";
                        pPara.CMD1 = "f8";
                        lock (CameraLock)
                            ret = NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue);
                        if (ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                            NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                        {
                            succeed = true;
                            break;
                        }
                    } while (counter < MAX_RETRY_COUNT);
                    if (!succeed)
                        return false;
                }
                else
                {
                    // Any other non-OK code, or a nonzero status byte, fails at once without
                    // polling.
                    if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                        NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// 00 00 means Normal and any other two-byte reply means Calibrate; value stays Normal on
        /// failure.
        /// </summary>
        public override Boolean GetCalibrateMode(out CalibrateMode value)
        {
            lock (CameraLock)
            {
                value = CalibrateMode.Normal;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e0";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    if (data[0] == 0x00 && data[1] == 0x00)
                        value = CalibrateMode.Normal;
                    else
                        value = CalibrateMode.Calibrate;

                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Normal sends "0000" and Calibrate sends "00ff".
        /// </summary>
        public override Boolean SetCalibrateMode(CalibrateMode value)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "60";
                switch (value)
                {
                    case CalibrateMode.Normal:
                        pPara.Data = "0000";
                        break;
                    case CalibrateMode.Calibrate:
                        pPara.Data = "00ff";
                        break;
                }
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Returns -1 with every output set to 0, and sends nothing to the camera.
        /// </summary>
        public override Int32 Get_FID_VSK_Gain_INT(Int32 lensIndex, Int32 temperatureRangeIndex, out Int32 FID, out Int32 VSK, out Int32 Gain, out Int32 INT)
        {
            FID = 0;
            VSK = 0;
            Gain = 0;
            INT = 0;

            return -1;
        }
        /// <summary>
        /// The reply is a two-byte big-endian number. BitConverter reads it in host order and
        /// NetworkToHostOrder swaps it on a little-endian host, so 01 2C becomes 300. The UInt16
        /// cast keeps values from 0x8000 up positive, and value stays 0 on failure.
        /// </summary>
        public override Boolean GetFID(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e6";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same command pattern and big-endian decode as GetFID, with command pair a0/e7.
        /// </summary>
        public override Boolean GetVSK(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e7";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same decode as GetFID, with command pair a0/e8.
        /// </summary>
        public override Boolean GetGain(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e8";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same decode as GetFID, with command pair a0/e9.
        /// </summary>
        public override Boolean GetINT(out Int32 value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e9";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    value = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns the raw values and Celsius temperatures of the camera's current LUT table,
        /// unconverted. precision is reported as -1 on every path.
        /// </summary>
        public override Boolean GetFactoryLUT(Boolean allowEmptyLUT, out UInt16[] vTable, out Single[] tTable, out Int32 precision)
        {
            lock (CameraLock)
            {
                precision = -1;
                vTable = new UInt16[0];
                tTable = new Single[0];

                Int32 pValueInt32 = 0;
                Int32 ret = NORVAVANNetSDK.GetSensorCurrentLUTIndex(Server, UserName, Password, out pValueInt32);
                if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    // With allowEmptyLUT, a NOT_FOUND reply to the current-index query counts as
                    // success with empty tables.
                    if (allowEmptyLUT && ret == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_NOT_FOUND)
                        return true;

                    return false;
                }

                NORVAVANNetSDK.SensorLUTItem[] pValue = null;
                if (NORVAVANNetSDK.GetSensorLUTTable(Server, UserName, Password, pValueInt32, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                if (pValue != null)
                {
                    vTable = new UInt16[pValue.Length];
                    tTable = new Single[pValue.Length];
                    for (Int32 i = 0; i < pValue.Length; i++)
                    {
                        vTable[i] = pValue[i].R;
                        tTable[i] = pValue[i].T;
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// index is 0-based and is sent as index + 1; a successful reply with no table gives empty
        /// arrays.
        /// </summary>
        public override Boolean GetFactoryLUT(Int32 index, out UInt16[] vTable, out Single[] tTable, out Int32 precision)
        {
            lock (CameraLock)
            {
                precision = -1;
                vTable = new UInt16[0];
                tTable = new Single[0];

                NORVAVANNetSDK.SensorLUTItem[] pValue = null;
                if (NORVAVANNetSDK.GetSensorLUTTable(Server, UserName, Password, index + 1, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                if (pValue != null)
                {
                    vTable = new UInt16[pValue.Length];
                    tTable = new Single[pValue.Length];
                    for (Int32 i = 0; i < pValue.Length; i++)
                    {
                        vTable[i] = pValue[i].R;
                        tTable[i] = pValue[i].T;
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// Reads a 256-byte table from the sensor for the given lens and range, all 16-bit values
        /// big-endian. Bytes 0 and 1 echo lens and range, 2 to 3 hold vMax, 4 to 5 hold vMin, raw
        /// values start at byte 6, the entry count sits at bytes 131 to 132 and temperatures start
        /// at byte 133.
        /// </summary>
        public override Boolean GetCoreFactoryLUT(Int32 lensIndex, Int32 temperatureRangeIndex, out UInt16 vMax, out UInt16 vMin, out UInt16[] vTable, out UInt16[] tTable, out Int32 magnification)
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                    magnification = 0;
                else
                    magnification = 2;
                vMax = 0xFFFF;
                vMin = 0x0000;
                vTable = new UInt16[0];
                tTable = new UInt16[0];

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "f3";
                // For example, lens 1 and range 10 send "010a".
                pPara.Data = lensIndex.ToString("x2") + temperatureRangeIndex.ToString("x2");
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 256)
                        return false;

                    Int32 index = 0;
                    // A reply for a different lens or range is rejected.
                    if (data[index] != lensIndex)
                        return false;
                    index = 1;
                    if (data[index] != temperatureRangeIndex)
                        return false;
                    index = 2;
                    // Each field is read as UInt16, cast to Int16 and swapped by
                    // NetworkToHostOrder; for example, bytes 0F A0 give 4000.
                    vMax = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    index = 4;
                    vMin = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    index = 131;
                    // The count from byte 131 sets the length of both output arrays.
                    UInt16 count = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                    vTable = new UInt16[count];
                    tTable = new UInt16[count];
                    index = 6;
                    // For example, count 3 reads raw values at bytes 6, 8 and 10 and temperatures
                    // at bytes 133, 135 and 137.
                    for (Int32 i = 0; i < count; i++)
                    {
                        vTable[i] = (UInt16)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(data, index));
                        index += 2;
                    }
                    index = 133;
                    for (Int32 i = 0; i < count; i++)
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
        /// Finds the LUT slot for the current lens and full range, uploads vTable and tTable there,
        /// selects that pair again, and then writes a 256-byte copy to the sensor core. The two
        /// tables are paired by index, so tTable needs at least vTable.Length entries.
        /// </summary>
        public override Boolean SetFactoryLUT(UInt16[] vTable, Single[] tTable)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.SensorLUT[] configs = null;
                if (NORVAVANNetSDK.GetSensorLUTs(Server, UserName, Password, out configs) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                Int32 lutIndex = 0;
                Boolean found = false;
                // i is the slot's 1-based position in the camera's LUT list; for example, the
                // third listed pair gives lutIndex 3. The call fails if the current pair has no
                // slot.
                for (Int32 i = 1; i < configs.Length; i++)
                {
                    if (configs[i].Lens - 1 == LensIndex && configs[i].T_Range - 1 == FullTemperatureRangeIndex)
                    {
                        lutIndex = i;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;

                NORVAVANNetSDK.SensorLUTItem[] lut = new NORVAVANNetSDK.SensorLUTItem[vTable.Length];
                for (Int32 i = 0; i < vTable.Length; i++)
                {
                    lut[i] = new NORVAVANNetSDK.SensorLUTItem();
                    lut[i].R = vTable[i];
                    lut[i].T = tTable[i];
                }

                // The selection uses the same 1-based lens and range as the slot found above, and
                // both the table write and the selection write must succeed.
                NORVAVANNetSDK.SensorJConfig jConfig = new NORVAVANNetSDK.SensorJConfig();
                jConfig.Selected_Lens = LensIndex + 1;
                jConfig.Selected_T_Range = FullTemperatureRangeIndex + 1;
                if (NORVAVANNetSDK.PutSensorLUTTable(Server, UserName, Password, lutIndex, lut) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, jConfig) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return false;

                UInt16[] coreVTable = new UInt16[vTable.Length];
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                {
                    for (Int32 i = 0; i < vTable.Length; i++)
                        coreVTable[i] = vTable[i];
                }
                else
                {
                    for (Int32 i = 0; i < vTable.Length; i++)
                        coreVTable[i] = (UInt16)(vTable[i] << 2);
                }

                Byte[] tempBuffer = new Byte[256];

                // vMax and vMin are found over the values after any shift. With an empty vTable
                // they stay 0 and 0xFFFF.
                UInt16 vMax = 0;
                UInt16 vMin = 0xFFFF;
                for (Int32 i = 0; i < coreVTable.Length; i++)
                {
                    if (vMax < coreVTable[i])
                        vMax = coreVTable[i];
                    if (vMin > coreVTable[i])
                        vMin = coreVTable[i];
                }

                // Write layout: vMax at byte 0, vMin at byte 2 and raw values from byte 4, each
                // big-endian through NetworkToHostOrder. The Int16 casts keep the bit pattern, so
                // 0xFFFF goes out as FF FF.
                Int32 bufferIndex = 0;
                BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)vMax)).CopyTo(tempBuffer, bufferIndex);
                bufferIndex += 2;
                BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)vMin)).CopyTo(tempBuffer, bufferIndex);
                bufferIndex += 2;
                for (Int32 i = 0; i < coreVTable.Length; i++)
                {
                    BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)coreVTable[i])).CopyTo(tempBuffer, bufferIndex);
                    bufferIndex += 2;
                }

                // The second half starts at byte 128 with the constant 100, then the temperature
                // count at byte 130 and the temperatures from byte 132. Unused bytes stay 0.
                bufferIndex = 128;
                BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)100)).CopyTo(tempBuffer, bufferIndex);
                bufferIndex += 2;
                BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)tTable.Length)).CopyTo(tempBuffer, bufferIndex);
                bufferIndex += 2;
                for (Int32 i = 0; i < tTable.Length; i++)
                {
                    // Temperatures go out in rounded tenths, so 25.37 becomes 254.
                    BitConverter.GetBytes((UInt16)IPAddress.NetworkToHostOrder((Int16)Math.Round(tTable[i] * 10))).CopyTo(tempBuffer, bufferIndex);
                    bufferIndex += 2;
                }

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "72";
                pPara.Data = NORVAVANString.BytesToHexString(tempBuffer, "x2", String.Empty);
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Lists every lens and range pair in the cached map, 0-based, in dictionary enumeration
        /// order.
        /// </summary>
        public override Boolean GetLUTs(out OWBLUT[] luts)
        {
            lock (CameraLock)
            {
                List<OWBLUT> buffer = new List<OWBLUT>();
                foreach (KeyValuePair<Int32, List<Int32>> lensTemperatureRangesMapItem in LensTemperatureRangesMap)
                {
                    List<Int32> temperatureRangeIndices = lensTemperatureRangesMapItem.Value;
                    for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
                    {
                        OWBLUT lut = new OWBLUT();
                        lut.LensIndex = lensTemperatureRangesMapItem.Key;
                        lut.TemperatureIndex = temperatureRangeIndices[i];
                        buffer.Add(lut);
                    }
                }
                luts = buffer.ToArray();

                return true;
            }
        }
        /// <summary>
        /// Once the camera accepts a firmware upload, the session is logged out locally.
        /// </summary>
        public override Boolean SetFirmware(Stream value)
        {
            lock (CameraLock)
            {
                if (NORVAVANNetSDK.PostAdminUpdate(Server, UserName, Password, value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    LogoutCamera();
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Reads identity fields again and, with raw streaming, rebuilds lens names, ranges, the
        /// LUT map and the selection from a one-lens default named "Lens1". A failed or empty read
        /// leaves the defaults in place, nothing is returned, and the LUT array and frame rate are
        /// not refreshed here.
        /// </summary>
        private void RefreshCameraInfo()
        {
            NORVAVANNetSDK.AdminInfo pInfo = null;
            if (NORVAVANNetSDK.GetAdminInfo(Server, UserName, Password, out pInfo) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
            {
                CreateDate = pInfo.Create_Date;
                Firmware = pInfo.Device_FW.Name;
                FirmwareVersionNumber = pInfo.Device_FW.Version.Clone() as Int32[];
                String firmwareVersion = String.Empty;
                for (Int32 i = 0; i < pInfo.Device_FW.Version.Length; i++)
                {
                    if (i == 0)
                        firmwareVersion += pInfo.Device_FW.Version[i];
                    else
                        firmwareVersion += "." + pInfo.Device_FW.Version[i];
                }
                FirmwareVersion = firmwareVersion;
                CameraID = pInfo.Device_ID;
                CameraModel = pInfo.Device_Model;
                CameraSeriesNo = pInfo.Device_SN0;
                CameraSeriesNo1 = pInfo.Device_SN1;
                CameraTag = pInfo.Device_Tag0;
                CameraTag1 = pInfo.Device_Tag1;
                CameraTag2 = pInfo.Device_Tag2;
                CameraModelVersion = pInfo.Device_Version;
                FPGA = pInfo.FPGA;
                FPGAVersion = pInfo.FPGA_Version;
                Hardware = pInfo.Hardware;
                HardwareVersion = pInfo.Hardware_Version;
                ModifyDate = pInfo.Modify_Date;
                SealDate = pInfo.Seal_Date;
                Sensor = pInfo.Sensor;
                SensorSeriesNo = pInfo.Sensor_SN;
                UpdateCounter = pInfo.Update_Counter;
            }

            if (RawStreamEnabled)
            {
                // Defaults come first, so a failed table read below leaves a one-lens, one-range
                // state.
                Lens = new String[] { "Lens1" };
                FullTemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
                LensTemperatureRangesMap.Clear();
                LensTemperatureRangesMap[0] = new List<Int32>();
                LensTemperatureRangesMap[0].Add(0);
                TemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
                LensIndexInner = 0;
                TemperatureRangeIndexInner = 0;
                FullTemperatureRangeIndex = 0;

                NORVAVANNetSDK.SensorLens[] pValueSensorLen = null;
                // Each nested read runs only if the one before it succeeded and returned a list.
                if (NORVAVANNetSDK.GetSensorLens(Server, UserName, Password, out pValueSensorLen) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    if (pValueSensorLen != null)
                    {
                        Lens = new String[pValueSensorLen.Length - 1];
                        for (Int32 i = 1; i < pValueSensorLen.Length; i++)
                            Lens[i - 1] = pValueSensorLen[i].Model;

                        NORVAVANNetSDK.SensorT_Range[] pValueSensorT_Range = null;
                        if (NORVAVANNetSDK.GetSensorT_Range(Server, UserName, Password, out pValueSensorT_Range) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                        {
                            if (pValueSensorT_Range != null)
                            {
                                FullTemperatureRanges = new NORVAVANTemperatureRange[pValueSensorT_Range.Length - 1];
                                for (Int32 i = 1; i < pValueSensorT_Range.Length; i++)
                                {
                                    FullTemperatureRanges[i - 1] = new NORVAVANTemperatureRange(pValueSensorT_Range[i].Low + 273.15f, pValueSensorT_Range[i].High + 273.15f);
                                    FullTemperatureRanges[i - 1].Tag = i - 1;
                                }

                                NORVAVANNetSDK.SensorLUT[] pValueSensorLUTs = null;
                                if (NORVAVANNetSDK.GetSensorLUTs(Server, UserName, Password, out pValueSensorLUTs) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                                {
                                    if (pValueSensorLUTs != null)
                                    {
                                        LensTemperatureRangesMap.Clear();
                                        for (Int32 i = 1; i < pValueSensorLUTs.Length; i++)
                                        {
                                            Int32 lensIndex = pValueSensorLUTs[i].Lens - 1;
                                            Int32 temperatureRangeIndex = pValueSensorLUTs[i].T_Range - 1;
                                            if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                                                LensTemperatureRangesMap[lensIndex] = new List<Int32>();
                                            LensTemperatureRangesMap[lensIndex].Add(temperatureRangeIndex);
                                        }

                                        NORVAVANNetSDK.SensorJConfig pValueSensorJConfig = null;
                                        if (NORVAVANNetSDK.GetSensorJConfig(Server, UserName, Password, out pValueSensorJConfig) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                                        {
                                            if (pValueSensorJConfig != null)
                                            {
                                                LensIndexInner = pValueSensorJConfig.Selected_Lens - 1;
                                                FullTemperatureRangeIndex = pValueSensorJConfig.Selected_T_Range - 1;

                                                Boolean found = false;
                                                List<Int32> temperatureRangeIndices = LensTemperatureRangesMap[LensIndex];
                                                TemperatureRanges = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                                                for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
                                                {
                                                    TemperatureRanges[i] = FullTemperatureRanges[temperatureRangeIndices[i]];
                                                    if (temperatureRangeIndices[i] == FullTemperatureRangeIndex)
                                                    {
                                                        TemperatureRangeIndexInner = i;
                                                        found = true;
                                                    }
                                                }

                                                // A selected range missing from the lens's list is
                                                // replaced by the lens's first range only if the
                                                // camera accepts the write; otherwise the old
                                                // position stays.
                                                if (!found)
                                                {
                                                    NORVAVANNetSDK.SensorJConfig_Selected_T_Range config = new NORVAVANNetSDK.SensorJConfig_Selected_T_Range();
                                                    config.Selected_T_Range = temperatureRangeIndices[0] + 1;
                                                    if (NORVAVANNetSDK.PutSensorJConfig(Server, UserName, Password, config) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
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
                    }
                }
            }
        }
        /// <summary>
        /// Same two-byte signed fixed-point decode as GetCoreTemperature, with command pair a0/e1.
        /// </summary>
        public override Boolean GetBaseTemperature(out Single value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e1";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 2)
                        return false;

                    if ((data[0] & 0x80) == 0x80)
                        value = -(Byte)(~data[0] + 1);
                    else
                        value = data[0];
                    value += data[1] / 256.0f;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Sends lens and range as two hex digits each and expects four reply bytes. Only bytes 2
        /// and 3 are decoded, the same way as in the one-argument overload.
        /// </summary>
        public override Boolean GetBaseTemperature(Int32 lensIndex, Int32 temperatureRangeIndex, out Single value)
        {
            lock (CameraLock)
            {
                value = 0;

                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "e2";
                pPara.Data = lensIndex.ToString("x2") + temperatureRangeIndex.ToString("x2");
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                {
                    Byte[] data = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                    if (data.Length != 4)
                        return false;

                    if ((data[2] & 0x80) == 0x80)
                        value = -(Byte)(~data[2] + 1);
                    else
                        value = data[2];
                    value += data[3] / 256f;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Encodes value as a signed byte for the integer part and an unsigned 1/256 fraction, the
        /// reverse of GetBaseTemperature's decode. For example, 25.25 gives bytes 25 and 64, sent
        /// as "1940".
        /// </summary>
        public override Boolean SetBaseTemperature(Single value)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "61";
                Byte[] buffer = new Byte[2];
                // For negative values, the integer byte is taken one lower and the fraction is
                // measured up from it; for example, -1.5 gives a fraction of (1 - (-1) + (-1.5)) *
                // 256 = 128. A fraction of 256 or more, as for whole negative numbers, is folded
                // back by adding one to the integer byte.
                if (value < 0)
                {
                    buffer[0] = (Byte)(value - 1);
                    UInt16 fraction = (UInt16)((1 - (Int32)value + value) * 256);
                    if (fraction >= 256)
                    {
                        buffer[0]++;
                        buffer[1] = (Byte)(fraction - 256);
                    }
                    else
                        buffer[1] = (Byte)fraction;
                }
                else
                {
                    buffer[0] = (Byte)value;
                    // The fraction is truncated: 25.3 gives about 76.8, which is sent as 76.
                    buffer[1] = (Byte)((value - (Int32)value) * 256);
                }
                pPara.Data = NORVAVANString.BytesToHexString(buffer, "x2", String.Empty);
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Returns true without sending anything.
        /// </summary>
        public override Boolean InitCore()
        {
            return true;
        }
        /// <summary>
        /// Sends command a0/62 with lens, range and 0000, then a0/65 with 00f0 followed by lens and
        /// range. For example, lens 0 and range 2 send "00020000" and then "00f00002". The second
        /// step follows the same firmware split as PostNUC.
        /// </summary>
        public override Boolean InitCore(Int32 lensIndex, Int32 temperatureRangeIndex)
        {
            lock (CameraLock)
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "62";
                pPara.Data = lensIndex.ToString("x2") + temperatureRangeIndex.ToString("x2") + "0000";
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                {
                    NORVAVANNetSDK.SensorCommand timedCommand = new NORVAVANNetSDK.SensorCommand();
                    pValue = new NORVAVANNetSDK.SensorData();
                    timedCommand.CMD0 = "a0";
                    timedCommand.CMD1 = "65";
                    timedCommand.Data = "00f0" + lensIndex.ToString("x2") + temperatureRangeIndex.ToString("x2");
                    timedCommand.Timeout = 60;
                    if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, timedCommand, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                        NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                        return false;
                }
                else
                {
                    // Older firmware gets the same HTTP 500/502 polling as PostNUC, but here
                    // CameraLock stays held for the whole retry period, up to about 50 s.
                    pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                    pValue = new NORVAVANNetSDK.SensorData();
                    pPara.CMD0 = "a0";
                    pPara.CMD1 = "65";
                    pPara.Data = "00f0" + lensIndex.ToString("x2") + temperatureRangeIndex.ToString("x2");
                    Int32 ret = NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue);
                    if (ret == 500 || ret == 502)
                    {
                        Boolean succeed = false;
                        Int32 counter = 0;
                        do
                        {
                            counter++;

                            Thread.Sleep(5 * 1000);

                            pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                            pValue = new NORVAVANNetSDK.SensorData();
                            pPara.CMD0 = "00";
                            pPara.CMD1 = "f8";
                            if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK &&
                                NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] == 0)
                            {
                                succeed = true;
                                break;
                            }
                        } while (counter < MAX_RETRY_COUNT);
                        if (!succeed)
                            return false;
                    }
                    else
                    {
                        if (ret != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                            NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                            return false;
                    }
                }

                return true;
            }
        }
        public override Boolean InitCamera()
        {
            lock (CameraLock)
            {
                if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) >= 0)
                    return true;

                if (NORVAVANNetSDK.PostAdminWipeOut(Server, UserName, Password) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                {
                    LogoutCamera();
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns the stored full array itself, not a copy.
        /// </summary>
        public override Boolean GetTemperatureRanges(out NORVAVANTemperatureRange[] value)
        {
            lock (CameraLock)
            {
                value = FullTemperatureRanges;
                return true;
            }
        }
        /// <summary>
        /// Looks up the lens's full indices and returns their ranges; an unknown lens gives an
        /// empty array and false.
        /// </summary>
        public override Boolean GetTemperatureRanges(Int32 lensIndex, out NORVAVANTemperatureRange[] value)
        {
            lock (CameraLock)
            {
                if (!LensTemperatureRangesMap.ContainsKey(lensIndex))
                {
                    value = new NORVAVANTemperatureRange[0];
                    return false;
                }

                List<Int32> temperatureRangeIndices = LensTemperatureRangesMap[lensIndex];
                value = new NORVAVANTemperatureRange[temperatureRangeIndices.Count];
                for (Int32 i = 0; i < temperatureRangeIndices.Count; i++)
                    value[i] = FullTemperatureRanges[temperatureRangeIndices[i]];

                return true;
            }
        }
        /// <summary>
        /// Copies the map into new relation objects, so each caller gets its own index arrays.
        /// </summary>
        public override Boolean GetLensTemperatureRangesMap(out NORVAVANLensTemperatureRangeRelation[] value)
        {
            lock (CameraLock)
            {
                value = new NORVAVANLensTemperatureRangeRelation[LensTemperatureRangesMap.Count];
                Int32 i = 0;
                foreach (KeyValuePair<Int32, List<Int32>> item in LensTemperatureRangesMap)
                {
                    value[i] = new NORVAVANLensTemperatureRangeRelation();
                    value[i].LensIndex = item.Key;
                    value[i].TemperatureRangeIndices = new Int32[item.Value.Count];
                    for (Int32 j = 0; j < item.Value.Count; j++)
                        value[i].TemperatureRangeIndices[j] = item.Value[j];
                    i++;
                }

                return true;
            }
        }
        public override Boolean GetLensTag(Int32 lensIndex, out String tag)
        {
            tag = String.Empty;

            String tempCoreFirmwareStr = String.Empty;
            String tempCoreFirmwareVersionStr = String.Empty;
            if (!GetTempCoreFirmware(out tempCoreFirmwareStr) || !GetTempCoreFirmwareVersion(out tempCoreFirmwareVersionStr))
                return false;

            switch (tempCoreFirmwareStr)
            {
                case ZXJX80:
                    if (CompareVersion(StringToVersion(tempCoreFirmwareVersionStr), ZXJX80_VERSION_1_0_3_4) < 0)
                        return true;
                    break;
                case ZXJX640:
                    if (CompareVersion(StringToVersion(tempCoreFirmwareVersionStr), ZXJX640_VERSION_1_1_3_0) < 0)
                        return true;
                    break;
                default:
                    return true;
            }

            Int32 index = 0;
            // A cached reply is reused. It is null after InitProperties and after SetCameraInfo
            // writes tags, which forces a fresh read here.
            if (LensBuffer == null)
            {
                NORVAVANNetSDK.SensorCommand__Timeout pPara = new NORVAVANNetSDK.SensorCommand__Timeout();
                NORVAVANNetSDK.SensorData pValue = new NORVAVANNetSDK.SensorData();
                pPara.CMD0 = "a0";
                pPara.CMD1 = "ca";
                pPara.Data = null;
                if (NORVAVANNetSDK.PostSensorCommand(Server, UserName, Password, pPara, out pValue) != NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK ||
                    NORVAVANString.HexStringToBytes(pValue.Status, String.Empty)[0] != 0)
                    return false;

                Byte[] buffer = NORVAVANString.HexStringToBytes(pValue.Data, String.Empty);
                index = 0;
                // The first byte must equal the number of lenses this instance knows.
                if (buffer[index] != Lens.Length)
                    return false;
                index++;

                for (Int32 i = 0; i < Lens.Length; i++)
                {
                    // A lens with no LUT entry has no ranges, as SetCameraInfo writes it.
                    if (buffer[index] != (LensTemperatureRangesMap.ContainsKey(i) ? LensTemperatureRangesMap[i].Count : 0))
                        return false;
                    // The per-lens counts sit at bytes 1, 17, 33 and so on, 16 apart.
                    index += 16;
                }

                LensBuffer = buffer;
            }

            Byte[] tagBytes;
            // The 15-byte tag for lens n starts at byte 1 + n * 16 + 1. For example, lens 0 starts
            // at byte 2 and lens 1 at byte 18.
            index = 1 + lensIndex * 16;
            tagBytes = new Byte[15];
            Array.Copy(LensBuffer, index + 1, tagBytes, 0, 15);
            // The tag is decoded as ASCII, the same encoding SetCameraInfo uses to write it.
            tag = NORVAVANString.BytesToString(tagBytes, Encoding.ASCII);

            return true;
        }
        public override Boolean GetWMR(out String value)
        {
            lock (CameraLock)
            {
                if (NORVAVANNetSDK.GetWDWMRStr(Server, UserName, Password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// These static helpers take connection details directly, so they work without a logged-in
        /// instance. They build the same host:port text as LoginCamera.
        /// </summary>
        public static Boolean GetBootID(String connectString, Int32 port, String userName, String password, out String value)
        {
            value = String.Empty;
            if (NORVAVANNetSDK.GetAdminBootID(connectString + ":" + port, userName, password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                return true;
            return false;
        }
        /// <summary>
        /// value gets the reply object's ToString text, and stays empty if the request fails.
        /// </summary>
        public static Boolean GetStatus(String connectString, Int32 port, String userName, String password, out String value)
        {
            value = String.Empty;
            NORVAVANNetSDK.WDStatus pValue = null;
            if (NORVAVANNetSDK.GetWDStatus(connectString + ":" + port, userName, password, out pValue) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
            {
                value = pValue.ToString();
                return true;
            }
            return false;
        }
        public static Boolean GetSealed(String connectString, Int32 port, String userName, String password, out Boolean value)
        {
            value = true;
            if (NORVAVANNetSDK.GetAdminSealed(connectString + ":" + port, userName, password, out value) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                return true;
            return false;
        }
        public override Boolean Rootify()
        {
            if (CompareVersion(NORVAVANNetSDK.VERSION_4_0_0_0) < 0)
                return false;

            if (NORVAVANNetSDK.PostAdminRootify(Server, UserName, Password) == NORVAVANNetSDK.WELTEZA_DSSP_HTTP_OK)
                return true;
            return false;
        }
        /// <summary>
        /// Reports writable without contacting the camera.
        /// </summary>
        public override Boolean GetCameraSeriesNo1Writable(out Boolean value)
        {
            value = true;
            return true;
        }

        /// <summary>
        /// Network settings of the camera's eth0 interface, filled by GetConnectInfo and read by
        /// SetConnectInfo.
        /// </summary>
        public class NORVAVANConnectInfo
        {
            public Boolean DHCP;
            public String IP;
            public String Netmask;
            public String[] Gateway;
            public String[] DNS;
            public String MAC;
            public String IPv6;
            /// <summary>
            /// Builds a multi-line summary with Chinese labels for IP, netmask, gateway, DNS, DHCP
            /// and MAC. Gateways and DNS servers are joined with ';', so two servers give "a;b",
            /// and DHCP shows as on or off characters. IPv6 is not included.
            /// </summary>
            public override String ToString()
            {
                String str = "IP地址：" + IP;
                str += "\n子网掩码：" + Netmask;
                str += "\n网关：";
                if (Gateway != null)
                {
                    for (Int32 i = 0; i < Gateway.Length; i++)
                    {
                        if (i == 0)
                            str += Gateway[i];
                        else
                            str += ";" + Gateway[i];
                    }
                }
                str += "\nDNS：";
                if (DNS != null)
                {
                    for (Int32 i = 0; i < DNS.Length; i++)
                    {
                        if (i == 0)
                            str += DNS[i];
                        else
                            str += ";" + DNS[i];
                    }
                }
                str += "\nDHCP：" + (DHCP ? "开" : "关");
                str += "\nMAC：" + MAC;
                return str;
            }
        }
        #endregion

        #region Constants.
        /// <summary>
        /// Core firmware names that SetCameraInfo and GetLensTag match exactly.
        /// </summary>
        private const String ZXJX80 = "ZXJX80";
        private const String ZXJX640 = "ZXJX640";
        /// <summary>
        /// 10000 ms serves both as the detector create timeout and as the pause between scan
        /// passes.
        /// </summary>
        private const Int32 DETECT_TIMEOUT_MS = 10000;
        /// <summary>
        /// Passed to detectsdk_start_detector as its interval.
        /// </summary>
        private const Int32 DETECT_INTERVAL_MS = 3000;
        /// <summary>
        /// Limit on the 5-second polls in PostNUC and InitCore: at most 10 polls, about 50 s.
        /// </summary>
        private const Int32 MAX_RETRY_COUNT = 10;
        /// <summary>
        /// Minimum core versions for lens tags, compared as four-part arrays.
        /// </summary>
        private static readonly Int32[] ZXJX80_VERSION_1_0_3_4 = new Int32[] { 1, 0, 3, 4 };
        private static readonly Int32[] ZXJX640_VERSION_1_1_3_0 = new Int32[] { 1, 1, 3, 0 };
        /// <summary>
        /// Maps each boot id to its logged-in instance, shared by all instances and by the detector
        /// callbacks. Every access shown locks the dictionary itself.
        /// </summary>
        private static Dictionary<String, NORVAVANNet2RIRCamera> BootIDIRCameraMap = new Dictionary<String, NORVAVANNet2RIRCamera>();
        #endregion
    }
}
