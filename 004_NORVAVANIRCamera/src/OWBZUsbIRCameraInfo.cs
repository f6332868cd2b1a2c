namespace NORVAVAN.IRCamera {
    /// <summary>
    /// ZUSB扫描结果
    /// </summary>
    public class OWBZUsbIRCameraInfo : OWBIRCameraInfo {
        /// <summary>
        /// 构造ZUSB扫描结果
        /// </summary>
        public OWBZUsbIRCameraInfo() : base(string.Empty) {
        }
        /// <summary>
        /// IR相机类型
        /// </summary>
        public override IRCameraType CameraType {
            // The constructor always passes an empty address, so code branching on CameraType must
            // not rely on Address for this kind.
            get { return IRCameraType.OWBZUSB; }
        }
    }
}
