// Stand-in for the USB2 camera SDK NORVAVAN.UsbSDK (NORVAVANUsbSDK, NORVAVANUsb2Detector,
// NORVAVANUsb2Node), which NORVAVANUsbRIRCamera and OWBIRCameraDetectControl call. The real SDK
// drives a USB camera; here there is one simulated USB2 camera, listed under this machine's
// loopback address, which one SDK instance at a time can log in to. It keeps its settings (frame
// rate, range, lens, calibration mode), returns frames of 16-bit counts of the scene at its frame
// rate, and gives the count/temperature table (tenths of °C at its emissivity) of the selected
// range and lens.
using System;
using System.Collections.Generic;
using System.Threading;
using NORVAVAN.NetSDK;

namespace NORVAVAN.UsbSDK
{
    public class NORVAVANUsb2Node
    {
        public String Name;
        public String Model;
        public String Sn;
    }

    public class NORVAVANUsb2Detector
    {
        private static readonly NORVAVANUsb2Detector Instance = new NORVAVANUsb2Detector();

        private NORVAVANUsb2Detector()
        {
        }

        public static NORVAVANUsb2Detector GetInstance()
        {
            return Instance;
        }

        public List<NORVAVANUsb2Node> DetectUsbDevice()
        {
            List<NORVAVANUsb2Node> nodes = new List<NORVAVANUsb2Node>();
            nodes.Add(new NORVAVANUsb2Node { Name = NORVAVANUsbSDK.Device.Name, Model = NORVAVANUsbSDK.Device.Model, Sn = NORVAVANUsbSDK.Device.SerialNo });
            return nodes;
        }
    }

    public class NORVAVANUsbSDK
    {
        /// <summary>
        /// The simulated USB2 camera.
        /// </summary>
        internal class SimulatedDevice
        {
            public readonly String Name = "127.0.0.1";
            public readonly String Model = "S4-SIM-USB2";
            public readonly String SerialNo = "SIMU00001";
            public readonly Int32 Width = 160;
            public readonly Int32 Height = 120;
            public readonly Int32 MajorVersion = 2;
            public readonly Int32 MinorVersion = 1;
            public const Single MAX_FRAME_RATE = 30.0f;
            public const UInt16 EMISSIVITY_PERCENT = 95;
            public const Int32 LENS_COUNT = 3;
            /// <summary>°C, per range index.</summary>
            public readonly Single[][] Ranges = new Single[][] { new Single[] { -20, 150 }, new Single[] { 0, 350 }, new Single[] { 0, 650 } };

            public NORVAVANUsbSDK Owner;
            public Boolean AutoCalibrate = true;
            public Single FrameRate = 25.0f;
            public Int16 TemperatureIndex;
            public Byte LensID;
            public Int32 Calibrations;
            public DateTime LastFrame = DateTime.MinValue;
        }

        internal static readonly SimulatedDevice Device = new SimulatedDevice();

        public NORVAVANUsbSDK(Int32 deviceID)
        {
        }

        public Boolean IsConnected
        {
            get { lock (Device) return Device.Owner == this; }
        }
        public String DeviceType
        {
            get { return IsConnected ? Device.Model : String.Empty; }
        }
        public String SerialNo
        {
            get { return IsConnected ? Device.SerialNo : String.Empty; }
        }
        public Int32 Width
        {
            get { return IsConnected ? Device.Width : 0; }
        }
        public Int32 Height
        {
            get { return IsConnected ? Device.Height : 0; }
        }
        public Int32 MajorVersion
        {
            get { return IsConnected ? Device.MajorVersion : 0; }
        }
        public Int32 MinorVersion
        {
            get { return IsConnected ? Device.MinorVersion : 0; }
        }
        public Boolean AutoCalibrate
        {
            get { lock (Device) return Device.AutoCalibrate; }
            set
            {
                lock (Device)
                {
                    if (Device.Owner == this)
                        Device.AutoCalibrate = value;
                }
            }
        }
        /// <summary>
        /// Frames per second; the device takes 1 to MAX_FRAME_RATE and ignores other values.
        /// </summary>
        public Single FrameRate
        {
            get { lock (Device) return Device.FrameRate; }
            set
            {
                lock (Device)
                {
                    if (Device.Owner == this && value >= 1.0f && value <= SimulatedDevice.MAX_FRAME_RATE)
                        Device.FrameRate = value;
                }
            }
        }
        /// <summary>
        /// The selected measuring range; an index the device does not have is ignored.
        /// </summary>
        public Int16 TemperatureIndex
        {
            get { lock (Device) return Device.TemperatureIndex; }
            set
            {
                lock (Device)
                {
                    if (Device.Owner == this && value >= 0 && value < Device.Ranges.Length)
                        Device.TemperatureIndex = value;
                }
            }
        }

