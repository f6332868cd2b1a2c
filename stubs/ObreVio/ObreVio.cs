// Stand-in for the vendor's native "ir_file" image file SDK (a C library that part 003,
// Teltario.ObreVio, calls as ObreVio.ir_file_*), which can't be had. It is a managed static class with
// the members and signatures the callers use; every function returns 0 for success.
//
// Files are read and written in a simple layout of its own:
//   [image bytes, may be empty: the cover image, e.g. a JPEG/PNG/BMP]
//   [record: int32 type id, uint16 version, uint64 shot time (ms since 1970 UTC),
//            byte GPS valid, double longitude, double latitude, double altitude,
//            byte compass valid, double direction, int32 note length, note bytes (UTF-8)]
//   [int32 record length]["OBVF"]
// all little-endian. A plain JPEG/PNG/BMP without the trailer also opens, as a visible image (type 3).
// Buffers follow a two-call protocol: called with buffer == IntPtr.Zero a function only reports the
// length it needs; called again with a block of that length it fills it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Teltario.ObreVio
{
    public static class ObreVio
    {
        public struct ir_file_buffer
        {
            public IntPtr buffer;
            public uint length;
        }

        public struct ir_file_geo_location
        {
            public byte isGPSValid;
            public double longitude;
            public double latitude;
            public double altitude;
            public byte isCompassValid;
            public double direction;
        }

        private const int OK = 0;
        private const int ERROR_HANDLE = 1;
        private const int ERROR_ARGUMENT = 2;
        private const int ERROR_IO = 3;
        private const int ERROR_FORMAT = 4;
        private const int ERROR_BUFFER = 5;

        private const int TYPE_VISIBLE = 3;
        private const ushort VERSION = 1;
        private static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("OBVF");

        private class Record
        {
            public string FileName;
            public int Type;
            public ushort Version;
            public ulong ShotTime;
            public ir_file_geo_location Location;
            public byte[] Note = new byte[0];
            public byte[] Image = new byte[0];
        }

        private static readonly object _lock = new object();
        private static readonly Dictionary<IntPtr, Record> _handles = new Dictionary<IntPtr, Record>();
        private static long _nextHandle = 0;

        public static int ir_file_peek_file_type(string fileName, ref int fileType)
        {
            Record record;
            int result = Read(fileName, false, out record);
            if (result == OK)
            {
                fileType = record.Type;
            }
            return result;
        }

        public static int ir_file_open(string fileName, ref IntPtr hImage)
        {
            Record record;
            int result = Read(fileName, true, out record);
            if (result == OK)
            {
                hImage = Add(record);
            }
            return result;
        }

        public static int ir_file_create(string fileName, int fileType, ref IntPtr hImage)
        {
            Record record = new Record();
            record.FileName = fileName;
            record.Type = fileType;
            record.Version = VERSION;
            record.ShotTime = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000;
            hImage = Add(record);
            return OK;
        }

        public static int ir_file_close(IntPtr hImage)
        {
            lock (_lock)
            {
                return _handles.Remove(hImage) ? OK : ERROR_HANDLE;
            }
        }

        public static int ir_file_save(IntPtr hImage)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            return Write(record, record.FileName);
        }

        public static int ir_file_save_as(IntPtr hImage, string fileName)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            int result = Write(record, fileName);
            if (result == OK)
            {
                record.FileName = fileName;
            }
            return result;
        }

        public static int ir_file_get_file_type(IntPtr hImage, ref int fileType)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            fileType = record.Type;
            return OK;
        }

        public static int ir_file_get_file_version(IntPtr hImage, ref ushort version)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            version = record.Version;
            return OK;
        }

        public static int ir_file_get_file_name(IntPtr hImage, ref ir_file_buffer buf)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            return Fill(WithNul(Encoding.Default.GetBytes(record.FileName)), ref buf);
        }

        public static int ir_file_get_cover_image(IntPtr hImage, ref ir_file_buffer buf)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            // A record without image bytes reports length 0: there is no cover image.
            return Fill(record.Image, ref buf);
        }

        public static int ir_file_get_geo_location(IntPtr hImage, ref ir_file_geo_location loc)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            loc = record.Location;
            return OK;
        }

        public static int ir_file_get_note(IntPtr hImage, ref ir_file_buffer buf)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            return Fill(WithNul(record.Note), ref buf);
        }

        public static int ir_file_set_note(IntPtr hImage, ref ir_file_buffer buf)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            byte[] note = new byte[buf.length];
            if (note.Length != 0)
            {
                Marshal.Copy(buf.buffer, note, 0, note.Length);
            }
            // Text ends at the first NUL, if the caller sent one.
            int end = Array.IndexOf(note, (byte)0);
            if (end >= 0)
            {
                Array.Resize(ref note, end);
            }
            record.Note = note;
            return OK;
        }

        public static int ir_file_get_shot_time(IntPtr hImage, ref ulong msSinceUnixEpochUtc)
        {
            Record record = Find(hImage);
            if (record == null)
            {
                return ERROR_HANDLE;
            }
            msSinceUnixEpochUtc = record.ShotTime;
            return OK;
        }

        private static IntPtr Add(Record record)
        {
            lock (_lock)
            {
                IntPtr handle = new IntPtr(++_nextHandle);
                _handles.Add(handle, record);
                return handle;
            }
        }

        private static Record Find(IntPtr hImage)
        {
            lock (_lock)
            {
                Record record;
                return _handles.TryGetValue(hImage, out record) ? record : null;
            }
        }

        private static byte[] WithNul(byte[] text)
        {
            byte[] bytes = new byte[text.Length + 1];
            Array.Copy(text, bytes, text.Length);
            return bytes;
        }

        private static int Fill(byte[] data, ref ir_file_buffer buf)
        {
            if (buf.buffer == IntPtr.Zero)
            {
                buf.length = (uint)data.Length;
                return OK;
            }
            if (buf.length < data.Length)
            {
                buf.length = (uint)data.Length;
                return ERROR_BUFFER;
            }
            Marshal.Copy(data, 0, buf.buffer, data.Length);
            buf.length = (uint)data.Length;
            return OK;
        }

        private static int Read(string fileName, bool withImage, out Record record)
        {
            record = null;
            if (string.IsNullOrEmpty(fileName))
            {
                return ERROR_ARGUMENT;
            }
            try
            {
                byte[] data = File.ReadAllBytes(fileName);
                int end = data.Length - 8;
                if (end >= 0 && data[end + 4] == MAGIC[0] && data[end + 5] == MAGIC[1]
                    && data[end + 6] == MAGIC[2] && data[end + 7] == MAGIC[3])
                {
                    int length = BitConverter.ToInt32(data, end);
                    if (length < 0 || length > end)
                    {
                        return ERROR_FORMAT;
                    }
                    int start = end - length;
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(data, start, length)))
                    {
                        record = new Record();
                        record.Type = reader.ReadInt32();
                        record.Version = reader.ReadUInt16();
                        record.ShotTime = reader.ReadUInt64();
                        record.Location.isGPSValid = reader.ReadByte();
                        record.Location.longitude = reader.ReadDouble();
                        record.Location.latitude = reader.ReadDouble();
                        record.Location.altitude = reader.ReadDouble();
                        record.Location.isCompassValid = reader.ReadByte();
                        record.Location.direction = reader.ReadDouble();
                        record.Note = reader.ReadBytes(reader.ReadInt32());
                    }
                    if (withImage)
                    {
                        record.Image = new byte[start];
                        Array.Copy(data, record.Image, start);
                    }
                }
                else if (withImage && IsImage(data))
                {
                    // A plain photo: a visible image whose shot time is the file's write time.
                    record = new Record();
                    record.Type = TYPE_VISIBLE;
                    record.Version = VERSION;
                    record.ShotTime = (ulong)(File.GetLastWriteTimeUtc(fileName) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000;
                    record.Image = data;
                }
                else
                {
                    return ERROR_FORMAT;
                }
                record.FileName = fileName;
                return OK;
            }
            catch (EndOfStreamException)
            {
                record = null;
                return ERROR_FORMAT;
            }
            catch (IOException)
            {
                record = null;
                return ERROR_IO;
            }
            catch (UnauthorizedAccessException)
            {
                record = null;
                return ERROR_IO;
            }
        }

        private static bool IsImage(byte[] data)
        {
            if (data.Length < 4)
            {
                return false;
            }
            return (data[0] == 0xFF && data[1] == 0xD8)
                || (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
                || (data[0] == 0x42 && data[1] == 0x4D);
        }

        private static int Write(Record record, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return ERROR_ARGUMENT;
            }
            try
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(body);
                writer.Write(record.Type);
                writer.Write(record.Version);
                writer.Write(record.ShotTime);
                writer.Write(record.Location.isGPSValid);
                writer.Write(record.Location.longitude);
                writer.Write(record.Location.latitude);
                writer.Write(record.Location.altitude);
                writer.Write(record.Location.isCompassValid);
                writer.Write(record.Location.direction);
                writer.Write(record.Note.Length);
                writer.Write(record.Note);
                writer.Flush();
                using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    file.Write(record.Image, 0, record.Image.Length);
                    body.WriteTo(file);
                    file.Write(BitConverter.GetBytes((int)body.Length), 0, 4);
                    file.Write(MAGIC, 0, MAGIC.Length);
                }
                return OK;
            }
            catch (IOException)
            {
                return ERROR_IO;
            }
            catch (UnauthorizedAccessException)
            {
                return ERROR_IO;
            }
        }
    }
}
