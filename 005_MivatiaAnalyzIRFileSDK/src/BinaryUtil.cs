/*
 * Wraps BinaryReader and BinaryWriter calls for the chunk code. It also defines a string format:
 * the UTF-8 bytes, preceded by their length written in 7-bit groups, lowest group first, where a
 * set high bit means another group follows. GetBytes builds that form for Write, GetByteCount
 * predicts its total size without encoding, and ReadString decodes it. Other members pass straight
 * through to the reader or writer.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Mivatia.AnalyzIRFileSDK
{
    static class BinaryUtil
    {
        #region Write
        public static void Write(BinaryWriter wr, bool value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, byte value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, byte[] buffer)
        {
            wr.Write(buffer);
        }
        
        public static void Write(BinaryWriter wr, byte[] buffer, int index, int count)
        {
            wr.Write(buffer, index, count);
        }
        
        public static void Write(BinaryWriter wr, char[] chars)
        {
            wr.Write(chars);
        }
        
        public static void Write(BinaryWriter wr, float value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, double value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, ushort value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, int value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, long value)
        {
            wr.Write(value);
        }
        
        public static void Write(BinaryWriter wr, string value)
        {
            wr.Write(GetBytes(value));
        }
        
        /// <summary>
        /// Counts the UTF-8 bytes plus one prefix byte per 7-bit group. For 300 bytes, 300/128=2
        /// and 2/128=0 gives two groups, so the total is 302; an empty string gives 1 for its
        /// single zero prefix byte.
        /// </summary>
        public static int GetByteCount(string value)
        {
            int length = Encoding.UTF8.GetByteCount(value);
            
            int totalLength = length;
            int headerLength = 0;
            
            if (length == 0)
                headerLength = 1;
            
            while (length > 0)
            {
                length = length / 128;
                headerLength++;
            }
            
            totalLength += headerLength;
            
            return totalLength;
        }
        #endregion
        
        /// <summary>
        /// Example with 300 bytes: the first pass takes group 44 and leaves length 2, so it emits
        /// 44|128 = 0xAC; the second pass emits 0x02, so the prefix is AC 02.
        /// </summary>
        static byte[] GetBytes(string value)
        {
            byte[] stringBytes = Encoding.UTF8.GetBytes(value);
            
            List<byte> lengthPrefix = new List<byte>();
            
            int length = Encoding.UTF8.GetByteCount(value);            
            
            // A zero length still needs one prefix byte, since the loop below adds none when
            // length is 0.
            if (length == 0)
                lengthPrefix.Add((byte)0);
            
            while (length > 0)
            {
                int group = length % 128;
                length = length / 128;
                
                // The high bit is set only when more groups follow, which is how ReadString finds
                // the end of the prefix.
                lengthPrefix.Add(length > 0 ? (byte)(group | 128) : (byte)group);
            }
            
            byte[] totalByteArray = new byte[stringBytes.Length + lengthPrefix.Count];
            
            lengthPrefix.ToArray().CopyTo(totalByteArray, 0);
            stringBytes.CopyTo(totalByteArray, lengthPrefix.Count);

            return totalByteArray;
        }
        #region Read
        // Assume the Reader is in the correct position to read the string
        public static string ReadString(BinaryReader rd)
        {
            bool lastByte = false;
            int length = 0;
            int shift = 0;
            byte[] array = null;
            // lastByte turns true on the first byte with the high bit clear, and that ends the
            // loop.
            while (!lastByte)
            {
                byte b = rd.ReadByte();
                // Each group is worth 7 more bits than the last, so AC 02 decodes to 44 + 2*128 =
                // 300.
                length += (b & 0x7f) * (1 << (7 * shift));
                lastByte = ((b & 0x80) > 0) ? false : true;
                shift++;
            }
            
            Stream stream = rd.BaseStream;
            // A length that summed to a negative value, or that exceeds the bytes left on a
            // seekable stream, throws before any body bytes are read.
            if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
                throw new EndOfStreamException();
            
            array = rd.ReadBytes(length);
            return Encoding.UTF8.GetString(array);
        }

        public static byte ReadByte(BinaryReader rd)
        {
            return rd.ReadByte();
        }
        
        public static byte[] ReadBytes(BinaryReader rd, int count)
        {
            return rd.ReadBytes(count);
        }
        
        public static bool ReadBoolean(BinaryReader rd)
        {
            return rd.ReadBoolean();
        }
        
        public static float ReadSingle(BinaryReader rd)
        {
            return rd.ReadSingle();
        }
        
        public static double ReadDouble(BinaryReader rd)
        {
            return rd.ReadDouble();
        }
        
        public static int ReadInt32(BinaryReader rd)
        {
            return rd.ReadInt32();
        }
        
        public static long ReadInt64(BinaryReader rd)
        {
            return rd.ReadInt64();
        }
        
        public static char[] ReadChars(BinaryReader rd, int count)
        {
            return rd.ReadChars(count);
        }
        
        /// <summary>
        /// Returns the number of bytes BinaryReader.Read actually read, which can be fewer than
        /// count.
        /// </summary>
        public static int Read(BinaryReader rd, byte[] buffer, int index, int count)
        {
            return rd.Read(buffer, index, count);
        }
        #endregion
    }
}
