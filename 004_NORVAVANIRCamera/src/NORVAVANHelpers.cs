using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace NORVAVAN
{
    /// <summary>
    /// Conversions between bytes, hex text and zero-padded text fields.
    /// </summary>
    public static class NORVAVANString
    {
        /// <summary>
        /// "0a1B" (or "0a:1B" with separator ":") gives { 0x0A, 0x1B }; null or "" gives an empty
        /// array.
        /// </summary>
        public static byte[] HexStringToBytes(string hex, string separator)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }
            if (!string.IsNullOrEmpty(separator))
            {
                hex = hex.Replace(separator, string.Empty);
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Each byte in format ("x2" or "X2"), joined by separator.
        /// </summary>
        public static string BytesToHexString(byte[] bytes, string format, string separator)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(separator);
                }
                sb.Append(bytes[i].ToString(format));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes a zero-padded field: the text ends at the first NUL byte.
        /// </summary>
        public static string BytesToString(byte[] bytes, Encoding encoding)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            int length = Array.IndexOf(bytes, (byte)0);
            if (length < 0)
            {
                length = bytes.Length;
            }
            return encoding.GetString(bytes, 0, length);
        }

        /// <summary>
        /// Exactly length bytes: the encoded text, cut or padded with zeros; null gives zeros.
        /// </summary>
        public static byte[] StringToBytes(string value, int length, Encoding encoding)
        {
            byte[] bytes = new byte[length];
            if (value != null)
            {
                byte[] text = encoding.GetBytes(value);
                Array.Copy(text, bytes, Math.Min(text.Length, length));
            }
            return bytes;
        }
    }

    public static class NORVAVANMath
    {
        public const float EPSILON = 1e-6F;

        /// <summary>
        /// True when the two values differ by less than EPSILON.
        /// </summary>
        public static bool Equals(float a, float b)
        {
            return Math.Abs(a - b) < EPSILON;
        }
    }

    /// <summary>
    /// Window messages from the camera drivers to the host's window.
    /// </summary>
    public static class NORVAVANShellWinMsg
    {
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessageWin32(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static readonly MethodInfo WndProcMethod = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Queues msg for the window hWnd and returns at once; the window's WndProc gets it on its
        /// own thread. With no handle nothing is posted.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, uint msg, uint wParam, int lParam)
        {
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return PostMessageWin32(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
            }
            // Mono has no user32: the message is queued to the control that owns the handle.
            Control control = Control.FromHandle(hWnd);
            if (control == null || control.IsDisposed)
            {
                return false;
            }
            Message message = Message.Create(hWnd, (int)msg, (IntPtr)wParam, (IntPtr)lParam);
            control.BeginInvoke(new MethodInvoker(delegate
            {
                WndProcMethod.Invoke(control, new object[] { message });
            }));
            return true;
        }
    }

    /// <summary>
    /// Radiometric corrections of camera LUTs.
    /// </summary>
    public static class Planck
    {
        /// <summary>
        /// Turns object temperatures (K, measured at the given emissivity and surroundings) in
        /// lut[first..last] into the blackbody temperatures the camera sees, in place: the inverse
        /// of the correction 005 applies when it reads a factory LUT.
        /// </summary>
        public static void CalculateToFactoryLUT(float emissivity, float reflectedTemperature, float atmosphericTemperature, float distance, float relativeHumidity, float externalOpticsTransmission, float externalOpticsTemperature, float[] lut, int first, int last)
        {
            Mivatia.AnalyzIRFileSDK.Radiation.CalculateToFactoryLUT_SB(emissivity, reflectedTemperature, atmosphericTemperature, distance, relativeHumidity, externalOpticsTransmission, externalOpticsTemperature, lut, first, last);
        }
    }
}
