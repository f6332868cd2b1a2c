// Stand-in for the zUSB camera SDK NORVAVAN.ZUsbSDK.OWBZUsbSDK, which OWBZUsbRIRCamera and
// OWBIRCameraDetectControl call. The real SDK carries the camera's web API over USB with a
// session handle; here the calls are answered by the one simulated zUSB camera
// (SimulatedCamera.ZUsb), listed under this machine's loopback address. The data classes are those
// of NORVAVANNetSDK. Calls return the HTTP status (200, 400, 404), except PutSensorCaliMode
// (0 = success) and GetFrame (0 = a frame was written); a closed or unknown handle gives -1.
// A reboot ends every session, as the USB connection drops.
using System;
using System.Collections.Generic;
using NORVAVAN.NetSDK;

namespace NORVAVAN.ZUsbSDK
{
    public class OWBZUsbNode
    {
        public String Address;
        public String CameraType;
        public String SeriesNo;
    }

    public class OWBZUsbSDK : NORVAVANNetSDK
    {
        public const Int32 ZUSB_NO_DEVICE = -1;
        public const Int32 ZUSB_FRAME_OK = 0;
        public const Int32 ZUSB_CALI_MODE_OK = 0;
        public static readonly Int32[] VERSION_1_0_1_0 = new Int32[] { 1, 0, 1, 0 };

        public enum UsbType
        {
            Z
        }

        public class StreamUsb
        {
            public Int32 Max_Packet_Size;
        }
        public class AdminHSI_V100
        {
            public String Device_SN0;
            public String Device_Model;
            public String Device_Version;
            public String Hardware;
            public String Hardware_Version;
            public String Sensor;
            public String Sensor_SN;
            public String Device_Tag0;
            public String Device_Tag1;
            public String Device_Tag2;
            public Int32 Max_FPS;
            public String Modify_Date;
        }

        private static readonly HashSet<IntPtr> Sessions = new HashSet<IntPtr>();
        private static Int64 LastHandle;

        protected OWBZUsbSDK()
        {
        }

        private static SimulatedCamera Session(IntPtr hRest)
        {
            lock (Sessions)
                return Sessions.Contains(hRest) ? SimulatedCamera.ZUsb : null;
        }

