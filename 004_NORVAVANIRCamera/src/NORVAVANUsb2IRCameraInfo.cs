namespace NORVAVAN.IRCamera {
    /// <summary>
    /// USB(2)扫描结果
    /// </summary>
    public class NORVAVANUsb2IRCameraInfo : OWBIRCameraInfo {
        /// <summary>
        /// 构造USB(2)扫描结果
        /// </summary>
        public NORVAVANUsb2IRCameraInfo(string address) : base(address) {
        }

        /// <summary>
        /// IR相机类型
        /// </summary>
        public override IRCameraType CameraType {
            // Only the address is kept; everything else about the camera comes from the base
            // class.
            get { return IRCameraType.OWBUSB2; }
        }
    }
}
