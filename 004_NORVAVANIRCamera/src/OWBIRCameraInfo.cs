/*
 * Abstract camera description with an address set once by its constructor, while each subclass
 * reports its own camera type.
 */
namespace NORVAVAN.IRCamera
{
    public abstract class OWBIRCameraInfo
    {
        private string _Address;

        public OWBIRCameraInfo(string address)
        {
            Address = address;
        }

        public string Address
        {
            get { return _Address; }
            private set { _Address = value; }
        }

        public abstract IRCameraType CameraType
        {
            get;
        }
    }
}
