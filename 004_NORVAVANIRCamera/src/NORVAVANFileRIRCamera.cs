/*
 * Plays back a recorded thermal image file as if it were a live camera, through the OWBRIRCamera
 * interface. LoginCamera picks a reader by file extension, opens it, copies its name, size and
 * factory LUT into the camera state, and posts a window message. LogoutCamera closes the reader
 * and posts a second message. GetFrame paces calls to FrameRate, returns the reader's current
 * frame and loops its frame index, or returns the cached frame while frozen. Login, logout, LUT
 * refresh and frame reads all run under CameraLock, and File must be set by a successful login
 * before UpdateFactoryLUT or GetFrame is called.
 */
namespace NORVAVAN.IRCamera
{
    using System;
    using System.IO;
    using System.Threading;
    using Mivatia.AnalyzIRFileSDK;

    public class NORVAVANFileRIRCamera : OWBRIRCamera
    {
        /// <summary>
        /// Reader for the opened file; null while no file is connected, and InitProperties clears
        /// it.
        /// </summary>
        private IRFileSDK _File;
        private float _FrameRate;
        private int _TemperatureRangeIndex;
        /// <summary>
        /// Wall-clock time of the last GetFrame call, used for pacing; DateTime.MinValue makes the
        /// first call skip the wait.
        /// </summary>
        private DateTime _LastGetFrameTime;

        public const string IRS_EXTENSION = ".IS5";
        public const string JPG_EXTENSION = ".JPG";
        public const string FLIR_SEQ_EXTENSION = ".SEQ";
        public const string FLIR_IMG_EXTENSION = ".IMG";
        public const string FLIR_JPG_EXTENSION = ".JPG";

        public NORVAVANFileRIRCamera(int deviceID) : base(deviceID)
        {
        }

        public override IRCameraType CameraType
        {
            get
            {
                return IRCameraType.File;
            }
        }

        public override IRSubCameraType SubCameraType
        {
            get
            {
                return IRSubCameraType.None;
            }
        }

        public IRFileSDK File
        {
            get
            {
                return this._File;
            }
            set
            {
                this._File = value;
            }
        }

        /// <summary>
        /// A file has no calibration, lens choice or mirroring, so these report fixed values and
        /// their setters discard input.
        /// </summary>
        public override bool AutoCalibrate
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override float FrameRate
        {
            get
            {
                return this._FrameRate;
            }
            set
            {
                this._FrameRate = value;
            }
        }

        public override int TemperatureRangeIndex
        {
            get
            {
                return this._TemperatureRangeIndex;
            }
            set
            {
                this._TemperatureRangeIndex = value;
            }
        }

        public override int LensIndex
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override bool HorizMirror
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override bool VertMirror
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        private DateTime LastGetFrameTime
        {
            get
            {
                return this._LastGetFrameTime;
            }
            set
            {
                this._LastGetFrameTime = value;
            }
        }

        protected override void InitProperties()
        {
            base.InitProperties();

            this.File = null;
            this.FrameRate = 1;
            this.TemperatureRangeIndex = 0;
            this.LensIndex = 0;
            this.LastGetFrameTime = DateTime.MinValue;
        }

