using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NORVAVAN.IRCamera;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// The camera tests share the simulated devices of stubs/ and OWBRIRCamera.HMessage, so they
    /// run one after another.
    /// </summary>
    [CollectionDefinition("IRCamera", DisableParallelization = true)]
    public class IRCameraCollection
    {
    }

    /// <summary>
    /// A host window as an application has one: its handle is OWBRIRCamera.HMessage and it keeps
    /// the 1124 messages its WndProc receives.
    /// </summary>
    internal sealed class HostWindow : Form
    {
        public const int WM_CAMERA = 1124;
        public readonly List<Message> Messages = new List<Message>();

        public HostWindow()
        {
            OWBRIRCamera.HMessage = Handle;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CAMERA)
            {
                Messages.Add(m);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Pumps this thread's messages until count camera messages arrived (at most timeoutMs).
        /// </summary>
        public void WaitFor(int count, int timeoutMs = 3000)
        {
            Pump.Until(() => Messages.Count >= count, timeoutMs);
        }

        /// <summary>
        /// The received messages as "wParam:lParam".
        /// </summary>
        public string[] Received
        {
            get { return Messages.ConvertAll(m => m.WParam.ToInt64() + ":" + m.LParam.ToInt64()).ToArray(); }
        }

        protected override void Dispose(bool disposing)
        {
            OWBRIRCamera.HMessage = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    internal static class Pump
    {
        /// <summary>
        /// Waits (pumping window messages) until condition holds or timeoutMs passed.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// The next frame of a camera (GetFrame may miss while a stream starts), at most 5 s.
        /// </summary>
        public static ushort[,] Frame(OWBRIRCamera camera)
        {
            ushort[,] values = null;
            DateTime time;
            Assert.True(Until(() => camera.GetFrame(out values, out time), 5000), "no frame");
            return values;
        }
    }

    /// <summary>
    /// State of the simulated devices behind the stand-ins, read (and reset) by reflection, to see
    /// that a command reached the device where the driver gives no answer of its own.
    /// </summary>
    internal static class Device
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private static readonly Assembly Stubs = typeof(NORVAVAN.NetSDK.NORVAVANNetSDK).Assembly;

        /// <summary>
        /// The simulated camera "Net" or "ZUsb".
        /// </summary>
        public static object Camera(string name)
        {
            return Stubs.GetType("NORVAVAN.NetSDK.SimulatedCamera").GetField(name, All).GetValue(null);
        }

        public static object Usb2
        {
            get { return typeof(NORVAVAN.UsbSDK.NORVAVANUsbSDK).GetField("Device", All).GetValue(null); }
        }

        public static object Get(object target, string member)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(member, All);
            return property != null ? property.GetValue(target) : type.GetField(member, All).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, All).SetValue(target, value);
        }

        /// <summary>
        /// Back to the factory state (the camera reboots with a new boot id).
        /// </summary>
        public static void Factory(string name)
        {
            object camera = Camera(name);
            Type kind = camera.GetType().GetNestedType("ResetKind", All);
            camera.GetType().GetMethod("Reboot", All).Invoke(camera, new object[] { Enum.Parse(kind, "Factory") });
        }
    }
}
