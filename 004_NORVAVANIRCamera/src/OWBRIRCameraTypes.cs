using System.IO;

namespace NORVAVAN.IRCamera
{
    /// <summary>
    /// Camera kinds: the drivers report the first four, the scan results (OWBIRCameraInfo) the
    /// last three.
    /// </summary>
    public enum IRCameraType
    {
        File,
        USB_C228,
        USB_User,
        NORVAVANNet2RIRCamera,
        OWBNET2,
        OWBUSB2,
        OWBZUSB
    }

    public enum IRSubCameraType
    {
        None,
        IR,
        USBZ628,
        NORVAVANNet2RIRCamera
    }

    /// <summary>
    /// PTZ command kind for OWBRIRCamera.PTZControlAll; no driver acts on it.
    /// </summary>
    public enum PTZControlType
    {
    }

    /// <summary>
    /// Measuring range in kelvin. Tag holds the range's index in the camera's full range list.
    /// </summary>
    public class NORVAVANTemperatureRange
    {
        public NORVAVANTemperatureRange(float rangeMin, float rangeMax)
        {
            RangeMin = rangeMin;
            RangeMax = rangeMax;
        }

        public float RangeMin { get; private set; }

        public float RangeMax { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// The first built-in range (-20..150 °C), index 0 of a one-range list. A new instance on
        /// each call, so a Tag set on one list does not reach another.
        /// </summary>
        public static NORVAVANTemperatureRange Default
        {
            get
            {
                NORVAVANTemperatureRange range = new NORVAVANTemperatureRange(-20 + 273.15F, 150 + 273.15F);
                range.Tag = 0;
                return range;
            }
        }
    }

    /// <summary>
    /// The ranges (0-based indices into the full range list) one lens offers.
    /// </summary>
    public class NORVAVANLensTemperatureRangeRelation
    {
        public int LensIndex;
        public int[] TemperatureRangeIndices;
    }

    /// <summary>
    /// One factory LUT of the camera: a lens and range pair (0-based).
    /// </summary>
    public class OWBLUT
    {
        public int LensIndex;
        public int TemperatureIndex;
    }

    public class NORVAVANRecipe
    {
        public string Name;
        public string Version;
    }

    public class NORVAVANClip
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Focus motor settings (the camera's PeriPTZFocusOLDC).
    /// </summary>
    public class OWBOLDC
    {
        public int Channel;
        public int Culling;
        public int Fine;
        public int Full;
    }

    /// <summary>
    /// Master/slave link (the camera's MS_Link_Port).
    /// </summary>
    public class OWBMS
    {
        public string Link;
        public int Port;
    }

    /// <summary>
    /// A lens of NORVAVANCameraInfo: its model and the tag written to the core.
    /// </summary>
    public class NORVAVANLens
    {
        public string Model;
        public string Tag;
    }

    /// <summary>
    /// The focus motor of NORVAVANCameraInfo.
    /// </summary>
    public class NORVAVANMotor
    {
        public int Type;
    }

    /// <summary>
    /// Factory description written by SetCameraInfo. Temperatures in kelvin; OLDC, MS, Motor and
    /// LensTemperatureRangeRelations may be null.
    /// </summary>
    public class NORVAVANCameraInfo
    {
        public string CameraSeriesNo;
        public string CameraSeriesNo1;
        public string CameraModel;
        public string CameraVersion;
        public string Hardware;
        public string HardwareVersion;
        public string Sensor;
        public string SensorSeriesNo;
        public string CameraTag;
        public string CameraTag1;
        public string CameraTag2;
        public string Recipe;
        public Stream RecipeStream;
        public string ModifyDate;
        public string TempCoreModel;
        public string TempCoreSeriesNo;
        public string TempSensorSeriesNo;
        public int MaxFrameRate;
        public int MaxPrimaryStreamNum;
        public int MaxSubStreamNum;
        public int MaxRawStreamNum;
        public int MaxPolicyNum;
        public int MaxPointNum;
        public int MaxRegionNum;
        public bool NUCRequired;
        public NORVAVANMotor Motor;
        public NORVAVANClip SensorClip;
        public NORVAVANTemperatureRange[] TemperatureRanges;
        public NORVAVANLens[] Lens;
        public NORVAVANLensTemperatureRangeRelation[] LensTemperatureRangeRelations;
        public OWBOLDC OLDC;
        public OWBMS MS;
    }
}