        public static List<OWBZUsbNode> DetectUsbDevice()
        {
            SimulatedCamera camera = SimulatedCamera.ZUsb;
            List<OWBZUsbNode> nodes = new List<OWBZUsbNode>();
            nodes.Add(new OWBZUsbNode { Address = camera.Address.IP, CameraType = camera.Model, SeriesNo = camera.SeriesNo });
            return nodes;
        }
        /// <summary>
        /// Opens a session with the attached camera of the given type; IntPtr.Zero if none.
        /// </summary>
        public static IntPtr LoginCamera(ref UsbType usbType)
        {
            if (usbType != UsbType.Z)
                return IntPtr.Zero;
            lock (Sessions)
            {
                IntPtr h = new IntPtr(++LastHandle);
                Sessions.Add(h);
                return h;
            }
        }
        public static Int32 LogoutCamera(IntPtr hRest)
        {
            lock (Sessions)
                return Sessions.Remove(hRest) ? WELTEZA_DSSP_HTTP_OK : ZUSB_NO_DEVICE;
        }
        /// <summary>
        /// Writes one frame, W * H 16-bit counts low byte first, row after row, into buffer.
        /// </summary>
        public static Int32 GetFrame(IntPtr hRest, IntPtr buffer, UInt32 size)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null || buffer == IntPtr.Zero || size < camera.PacketSize)
                return ZUSB_NO_DEVICE;
            UInt16[] frame = new UInt16[camera.Width * camera.Height];
            camera.RenderFrame(frame);
            Byte[] bytes = new Byte[camera.PacketSize];
            for (Int32 i = 0; i < frame.Length; i++)
            {
                bytes[2 * i] = (Byte)frame[i];
                bytes[2 * i + 1] = (Byte)(frame[i] >> 8);
            }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return ZUSB_FRAME_OK;
        }

        public static Int32 GetAdminInfo(IntPtr hRest, ref AdminInfo value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetAdminInfo(out value);
        }
        public static Int32 GetAdminMaxFPS(IntPtr hRest, ref Int32 value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetLimit(SimulatedCamera.Limit.FPS, out value);
        }
        public static Int32 GetAdminSealed(IntPtr hRest, ref Boolean value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetAdminSealed(out value);
        }
        public static Int32 GetAdminHDMI(IntPtr hRest, ref Boolean value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            lock (camera)
                value = camera.HDMI;
            return WELTEZA_DSSP_HTTP_OK;
        }
        public static Int32 PutAdminHDMI(IntPtr hRest, Boolean value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            lock (camera)
                camera.HDMI = value;
            return WELTEZA_DSSP_HTTP_OK;
        }
        public static Int32 GetSensorDimension(IntPtr hRest, ref SensorDimension value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorDimension(out value);
        }
        public static Int32 GetStreamUsb(IntPtr hRest, ref StreamUsb value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            value = new StreamUsb { Max_Packet_Size = camera.PacketSize };
            return WELTEZA_DSSP_HTTP_OK;
        }
        /// <summary>
        /// Releases the camera's USB stream endpoint (after a failed set-up).
        /// </summary>
        public static Int32 PostAndroidUnlock(IntPtr hRest)
        {
            return Session(hRest) == null ? ZUSB_NO_DEVICE : WELTEZA_DSSP_HTTP_OK;
        }
        public static Int32 GetSensorCaliMode(IntPtr hRest, ref String value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorCaliMode(out value);
        }
        /// <summary>
        /// Returns 0 on success, otherwise the HTTP status.
        /// </summary>
        public static Int32 PutSensorCaliMode(IntPtr hRest, String value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            Int32 ret = camera.PutSensorCaliMode(value);
            return ret == WELTEZA_DSSP_HTTP_OK ? ZUSB_CALI_MODE_OK : ret;
        }
        public static Int32 GetSensorLens(IntPtr hRest, ref SensorLens[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorLens(out value);
        }
        public static Int32 PutSensorLens(IntPtr hRest, SensorLens[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutSensorLens(value);
        }
        public static Int32 GetSensorT_Range(IntPtr hRest, ref SensorT_Range[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorT_Range(out value);
        }
        public static Int32 PutSensorT_Range(IntPtr hRest, SensorT_Range[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutSensorT_Range(value);
        }
        public static Int32 GetSensorLUTs(IntPtr hRest, ref SensorLUT[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorLUTs(out value);
        }
        public static Int32 PutSensorLUTs(IntPtr hRest, SensorLUT[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutSensorLUTs(value);
        }
        public static Int32 GetSensorCurrentLUTIndex(IntPtr hRest, ref Int32 value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorCurrentLUTIndex(out value);
        }
        public static Int32 GetSensorLUTTable(IntPtr hRest, Int32 index, ref SensorLUTItem[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorLUTTable(index, out value);
        }
        public static Int32 PutSensorLUTTable(IntPtr hRest, Int32 index, SensorLUTItem[] value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutSensorLUTTable(index, value);
        }
        public static Int32 GetSensorJConfig(IntPtr hRest, ref SensorJConfig value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorJConfig(out value);
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            return value == null ? WELTEZA_DSSP_HTTP_BAD_REQUEST : camera.PutSensorJConfig(value.Selected_Lens, value.Selected_T_Range);
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig_Selected_Lens value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            return value == null ? WELTEZA_DSSP_HTTP_BAD_REQUEST : camera.PutSensorJConfig(value.Selected_Lens, null);
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig_Selected_T_Range value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            return value == null ? WELTEZA_DSSP_HTTP_BAD_REQUEST : camera.PutSensorJConfig(null, value.Selected_T_Range);
        }
        public static Int32 GetSensorMirror(IntPtr hRest, ref SensorMirror value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.GetSensorMirror(out value);
        }
        public static Int32 PutSensorMirror(IntPtr hRest, SensorMirror value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutSensorMirror(value);
        }
        public static Int32 PostSensorCali(IntPtr hRest)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PostSensorCali();
        }
        public static Int32 PostSensorCommand(IntPtr hRest, SensorCommand__Timeout command, ref SensorData value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PostSensorCommand(command, out value);
        }
        public static Int32 PostAdminSeal(IntPtr hRest, AdminSeal value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PostAdminSeal(value);
        }
        public static Int32 PostAdminUnseal(IntPtr hRest)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PostAdminUnseal();
        }
        public static Int32 PutAdminDevice_ID(IntPtr hRest, AdminDevice_ID value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PutAdminDevice_ID(value);
        }
        public static Int32 PutAdminHSI(IntPtr hRest, AdminHSI_V100 value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            if (value == null)
                return WELTEZA_DSSP_HTTP_BAD_REQUEST;
            return camera.PutAdminHSI(value.Device_SN0, value.Device_Model, value.Device_Version, value.Hardware, value.Hardware_Version,
                value.Sensor, value.Sensor_SN, value.Device_Tag0, value.Device_Tag1, value.Device_Tag2, value.Max_FPS, value.Modify_Date);
        }
        /// <summary>
        /// Reboots the camera; every session ends with it.
        /// </summary>
        public static Int32 PostAdminReboot(IntPtr hRest)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            Int32 ret = camera.Reboot(SimulatedCamera.ResetKind.None);
            lock (Sessions)
                Sessions.Clear();
            return ret;
        }
    }
}
