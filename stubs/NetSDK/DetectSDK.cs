// Stand-in for the network camera SDK's device detector NORVAVAN.NetSDK.DetectSDK, which
// OWBIRCameraDetectControl and NORVAVANNet2RIRCamera call. The real detector listens on a local
// adapter for camera announcements; this one, bound to any address of this machine, finds the one
// simulated network camera (SimulatedCamera.Net, at the loopback address). A background thread
// looks again every interval and reports a node that appears (online) or whose boot id has gone,
// as after a reboot (offline), to the callbacks with the user data they were registered with.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace NORVAVAN.NetSDK
{
    public static class DetectSDK
    {
        public const Int32 DETECTSDK_OK = 0;
        public const Int32 DETECTSDK_ERROR = -1;
        public const Int32 DETECTSDK_INVALID_HANDLE = -2;

        private const Int32 ID_SIZE = 16;
        private const Int32 ADDR_SIZE = 16;
        private const Int32 TEXT_SIZE = 32;

        /// <summary>
        /// Node status: the node's version has been checked.
        /// </summary>
        public const Int32 NODE_STATUS_VERSION_CHECKED = 1;

        [StructLayout(LayoutKind.Sequential)]
        public struct detectsdk_st_node_info
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ID_SIZE)]
            public Byte[] node_boot_id;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ID_SIZE)]
            public Byte[] node_uuid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADDR_SIZE)]
            public Byte[] node_addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADDR_SIZE)]
            public Byte[] node_static_addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADDR_SIZE)]
            public Byte[] node_netmask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = TEXT_SIZE)]
            public Byte[] node_sn;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = TEXT_SIZE)]
            public Byte[] node_model;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = TEXT_SIZE)]
            public Byte[] node_version;
            /// <summary>Netmask prefix length.</summary>
            public Int32 node_prefix;
            public Int32 node_status;
        }

        public delegate void detectsdk_cb_device_online(ref detectsdk_st_node_info node, IntPtr user_data);
        public delegate void detectsdk_cb_device_offline(ref detectsdk_st_node_info node, IntPtr user_data);

        private class Detector
        {
            public String LocalIPv4;
            public Int32 IntervalMs;
            public detectsdk_cb_device_online Online;
            public IntPtr OnlineUserData;
            public detectsdk_cb_device_offline Offline;
            public IntPtr OfflineUserData;
            public Thread Thread;
            public volatile Boolean Running;
            public readonly AutoResetEvent Wake = new AutoResetEvent(false);
            public readonly List<detectsdk_st_node_info> Nodes = new List<detectsdk_st_node_info>();
        }

        private static readonly Dictionary<IntPtr, Detector> Detectors = new Dictionary<IntPtr, Detector>();
        private static Int64 LastHandle;

        private static Detector Find(IntPtr h)
        {
            lock (Detectors)
            {
                Detector detector;
                return Detectors.TryGetValue(h, out detector) ? detector : null;
            }
        }

        /// <summary>
        /// What an announcement of the simulated camera carries.
        /// </summary>
        private static detectsdk_st_node_info Announce(SimulatedCamera camera)
        {
            detectsdk_st_node_info node = new detectsdk_st_node_info();
            node.node_boot_id = camera.BootID;
            node.node_uuid = camera.NodeUUID;
            node.node_addr = SimulatedSensorCore.Text(SimulatedCamera.IP, ADDR_SIZE);
            node.node_static_addr = SimulatedSensorCore.Text(camera.StaticIP, ADDR_SIZE);
            node.node_netmask = SimulatedSensorCore.Text(camera.StaticNetmask, ADDR_SIZE);
            node.node_sn = SimulatedSensorCore.Text(camera.SeriesNo, TEXT_SIZE);
            node.node_model = SimulatedSensorCore.Text(camera.Model, TEXT_SIZE);
            node.node_version = SimulatedSensorCore.Text(camera.NodeVersion, TEXT_SIZE);
            node.node_prefix = SimulatedCamera.PREFIX;
            node.node_status = NODE_STATUS_VERSION_CHECKED;
            return node;
        }

        private static Boolean SameNode(detectsdk_st_node_info a, detectsdk_st_node_info b)
        {
            return Convert.ToBase64String(a.node_boot_id) == Convert.ToBase64String(b.node_boot_id);
        }

        /// <summary>
        /// One look: nodes heard now, compared with those known before; new ones are reported
        /// online, vanished ones offline.
        /// </summary>
        private static void Scan(Detector detector)
        {
            List<detectsdk_st_node_info> heard = new List<detectsdk_st_node_info>();
            if (NORVAVANNetSDK.IsThisMachine(detector.LocalIPv4))
                heard.Add(Announce(SimulatedCamera.Net));

            List<detectsdk_st_node_info> appeared;
            List<detectsdk_st_node_info> vanished;
            lock (detector)
            {
                appeared = heard.FindAll(h => !detector.Nodes.Exists(n => SameNode(n, h)));
                vanished = detector.Nodes.FindAll(n => !heard.Exists(h => SameNode(h, n)));
                detector.Nodes.Clear();
                detector.Nodes.AddRange(heard);
            }
            foreach (detectsdk_st_node_info node in vanished)
            {
                detectsdk_st_node_info n = node;
                if (detector.Offline != null)
                    detector.Offline(ref n, detector.OfflineUserData);
            }
            foreach (detectsdk_st_node_info node in appeared)
            {
                detectsdk_st_node_info n = node;
                detector.Online(ref n, detector.OnlineUserData);
            }
        }

        private static void Run(Object state)
        {
            Detector detector = (Detector)state;
            while (detector.Running)
            {
                detector.Wake.WaitOne(detector.IntervalMs);
                if (!detector.Running)
                    break;
                Scan(detector);
            }
        }

        /// <summary>
        /// Creates a detector on the local adapter with address localIPv4. The simulated camera
        /// answers at once, so the reply timeout is not waited for.
        /// </summary>
        public static Int32 detectsdk_create_detector(String localIPv4, Int32 timeoutMs, out IntPtr h)
        {
            h = IntPtr.Zero;
            System.Net.IPAddress address;
            if (!System.Net.IPAddress.TryParse(localIPv4, out address))
                return DETECTSDK_ERROR;
            Detector detector = new Detector();
            detector.LocalIPv4 = localIPv4;
            lock (Detectors)
            {
                h = new IntPtr(++LastHandle);
                Detectors[h] = detector;
            }
            return DETECTSDK_OK;
        }
        /// <summary>
        /// The same call with the timeout as an unsigned value and the handle passed by reference.
        /// </summary>
        public static Int32 detectsdk_create_detector(String localIPv4, UInt32 timeoutMs, ref IntPtr h)
        {
            return detectsdk_create_detector(localIPv4, (Int32)timeoutMs, out h);
        }
        /// <summary>
        /// Starts detecting: the first look is taken at once (its nodes are reported online before
        /// this returns), then one every intervalMs on a background thread.
        /// </summary>
        public static Int32 detectsdk_start_detector(IntPtr h, Int32 intervalMs, detectsdk_cb_device_online cb, IntPtr user_data)
        {
            Detector detector = Find(h);
            if (detector == null)
                return DETECTSDK_INVALID_HANDLE;
            lock (detector)
            {
                detector.IntervalMs = intervalMs;
                detector.Online = cb;
                detector.OnlineUserData = user_data;
                detector.Nodes.Clear();
                detector.Running = true;
            }
            Scan(detector);
            detector.Thread = new Thread(Run);
            detector.Thread.IsBackground = true;
            detector.Thread.Name = "DetectSDK " + detector.LocalIPv4;
            detector.Thread.Start(detector);
            return DETECTSDK_OK;
        }
        public static Int32 detectsdk_set_device_offline_listener(IntPtr h, detectsdk_cb_device_offline cb, IntPtr user_data)
        {
            Detector detector = Find(h);
            if (detector == null)
                return DETECTSDK_INVALID_HANDLE;
            lock (detector)
            {
                detector.Offline = cb;
                detector.OfflineUserData = user_data;
            }
            return DETECTSDK_OK;
        }
        /// <summary>
        /// Copies up to count known nodes into buffer (records of Marshal.SizeOf(node)) and sets
        /// count to the number copied.
        /// </summary>
        public static Int32 detectsdk_get_detected_nodes(IntPtr h, IntPtr buffer, ref Int32 count)
        {
            Detector detector = Find(h);
            if (detector == null)
            {
                count = 0;
                return DETECTSDK_INVALID_HANDLE;
            }
            Int32 size = Marshal.SizeOf(typeof(detectsdk_st_node_info));
            lock (detector)
            {
                Int32 n = Math.Min(count, detector.Nodes.Count);
                for (Int32 i = 0; i < n; i++)
                    Marshal.StructureToPtr(detector.Nodes[i], buffer + i * size, false);
                count = n;
            }
            return DETECTSDK_OK;
        }
        /// <summary>
        /// Forgets the known nodes, so that the next look reports every node online again.
        /// </summary>
        public static Int32 detectsdk_refresh(IntPtr h)
        {
            Detector detector = Find(h);
            if (detector == null)
                return DETECTSDK_INVALID_HANDLE;
            lock (detector)
                detector.Nodes.Clear();
            if (detector.Running)
                detector.Wake.Set();
            return DETECTSDK_OK;
        }
        public static Int32 detectsdk_stop_detector(IntPtr h)
        {
            Detector detector = Find(h);
            if (detector == null)
                return DETECTSDK_INVALID_HANDLE;
            detector.Running = false;
            detector.Wake.Set();
            Thread thread = detector.Thread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            detector.Thread = null;
            return DETECTSDK_OK;
        }
        public static Int32 detectsdk_destroy_detector(IntPtr h)
        {
            if (Find(h) == null)
                return DETECTSDK_INVALID_HANDLE;
            detectsdk_stop_detector(h);
            lock (Detectors)
                Detectors.Remove(h);
            return DETECTSDK_OK;
        }
    }
}
