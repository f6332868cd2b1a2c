/*
 * Holds the details reported for one camera found by a NET(2) scan as a read-only record. The
 * constructor passes the camera address to the base class and stores the other nine values, which
 * cannot be changed afterwards because every setter is private. CameraType reports the NET(2)
 * kind, so callers can tell this result from other scan results that share the same base class.
 */
namespace NORVAVAN.IRCamera {
    /// <summary>
    /// NET(2)扫描结果
    /// </summary>
    public class NORVAVANNet2IRCameraInfo : OWBIRCameraInfo {
        private string _HostAddress;
        /// <summary>
        /// 主机系统地址
        /// </summary>
        public string HostAddress {
            get { return _HostAddress; }
            // The setter is private, so the value can only be set inside this class, and here only
            // the constructor sets it.
            private set { _HostAddress = value; }
        }
        private string _BootID;
        /// <summary>
        /// 摄像头启动ID
        /// </summary>
        public string BootID {
            get { return _BootID; }
            private set { _BootID = value; }
        }
        private string _Netmask;
        /// <summary>
        /// 子网掩码
        /// </summary>
        public string Netmask {
            get { return _Netmask; }
            private set { _Netmask = value; }
        }
        private string _UUID;
        /// <summary>
        /// 设备ID
        /// </summary>
        public string UUID {
            get { return _UUID; }
            private set { _UUID = value; }
        }
        private string _SeriesNo;
        /// <summary>
        /// 序列号
        /// </summary>
        public string SeriesNo {
            get { return _SeriesNo; }
            private set { _SeriesNo = value; }
        }
        private string _Model;
        /// <summary>
        /// 设备型号
        /// </summary>
        public string Model {
            get { return _Model; }
            private set { _Model = value; }
        }
        private string _Version;
        /// <summary>
        /// 软件版本号
        /// </summary>
        public string Version {
            get { return _Version; }
            private set { _Version = value; }
        }
        private string _Prefix;
        /// <summary>
        /// IR设备前缀
        /// </summary>
        public string Prefix {
            get { return _Prefix; }
            private set { _Prefix = value; }
        }
        /// <summary>
        /// The code sets no range for this integer and checks nothing, so any value passed in is
        /// kept as it is.
        /// </summary>
        private int _Status;
        /// <summary>
        /// 使用状态
        /// </summary>
        public int Status {
            get { return _Status; }
            private set { _Status = value; }
        }
        /// <summary>
        /// 构造NET(2)扫描结果
        /// </summary>
        public NORVAVANNet2IRCameraInfo(string hostAddress, string bootID, string address, string netmask, string uuid, string seriesNo, string model, string version, string prefix, int status)
            : base(address) {
            // The arguments are stored without checks, so a null or empty string is kept as it is.
            // The address argument is not stored here but given to the base constructor.
            HostAddress = hostAddress;
            BootID = bootID;
            Netmask = netmask;
            UUID = uuid;
            SeriesNo = seriesNo;
            Model = model;
            Version = version;
            Prefix = prefix;
            Status = status;
        }
        /// <summary>
        /// IR相机类型
        /// </summary>
        public override IRCameraType CameraType {
            // This value does not depend on any constructor argument.
            get { return IRCameraType.OWBNET2; }
        }
    }
}
