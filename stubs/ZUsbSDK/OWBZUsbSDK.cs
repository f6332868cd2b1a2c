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

        private static SimulatedCamera Session(IntPtr hRest)
        {
            lock (Sessions)
                return Sessions.Contains(hRest) ? SimulatedCamera.ZUsb : null;
        }
        private static Int32 Send(IntPtr hRest, Func<SimulatedCamera, Int32> call)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : call(camera);
        }
        /// <summary>
        /// A GET that the camera always answers (200) with the value get reads from it.
        /// </summary>
        private static Int32 Get<T>(IntPtr hRest, Func<SimulatedCamera, T> get, ref T value)
        {
            SimulatedCamera camera = Session(hRest);
            if (camera == null)
                return ZUSB_NO_DEVICE;
            value = get(camera);
            return WELTEZA_DSSP_HTTP_OK;
        }

        public static List<OWBZUsbNode> DetectUsbDevice()
        {
            SimulatedCamera camera = SimulatedCamera.ZUsb;
            return new List<OWBZUsbNode> { new OWBZUsbNode { Address = SimulatedCamera.IP, CameraType = camera.Model, SeriesNo = camera.SeriesNo } };
        }
        /// <summary>
        /// Opens a session with the attached camera of the given type; IntPtr.Zero if none.
        /// </summary>
        public static IntPtr LoginCamera(ref UsbType usbType)
        {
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
            if (camera == null || size < camera.PacketSize)
                return ZUSB_NO_DEVICE;
            Byte[] bytes = camera.RenderFrame();
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return ZUSB_FRAME_OK;
        }

        public static Int32 GetAdminInfo(IntPtr hRest, ref AdminInfo value)
        {
            return Get(hRest, c => c.GetAdminInfo(), ref value);
        }
        public static Int32 GetAdminMaxFPS(IntPtr hRest, ref Int32 value)
        {
            return Get(hRest, c => c.Max(SimulatedCamera.Limit.FPS), ref value);
        }
        public static Int32 GetAdminSealed(IntPtr hRest, ref Boolean value)
        {
            return Get(hRest, c => c.GetAdminSealed(), ref value);
        }
        public static Int32 GetAdminHDMI(IntPtr hRest, ref Boolean value)
        {
            return Get(hRest, c => { lock (c) return c.HDMI; }, ref value);
        }
        public static Int32 PutAdminHDMI(IntPtr hRest, Boolean value)
        {
            return Send(hRest, c =>
            {
                lock (c)
                    c.HDMI = value;
                return WELTEZA_DSSP_HTTP_OK;
            });
        }
        public static Int32 GetSensorDimension(IntPtr hRest, ref SensorDimension value)
        {
            return Get(hRest, c => c.GetSensorDimension(), ref value);
        }
        public static Int32 GetStreamUsb(IntPtr hRest, ref StreamUsb value)
        {
            return Get(hRest, c => new StreamUsb { Max_Packet_Size = c.PacketSize }, ref value);
        }
        /// <summary>
        /// Releases the camera's USB stream endpoint (after a failed set-up).
        /// </summary>
        public static Int32 PostAndroidUnlock(IntPtr hRest)
        {
            return Send(hRest, c => WELTEZA_DSSP_HTTP_OK);
        }
        public static Int32 GetSensorCaliMode(IntPtr hRest, ref String value)
        {
            return Get(hRest, c => c.GetSensorCaliMode(), ref value);
        }
        /// <summary>
        /// Returns 0 on success, otherwise the HTTP status.
        /// </summary>
        public static Int32 PutSensorCaliMode(IntPtr hRest, String value)
        {
            Int32 ret = Send(hRest, c => c.PutSensorCaliMode(value));
            return ret == WELTEZA_DSSP_HTTP_OK ? ZUSB_CALI_MODE_OK : ret;
        }
        public static Int32 GetSensorLens(IntPtr hRest, ref SensorLens[] value)
        {
            return Get(hRest, c => c.GetSensorLens(), ref value);
        }
        public static Int32 PutSensorLens(IntPtr hRest, SensorLens[] value)
        {
            return Send(hRest, c => c.PutSensorLens(value));
        }
        public static Int32 GetSensorT_Range(IntPtr hRest, ref SensorT_Range[] value)
        {
            return Get(hRest, c => c.GetSensorT_Range(), ref value);
        }
        public static Int32 PutSensorT_Range(IntPtr hRest, SensorT_Range[] value)
        {
            return Send(hRest, c => c.PutSensorT_Range(value));
        }
        public static Int32 GetSensorLUTs(IntPtr hRest, ref SensorLUT[] value)
        {
            return Get(hRest, c => c.GetSensorLUTs(), ref value);
        }
        public static Int32 PutSensorLUTs(IntPtr hRest, SensorLUT[] value)
        {
            return Send(hRest, c => c.PutSensorLUTs(value));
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
            return Send(hRest, c => c.PutSensorLUTTable(index, value));
        }
        public static Int32 GetSensorJConfig(IntPtr hRest, ref SensorJConfig value)
        {
            return Get(hRest, c => c.GetSensorJConfig(), ref value);
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig value)
        {
            return Send(hRest, c => c.PutSensorJConfig(value.Selected_Lens, value.Selected_T_Range));
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig_Selected_Lens value)
        {
            return Send(hRest, c => c.PutSensorJConfig(value.Selected_Lens, null));
        }
        public static Int32 PutSensorJConfig(IntPtr hRest, SensorJConfig_Selected_T_Range value)
        {
            return Send(hRest, c => c.PutSensorJConfig(null, value.Selected_T_Range));
        }
        public static Int32 GetSensorMirror(IntPtr hRest, ref SensorMirror value)
        {
            return Get(hRest, c => c.GetSensorMirror(), ref value);
        }
        public static Int32 PutSensorMirror(IntPtr hRest, SensorMirror value)
        {
            return Send(hRest, c => c.PutSensorMirror(value));
        }
        public static Int32 PostSensorCali(IntPtr hRest)
        {
            return Send(hRest, c => c.PostSensorCali());
        }
        public static Int32 PostSensorCommand(IntPtr hRest, SensorCommand__Timeout command, ref SensorData value)
        {
            SimulatedCamera camera = Session(hRest);
            return camera == null ? ZUSB_NO_DEVICE : camera.PostSensorCommand(command, out value);
        }
        public static Int32 PostAdminSeal(IntPtr hRest, AdminSeal value)
        {
            return Send(hRest, c => c.PostAdminSeal(value));
        }
        public static Int32 PostAdminUnseal(IntPtr hRest)
        {
            return Send(hRest, c => c.PostAdminUnseal());
        }
        public static Int32 PutAdminDevice_ID(IntPtr hRest, AdminDevice_ID value)
        {
            return Send(hRest, c => c.PutAdminDevice_ID(value));
        }
        public static Int32 PutAdminHSI(IntPtr hRest, AdminHSI_V100 value)
        {
            return Send(hRest, c => c.PutAdminHSI(value.Device_SN0, value.Device_Model, value.Device_Version, value.Hardware, value.Hardware_Version,
                value.Sensor, value.Sensor_SN, value.Device_Tag0, value.Device_Tag1, value.Device_Tag2, value.Max_FPS, value.Modify_Date));
        }
        /// <summary>
        /// Reboots the camera; every session ends with it.
        /// </summary>
        public static Int32 PostAdminReboot(IntPtr hRest)
        {
            Int32 ret = Send(hRest, c => c.Reboot(SimulatedCamera.ResetKind.None));
            if (ret == WELTEZA_DSSP_HTTP_OK)
            {
                lock (Sessions)
                    Sessions.Clear();
            }
            return ret;
        }
    }
}