        public Boolean LoginCamera(String name)
        {
            lock (Device)
            {
                if (Device.Owner != null && Device.Owner != this)
                    return false;
                if (name != Device.Name && !NORVAVANNetSDK.IsThisMachine(name))
                    return false;
                Device.Owner = this;
                return true;
            }
        }
        public void LogoutCamera()
        {
            lock (Device)
            {
                if (Device.Owner == this)
                    Device.Owner = null;
            }
        }
        public String GetDeviceType()
        {
            return DeviceType;
        }
        public Byte GetLensID()
        {
            lock (Device) return Device.LensID;
        }
        public Boolean SetLensID(Byte lensID)
        {
            lock (Device)
            {
                if (Device.Owner != this || lensID >= SimulatedDevice.LENS_COUNT)
                    return false;
                Device.LensID = lensID;
                return true;
            }
        }
        public void DoCalibrate()
        {
            lock (Device)
            {
                if (Device.Owner == this)
                    Device.Calibrations++;
            }
        }

        private static void Table(out UInt16[] counts, out Single[] celsius)
        {
            Single[] range = Device.Ranges[Device.TemperatureIndex];
            SimulatedScene.MakeTable(range[0], range[1], Device.LensID, out counts, out celsius);
        }

        /// <summary>
        /// The table of the selected range and lens: rising counts, their temperatures in tenths
        /// of °C, and the emissivity (in %) the temperatures are for.
        /// </summary>
        public Boolean GetADTempTable(ref UInt16[] limits, ref UInt16 emissivity, ref Int16[] values)
        {
            lock (Device)
            {
                if (Device.Owner != this)
                    return false;
                UInt16[] counts;
                Single[] celsius;
                Table(out counts, out celsius);
                limits = counts;
                values = new Int16[celsius.Length];
                for (Int32 i = 0; i < celsius.Length; i++)
                    values[i] = (Int16)Math.Round(celsius[i] * 10);
                emissivity = SimulatedDevice.EMISSIVITY_PERCENT;
                return true;
            }
        }

        /// <summary>
        /// The next frame, [x, y], waiting for it at the frame rate; null when not logged in.
        /// </summary>
        public UInt16[,] GetADValues()
        {
            UInt16[] counts;
            Single[] celsius;
            Int32 w;
            Int32 h;
            TimeSpan wait;
            lock (Device)
            {
                if (Device.Owner != this)
                    return null;
                Table(out counts, out celsius);
                w = Device.Width;
                h = Device.Height;
                DateTime next = Device.LastFrame.AddMilliseconds(1000.0 / Device.FrameRate);
                DateTime now = DateTime.Now;
                wait = next > now ? next - now : TimeSpan.Zero;
                Device.LastFrame = now + wait;
            }
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);

            UInt16[] frame = new UInt16[w * h];
            SimulatedScene.Render(frame, w, h, false, false, SimulatedScene.Now, counts, celsius);
            UInt16[,] values = new UInt16[w, h];
            for (Int32 j = 0; j < h; j++)
            {
                for (Int32 i = 0; i < w; i++)
                    values[i, j] = frame[j * w + i];
            }
            return values;
        }
    }
}
