using System;
using System.Text;

namespace Teltario.ObreVio
{
    /// <summary>
    /// Converts between strings and the byte buffers the native functions use.
    /// </summary>
    internal static class StringConvertHelper
    {
        /// <summary>
        /// Decodes the bytes up to the first NUL (native buffers carry a terminating NUL), or all of
        /// them when there is none.
        /// </summary>
        public static string BytesToString(byte[] bytes, Encoding encoding)
        {
            int length = Array.IndexOf(bytes, (byte)0);
            if (length < 0)
            {
                length = bytes.Length;
            }
            return encoding.GetString(bytes, 0, length);
        }

        /// <summary>
        /// Encodes the string; null is encoded as an empty string.
        /// </summary>
        public static byte[] StringToBytes(string value, Encoding encoding)
        {
            return encoding.GetBytes(value ?? string.Empty);
        }
    }
}
