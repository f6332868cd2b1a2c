/*
 * Shows infrared cameras found over Ethernet, USB and zUSB in one grouped, sortable ListView and
 * keeps that list current. StartDetector records which transports to scan, fills the list at once
 * and arms a timer whose ticks repeat RefreshIRCameraList; StopDetector disarms the timer and
 * releases every native Ethernet detector. For Ethernet, one DetectSDK detector is kept per local
 * IPv4 address, and rows also change asynchronously through the DoOnline and DoOffline callbacks,
 * which move onto the UI thread first. USB and zUSB rows are rebuilt by mark-and-sweep, and
 * GetIRCameraInfo turns a row back into a camera description.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Runtime.InteropServices;


using NORVAVAN.NetSDK;
using NORVAVAN.UsbSDK;
using NORVAVAN.ZUsbSDK;

using detectsdk_st_node_info = NORVAVAN.NetSDK.DetectSDK.detectsdk_st_node_info;
using detectsdk_cb_device_online = NORVAVAN.NetSDK.DetectSDK.detectsdk_cb_device_online;
using detectsdk_cb_device_offline = NORVAVAN.NetSDK.DetectSDK.detectsdk_cb_device_offline;


namespace NORVAVAN.IRCamera
{
    public partial class OWBIRCameraDetectControl : UserControl
    {
        #region 成员变量

        /// <summary>
        /// The timeout goes to detectsdk_create_detector and the interval goes to
        /// detectsdk_start_detector; REFRESH_INTERVAL_MS replaces the designer's 10000 ms timer
        /// interval once StartDetector runs.
        /// </summary>
        private const int DETECT_TIMEOUT_MS = 10000;
        private const int DETECT_INTERVAL_MS = 3000;
        private const int REFRESH_INTERVAL_MS = 15000;

        /// <summary>
        /// Sub-item indices in the same order as the designer's columns: Address, MAC, Interface,
        /// Model, SeriesNo, Version, then Prefix and Status, which the designer gives zero width so
        /// they carry data without being shown.
        /// </summary>
        private const int COLUMN_ADDRESS = 0;
        private const int COLUMN_MAC = 1;
        private const int COLUMN_INTERFACE = 2;
        private const int COLUMN_CAMERATYPE = 3;
        private const int COLUMN_SERIESNO = 4;
        private const int COLUMN_VERSION = 5;
        private const int COLUMN_PREFIX = 6;
        private const int COLUMN_STATUS = 7;

        private const string FIRMWAREPREFIX = "iir-fw-";

        /// <summary>
        /// Threshold for DetectVersionStatus: a node whose result is &gt;= 0 shows node_static_addr
        /// in the Address column, any other node shows node_addr.
        /// </summary>
        private static readonly int[] VERSION_4_0_2_6 = new int[] { 4, 0, 2, 6 };

        /// <summary>
        /// Windows IP Helper ARP lookup that fills pMacAddr with the hardware address of DestIP,
        /// resolved from the SrcIP interface; both addresses are passed as the 32-bit value built
        /// from GetAddressBytes.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
        private static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Every row is put in the group of its transport, and group identity is how refresh,
        /// callbacks and GetIRCameraInfo tell rows apart; the group also decides what the row's Tag
        /// holds, a node struct for Ethernet and an address string for the two USB kinds.
        /// </summary>
        private ListViewGroup lvgNet2IRCamera = new ListViewGroup("Ethernet+", HorizontalAlignment.Left);
        private ListViewGroup lvgUsb2IRCamera = new ListViewGroup("USB+", HorizontalAlignment.Left);
        private ListViewGroup lvgZUsbIRCamera = new ListViewGroup("zUSB", HorizontalAlignment.Left);

        /// <summary>
        /// Column of the current sort; ColumnClick compares the clicked column with it to choose
        /// between switching column and flipping direction.
        /// </summary>
        private int _SortColumn;
        private int SortColumn
        {
            get { return _SortColumn; }
            set { _SortColumn = value; }
        }
        /// <summary>
        /// 排序方式(false为降序，true为升序)
        /// </summary>
        private bool _Ascending;
        private bool Ascending
        {
            get { return _Ascending; }
            set { _Ascending = value; }
        }
        /// <summary>
        /// Bit flags of the transports to scan; each section of RefreshIRCameraList, and
        /// DetectVersionStatus, tests its own bit, so a combined value runs several sections.
        /// </summary>
        private DetectType _DetectType;
        private DetectType DetectType
        {
            get { return _DetectType; }
            set { _DetectType = value; }
        }
        /// <summary>
        /// One entry per local IPv4 address that has a running native detector; entries are added
        /// and swept in RefreshIRCameraList and all released in StopDetector.
        /// </summary>
        private List<NORVAVANDetector> _HDetectors;
        private List<NORVAVANDetector> HDetectors
        {
            get { return _HDetectors; }
            set { _HDetectors = value; }
        }
        /// <summary>
        /// The delegates handed to native code live in fields so they stay referenced for the
        /// control's lifetime and are not collected while the SDK may still call them.
        /// </summary>
        private detectsdk_cb_device_online _OnlineCallback;
        private detectsdk_cb_device_online OnlineCallback
        {
            get { return _OnlineCallback; }
            set { _OnlineCallback = value; }
        }
        private detectsdk_cb_device_offline _OfflineCallback;
        private detectsdk_cb_device_offline OfflineCallback
        {
            get { return _OfflineCallback; }
            set { _OfflineCallback = value; }
        }
        /// <summary>
        /// Shared marker for mark-and-sweep: only whether a Tag refers to this object or is null
        /// matters, never its content.
        /// </summary>
        private object tag = new object();

        #endregion

        #region 类初始化

        /// <summary>
        /// Groups are registered before any item uses them. The default sort is ascending by
        /// address, and the scan type is Ethernet only until StartDetector sets another.
        /// </summary>
        public OWBIRCameraDetectControl()
        {
            InitializeComponent();
            lvIRCameraList.Groups.AddRange(new ListViewGroup[] { lvgNet2IRCamera, lvgUsb2IRCamera, lvgZUsbIRCamera });
            //ListViewItemSorter

            SortColumn = COLUMN_ADDRESS;
            Ascending = true;
            lvIRCameraList.ListViewItemSorter = new NORVAVANListViewItemComparer(SortColumn, Ascending);

            DetectType = DetectType.IR_Ethernet2;
            HDetectors = new List<NORVAVANDetector>();
            OnlineCallback = new detectsdk_cb_device_online(DoOnline);
            OfflineCallback = new detectsdk_cb_device_offline(DoOffline);
        }

        #endregion

        #region 类比较

        private class NORVAVANListViewItemComparer : System.Collections.IComparer
        {
            private int _Column;
            private int Column
            {
                get { return _Column; }
                set { _Column = value; }
            }
            private bool _Ascending;
            private bool Ascending
            {
                get { return _Ascending; }
                set { _Ascending = value; }
            }

            public NORVAVANListViewItemComparer(int column, bool ascending)
            {
                Column = column;
                Ascending = ascending;
            }

            public int Compare(object x, object y)
            {
                int result = String.Compare(((ListViewItem)x).SubItems[Column].Text,
                    ((ListViewItem)y).SubItems[Column].Text);

                // Descending order is the ascending result with its sign flipped.
                if (!Ascending)
                {
                    result *= -1;
                }
                return result;
            }
        }

        /// <summary>
        /// Pairs a native detector handle H with the interface address IP it was created for; Tag
        /// is the mark-and-sweep marker, where null means the address was not seen on the latest
        /// scan.
        /// </summary>
        private class NORVAVANDetector
        {
            public uint IP;
            public IntPtr H;
            public object Tag;

            public NORVAVANDetector(uint ip, IntPtr h, object tag)
            {
                IP = ip;
                H = h;
                Tag = tag;
            }
        }

        #endregion

        #region 类属性

        /// <summary>
        /// These members pass through to the inner list, so callers select rows, read items and
        /// attach a menu on the ListView that fills the whole control.
        /// </summary>
        public ListView.SelectedIndexCollection SelectedIndices
        {
            get { return lvIRCameraList.SelectedIndices; }
        }

        public ListView.SelectedListViewItemCollection SelectedItems
        {
            get { return lvIRCameraList.SelectedItems; }
        }

        public ListView.ListViewItemCollection Items
        {
            get { return lvIRCameraList.Items; }
        }

        /// <summary>
        /// new hides UserControl.ContextMenuStrip so the menu is attached to the list rather than
        /// to the surrounding control.
        /// </summary>
        public new ContextMenuStrip ContextMenuStrip
        {
            get { return lvIRCameraList.ContextMenuStrip; }
            set { lvIRCameraList.ContextMenuStrip = value; }
        }

        #endregion

        #region ListControl事件

        /// <summary>
        /// Re-raised from the inner list with this control as sender, so subscribers never receive
        /// the ListView itself.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        public new event MouseEventHandler MouseDoubleClick;

        private void lvIRCameraList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        private void lvIRCameraList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (MouseDoubleClick != null)
            {
                MouseDoubleClick(this, e);
            }
        }

        #endregion

        #region 类函数

        /// <summary>
        /// Fills the list once before arming the timer, so results appear without waiting a full
        /// 15000 ms interval; existing detectors in HDetectors are reused rather than recreated.
        /// </summary>
        public void StartDetector(DetectType detectType)
        {
            DetectType = detectType;
            RefreshIRCameraList(false);
            tIRCameraDetect.Interval = REFRESH_INTERVAL_MS;
            tIRCameraDetect.Enabled = true;
        }

        /// <summary>
        /// The timer is disabled first so no later tick creates detectors again; each handle is
        /// stopped before it is destroyed, and rows already in the list are left in place.
        /// </summary>
        public void StopDetector()
        {
            tIRCameraDetect.Enabled = false;
            for (int i = 0; i < HDetectors.Count; i++)
            {
                IntPtr h = HDetectors[i].H;
                DetectSDK.detectsdk_stop_detector(h);
                DetectSDK.detectsdk_destroy_detector(h);
            }
            HDetectors.Clear();
        }

        /// <summary>
        /// Periodic refresh keeps the existing Ethernet rows; only the public parameterless
        /// overload clears them.
        /// </summary>
        private void tIRCameraDetect_Tick(object sender, EventArgs e)
        {
            RefreshIRCameraList(false);
        }

        /// <summary>
        /// A newly clicked column sorts ascending, and clicking the current column again toggles
        /// the direction; a fresh comparer is installed because a comparer cannot change its column
        /// or direction.
        /// </summary>
        private void lvIRCameraList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column != SortColumn)
            {
                SortColumn = e.Column;
                Ascending = true;
            }
            else
            {
                Ascending = !Ascending;
            }

            lvIRCameraList.ListViewItemSorter = new NORVAVANListViewItemComparer(SortColumn, Ascending);
            lvIRCameraList.Sort();
        }

        /// <summary>
        /// Manual refresh: unlike timer ticks, it drops every Ethernet row and asks each existing
        /// detector to refresh, so devices are reported again from scratch.
        /// </summary>
        public void RefreshIRCameraList()
        {
            RefreshIRCameraList(true);
        }

        #region RefreshIRCameraList

        /// <summary>
        /// Runs one section per selected transport. The Ethernet section reconciles the detectors
        /// with the host's current IPv4 addresses, then reads already-detected nodes only from
        /// detectors created in this pass, because rows of older detectors are kept by DoOnline and
        /// DoOffline. The USB and zUSB sections unmark their rows, update or add a row for every
        /// device reported now, and remove rows that no device claimed.
        /// </summary>
        private void RefreshIRCameraList(bool clearCache)
        {
            if ((DetectType & DetectType.IR_Ethernet2) == DetectType.IR_Ethernet2)
            {
                if (clearCache)
                {
                    // Walks backwards so RemoveAt does not shift rows still to be visited.
                    for (int i = lvIRCameraList.Items.Count - 1; i >= 0; i--)
                    {
                        if (lvIRCameraList.Items[i].Group == lvgNet2IRCamera)
                        {
                            lvIRCameraList.Items.RemoveAt(i);
                        }
                    }

                    for (int i = 0; i < HDetectors.Count; i++)
                    {
                        DetectSDK.detectsdk_refresh(HDetectors[i].H);
                    }
                }

                //扫描设备
                List<NORVAVANDetector> newDetectors = new List<NORVAVANDetector>();

                //初始化所有Tag为null的HDetectors，用于检测网卡发生改变
                for (int i = 0; i < HDetectors.Count; i++)
                {
                    // Clearing every mark first means a detector whose address is not found below
                    // stays null and is swept afterwards, e.g. after an adapter is unplugged or
                    // readdressed.
                    HDetectors[i].Tag = null;
                }
                //获得非回环主机地址
                IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                for (int i = 0; i < hostAddresses.Length; i++)
                {
                    // Only IPv4 addresses get a detector; IPv6 and other families are skipped.
                    if (hostAddresses[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        IntPtr h = IntPtr.Zero;
                        //获得IP
                        uint ip = BitConverter.ToUInt32(hostAddresses[i].GetAddressBytes(), 0);

                        // An address that already has a detector is only re-marked; the match uses
                        // the raw 32-bit form of the address bytes, which new IPAddress(ip) later
                        // turns back into the same dotted text, e.g. 192.168.1.5.
                        bool find = false;
                        for (int j = 0; j < HDetectors.Count; j++)
                        {
                            if (HDetectors[j].IP == ip)
                            {
                                HDetectors[j].Tag = tag;
                                find = true;
                                break;
                            }
                        }
                        if (!find)
                        {
                            if (DetectSDK.detectsdk_create_detector(hostAddresses[i].ToString(), DETECT_TIMEOUT_MS, ref h) == DetectSDK.DETECTSDK_OK)
                            {
                                // Four bytes of unmanaged memory carry this interface's address as
                                // the online callback's user_data, where DoOnline reads it back
                                // for the Interface column and the ARP source; it is released here
                                // only when starting fails.
                                IntPtr pIP = Marshal.AllocHGlobal(4);
                                Marshal.WriteInt32(pIP, (int)ip);
                                // The detector is kept only if both starting it and registering
                                // the offline listener succeed; otherwise it is stopped and
                                // destroyed.
                                if (DetectSDK.detectsdk_start_detector(h, DETECT_INTERVAL_MS, OnlineCallback, pIP) == DetectSDK.DETECTSDK_OK &&
                                    DetectSDK.detectsdk_set_device_offline_listener(h, OfflineCallback, IntPtr.Zero) == DetectSDK.DETECTSDK_OK)
                                {
                                    // New detectors go into both lists; only newDetectors are polled
                                    // for nodes already detected.
                                    NORVAVANDetector detector = new NORVAVANDetector(ip, h, tag);
                                    newDetectors.Add(detector);
                                    HDetectors.Add(detector);
                                }
                                else
                                {
                                    Marshal.FreeHGlobal(pIP);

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

                // Sweep: a detector still unmarked belongs to an address that vanished, so it is
                // stopped, refreshed and destroyed before its entry is removed, walking backwards
                // so removal keeps indices valid.
                for (int i = HDetectors.Count - 1; i >= 0; i--)
                {
                    if (HDetectors[i].Tag == null)
                    {
                        IntPtr h = HDetectors[i].H;
                        DetectSDK.detectsdk_stop_detector(h);
                        DetectSDK.detectsdk_refresh(h);
                        DetectSDK.detectsdk_destroy_detector(h);
                        HDetectors.RemoveAt(i);
                    }
                }

                //获得客户端网络连接对象
                for (int i = 0; i < newDetectors.Count; i++)
                {
                    uint ip = newDetectors[i].IP;
                    IntPtr h = newDetectors[i].H;
                    //获得设备列表
                    IntPtr nodes_list = IntPtr.Zero;
                    // nodes_count is the buffer capacity going in, 256 entries of the marshalled
                    // struct size; it is passed by ref and the loop then uses the value the call
                    // leaves in it.
                    int nodes_count = 256;
                    int node_max_size = Marshal.SizeOf(typeof(detectsdk_st_node_info));
                    // The finally block frees the buffer even when reading or converting a node
                    // throws.
                    try {
                        nodes_list = Marshal.AllocHGlobal(nodes_count * node_max_size);
                        DetectSDK.detectsdk_get_detected_nodes(h, nodes_list, ref nodes_count);
                        for (int j = 0; j < nodes_count; j++)
                        {
                            // Each node is copied out of the buffer at offset j times the struct
                            // size.
                            detectsdk_st_node_info node = (detectsdk_st_node_info)Marshal.PtrToStructure(nodes_list + j * node_max_size, typeof(detectsdk_st_node_info));
                            //把网络中的所有设备加入链表中
                            bool find = false;
                            // A node matches an Ethernet row by boot id; the byte arrays are
                            // compared as Base64 text because == on arrays compares references.
                            // The group test comes first, so only Ethernet rows, whose Tag is a
                            // node struct, are cast.
                            for (int k = 0; k < lvIRCameraList.Items.Count; k++)
                            {
                                ListViewItem lvi = lvIRCameraList.Items[k];
                                if (lvi.Group == lvgNet2IRCamera && Convert.ToBase64String(((detectsdk_st_node_info)lvi.Tag).node_boot_id) == Convert.ToBase64String(node.node_boot_id))
                                {
                                    // address (node_addr) is the ARP target, while the displayed
                                    // addr is node_static_addr when the firmware is at or above
                                    // 4.0.2.6.
                                    string address = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                                    string addr = string.Empty;
                                    if (DetectVersionStatus(node, VERSION_4_0_2_6) >= 0)
                                    {
                                        addr = NORVAVANString.BytesToString(node.node_static_addr, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        addr = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                                    }
                                    lvi.SubItems[COLUMN_ADDRESS].Text = addr;

                                    IPAddress ipAddress = null;
                                    if (IPAddress.TryParse(address, out ipAddress))
                                    {
                                        // The MAC is found by ARP from this interface: the
                                        // six-byte buffer and its length go in, and the column
                                        // text is built from the buffer as two-digit hex joined by
                                        // colons.
                                        byte[] bMac = new byte[6];
                                        int len = bMac.Length;
                                        SendARP(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0), ip, bMac, ref len);
                                        lvi.SubItems[COLUMN_MAC].Text = NORVAVANString.BytesToHexString(bMac, "X2", ":");
                                    }
                                    else
                                    {
                                        // An address that does not parse as IP leaves the MAC
                                        // blank.
                                        lvi.SubItems[COLUMN_MAC].Text = string.Empty;
                                    }
                                    IPAddress ip4 = new IPAddress(ip);
                                    lvi.SubItems[COLUMN_INTERFACE].Text = ip4.ToString();
                                    lvi.SubItems[COLUMN_CAMERATYPE].Text = NORVAVANString.BytesToString(node.node_model, Encoding.UTF8);
                                    lvi.SubItems[COLUMN_SERIESNO].Text = NORVAVANString.BytesToString(node.node_sn, Encoding.UTF8);
                                    lvi.SubItems[COLUMN_VERSION].Text = NORVAVANString.BytesToString(node.node_version, Encoding.UTF8);
                                    lvi.SubItems[COLUMN_PREFIX].Text = node.node_prefix.ToString();
                                    lvi.SubItems[COLUMN_STATUS].Text = node.node_status.ToString();
                                    // Tag is replaced with the latest node so later matching and
                                    // GetIRCameraInfo see current data.
                                    lvi.Tag = node;

                                    find = true;
                                    break;
                                }
                            }
                            if (!find)
                            {
                                string address = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                                string mac = string.Empty;
                                IPAddress ipAddress = null;
                                if (IPAddress.TryParse(address, out ipAddress))
                                {
                                    byte[] bMac = new byte[6];
                                    int len = bMac.Length;
                                    SendARP(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0), ip, bMac, ref len);
                                    mac = NORVAVANString.BytesToHexString(bMac, "X2", ":");
                                }
                                IPAddress ip4 = new IPAddress(ip);

                                string addr = string.Empty;
                                if (DetectVersionStatus(node, VERSION_4_0_2_6) >= 0)
                                {
                                    addr = NORVAVANString.BytesToString(node.node_static_addr, Encoding.UTF8);
                                }
                                else
                                {
                                    addr = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                                }

                                // The new row fills all eight columns, with Prefix and Status
                                // stored as text in the zero-width columns.
                                ListViewItem lvi = new ListViewItem(new string[] { 
                                    addr, 
                                    mac, 
                                    ip4.ToString(), 
                                    NORVAVANString.BytesToString(node.node_model, Encoding.UTF8),
                                    NORVAVANString.BytesToString(node.node_sn, Encoding.UTF8),
                                    NORVAVANString.BytesToString(node.node_version, Encoding.UTF8),
                                    node.node_prefix.ToString(),
                                    node.node_status.ToString() }, 
                                    lvgNet2IRCamera);
                                lvi.Tag = node;
                                lvIRCameraList.Items.Add(lvi);
                            }
                        }
                    } finally {
                        Marshal.FreeHGlobal(nodes_list);
                    }
                }
            }
            // USB+ section: SubItems[0].Tag is the row's mark, while the row's Tag holds the
            // device name used as its identity.
            if ((DetectType & DetectType.IR_USB2) == DetectType.IR_USB2)
            {
                for (int i = 0; i < lvIRCameraList.Items.Count; i++)
                {
                    ListViewItem lvi = lvIRCameraList.Items[i];
                    if (lvi.Group == lvgUsb2IRCamera)
                    {
                        lvi.SubItems[0].Tag = null;
                    }
                }

                // The device list comes from the shared Usb2 detector instance, and each device is
                // keyed by its Name.
                List<NORVAVANUsb2Node> usb2Nodes = NORVAVAN.UsbSDK.NORVAVANUsb2Detector.GetInstance().DetectUsbDevice();
                for (int i = 0; i < usb2Nodes.Count; i++)
                {
                    NORVAVANUsb2Node usb2 = usb2Nodes[i];
                    string address = usb2.Name;

                    bool find = false;
                    for (int j = 0; j < lvIRCameraList.Items.Count; j++)
                    {
                        ListViewItem lvi = lvIRCameraList.Items[j];
                        // Rows match by the name stored in Tag; a matching row is re-marked and
                        // its model and serial refreshed.
                        if (lvi.Group == lvgUsb2IRCamera && (lvi.Tag as string) == address)
                        {
                            lvi.SubItems[COLUMN_ADDRESS].Text = address;
                            lvi.SubItems[0].Tag = tag;
                            lvi.SubItems[COLUMN_CAMERATYPE].Text = usb2.Model;
                            lvi.SubItems[COLUMN_SERIESNO].Text = usb2.Sn;
                            lvi.Tag = address;
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        // USB rows get six texts, with MAC, Interface and Version left empty.
                        ListViewItem lvi = new ListViewItem(new string[] { 
                                    address, 
                                    string.Empty,
                                    string.Empty,
                                    usb2.Model,
                                    usb2.Sn,
                                    string.Empty},
                                    lvgUsb2IRCamera);
                        lvi.SubItems[0].Tag = tag;
                        lvi.Tag = address;
                        lvIRCameraList.Items.Add(lvi);
                    }
                }

                // Rows still unmarked belong to devices no longer reported and are removed,
                // walking backwards.
                for (int i = lvIRCameraList.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = lvIRCameraList.Items[i];
                    if (lvi.Group == lvgUsb2IRCamera && lvi.SubItems[0].Tag == null)
                    {
                        lvIRCameraList.Items.RemoveAt(i);
                    }
                }
            }
            // zUSB section: the same mark, match-by-address and sweep steps, using the device's
            // Address, CameraType and SeriesNo.
            if ((DetectType & DetectType.IR_Z_USB) == DetectType.IR_Z_USB)
            {
                for (int i = 0; i < lvIRCameraList.Items.Count; i++)
                {
                    ListViewItem lvi = lvIRCameraList.Items[i];
                    if (lvi.Group == lvgZUsbIRCamera)
                    {
                        lvi.SubItems[0].Tag = null;
                    }
                }

                List<OWBZUsbNode> zusbNodes = NORVAVAN.ZUsbSDK.OWBZUsbSDK.DetectUsbDevice();
                for (int i = 0; i < zusbNodes.Count; i++)
                {
                    OWBZUsbNode zusb = zusbNodes[i];
                    string address = zusb.Address;

                    bool find = false;
                    for (int j = 0; j < lvIRCameraList.Items.Count; j++)
                    {
                        ListViewItem lvi = lvIRCameraList.Items[j];
                        if (lvi.Group == lvgZUsbIRCamera && (lvi.Tag as string) == address)
                        {
                            lvi.SubItems[COLUMN_ADDRESS].Text = address;
                            lvi.SubItems[0].Tag = tag;
                            lvi.SubItems[COLUMN_CAMERATYPE].Text = zusb.CameraType;
                            lvi.SubItems[COLUMN_SERIESNO].Text = zusb.SeriesNo;
                            lvi.Tag = address;
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        ListViewItem lvi = new ListViewItem(new string[] { 
                                    address, 
                                    string.Empty,
                                    string.Empty,
                                    zusb.CameraType,
                                    zusb.SeriesNo,
                                    string.Empty},
                                    lvgZUsbIRCamera);
                        lvi.SubItems[0].Tag = tag;
                        lvi.Tag = address;
                        lvIRCameraList.Items.Add(lvi);
                    }
                }

                for (int i = lvIRCameraList.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = lvIRCameraList.Items[i];
                    if (lvi.Group == lvgZUsbIRCamera && lvi.SubItems[0].Tag == null)
                    {
                        lvIRCameraList.Items.RemoveAt(i);
                    }
                }
            }
        }

        #endregion

        #region OnlineCallback

        /// <summary>
        /// Called by the SDK when an Ethernet node appears or changes. Off the UI thread it
        /// re-posts itself with BeginInvoke and returns, so the list is changed only on the UI
        /// thread. It then updates the row with the same boot id or adds a row, as the refresh pass
        /// does.
        /// </summary>
        private void DoOnline(ref detectsdk_st_node_info node, IntPtr user_data)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new detectsdk_cb_device_online(DoOnline), new object[] { node, user_data });
                return;
            }

            //把网络中的所有设备加入链表中
            bool find = false;
            for (int i = 0; i < lvIRCameraList.Items.Count; i++)
            {
                ListViewItem lvi = lvIRCameraList.Items[i];
                if (lvi.Group == lvgNet2IRCamera && Convert.ToBase64String(((detectsdk_st_node_info)lvi.Tag).node_boot_id) == Convert.ToBase64String(node.node_boot_id))
                {
                    string address = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                    string addr = string.Empty;
                    if (DetectVersionStatus(node, VERSION_4_0_2_6) >= 0)
                    {
                        addr = NORVAVANString.BytesToString(node.node_static_addr, Encoding.UTF8);
                    }
                    else
                    {
                        addr = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                    }
                    lvi.SubItems[COLUMN_ADDRESS].Text = addr;

                    // user_data points to the four bytes allocated when this detector started,
                    // holding its interface address.
                    uint ip = (uint)Marshal.ReadInt32(user_data);
                    IPAddress ipAddress = null;
                    if (IPAddress.TryParse(address, out ipAddress))
                    {
                        byte[] bMac = new byte[6];
                        int len = bMac.Length;
                        SendARP(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0), ip, bMac, ref len);
                        lvi.SubItems[COLUMN_MAC].Text = NORVAVANString.BytesToHexString(bMac, "X2", ":");
                    }
                    else
                    {
                        lvi.SubItems[COLUMN_MAC].Text = string.Empty;
                    }
                    IPAddress ip4 = new IPAddress(ip);
                    lvi.SubItems[COLUMN_INTERFACE].Text = ip4.ToString();
                    lvi.SubItems[COLUMN_CAMERATYPE].Text = NORVAVANString.BytesToString(node.node_model, Encoding.UTF8);
                    lvi.SubItems[COLUMN_SERIESNO].Text = NORVAVANString.BytesToString(node.node_sn, Encoding.UTF8);
                    lvi.SubItems[COLUMN_VERSION].Text = NORVAVANString.BytesToString(node.node_version, Encoding.UTF8);
                    lvi.SubItems[COLUMN_PREFIX].Text = node.node_prefix.ToString();
                    lvi.SubItems[COLUMN_STATUS].Text = node.node_status.ToString();
                    lvi.Tag = node;

                    find = true;
                    break;
                }
            }

            if (!find)
            {
                string address = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                string mac = string.Empty;
                uint ip = (uint)Marshal.ReadInt32(user_data);
                IPAddress ipAddress = null;
                if (IPAddress.TryParse(address, out ipAddress))
                {
                    byte[] bMac = new byte[6];
                    int len = bMac.Length;
                    SendARP(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0), ip, bMac, ref len);
                    mac = NORVAVANString.BytesToHexString(bMac, "X2", ":");
                }
                IPAddress ip4 = new IPAddress(ip);

                string addr = string.Empty;
                if (DetectVersionStatus(node, VERSION_4_0_2_6) >= 0)
                {
                    addr = NORVAVANString.BytesToString(node.node_static_addr, Encoding.UTF8);
                }
                else
                {
                    addr = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                }

                ListViewItem lvi = new ListViewItem(new string[] { 
                                        addr, 
                                        mac, 
                                        ip4.ToString(), 
                                        NORVAVANString.BytesToString(node.node_model, Encoding.UTF8),
                                        NORVAVANString.BytesToString(node.node_sn, Encoding.UTF8),
                                        NORVAVANString.BytesToString(node.node_version, Encoding.UTF8),
                                        node.node_prefix.ToString(),
                                        node.node_status.ToString()}, 
                                        lvgNet2IRCamera);
                lvi.Tag = node;
                lvIRCameraList.Items.Add(lvi);
            }
        }

        #endregion

        #region OfflineCallback

        /// <summary>
        /// Called by the SDK when a node goes away; on the UI thread it removes the first Ethernet
        /// row with the same boot id, and if no row matches nothing changes.
        /// </summary>
        private void DoOffline(ref detectsdk_st_node_info node, IntPtr user_data)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new detectsdk_cb_device_offline(DoOffline), new object[] { node, user_data });
                return;
            }

            for (int i = 0; i < lvIRCameraList.Items.Count; i++)
            {
                ListViewItem lvi = lvIRCameraList.Items[i];
                if (lvi.Group == lvgNet2IRCamera && Convert.ToBase64String(((detectsdk_st_node_info)lvi.Tag).node_boot_id) == Convert.ToBase64String(node.node_boot_id))
                {
                    lvIRCameraList.Items.RemoveAt(i);
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// The index is into Items in their current order, so it follows the active sort.
        /// </summary>
        public OWBIRCameraInfo GetIRCameraInfo(int index)
        {
            return GetIRCameraInfo(lvIRCameraList.Items[index]);
        }

        /// <summary>
        /// Builds a description according to the row's group: an Ethernet row passes the interface
        /// address first, then identity and network fields decoded from its node; a USB+ row passes
        /// the name kept in Tag; a zUSB row gets a description without arguments. A row in no group
        /// yields null.
        /// </summary>
        public OWBIRCameraInfo GetIRCameraInfo(ListViewItem item)
        {
            if (item.Group == lvgNet2IRCamera)
            {
                detectsdk_st_node_info node = (detectsdk_st_node_info)item.Tag;
                string addr = string.Empty;
                if (DetectVersionStatus(node, VERSION_4_0_2_6) >= 0)
                {
                    addr = NORVAVANString.BytesToString(node.node_static_addr, Encoding.UTF8);
                }
                else
                {
                    addr = NORVAVANString.BytesToString(node.node_addr, Encoding.UTF8);
                }

                return new NORVAVANNet2IRCameraInfo(item.SubItems[COLUMN_INTERFACE].Text, //address
                Convert.ToBase64String(node.node_boot_id), //bootId
                addr, //ipAddr
                NORVAVANString.BytesToString(node.node_netmask, Encoding.UTF8), //netmask
                Convert.ToBase64String(node.node_uuid), //uuid
                NORVAVANString.BytesToString(node.node_sn, Encoding.UTF8), //sn
                NORVAVANString.BytesToString(node.node_model, Encoding.UTF8), //model
                NORVAVANString.BytesToString(node.node_version, Encoding.UTF8), //version
                node.node_prefix.ToString(), //prefix
                node.node_status);//status
            }
            else if (item.Group == lvgUsb2IRCamera)
            {
                return new NORVAVANUsb2IRCameraInfo(item.Tag as string);
            }
            else if (item.Group == lvgZUsbIRCamera)
            {
                return new OWBZUsbIRCameraInfo();
            }
            return null;
        }

        public int DetectVersionStatus(detectsdk_st_node_info node, int[] Version)
        {
            if (node.node_status == 1 && (DetectType & DetectType.IR_Ethernet2) == DetectType.IR_Ethernet2)
            {
                int[] nodeVersion = new int[4];
                string[] versionParts = NORVAVANString.BytesToString(node.node_version, Encoding.UTF8).Substring(FIRMWAREPREFIX.Length).Split('.');
                for (int i = 0; i < nodeVersion.Length; i++)
                {
                    nodeVersion[i] = Convert.ToInt32(versionParts[i]);
                }

                return OWBRIRCamera.CompareVersion(nodeVersion, Version);
            }
            return -1;
        }

        #endregion
    }
}
