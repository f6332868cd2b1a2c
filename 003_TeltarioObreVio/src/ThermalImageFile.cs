/*
 * Wraps a native thermal-image handle behind IThermalImageFile. Open obtains the handle, stores it
 * in HImage and builds a fresh ThermalImage snapshot with empty marker and delta collections and
 * the file's shot time; Close releases the handle and puts an empty snapshot back. File type,
 * name, cover image, location and note are fetched through native calls on each access, and
 * variable-length data goes through ReadBuffer's two-call read. A nonzero native return code
 * throws in the getters and in SetNoteAnnotation, but makes Open, Save and SaveAs return false.
 * The members with no native source return fixed values and never consult the handle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Teltario.ThermalImageFile;

namespace Teltario.ObreVio
{
    /// <summary>
    /// Loads one vendor thermal file (RIT, IRT, RAW, PT) through a native image handle, as
    /// VisualImageFile does for visible photos. HImage is IntPtr.Zero whenever no file is open, and
    /// every member then returns a default value. Only what the native functions give is read or
    /// written; every other member answers as a loader with no file open. Markers, deltas and the
    /// shot time come from a ThermalImage snapshot made when the file opens.
    /// </summary>
    internal class ThermalImageFile : IThermalImageFile
    {
        /// <summary>
        /// Native boolean flags count as set only when equal to this value; any other nonzero byte
        /// reads as false.
        /// </summary>
        private const byte TRUE = 1;

        /// <summary>
        /// Shape shared by the native getters that fill an ir_file_buffer, so ReadBuffer can run
        /// the same two-call read for the file name, the note and the cover image.
        /// </summary>
        private delegate int BufferFunction(IntPtr hImage, ref ObreVio.ir_file_buffer buf);

        /// <summary>
        /// Replaced by Open and Close and never emptied in place, so a caller still holding an
        /// earlier Markers or Deltas collection keeps the old one after a reopen.
        /// </summary>
        private ThermalImage _image;

        /// <summary>
        /// Starts with no handle and an empty snapshot stamped 1970-01-01 UTC, so Markers, Deltas
        /// and GetShotTime already answer before any Open.
        /// </summary>
        public ThermalImageFile()
        {
            HImage = IntPtr.Zero;
            IsModified = false;
            _image = CreateSnapshot(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        }

#pragma warning disable 0067
        public event EventHandler ReferenceChanged;
        public event EventHandler ImageChanged;
        public event EventHandler PaletteChanged;
        public event EventHandler GainChanged;
        public event EventHandler RotationTypeChanged;
        public event EventHandler MirrorTypeChanged;
        public event EventHandler ViewInfoChanged;
        public event EventHandler MappingInfoChanged;
        public event EventHandler AlarmChanged;
        public event MarkerEventHandler MarkerAdded;
        public event MarkerEventHandler MarkerChanged;
        public event MarkerEventHandler MarkerRenamed;
        public event MarkerEventHandler MarkerRemoved;
        public event DeltaEventHandler DeltaAdded;
        public event DeltaEventHandler DeltaChanged;
        public event DeltaEventHandler DeltaRemoved;
#pragma warning restore 0067

        #region Implementation of IImageFile

        /// <summary>
        /// The native handle; IntPtr.Zero is the one no-file state that the native-backed members
        /// test before calling out.
        /// </summary>
        protected IntPtr HImage { get; set; }

        /// <summary>
        /// Set only by a successful SetNoteAnnotation, and cleared by Open, Close and successful
        /// saves.
        /// </summary>
        public bool IsModified { get; protected set; }

        public bool IsValid { get { return HImage != IntPtr.Zero; } }

        public FileType FileType
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return FileType.None;
                }
                // A native failure throws instead of returning None, so None means either no open
                // file or an id outside 1 to 4: id 3 gives RAW, id 5 gives None.
                int type = 0;
                int reVal = ObreVio.ir_file_get_file_type(HImage, ref type);
                if (reVal != 0)
                {
                    throw new Exception(string.Format("invoke ir_file_get_file_type error code {0}.", reVal));
                }
                // The same ids the validator maps.
                switch (type)
                {
                    case 1: return FileType.RIT;
                    case 2: return FileType.IRT;
                    case 3: return FileType.RAW;
                    case 4: return FileType.PT;
                    default: return FileType.None;
                }
            }
        }

        public string FileName
        {
            get
            {
                if (HImage == IntPtr.Zero)
                {
                    return string.Empty;
                }
                // Decoded with the system default code page, unlike the note, which is UTF-8;
                // BytesToString drops the trailing NUL of the native buffer.
                return StringConvertHelper.BytesToString(ReadBuffer(ObreVio.ir_file_get_file_name, "ir_file_get_file_name"), Encoding.Default);
            }
        }

        public bool Open(string fileName)
        {
            // Releasing any open handle first keeps at most one native handle per instance; if the
            // new open then fails, the instance is left with no file open.
            if (HImage != IntPtr.Zero)
            {
                Close();
            }

            IntPtr pointer = IntPtr.Zero;
            int reVal = ObreVio.ir_file_open(fileName, ref pointer);
            if (reVal != 0)
            {
                return false;
            }
            // The handle must be stored before ReadShotTime runs, because that method reads it
            // from HImage.
            HImage = pointer;
            IsModified = false;
            _image = CreateSnapshot(ReadShotTime());
            return true;
        }

        public bool Save()
        {
            // The || short-circuit skips the native save when no file is open; IsModified stays as
            // it was on any failure.
            if (HImage == IntPtr.Zero || ObreVio.ir_file_save(HImage) != 0)
            {
                return false;
            }
            IsModified = false;
            return true;
        }

        public bool SaveAs(string fileName)
        {
            if (HImage == IntPtr.Zero || ObreVio.ir_file_save_as(HImage, fileName) != 0)
            {
                return false;
            }
            IsModified = false;
            return true;
        }

        public void Close()
        {
            // A second Close returns here without touching the native layer.
            if (HImage == IntPtr.Zero)
            {
                return;
            }
            ObreVio.ir_file_close(HImage);
            HImage = IntPtr.Zero;
            IsModified = false;
            // The empty snapshot drops every marker and delta added while the file was open and
            // resets the shot time to the epoch.
            _image = CreateSnapshot(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        }

        #endregion

        #region Implementation of IThermalImage

        /// <summary>
        /// Both collections come from the snapshot, not from the native file, so they are empty
        /// right after each Open.
        /// </summary>
        public IMarkerCollection Markers { get { return _image.Markers; } }

        public IDeltaCollection Deltas { get { return _image.Deltas; } }

        public DateTime GetShotTime()
        {
            return _image.GetShotTime();
        }

        #endregion

        #region Native-backed metadata

        public Bitmap GetCoverImage()
        {
            if (HImage == IntPtr.Zero)
            {
                return null;
            }
            // This first call only learns the length: a zero length returns null before any
            // allocation, otherwise ReadBuffer fetches the bytes with its own two calls.
            ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
            int reVal = ObreVio.ir_file_get_cover_image(HImage, ref buf);
            if (reVal != 0)
            {
                throw new Exception(string.Format("invoke ir_file_get_cover_image error code {0}.", reVal));
            }
            if (buf.length == 0)
            {
                return null;
            }
            // The stream stays open for as long as the Bitmap lives.
            return new Bitmap(new MemoryStream(ReadBuffer(ObreVio.ir_file_get_cover_image, "ir_file_get_cover_image")));
        }

        public GeoLocation GetGeoLocation()
        {
            if (HImage == IntPtr.Zero)
            {
                return GeoLocation.DEFAULT;
            }
            ObreVio.ir_file_geo_location location = new ObreVio.ir_file_geo_location();
            int reVal = ObreVio.ir_file_get_geo_location(HImage, ref location);
            if (reVal != 0)
            {
                throw new Exception(string.Format("invoke ir_file_get_geo_location error code {0}.", reVal));
            }
            // The two validity flags go through TRUE; the numeric fields are copied as the native
            // struct gives them.
            GeoLocation geoLocation = new GeoLocation();
            geoLocation.IsGPSValid = location.isGPSValid == TRUE;
            geoLocation.Longitude = location.longitude;
            geoLocation.Latitude = location.latitude;
            geoLocation.Altitude = location.altitude;
            geoLocation.IsCompassValid = location.isCompassValid == TRUE;
            geoLocation.Direction = location.direction;
            return geoLocation;
        }

        public string GetNoteAnnotation()
        {
            if (HImage == IntPtr.Zero)
            {
                return string.Empty;
            }
            // Decoded as UTF-8 up to the first NUL; with no NUL all bytes are used.
            return StringConvertHelper.BytesToString(ReadBuffer(ObreVio.ir_file_get_note, "ir_file_get_note"), Encoding.UTF8);
        }

        public bool SetNoteAnnotation(string value)
        {
            if (HImage == IntPtr.Zero)
            {
                return false;
            }
            // A null note becomes an empty array, giving a buffer of length 0.
            byte[] note = StringConvertHelper.StringToBytes(value, Encoding.UTF8);
            ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
            try
            {
                // The length is the exact UTF-8 byte count with no terminating NUL added: "héllo"
                // gives 6 bytes and length 6.
                buf.length = (uint)note.Length;
                buf.buffer = Marshal.AllocHGlobal(note.Length);
                Marshal.Copy(note, 0, buf.buffer, note.Length);
                int reVal = ObreVio.ir_file_set_note(HImage, ref buf);
                if (reVal != 0)
                {
                    throw new Exception(string.Format("invoke ir_file_set_note error code {0}.", reVal));
                }
            }
            finally
            {
                // Also runs when the native call fails, so the unmanaged copy is released before
                // the exception leaves the method.
                Marshal.FreeHGlobal(buf.buffer);
            }
            // Reached only after the native call succeeded.
            IsModified = true;
            return true;
        }

        #endregion

        #region Members no native function serves

        /// <summary>
        /// Each member here ignores the handle: getters return the type's DEFAULT or an empty value
        /// whether or not a file is open, and setters return false without storing anything.
        /// </summary>
        public ThermalParams GetThermalParams() { return ThermalParams.DEFAULT; }
        public bool SetThermalParams(ThermalParams value) { return false; }
        public CameraInfo GetCameraInfo() { return CameraInfo.DEFAULT; }
        public bool SetCameraInfo(CameraInfo value) { return false; }
        public bool SetCoverImage(Bitmap value) { return false; }
        public Bitmap GetVisualImage() { return null; }
        public bool SetVisualImage(Bitmap value) { return false; }
        public LensInfo GetLensInfo() { return LensInfo.DEFAULT; }
        public bool SetLensInfo(LensInfo value) { return false; }
        public TempRange GetTempRange() { return TempRange.DEFAULT; }
        public bool SetTempRange(TempRange value) { return false; }
        public Size GetThermalSize() { return new Size(0, 0); }
        public bool SetThermalSize(Size value) { return false; }
        public bool SetGeoLocation(GeoLocation value) { return false; }
        public AudioAnnotation GetAudioAnnotation() { return new AudioAnnotation(false, AudioType.Empty, null); }
        public bool SetAudioAnnotation(AudioAnnotation value) { return false; }
        public string[] GetTagAnnotation() { return new string[] { }; }
        public bool SetTagAnnotation(string[] value) { return false; }
        public bool GetFavorite() { return false; }
        public bool SetFavorite(bool value) { return false; }
        public string[] GetGroupFiles() { return new string[] { }; }
        public bool SetGroupFiles(string[] value) { return false; }
        public TimerFileInfo GetTimerFileInfo() { return null; }
        public bool SetTimerFileInfo(TimerFileInfo value) { return false; }
        public Reference GetReference() { return Reference.DEFAULT; }
        public bool SetReference(Reference value) { return false; }
        public Gain GetGain() { return Gain.DEFAULT; }
        public bool SetGain(Gain value) { return false; }
        public Alarm GetAlarm() { return Alarm.DEFAULT; }
        public bool SetAlarm(Alarm value) { return false; }
        public Palette GetPalette() { return Palette.DEFAULT; }
        public bool SetPalette(Palette value) { return false; }
        public ViewInfo GetViewInfo() { return ViewInfo.DEFAULT; }
        public bool SetViewInfo(ViewInfo value) { return false; }
        public MappingInfo GetMappingInfo() { return MappingInfo.DEFAULT; }
        public bool SetMappingInfo(MappingInfo value) { return false; }
        public ZoomInfo GetZoomInfo() { return ZoomInfo.DEFAULT; }
        public bool SetZoomInfo(ZoomInfo value) { return false; }
        public Bitmap GetPaletteImage() { return null; }
        public Bitmap GetThermalImage() { return null; }
        public bool SetShotTime(DateTime value) { return false; }
        /// <summary>
        /// Fixed at the Unix epoch, the same value GetShotTime gives with no file open.
        /// </summary>
        public DateTime GetModifiedTime() { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); }
        public bool SaveFJPG() { return false; }
        public bool SaveAsFJPG(string fileName) { return false; }
        public string[] GetUserDataKeys() { return new string[] { }; }
        public string GetUserData(string key) { return string.Empty; }
        public bool SetUserData(string key, string value) { return false; }
        /// <summary>
        /// No temperature data is read, so every point measures 0 and every rectangle gives an
        /// empty array.
        /// </summary>
        public float GetValueAt(Point point) { return 0; }
        public float GetValueAt(Point point, LocalThermalParams thermalParams) { return 0; }
        public float[] GetValues(Rectangle rectangle) { return new float[] { }; }
        public float[] GetValues(Rectangle rectangle, LocalThermalParams thermalParams) { return new float[] { }; }
        /// <summary>
        /// Both do nothing, so the image and its markers keep their orientation.
        /// </summary>
        public void Rotate(RotateType rotation) { }
        public void Mirror(MirrorType mirror) { }

        #endregion

        /// <summary>
        /// Builds an empty snapshot; the files name no native source of marker results or delta
        /// values.
        /// </summary>
        private ThermalImage CreateSnapshot(DateTime shotTime)
        {
            // The image is built first because both collections take it as their owner.
            ThermalImage image = new ThermalImage(this);
            image.Markers = new ThermalImage.MarkerCollection(image);
            image.Deltas = new ThermalImage.DeltaCollection(image);
            image.ShotTime = shotTime;
            return image;
        }

        /// <summary>
        /// Reads the native stamp in milliseconds since the Unix epoch (UTC).
        /// </summary>
        private DateTime ReadShotTime()
        {
            // Precondition: HImage holds an open handle; Open calls this just after storing it.
            UInt64 timeStamp = 0;
            int reVal = ObreVio.ir_file_get_shot_time(HImage, ref timeStamp);
            if (reVal != 0)
            {
                throw new Exception(string.Format("invoke ir_file_get_shot_time error code {0}.", reVal));
            }
            // Each millisecond is 10,000 ticks: a stamp of 1500 gives 15,000,000 ticks, which is
            // 1970-01-01 00:00:01.5 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan((Int64)timeStamp * TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// Two-call pattern: the first call only reports the length, the second fills a block of
        /// that length.
        /// </summary>
        private byte[] ReadBuffer(BufferFunction function, string name)
        {
            // The fresh struct carries a zero buffer pointer, and the first call is used only for
            // the length it leaves in buf.length.
            ObreVio.ir_file_buffer buf = new ObreVio.ir_file_buffer();
            int reVal = function(HImage, ref buf);
            if (reVal != 0)
            {
                throw new Exception(string.Format("invoke {0} error code {1}.", name, reVal));
            }
            try
            {
                // Allocating inside the try lets the finally free the block whether the second
                // call or the copy throws.
                buf.buffer = Marshal.AllocHGlobal((int)buf.length);
                reVal = function(HImage, ref buf);
                if (reVal != 0)
                {
                    throw new Exception(string.Format("invoke {0} error code {1}.", name, reVal));
                }
                // The copy uses buf.length as the second call left it, so the array holds exactly
                // the bytes that call reports.
                byte[] bytes = new byte[(int)buf.length];
                Marshal.Copy(buf.buffer, bytes, 0, (int)buf.length);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buf.buffer);
            }
        }
    }
}
