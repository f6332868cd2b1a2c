/*
 * Wraps one native image-file handle from the ObreVio interop layer and exposes its metadata,
 * cover picture, note text and shot time as managed properties. The handle is held in HImage.
 * Every property first checks it for zero and returns a neutral default instead of calling native
 * code. Open or Create must succeed before any property returns real data. Property getters throw
 * when a native call reports a nonzero code, while Open, Create, Save and SaveAs report failure by
 * returning false. Close releases the handle, and Open also releases any handle it replaces.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Text;

using Teltario.ThermalImageFile;

namespace Teltario.ObreVio
{
    public class VisualImageFile : IVisualImageFile
    {
        #region Constructor
        /// <summary>
        /// 构造函数。
        /// </summary>
        public VisualImageFile()
        {
            // A new instance holds no handle, so IsValid is false and every getter returns its
            // default until Open or Create succeeds.
            HImage = IntPtr.Zero;
            IsModified = false;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Native flag fields are bytes compared against TRUE, so only the value 1 counts as set; a
        /// flag of 2 would read as false.
        /// </summary>
        private const byte TRUE = 1;
        private const byte FALSE = 0;

        #endregion

        #region Implementation of IImageFile


        /// <summary>
        /// 图像文件句柄。
        /// </summary>
        protected IntPtr HImage { get; set; }

        /// <summary>
        /// 指示指针是否被修改过。
        /// </summary>
        public bool IsModified { get; protected set; }

        /// <summary>
        /// 指示指针是否有效。
        /// </summary>
        public bool IsValid { get { return HImage != IntPtr.Zero; } }

        /// <summary>
        /// 文件类型，在打开文件完成后获得的文件类型。
        /// </summary>
        public FileType FileType
        {
            get
            {
                // Without a handle the type is reported as UNKNOWN without any native call.
                if (HImage == IntPtr.Zero)
                {
                    return FileType.UNKNOWN;
                }
                else
                {
                    int type = 0;
                    int reVal = ObreVio.ir_file_get_file_type(HImage, ref type);
                    if (reVal == 0)
                    {
                        // Native type code 3 is the only code mapped to IMAGE_VISIBLE, matching
                        // the code Create passes for that type; every other successful code
                        // becomes UNKNOWN.
                        if(type == 3)
                        {
                            return FileType.IMAGE_VISIBLE;
                        }
                        else
                        {
                            return FileType.UNKNOWN;
                        }
                    }
                    else
                    {
                        // Unlike Open or Save, a failing native query here throws rather than
                        // returning a fallback value.
                        throw new Exception(string.Format("invoke ir_file_get_file_type error code {0}.", reVal));
                    }
                }
            }
        }

        /// <summary>
        /// 文件格式版本，在打开文件完成后，获得的格式版本号。
        /// </summary>
        public UInt16 FileVersion
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return 0;
                }
                else
                {
                    UInt16 version = 0;
                    int reVal = ObreVio.ir_file_get_file_version(HImage, ref version);
                    if (reVal == 0)
                    {
                        return version;
                    }
                    else
                    {
                        throw new Exception(string.Format("invoke ir_file_get_file_version error code {0}.", reVal));
                    }
                }
            }
        }

        /// <summary>
        /// 文件名称。
        /// </summary>
        public string FileName
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return String.Empty;
                }
                else
                {
                    // The name is read in two native calls: the first, with no buffer attached,
                    // fills in buf.length, and the second copies that many bytes into the buffer
                    // allocated in between.
                    ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
                    int reVal = ObreVio.ir_file_get_file_name(HImage, ref buf);
                    if (reVal == 0)
                    {
                        try
                        {
                            // The unmanaged buffer is sized from the length the first call
                            // reported and is released in the finally block even if the second
                            // call fails or the copy throws.
                            buf.buffer = Marshal.AllocHGlobal((int)buf.length);
                            reVal = ObreVio.ir_file_get_file_name(HImage, ref buf);
                            if (reVal == 0)
                            {
                                Byte[] name = new Byte[(int)buf.length];
                                Marshal.Copy(buf.buffer, name, 0, (int)buf.length);

                                // The file name is decoded with the system default encoding, while
                                // NoteAnnotation uses UTF-8.
                                return StringConvertHelper.BytesToString(name, Encoding.Default);
                            }
                            else
                            {
                                throw new Exception(string.Format("invoke ir_file_get_file_name error code {0}.", reVal));
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(buf.buffer);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("invoke ir_file_get_file_name error code {0}.", reVal));
                    }
                }
            }
        }
        /// <summary>
        /// 封面图像（未修改过的图像在90度镜像下的图片），在打开文件完成后获得缓冲区大小。
        /// </summary>
        public Bitmap CoverImage
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return null;
                }
                else
                {
                    ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
                    // The return code of this first call is not read; a zero length alone makes
                    // the getter return null.
                    ObreVio.ir_file_get_cover_image(HImage, ref buf);
                    if (buf.length != 0)
                    {
                        try
                        {
                            buf.buffer = Marshal.AllocHGlobal((int)buf.length);
                            // The second call fills the allocated buffer with the cover image's
                            // encoded bytes.
                            ObreVio.ir_file_get_cover_image(HImage, ref buf);
                            Byte[] imageByte = new Byte[(int)buf.length];
                            Marshal.Copy(buf.buffer, imageByte, 0, (int)buf.length);

                            // Bitmap decodes the copied bytes from an in-memory stream, so the
                            // native data must be in an image format that System.Drawing can read.
                            return new Bitmap(new MemoryStream(imageByte));
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(buf.buffer);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// GPS 信息。
        /// </summary>
        public GeoLocation GeoLocation
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    // Without a handle the fixed GeoLocation.DEFAULT value is returned instead of
                    // an empty one.
                    return GeoLocation.DEFAULT;
                }
                else
                {
                    ObreVio.ir_file_geo_location location = new ObreVio.ir_file_geo_location();
                    int reVal = ObreVio.ir_file_get_geo_location(HImage, ref location);
                    if (reVal == 0)
                    {
                        GeoLocation geoLocation = new GeoLocation();
                        // Each native byte flag becomes a bool through the TRUE comparison; the
                        // coordinates and direction are copied unchanged.
                        geoLocation.IsGPSValid = location.isGPSValid == TRUE;
                        geoLocation.Longitude = location.longitude;
                        geoLocation.Latitude = location.latitude;
                        geoLocation.Altitude = location.altitude;
                        geoLocation.IsCompassValid = location.isCompassValid == TRUE;
                        geoLocation.Direction = location.direction;

                        return geoLocation;
                    }
                    else
                    {
                        throw new Exception(string.Format("invoke ir_file_get_geo_location error code {0}.", reVal));
                    }
                }
            }
        }
        /// <summary>
        /// 备注内容。
        /// </summary>
        public string NoteAnnotation
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return string.Empty;
                }
                else
                {
                    // Reading follows the same two-call length-then-data pattern as FileName.
                    ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
                    int reVal = ObreVio.ir_file_get_note(HImage, ref buf);
                    if (reVal == 0)
                    {
                        try
                        {
                            buf.buffer = Marshal.AllocHGlobal((int)buf.length);
                            reVal = ObreVio.ir_file_get_note(HImage, ref buf);
                            if (reVal == 0)
                            {
                                Byte[] note = new Byte[(int)buf.length];
                                Marshal.Copy(buf.buffer, note, 0, (int)buf.length);
                                // The note bytes are decoded as UTF-8, the same encoding the
                                // setter writes, so a value set and read back goes through one
                                // encoding.
                                return StringConvertHelper.BytesToString(note, Encoding.UTF8);
                            }
                            else
                            {
                                throw new Exception(string.Format("invoke ir_file_get_note error code {0}.", reVal));
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(buf.buffer);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("invoke ir_file_get_note error code {0}.", reVal));
                    }

                }
            }
            set
            {
                // With no handle, an assigned note is dropped silently and IsModified stays
                // unchanged.
                if (HImage == IntPtr.Zero)
                {
                    return;
                }
                ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
                // The string is encoded to UTF-8 first so that buf.length is a byte count, not a
                // character count.
                Byte[] note = StringConvertHelper.StringToBytes(value, Encoding.UTF8);

                try
                {
                    buf.length = (uint)note.Length;
                    buf.buffer = Marshal.AllocHGlobal((int)buf.length);
                    // The bytes are copied into unmanaged memory because the native call takes a
                    // pointer plus length, not a managed array.
                    Marshal.Copy(note, 0, buf.buffer,(int)buf.length);
                    // A successful write sets IsModified; Open, Save, SaveAs and Close clear it.
                    int reVal = ObreVio.ir_file_set_note(HImage, ref buf);
                    if (reVal != 0)
                    {
                        throw new Exception(string.Format("invoke ir_file_set_note error code {0}.", reVal));
                    }
                    IsModified = true;
                }
                finally
                {
                    // The unmanaged copy is freed once the native call has returned, whether or
                    // not it succeeded.
                    Marshal.FreeHGlobal(buf.buffer);
                }

            }
        }
        /// <summary>
        /// 设备拍摄图像时标记的拍摄时间（UTC时间）。
        /// </summary>
        public DateTime ShotTime
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    // Without a handle the Unix epoch itself is returned as the default shot time.
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                }
                else
                {
                    UInt64 timeStamp = 0;
                    int reVal = ObreVio.ir_file_get_shot_time(HImage, ref timeStamp);
                    if (reVal == 0)
                    {
                        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        // The native timestamp counts milliseconds since the Unix epoch; for
                        // example 1500 becomes 1500 × 10,000 = 15,000,000 ticks, which is 1.5
                        // seconds after the epoch, in UTC.
                        return epoch + new TimeSpan((Int64)timeStamp * TimeSpan.TicksPerMillisecond);
                    }
                    else
                    {
                        throw new Exception(string.Format("invoke ir_file_get_shot_time error code {0}.", reVal));
                    }
                }
            }
        }
        /// <summary>
        /// 打开一个已存在的文件。
        /// </summary>
        /// <param name="fileName">文件名。</param>
        /// <returns>如果成功打开则返回<c>true</c>，否则为<c>false</c>。</returns>
        public bool Open(string fileName)
        {
            // Any handle already held is closed and cleared first, so a second Open does not leave
            // the earlier native file open.
            if (HImage != IntPtr.Zero)
            {
                ObreVio.ir_file_close(HImage);
                HImage = IntPtr.Zero;
            }

            IntPtr pointer = IntPtr.Zero;
            // The native open writes the new handle into pointer; HImage is assigned only when the
            // call returns 0.
            int reVal = ObreVio.ir_file_open(fileName, ref pointer);
            if (reVal == 0)
            {
                HImage = pointer;
                IsModified = false;

                return true;
            }
            // After a failed open the object holds no handle, because any earlier one was closed
            // above.
            return false;
        }

        /// <summary>
        /// 创建一个指定的文件名以及类型的文件。
        /// </summary>
        /// <param name="fileName">文件名。</param>
        /// <param name="fileType">文件类型。</param>
        /// <returns>如果成功则返回<c>true</c>，否则为<c>false</c>。</returns>
        public bool Create(string fileName, FileType fileType)
        {
            // Unlike Open, Create refuses to run while a handle is held; the caller must Close
            // first.
            if (HImage != IntPtr.Zero)
            {
                return false;
            }

            int type = 0;
            // Only IMAGE_VISIBLE can be created; any other requested type returns false without a
            // native call.
            if (fileType == FileType.IMAGE_VISIBLE)
            {
                type = 3;
            }
            else
            {
                return false;
            }

            IntPtr pointer = IntPtr.Zero;
            int reVal = ObreVio.ir_file_create(fileName, type, ref pointer);
            if (reVal == 0)
            {
                // The new handle is stored, but IsModified is left as it was.
                HImage = pointer;

                return true;
            }

            return false;
        }

        /// <summary>
        /// 覆盖保存当前打开的文件。
        /// </summary>
        /// <returns>如果成功则返回<c>true</c>，否则为<c>false</c>。</returns>
        public bool Save()
        {
            // 参数判断
            if (HImage == IntPtr.Zero)
            {
                return false;
            }

            // The native save writes to the file the handle was opened or created with; a nonzero
            // result returns false and leaves IsModified unchanged.
            int reVal = ObreVio.ir_file_save(HImage);
            if (reVal != 0)
            {
                return false;
            }

            IsModified = false;
            return true;
        }

        /// <summary>
        /// 另存为。
        /// </summary>
        /// <param name="fileName">另存文件路径。</param>
        /// <returns>如果成功则返回<c>true</c>，否则为<c>false</c>。</returns>
        public bool SaveAs(string fileName)
        {
            // 参数判断
            if (HImage == IntPtr.Zero)
            {
                return false;
            }

            // SaveAs writes to the given path and, on success, clears IsModified the same way Save
            // does.
            int reVal = ObreVio.ir_file_save_as(HImage, fileName);
            if (reVal != 0)
            {
                return false;
            }

            IsModified = false;
            return true;
        }


        /// <summary>
        /// 关闭当前打开的文件。
        /// </summary>
        public void Close()
        {
            // Calling Close with no handle does nothing, so repeated calls are harmless.
            if (HImage == IntPtr.Zero)
            {
                return;
            }

            // The handle is closed without saving, so an unsaved note change is lost; HImage is
            // then zeroed so IsValid turns false and the getters go back to their defaults.
            ObreVio.ir_file_close(HImage);
            HImage = IntPtr.Zero;
            IsModified = false;
        }

        #endregion
    }
}