        public override bool LoginCamera(string connectString, int port, string userName, string password)
        {
            lock (this.CameraLock)
            {
                // Closes any file already open, releasing its reader and posting its disconnect
                // message before the new file is opened.
                if (this.File != null)
                {
                    this.LogoutCamera();
                }

                // Resets File to null, so the extension checks below start with no reader.
                this.InitProperties();

                this.ConnectString = connectString;

                // The extension check ignores case, so ".is5" gets the IS5 reader and ".jpg" the
                // JPG reader. Any other extension, or a failed Open, leaves File null, and login
                // then returns false without setting IsConnected.
                string ext = Path.GetExtension(this.ConnectString);
                if (this.File == null && ext.Equals(IRS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    IRSIRFileSDK irsFile = new IRSIRFileSDK(MivatiaFileCreateMode.LUT);
                    if (irsFile.Open(this.ConnectString, FileMode.Open))
                    {
                        this.File = irsFile;
                    }
                }

                if (this.File == null && ext.Equals(JPG_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    JPGIRFileSDK jpgFile = new JPGIRFileSDK(MivatiaFileCreateMode.LUT);
                    if (jpgFile.Open(this.ConnectString, FileMode.Open))
                    {
                        this.File = jpgFile;
                    }
                }

                if (this.File == null)
                {
                    return false;
                }

                this.CameraModel = this.File.CameraName;
                this.CameraSeriesNo = this.File.SeriesNo;
                this.Width = this.File.Width;
                this.Height = this.File.Height;

                // A file exposes one fixed frame rate, one default temperature range and one lens
                // entry.
                this.FrameRate = 1;
                this.TemperatureRanges = new NORVAVANTemperatureRange[] { NORVAVANTemperatureRange.Default };
                this.TemperatureRangeIndex = 0;
                this.Lens = new string[] { "Lens1" };
                this.LensIndex = 0;

                // Reads the LUT from File, so it must come after a reader has been chosen.
                this.UpdateFactoryLUT();
                this.IsConnected = true;

                NORVAVANShellWinMsg.PostMessage(OWBRIRCamera.HMessage, 1124u, (uint)this.ExternalID, 1);
                // Records that the connect message went out, so only a logout after a successful
                // login posts the matching message with argument 2.
                this.PostDisconnectedMessage = true;

                return true;
            }
        }

        public override void LogoutCamera()
        {
            lock (this.CameraLock)
            {
                if (this.File != null)
                {
                    this.File.Close();
                    this.File = null;
                }

                this.IsConnected = false;
                this.InitProperties();

                if (this.PostDisconnectedMessage)
                {
                    NORVAVANShellWinMsg.PostMessage(OWBRIRCamera.HMessage, 1124u, (uint)this.ExternalID, 2);
                }
                // Cleared after posting, so a second LogoutCamera posts nothing.
                this.PostDisconnectedMessage = false;
            }
        }

        public override void UpdateFactoryLUT()
        {
            lock (this.CameraLock)
            {
                // File must be non-null here; with no file open this dereferences null.
                this.LUT = this.File.GetFactoryLUT();
            }
        }

        public override bool GetFrame(out ushort[,] values, out DateTime time)
        {
            lock (this.CameraLock)
            {
                // Sleeps for the rest of one frame period since the previous call. At FrameRate 1
                // the period is 1000 ms, so a call 300 ms after the last one sleeps 700 ms. A gap
                // of a full period or more leaves no sleep.
                double msPerFrame = 1000.0 / this.FrameRate;
                TimeSpan span = DateTime.Now - this.LastGetFrameTime;
                double duration = (int)(msPerFrame - span.TotalMilliseconds);
                if (duration > 1)
                {
                    Thread.Sleep((int)duration);
                }

                values = null;
                time = DateTime.Now;
                // Stamped before the read, so pacing counts from the start of each call, frozen or
                // not.
                this.LastGetFrameTime = time;

                if (this.IsFreezed)
                {
                    // The cached frame is reused only if its size still matches Width by Height;
                    // otherwise the frozen call fails.
                    if (this.Values != null && this.Values.GetLength(0) == this.Width && this.Values.GetLength(1) == this.Height)
                    {
                        values = this.Values;
                        time = this.Time;
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }

                DateTime frametime = DateTime.MinValue;
                // The file's own frame time lands in frametime, but the returned and cached time
                // is the time of the call.
                if (this.File.GetFrame(out values, out frametime))
                {
                    // Advances and wraps the index, so with 5 frames index 4 goes back to 0 and
                    // playback loops.
                    this.File.FrameIndex = (this.File.FrameIndex + 1) % this.File.FrameCount;

                    this.Values = values;
                    this.Time = time;
                    return true;
                }
            }

            return false;
        }

        public override void DoCalibrate()
        {
        }

        public override void DoAutoFocus()
        {
        }

        public override void DoFarFocus()
        {
        }

        public override void DoNearFocus()
        {
        }

        public override void DoStopFocus()
        {
        }

        /// <summary>
        /// A file has no pan-tilt-zoom; this reports success without doing anything.
        /// </summary>
        public override bool PTZControlAll(PTZControlType type, ref int value)
        {
            return true;
        }

        /// <summary>
        /// Restore and reset are not supported and always report failure.
        /// </summary>
        public override bool RestoreCamera()
        {
            return false;
        }

        public override bool ResetCamera()
        {
            return false;
        }
    }
}
