/*
 * Declares four option enums for camera detect type, stream, calibration mode and precision; the
 * file contains no logic.
 */
using System.Drawing.Design;
using Mivatia.AnalyzIRFileSDK;

namespace NORVAVAN.IRCamera
{
    public enum DetectType
    {
        /// <summary>
        /// Values 1, 2 and 4 each occupy a separate bit.
        /// </summary>
        IR_Ethernet2 = 1,
        IR_USB2 = 2,
        IR_Z_USB = 4
    }
    public enum StreamType { 
        MainStream,
        SubStream
    }
    public enum CalibrateMode
    { 
        Normal,
        Calibrate
    }
    /// <summary>
    /// 精度类型
    /// </summary>
    public enum PrecisionType
    { 
        No,
        P1_5,
        P2,
        P5
    }
}
