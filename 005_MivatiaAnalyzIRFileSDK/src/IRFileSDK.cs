/*
 * Reads and writes a chunked binary thermal-image container made of a header section, an optional
 * LUT section, a list of frame sections, a frame index, an image/display section, an audio section
 * and a list of marker sections. Open builds one logic-chunk object per section and then takes one
 * of two paths. In Create mode it lays out fresh offsets and sizes. In Open mode it parses the
 * sections in file order from the subclass's reader, and frame pixels are loaded lazily by
 * GetFrame. AddFrame writes each frame to disk at once. Flush recomputes every section's offset
 * from the sizes before it, rewrites only the sections whose IsSynchronized flag is cleared, and
 * then checks the whole layout with ConsistencyValidation. Raw frame counts become temperatures
 * through LUT, which UpdateLUT rebuilds from the factory table whenever a radiometric header value
 * changes. Reader and writer access is serialized on FileLock.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Security.Cryptography;
    using System.Text;
    using System.ComponentModel.Design;
    using System.IO.Compression;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Abstract base for the container; it is itself the outermost LogicChunk, so its own ToOffset,
    /// ToSize and ToVersion describe the whole container. Subclasses supply FileType and the reader
    /// and writer used for every seek, read and write.
    /// </summary>
    public abstract class IRFileSDK : LogicChunk, IDisposable
    {
        /// <summary>
        /// Four-character section identifiers; each one is converted once into an int by
        /// BinaryChunk.ToFourCC in the DW_ fields below, and all chunk checks compare against those
        /// ints rather than these strings.
        /// </summary>
        public const string IRF04CC = "IRF0";
        public const string IRFH4CC = "IRFH";
        public const string ELUT4CC = "ELUT";
        public const string DATL4CC = "DATL";
        public const string DATC4CC = "DATC";
        public const string IDXC4CC = "IDXC";
        public const string DCDT4CC = "DCDT";
        public const string AUDI4CC = "AUDI";
        public const string INFL4CC = "INFL";
        public const string RECT4CC = "RECT";
        public const string ELLI4CC = "ELLI";
        public const string POLY4CC = "POLY";
        public const string SPOT4CC = "SPOT";
        public const string PYGN4CC = "PYGN";
        public const string DLTA4CC = "DLTA";

        public const string IRS_EXTENSION = ".IRS";
        public const string JPG_EXTENSION = ".JPG";
        public const string JPG2_EXTENSION = ".JPG";
        public const string IR_EXTENSION = ".IR";
        public const string IR_FILE_PREFIX = "IR_";
        public const string DC_FILE_PREFIX = "DC_";
        public const string DC_FILE_EXTENSION = ".JPG";
        public const string GLOBAL_MARKER = "global";

        /// <summary>
        /// One table entry for every possible ushort count (0 through 65535), so a raw count can be
        /// used directly as an index into a LUT of this length.
        /// </summary>
        public const int LUT_SIZE = 65536;

        /// <summary>
        /// Values stored as-is in the header's ScaleMode; the header constructor starts with
        /// SCALE_MODE_AUTO, and this class does not interpret them further.
        /// </summary>
        public const int SCALE_MODE_FIXED = 1;
        public const int SCALE_MODE_AUTO = 2;
        public const int SCALE_MODE_INTELLIGENT = 3;

        /// <summary>
        /// Container version written when creating in LUT mode or after BeginRotate; Open and
        /// BeginRotate also pass it to GetHeaderSize for the frame, index, image, audio and marker
        /// sections, whose own VERSION constants are all the same value.
        /// </summary>
        public const int VERSION = 10;

        /// <summary>
        /// Int forms of the identifiers, computed once when the type is initialized; every
        /// OnFromChunk compares the incoming chunk's ID or TypeID against one of these and throws
        /// on a mismatch.
        /// </summary>
        public static readonly int DW_IRF0 = BinaryChunk.ToFourCC(IRF04CC);
        public static readonly int DW_IRFH = BinaryChunk.ToFourCC(IRFH4CC);
        public static readonly int DW_ELUT = BinaryChunk.ToFourCC(ELUT4CC);
        public static readonly int DW_DATL = BinaryChunk.ToFourCC(DATL4CC);
        public static readonly int DW_DATC = BinaryChunk.ToFourCC(DATC4CC);
        public static readonly int DW_IDXC = BinaryChunk.ToFourCC(IDXC4CC);
        public static readonly int DW_DCDT = BinaryChunk.ToFourCC(DCDT4CC);
        public static readonly int DW_AUDI = BinaryChunk.ToFourCC(AUDI4CC);
        public static readonly int DW_INFL = BinaryChunk.ToFourCC(INFL4CC);
        public static readonly int DW_RECT = BinaryChunk.ToFourCC(RECT4CC);
        public static readonly int DW_ELLI = BinaryChunk.ToFourCC(ELLI4CC);
        public static readonly int DW_POLY = BinaryChunk.ToFourCC(POLY4CC);
        public static readonly int DW_SPOT = BinaryChunk.ToFourCC(SPOT4CC);
        public static readonly int DW_PYGN = BinaryChunk.ToFourCC(PYGN4CC);
        public static readonly int DW_DLTA = BinaryChunk.ToFourCC(DLTA4CC);

        #region Fields

        private string _Name;
        /// <summary>
        /// Create or Open; ChunkSeek uses the To offsets in Create mode and the From offsets in
        /// Open mode, and several setters refuse changes outside Create mode.
        /// </summary>
        private FileMode _FileMode;
        /// <summary>
        /// Chooses between the Temperature layout, which has no LUT section and uses container
        /// version 1, and the LUT layout at VERSION. Close resets it to LUT whatever the
        /// constructor was given.
        /// </summary>
        private MivatiaFileCreateMode _FileCreateMode;
        /// <summary>
        /// Reader and writer objects stored for the subclass's GetReader and GetWriter; Close
        /// closes and clears whichever are set.
        /// </summary>
        private BinaryReader _Reader;
        private BinaryWriter _Writer;
        /// <summary>
        /// Set when Flush writes any section, when a rotate frame is added and when SetName is
        /// called; cleared by Open and Close. Subclasses read it through the protected Modified
        /// property.
        /// </summary>
        private bool _Modified;

        /// <summary>
        /// One object per section, all created together by Open and all set to null by Close; the
        /// header-backed public properties dereference these, so Open must succeed before any of
        /// them is used.
        /// </summary>
        private HeaderLogicChunk _HeaderChunk;
        private ELUTLogicChunk _ELUTChunk;
        private FramesLogicChunk _FramesChunk;
        private ChunkIndexLogicChunk _FrameIndexChunk;
        private DCLogicChunk _DCImageChunk;
        private AudioLogicChunk _AudioChunk;
        private InfoLogicChunk _InfoChunk;

        /// <summary>
        /// Working count-to-temperature table produced by UpdateLUT from the factory LUT; GetFrame
        /// indexes it with each raw count.
        /// </summary>
        private float[] _LUT;
        /// <summary>
        /// True between BeginRotate and EndRotate; it allows Width, Height and AddFrame outside
        /// Create mode and skips the frame-size checks in both GetFrame overloads.
        /// </summary>
        private bool _IsRotating;
        /// <summary>
        /// Set by BeginRotate and cleared only by Close; while set, every section's OnToChunk picks
        /// the current version and size exactly as in Create mode.
        /// </summary>
        private bool _UpgradeFileVersion;

        /// <summary>
        /// Monitor object held by Flush, Open, Close, AddFrame, GetMarkerList and both
        /// frame-reading GetFrame overloads, so reader and writer positions are not moved by two of
        /// them at once. Monitor locks are re-entrant, so Close can trigger Flush on the same
        /// thread without blocking.
        /// </summary>
        protected object FileLock = new object();

        #endregion

        #region Ctor

        /// <summary>
        /// Starts in a closed state: Create mode, no reader or writer, and every section object
        /// null. Header-backed properties therefore need a successful Open before use.
        /// </summary>
        public IRFileSDK(MivatiaFileCreateMode fileCreateMode)
        {
            Name = string.Empty;
            FileMode = FileMode.Create;
            FileCreateMode = fileCreateMode;
            Reader = null;
            Writer = null;
            Modified = false;

            HeaderChunk = null;
            ELUTChunk = null;
            FramesChunk = null;
            FrameIndexChunk = null;
            DCImageChunk = null;
            AudioChunk = null;
            InfoChunk = null;

            // Identity table: entry i holds i, so before any UpdateLUT a count of 1234 converts to
            // 1234.0.
            LUT = new float[LUT_SIZE];
            for (int i = 0; i < LUT.Length; i++)
            {
                LUT[i] = i;
            }

            IsRotating = false;
            UpgradeFileVersion = false;
        }

        #endregion

        #region Abstract

        /// <summary>
        /// Decides which tail fields the header reads and writes, and whether RadiationType lives
        /// in the header (IRS) or in the LUT section.
        /// </summary>
        public abstract FileType FileType { get; }

        /// <summary>
        /// Subclasses return the reader; callers position it with ChunkSeek before every read, so
        /// its current position does not matter.
        /// </summary>
        protected abstract BinaryReader GetReader();

        /// <summary>
        /// Subclasses return the writer; as with GetReader, every write is preceded by a ChunkSeek
        /// to the section's ToOffset.
        /// </summary>
        protected abstract BinaryWriter GetWriter();

        #endregion

        #region Properties

        public bool IsRotating
        {
            get { return _IsRotating; }
            private set
            {
                _IsRotating = value;
            }
        }

        /// <summary>
        /// Private, but the nested section classes read it through their Owner, because nested
        /// types can use private members of the enclosing class.
        /// </summary>
        private bool UpgradeFileVersion
        {
            get { return _UpgradeFileVersion; }
            set
            {
                _UpgradeFileVersion = value;
            }
        }

        public string Name
        {
            get { return _Name; }
            private set
            {
                _Name = value;
            }
        }

        public FileMode FileMode
        {
            get { return _FileMode; }
            private set
            {
                _FileMode = value;
            }
        }

        public MivatiaFileCreateMode FileCreateMode
        {
            get { return _FileCreateMode; }
            private set
            {
                _FileCreateMode = value;
            }
        }

        /// <summary>
        /// Storage for the subclass's reader; Close calls Close on it and sets it back to null.
        /// </summary>
        protected BinaryReader Reader
        {
            get { return _Reader; }
            set
            {
                _Reader = value;
            }
        }

        protected BinaryWriter Writer
        {
            get { return _Writer; }
            set
            {
                _Writer = value;
            }
        }

        protected bool Modified
        {
            get { return _Modified; }
            private set
            {
                _Modified = value;
            }
        }

        /// <summary>
        /// Passes straight through to the header; the header serializes RangMax and RangMin only
        /// when FileType is IRS.
        /// </summary>
        public float RangMax
        {
            get { return HeaderChunk.RangMax; }
            set
            {
                HeaderChunk.RangMax = value;
            }
        }

        public float RangMin
        {
            get { return HeaderChunk.RangMin; }
            set
            {
                HeaderChunk.RangMin = value;
            }
        }

        private HeaderLogicChunk HeaderChunk
        {
            get { return _HeaderChunk; }
            set
            {
                _HeaderChunk = value;
            }
        }

        private ELUTLogicChunk ELUTChunk
        {
            get { return _ELUTChunk; }
            set
            {
                _ELUTChunk = value;
            }
        }

        private FramesLogicChunk FramesChunk
        {
            get { return _FramesChunk; }
            set
            {
                _FramesChunk = value;
            }
        }

        private ChunkIndexLogicChunk FrameIndexChunk
        {
            get { return _FrameIndexChunk; }
            set
            {
                _FrameIndexChunk = value;
            }
        }

        private DCLogicChunk DCImageChunk
        {
            get { return _DCImageChunk; }
            set
            {
                _DCImageChunk = value;
            }
        }

        private AudioLogicChunk AudioChunk
        {
            get { return _AudioChunk; }
            set
            {
                _AudioChunk = value;
            }
        }

        private InfoLogicChunk InfoChunk
        {
            get { return _InfoChunk; }
            set
            {
                _InfoChunk = value;
            }
        }

        /// <summary>
        /// Writes are silently ignored unless FileMode is Create, so a file opened for reading
        /// keeps its stored camera name.
        /// </summary>
        public string CameraName
        {
            get { return HeaderChunk.CameraName; }
            set
            {
                if (FileMode == FileMode.Create)
                {
                    HeaderChunk.CameraName = value;
                }
            }
        }

        /// <summary>
        /// Same Create-only rule as CameraName: in Open mode the assignment is dropped without an
        /// error.
        /// </summary>
        public string SeriesNo
        {
            get { return HeaderChunk.SeriesNo; }
            set
            {
                if (FileMode == FileMode.Create)
                {
                    HeaderChunk.SeriesNo = value;
                }
            }
        }

        /// <summary>
        /// Unlike CameraName, a write outside Create mode throws unless a rotation is in progress,
        /// because GetFrame rejects frames whose dimensions differ from Width and Height.
        /// </summary>
        public int Width
        {
            get { return HeaderChunk.Width; }
            set
            {
                if (FileMode != FileMode.Create && !IsRotating)
                {
                    throw new InvalidProgramException();
                }
                HeaderChunk.Width = value;
            }
        }

        /// <summary>
        /// Same rule as Width; during a rotation both can be set before the rotated frames are
        /// added.
        /// </summary>
        public int Height
        {
            get { return HeaderChunk.Height; }
            set
            {
                if (FileMode != FileMode.Create && !IsRotating)
                {
                    throw new InvalidProgramException();
                }
                HeaderChunk.Height = value;
            }
        }

        /// <summary>
        /// Math.Equals binds to object.Equals, which compares the boxed floats with Single.Equals,
        /// so setting the same value (even NaN twice) does nothing. A real change marks the header
        /// dirty and rebuilds LUT at once.
        /// </summary>
        public float ReflectedTemperature
        {
            get { return HeaderChunk.ReflectedTemperature; }
            set
            {
                if (!Math.Equals(HeaderChunk.ReflectedTemperature, value))
                {
                    HeaderChunk.ReflectedTemperature = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// Same change test as ReflectedTemperature; every change triggers a full rebuild of the
        /// 65536-entry LUT.
        /// </summary>
        public float AtmosphericTemperature
        {
            get { return HeaderChunk.AtmosphericTemperature; }
            set
            {
                if (!Math.Equals(HeaderChunk.AtmosphericTemperature, value))
                {
                    HeaderChunk.AtmosphericTemperature = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// Changes rebuild LUT; setting Distance to its current value skips the rebuild.
        /// </summary>
        public float Distance
        {
            get { return HeaderChunk.Distance; }
            set
            {
                if (!Math.Equals(HeaderChunk.Distance, value))
                {
                    HeaderChunk.Distance = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// Emissivity feeds UpdateLUT directly, so a change here changes every temperature GetFrame
        /// returns from raw counts.
        /// </summary>
        public float Emissivity
        {
            get { return HeaderChunk.Emissivity; }
            set
            {
                if (!Math.Equals(HeaderChunk.Emissivity, value))
                {
                    HeaderChunk.Emissivity = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// A changed humidity is stored in the header and LUT is rebuilt with the new value.
        /// </summary>
        public float RelativeHumidity
        {
            get { return HeaderChunk.RelativeHumidity; }
            set
            {
                if (!Math.Equals(HeaderChunk.RelativeHumidity, value))
                {
                    HeaderChunk.RelativeHumidity = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// A changed optics temperature is stored in the header and LUT is rebuilt.
        /// </summary>
        public float ExternalOpticsTemperature
        {
            get { return HeaderChunk.ExternalOpticsTemperature; }
            set
            {
                if (!Math.Equals(HeaderChunk.ExternalOpticsTemperature, value))
                {
                    HeaderChunk.ExternalOpticsTemperature = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// The header clamps the value into 0.1..1.0 before storing it, so setting 1.5 stores 1.0,
        /// and UpdateLUT then reads the clamped 1.0 back from the header.
        /// </summary>
        public float ExternalOpticsTransmission
        {
            get { return HeaderChunk.ExternalOpticsTransmission; }
            set
            {
                if (!Math.Equals(HeaderChunk.ExternalOpticsTransmission, value))
                {
                    HeaderChunk.ExternalOpticsTransmission = value;
                    UpdateLUT();
                }
            }
        }

        /// <summary>
        /// Display settings such as palette, scale and isotherms only mark the header dirty; they
        /// do not affect LUT.
        /// </summary>
        public string PalName
        {
            get { return HeaderChunk.PalName; }
            set
            {
                HeaderChunk.PalName = value;
            }
        }

        public int ScaleMode
        {
            get { return HeaderChunk.ScaleMode; }
            set
            {
                HeaderChunk.ScaleMode = value;
            }
        }

        public float ScaleMax
        {
            get { return HeaderChunk.ScaleMax; }
            set
            {
                HeaderChunk.ScaleMax = value;
            }
        }

        public float ScaleMin
        {
            get { return HeaderChunk.ScaleMin; }
            set
            {
                HeaderChunk.ScaleMin = value;
            }
        }

        public bool InvertedPalette
        {
            get { return HeaderChunk.InvertedPalette; }
            set
            {
                HeaderChunk.InvertedPalette = value;
            }
        }

        public IsothermItem IsothermItem1
        {
            get { return HeaderChunk.IsothermItem1; }
            set
            {
                HeaderChunk.IsothermItem1 = value;
            }
        }

        public IsothermItem IsothermItem2
        {
            get { return HeaderChunk.IsothermItem2; }
            set
            {
                HeaderChunk.IsothermItem2 = value;
            }
        }

        public IsothermItem IsothermItem3
        {
            get { return HeaderChunk.IsothermItem3; }
            set
            {
                HeaderChunk.IsothermItem3 = value;
            }
        }

        public DateTime StartTime
        {
            get { return HeaderChunk.StartTime; }
            set
            {
                HeaderChunk.StartTime = value;
            }
        }

        public DateTime StopTime
        {
            get { return HeaderChunk.StopTime; }
            set
            {
                HeaderChunk.StopTime = value;
            }
        }

        public double Longitude
        {
            get { return HeaderChunk.Longitude; }
            set
            {
                HeaderChunk.Longitude = value;
            }
        }

        public double Latitude
        {
            get { return HeaderChunk.Latitude; }
            set
            {
                HeaderChunk.Latitude = value;
            }
        }

        public string QRCode
        {
            get { return HeaderChunk.QRCode; }
            set
            {
                HeaderChunk.QRCode = value;
            }
        }

        public string Annotation
        {
            get { return HeaderChunk.Annotation; }
            set
            {
                HeaderChunk.Annotation = value;
            }
        }

        public bool AttentionFlag
        {
            get { return HeaderChunk.AttentionFlag; }
            set
            {
                HeaderChunk.AttentionFlag = value;
            }
        }

        public string IRTag
        {
            get { return HeaderChunk.IRTag; }
            set
            {
                HeaderChunk.IRTag = value;
            }
        }

        /// <summary>
        /// Clamps the stored index into the frame range when read: with 5 frames a stored 7 reads
        /// as 4 and a stored -2 reads as 0; with no frames it reads as 0.
        /// </summary>
        public int FrameIndex
        {
            get
            {
                if (FrameCount != 0)
                {
                    if (HeaderChunk.FrameIndex >= FrameCount)
                    {
                        return FrameCount - 1;
                    }
                    if (HeaderChunk.FrameIndex < 0)
                    {
                        return 0;
                    }
                    return HeaderChunk.FrameIndex;
                }
                return 0;
            }
            // The setter clamps before storing. With FrameCount 0 the first test turns any value
            // into -1 and the second test turns that into 0.
            set
            {
                if (value >= FrameCount)
                {
                    value = FrameCount - 1;
                }
                if (value < 0)
                {
                    value = 0;
                }
                HeaderChunk.FrameIndex = value;
            }
        }

        public bool UseBaseFrame
        {
            get { return HeaderChunk.UseBaseFrame; }
            set
            {
                HeaderChunk.UseBaseFrame = value;
            }
        }

        /// <summary>
        /// Stored and serialized as given; unlike FrameIndex it is not clamped to the frame range.
        /// </summary>
        public int BaseFrameIndex
        {
            get { return HeaderChunk.BaseFrameIndex; }
            set
            {
                HeaderChunk.BaseFrameIndex = value;
            }
        }

        /// <summary>
        /// IRS files keep the radiation type in the header's RadiationVersion byte, and other files
        /// keep it in the LUT section. The IRS setter truncates to a byte, so 300 is stored as 44.
        /// UpdateLUT reads this property to choose its formula.
        /// </summary>
        public int RadiationType
        {
            get
            {
                if (FileType == FileType.IRS)
                {
                    return HeaderChunk.RadiationVersion;
                }
                return ELUTChunk.RadiationType;
            }
            set
            {
                if (FileType == FileType.IRS)
                {
                    HeaderChunk.RadiationVersion = (byte)value;
                    return;
                }
                ELUTChunk.RadiationType = value;
            }
        }

        /// <summary>
        /// Zero before Open and after Close, because FramesChunk is null then.
        /// </summary>
        public int FrameCount
        {
            get
            {
                if (FramesChunk != null)
                {
                    return FramesChunk.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the live working array; GetLUT hands out a copy instead. UpdateLUT replaces the
        /// array rather than editing it, so an array obtained earlier keeps its old values.
        /// </summary>
        public float[] LUT
        {
            get { return _LUT; }
            private set
            {
                _LUT = value;
            }
        }

        /// <summary>
        /// Passes through to the image section, which resets any value outside
        /// IR_IMAGE..PICTURE_IN_PICTURE to IR_IMAGE.
        /// </summary>
        public int ImageMode
        {
            get { return DCImageChunk.ImageMode; }
            set
            {
                DCImageChunk.ImageMode = value;
            }
        }

        /// <summary>
        /// The image section clamps X and Y to at least 0 and Width and Height to at most 1 before
        /// storing.
        /// </summary>
        public RectangleF PInPRectangleF
        {
            get { return DCImageChunk.PInPRectangleF; }
            set
            {
                DCImageChunk.PInPRectangleF = value;
            }
        }

        public byte Transparency
        {
            get { return DCImageChunk.Transparency; }
            set
            {
                DCImageChunk.Transparency = value;
            }
        }

        public IsothermItem Threshold
        {
            get { return DCImageChunk.Threshold; }
            set
            {
                DCImageChunk.Threshold = value;
            }
        }

        public bool EmbededDCImage
        {
            get { return DCImageChunk.EmbededDCImage; }
            set
            {
                DCImageChunk.EmbededDCImage = value;
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Lays the container out in file order, giving each section ToOffset = previous ToOffset +
        /// previous header size + previous ToSize. It writes only the sections whose IsSynchronized
        /// is false. The order of the ToChunk calls matters, because each one recomputes the ToSize
        /// that the next offset is built from.
        /// </summary>
        public virtual void Flush()
        {
            lock (FileLock)
            {
                // The container sits at 0; the header section starts after the container's header
                // plus the 4 extra bytes that ConsistencyValidation also counts into the
                // container's size.
                ToOffset = 0;
                BinaryWriter writer = GetWriter();

                // This version choice mirrors the one in OnToChunk; the two must agree because
                // ConsistencyValidation uses the ToVersion left here. Files read at container
                // version 2 are written back as 3, which adds the image and audio sections.
                if (FileMode == FileMode.Create || UpgradeFileVersion == true)
                {
                    switch (FileCreateMode)
                    {
                        case MivatiaFileCreateMode.Temperature:
                            ToVersion = 1;
                            break;
                        case MivatiaFileCreateMode.LUT:
                            ToVersion = VERSION;
                            break;
                    }
                }
                else if (FromVersion == 2)
                {
                    ToVersion = 3;
                }
                else
                {
                    ToVersion = FromVersion;
                }

                HeaderChunk.ToOffset = ToOffset + 4 + BinaryChunk.GetHeaderSize(ToVersion);
                // ToChunk is called even when the header is unchanged, because it sets the
                // ToVersion and ToSize that the LUT or frames offset depends on.
                BinaryChunk headerBinaryChunk = HeaderChunk.ToChunk();
                if (!HeaderChunk.IsSynchronized)
                {
                    // Seeks to the header's ToOffset in Create mode or its FromOffset in Open
                    // mode, overwrites it there and marks it written.
                    ChunkSeek(writer.BaseStream, HeaderChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    headerBinaryChunk.Write(writer);
                    HeaderChunk.IsSynchronized = true;
                    Modified = true;
                }

                // From container version 2 on, a LUT section sits between the header and the
                // frames list.
                if (ToVersion >= 2)
                {
                    ELUTChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion) + HeaderChunk.ToSize;
                    BinaryChunk elutBinaryChunk = ELUTChunk.ToChunk();
                    if (!ELUTChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, ELUTChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        elutBinaryChunk.Write(writer);
                        ELUTChunk.IsSynchronized = true;
                        Modified = true;
                    }

                    // The frames list follows the LUT section. Only its list header is rewritten,
                    // because each frame body was already written in place by AddFrame.
                    FramesChunk.ToOffset = ELUTChunk.ToOffset + BinaryChunk.GetHeaderSize(ELUTChunk.ToVersion) + ELUTChunk.ToSize;
                    OWBLISTBinaryChunk framesBinaryChunk = FramesChunk.ToChunk() as OWBLISTBinaryChunk;
                    if (!FramesChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, FramesChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        framesBinaryChunk.WriteHeader(writer);
                        FramesChunk.IsSynchronized = true;
                        Modified = true;
                    }
                }
                else
                {
                    // Without a LUT section the frames list follows the header directly.
                    FramesChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion) + HeaderChunk.ToSize;
                    OWBLISTBinaryChunk framesBinaryChunk = FramesChunk.ToChunk() as OWBLISTBinaryChunk;
                    if (!FramesChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, FramesChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        framesBinaryChunk.WriteHeader(writer);
                        FramesChunk.IsSynchronized = true;
                        Modified = true;
                    }
                }

                // The frame index follows the frames list; its ToSize is the entry size times the
                // number of entries, so adding frames pushes every later section further into the
                // file.
                FrameIndexChunk.ToOffset = FramesChunk.ToOffset + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion) + FramesChunk.ToSize;
                BinaryChunk indexBinaryChunk = FrameIndexChunk.ToChunk();
                if (!FrameIndexChunk.IsSynchronized)
                {
                    ChunkSeek(writer.BaseStream, FrameIndexChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    indexBinaryChunk.Write(writer);
                    FrameIndexChunk.IsSynchronized = true;
                    Modified = true;
                }

                // Container version 3 and above place the image and audio sections between the
                // index and the marker list.
                if (ToVersion >= 3)
                {
                    DCImageChunk.ToOffset = FrameIndexChunk.ToOffset + BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion) + FrameIndexChunk.ToSize;
                    BinaryChunk dcBinaryChunk = DCImageChunk.ToChunk();
                    if (!DCImageChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, DCImageChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        dcBinaryChunk.Write(writer);
                        DCImageChunk.IsSynchronized = true;
                        Modified = true;
                    }

                    // Audio follows the image section; a large embedded image moves the audio and
                    // marker sections by the full image length.
                    AudioChunk.ToOffset = DCImageChunk.ToOffset + BinaryChunk.GetHeaderSize(DCImageChunk.ToVersion) + DCImageChunk.ToSize;
                    BinaryChunk audioBinaryChunk = AudioChunk.ToChunk();
                    if (!AudioChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, AudioChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        audioBinaryChunk.Write(writer);
                        AudioChunk.IsSynchronized = true;
                        Modified = true;
                    }

                    InfoChunk.ToOffset = AudioChunk.ToOffset + BinaryChunk.GetHeaderSize(AudioChunk.ToVersion) + AudioChunk.ToSize;
                    // The marker list's ToChunk also assigns each marker's ToOffset, which
                    // ConsistencyValidation checks one by one.
                    OWBLISTBinaryChunk infoBinaryChunk = InfoChunk.ToChunk() as OWBLISTBinaryChunk;
                    if (!InfoChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, InfoChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        infoBinaryChunk.Write(writer);
                        InfoChunk.IsSynchronized = true;
                        Modified = true;
                    }
                }
                else
                {
                    // Below version 3 the marker list follows the index directly, with no image or
                    // audio section.
                    InfoChunk.ToOffset = FrameIndexChunk.ToOffset + BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion) + FrameIndexChunk.ToSize;
                    OWBLISTBinaryChunk infoBinaryChunk = InfoChunk.ToChunk() as OWBLISTBinaryChunk;
                    if (!InfoChunk.IsSynchronized)
                    {
                        ChunkSeek(writer.BaseStream, InfoChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                        infoBinaryChunk.Write(writer);
                        InfoChunk.IsSynchronized = true;
                        Modified = true;
                    }
                }

                // The container header is handled last, because its ToSize sums the sizes that the
                // section ToChunk calls above have just produced.
                OWBRIFFBinaryChunk riffBinaryChunk = ToChunk() as OWBRIFFBinaryChunk;
                if (!IsSynchronized)
                {
                    ChunkSeek(writer.BaseStream, this, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    riffBinaryChunk.WriteHeader(writer);
                    IsSynchronized = true;
                    Modified = true;
                }

                // Rebuilds the expected layout from scratch and throws on any disagreement; the
                // writer is flushed to the stream only when the check passes.
                ConsistencyValidation();
                writer.Flush();
            }
        }

        /// <summary>
        /// Returns false for any mode other than Create or Open, and also when any step throws, in
        /// which case Close has already reset everything. Each call builds fresh section objects,
        /// so state from an earlier file is never reused.
        /// </summary>
        public virtual bool Open(string name, FileMode fileMode)
        {
            lock (FileLock)
            {
                Name = name;
                FileMode = fileMode;

                if (FileMode != FileMode.Create && FileMode != FileMode.Open)
                {
                    return false;
                }

                Reader = null;
                Writer = null;
                Modified = false;

                // Every section gets this object as Owner, so its OnToChunk can read FileMode,
                // FileType and UpgradeFileVersion.
                HeaderChunk = new HeaderLogicChunk(this);
                ELUTChunk = new ELUTLogicChunk(this);
                FramesChunk = new FramesLogicChunk(this);
                FrameIndexChunk = new ChunkIndexLogicChunk(this);
                DCImageChunk = new DCLogicChunk(this);
                AudioChunk = new AudioLogicChunk(this);
                InfoChunk = new InfoLogicChunk(this);

                try
                {
                    switch (FileMode)
                    {
                        case FileMode.Create:
                            // Create mode only computes the initial layout with empty sections, in
                            // the same order as Flush; nothing reaches the writer until AddFrame
                            // or Flush.
                            ToOffset = 0;
                            HeaderChunk.ToOffset = ToOffset + 4 + BinaryChunk.GetHeaderSize(VERSION);
                            HeaderChunk.ToChunk();

                            switch (FileCreateMode)
                            {
                                case MivatiaFileCreateMode.Temperature:
                                    // The Temperature layout has no LUT section, so the frames
                                    // list follows the header.
                                    FramesChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderLogicChunk.VERSION) + HeaderChunk.ToSize;
                                    FramesChunk.ToChunk();
                                    break;
                                case MivatiaFileCreateMode.LUT:
                                    ELUTChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderLogicChunk.VERSION) + HeaderChunk.ToSize;
                                    ELUTChunk.ToChunk();
                                    FramesChunk.ToOffset = ELUTChunk.ToOffset + BinaryChunk.GetHeaderSize(ELUTLogicChunk.VERSION) + ELUTChunk.ToSize;
                                    FramesChunk.ToChunk();
                                    break;
                            }

                            // GetHeaderSize(VERSION) matches the ToVersion these sections pick in
                            // Create mode, since their own VERSION constants equal VERSION.
                            FrameIndexChunk.ToOffset = FramesChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + FramesChunk.ToSize;
                            FrameIndexChunk.ToChunk();
                            DCImageChunk.ToOffset = FrameIndexChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + FrameIndexChunk.ToSize;
                            DCImageChunk.ToChunk();
                            AudioChunk.ToOffset = DCImageChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + DCImageChunk.ToSize;
                            AudioChunk.ToChunk();
                            InfoChunk.ToOffset = AudioChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + AudioChunk.ToSize;
                            InfoChunk.ToChunk();
                            ToChunk();
                            break;

                        // Open mode reads the sections back to back; each Read leaves the reader
                        // at the start of the next section.
                        case FileMode.Open:
                            BinaryReader reader = GetReader();

                            OWBRIFFBinaryChunk riffChunk = new OWBRIFFBinaryChunk(DW_IRF0);
                            // Only the container header is read here, and FromChunk checks that
                            // its type id is DW_IRF0.
                            riffChunk.ReadHeader(reader);
                            FromChunk(riffChunk);

                            BinaryChunk headerChunk = new BinaryChunk(DW_IRFH);
                            headerChunk.Read(reader);
                            HeaderChunk.FromChunk(headerChunk);

                            // Containers before version 2 carry no LUT section, so ELUTChunk keeps
                            // its identity table.
                            if (FromVersion >= 2)
                            {
                                BinaryChunk elutChunk = new BinaryChunk(DW_ELUT);
                                elutChunk.Read(reader);
                                ELUTChunk.FromChunk(elutChunk);
                            }

                            OWBLISTBinaryChunk framesChunk = new OWBLISTBinaryChunk(DW_DATL);
                            // Only the frames list header is read; the seek then skips FromSize
                            // bytes of frame bodies to land on the index, so frame pixels are not
                            // loaded at Open.
                            framesChunk.ReadHeader(reader);
                            FramesChunk.FromChunk(framesChunk);
                            ChunkSeek(reader.BaseStream, FramesChunk, MivatiaChunkSeekPosition.NextChunkBegin, FileMode);

                            BinaryChunk indexChunk = new BinaryChunk(DW_IDXC);
                            indexChunk.Read(reader);
                            FrameIndexChunk.FromChunk(indexChunk);

                            // Each index entry becomes a placeholder frame carrying only its From
                            // offset and size; GetFrame later seeks to it and reads the pixels on
                            // demand.
                            for (int i = 0; i < FrameIndexChunk.Count; i++)
                            {
                                FrameLogicChunk frameChunk = new FrameLogicChunk(FrameIndexChunk[i].Offset, FrameIndexChunk[i].Size);
                                FramesChunk.Add(frameChunk);
                            }
                            // The placeholders match what is on disk, so the frames list is marked
                            // as not needing a rewrite.
                            FramesChunk.IsSynchronized = true;

                            // Image and audio sections exist only from container version 3.
                            if (FromVersion >= 3)
                            {
                                BinaryChunk dcChunk = new BinaryChunk(DW_DCDT);
                                dcChunk.Read(reader);
                                DCImageChunk.FromChunk(dcChunk);

                                BinaryChunk audioChunk = new BinaryChunk(DW_AUDI);
                                audioChunk.Read(reader);
                                AudioChunk.FromChunk(audioChunk);
                            }

                            OWBLISTBinaryChunk infoChunk = new OWBLISTBinaryChunk(DW_INFL);
                            // The marker list is read in full, including every marker sub-chunk.
                            infoChunk.Read(reader);
                            InfoChunk.FromChunk(infoChunk);

                            // Builds LUT from the radiometric values just read, before GetFrame
                            // may need it below.
                            UpdateLUT();

                            // Header versions below 5 store no start or stop time, so they are
                            // taken from the first and last frames. With no frames both reads fail
                            // and both times stay DateTime.MinValue.
                            if (HeaderChunk.FromVersion < 5)
                            {
                                float[,] values = null;
                                DateTime time = DateTime.MinValue;
                                GetFrame(0, out values, out time);
                                HeaderChunk.StartTime = time;
                                GetFrame(FrameCount - 1, out values, out time);
                                HeaderChunk.StopTime = time;
                            }
                            break;
                    }

                    // Runs for both modes; any exception it throws is caught below, so the file is
                    // closed and Open returns false.
                    ConsistencyValidation();
                    return true;
                }
                catch
                {
                    Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the reader and then the writer, and restores the constructor's state, except that
        /// FileCreateMode becomes LUT. If the writer is an IRBinaryWriter, closing it while
        /// FileMode is still Create triggers a Flush first.
        /// </summary>
        public virtual void Close()
        {
            lock (FileLock)
            {
                if (Reader != null)
                {
                    Reader.Close();
                    Reader = null;
                }

                if (Writer != null)
                {
                    Writer.Close();
                    Writer = null;
                }

                Name = string.Empty;
                FileMode = FileMode.Create;
                FileCreateMode = MivatiaFileCreateMode.LUT;
                Modified = false;

                HeaderChunk = null;
                ELUTChunk = null;
                FramesChunk = null;
                FrameIndexChunk = null;
                DCImageChunk = null;
                AudioChunk = null;
                InfoChunk = null;

                // A fresh identity table, so arrays handed out earlier through LUT keep their
                // values.
                LUT = new float[LUT_SIZE];
                for (int i = 0; i < LUT.Length; i++)
                {
                    LUT[i] = i;
                }

                IsRotating = false;
                UpgradeFileVersion = false;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the table GetFrame uses.
        /// </summary>
        public float[] GetLUT()
        {
            return LUT.Clone() as float[];
        }

        /// <summary>
        /// Copy of the factory table as read or set, before the radiometric corrections UpdateLUT
        /// applies.
        /// </summary>
        public float[] GetFactoryLUT()
        {
            return ELUTChunk.LUT.Clone() as float[];
        }

        /// <summary>
        /// Clones the caller's array, so later edits by the caller do not reach the stored table;
        /// the new array also marks the LUT section dirty for the next Flush.
        /// </summary>
        public void SetFactoryLUT(float[] lut, int radiationType)
        {
            ELUTChunk.LUT = lut.Clone() as float[];
            ELUTChunk.RadiationType = radiationType;
            // IRS files keep the type in the header too, and UpdateLUT reads it from there.
            RadiationType = radiationType;
            UpdateLUT();
        }

        /// <summary>
        /// Builds new marker objects from the stored marker chunks in file order; markers whose
        /// type has no mapping are left out. Returns an empty list when no file is open.
        /// </summary>
        public List<MivatiaMarker> GetMarkerList()
        {
            lock (FileLock)
            {
                List<MivatiaMarker> markerList = new List<MivatiaMarker>();
                if (InfoChunk == null)
                {
                    return markerList;
                }

                for (int i = 0; i < InfoChunk.Count; i++)
                {
                    MarkerChunk markerChunk = InfoChunk[i];
                    MivatiaMarker marker = ConvertNORVAVANMarkerToMivatiaMarker(markerChunk);
                    if (marker != null)
                    {
                        markerList.Add(marker);
                    }
                }

                return markerList;
            }
        }

        /// <summary>
        /// Replaces all markers; list order becomes sub-chunk order in the file. Each marker is
        /// cast to the subtype its MarkerType names, and types outside the six handled here are
        /// dropped. It does not take FileLock.
        /// </summary>
        public void SetMarkerList(List<MivatiaMarker> markerList)
        {
            InfoChunk.Clear();
            for (int i = 0; i < markerList.Count; i++)
            {
                MivatiaMarker marker = markerList[i];
                switch (marker.MarkerType)
                {
                    case MivatiaMarkerType.Spot:
                        InfoChunk.Add(new SpotMarkerChunk(marker.Name, marker.IndependentEmissivity, marker.Emissivity, (marker as MivatiaSpotMarker).Point));
                        break;
                    case MivatiaMarkerType.Rectangle:
                        InfoChunk.Add(new RectangleMarkerChunk(marker.Name, marker.IndependentEmissivity, marker.Emissivity, (marker as MivatiaRectangleMarker).Rectangle));
                        break;
                    case MivatiaMarkerType.Ellipse:
                        InfoChunk.Add(new EllipseMarkerChunk(marker.Name, marker.IndependentEmissivity, marker.Emissivity, (marker as MivatiaEllipseMarker).Rectangle));
                        break;
                    case MivatiaMarkerType.Polyline:
                        InfoChunk.Add(new PolylineMarkerChunk(marker.Name, marker.IndependentEmissivity, marker.Emissivity, (marker as MivatiaPolylineMarker).Points));
                        break;
                    case MivatiaMarkerType.Polygon:
                        InfoChunk.Add(new PolygonMarkerChunk(marker.Name, marker.IndependentEmissivity, marker.Emissivity, (marker as MivatiaPolygonMarker).Points));
                        break;
                    case MivatiaMarkerType.Delta:
                        MivatiaDeltaMarker deltaMarker = marker as MivatiaDeltaMarker;
                        InfoChunk.Add(new DeltaMarkerChunk(marker.Name, deltaMarker.DeltaMarkerType,
                            deltaMarker.Marker1Name, deltaMarker.Marker1TemperatureType,
                            deltaMarker.Marker2Name, deltaMarker.Marker2TemperatureType,
                            deltaMarker.Temperature, deltaMarker.Point));
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the frame at the current FrameIndex; temperatures come through the private
        /// overload, so raw counts are converted with LUT.
        /// </summary>
        public bool GetFrame(out float[,] values, out DateTime time)
        {
            return GetFrame(FrameIndex, out values, out time);
        }

        /// <summary>
        /// Raw counts for the frame at the current FrameIndex, without LUT conversion.
        /// </summary>
        public bool GetFrame(out ushort[,] values, out DateTime time)
        {
            return GetFrame(FrameIndex, out values, out time);
        }

        /// <summary>
        /// Returns false for an index out of range, an unreadable chunk or dimensions differing
        /// from Width and Height. It throws when the chunk read disagrees with its placeholder or
        /// when the frame stores float temperatures rather than counts.
        /// </summary>
        public bool GetFrame(int index, out ushort[,] values, out DateTime time)
        {
            lock (FileLock)
            {
                // The out parameters get their failure values first, so every early return leaves
                // values null and time at DateTime.MinValue.
                values = null;
                time = DateTime.MinValue;

                if (index >= 0 && index < FramesChunk.Count)
                {
                    BinaryReader reader = GetReader();
                    FrameLogicChunk frameChunk = new FrameLogicChunk();
                    // Seeks to the frame's FromOffset in Open mode or its ToOffset in Create mode.
                    ChunkSeek(reader.BaseStream, FramesChunk[index], MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    BinaryChunk ck = new BinaryChunk(DW_DATC);
                    try
                    {
                        ck.Read(reader);
                        frameChunk.FromChunk(ck);
                    }
                    catch
                    {
                        return false;
                    }

                    // Compares the offset and size recorded while reading this chunk with the
                    // placeholder built from the index, so an index pointing at the wrong place is
                    // caught.
                    if (frameChunk.FromOffset != FramesChunk[index].FromOffset || frameChunk.FromSize != FramesChunk[index].FromSize)
                    {
                        throw new Exception("Corrupt Frame Data");
                    }

                    // Frames written at frame versions 1 and 2 hold float temperatures and cannot
                    // be returned as counts.
                    if (!(frameChunk.Values is ushort[,]))
                    {
                        throw new InvalidProgramException();
                    }

                    values = frameChunk.Values as ushort[,];
                    int sizeX = values.GetLength(0);
                    int sizeY = values.GetLength(1);
                    // While rotating, Width and Height may already hold the new dimensions, so the
                    // size check is skipped.
                    if (!IsRotating)
                    {
                        if (HeaderChunk.Width != sizeX || HeaderChunk.Height != sizeY)
                        {
                            return false;
                        }
                    }

                    time = frameChunk.DateTime;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Appends one frame directly after the last one and writes it immediately. This is allowed
        /// only in Create mode or during a rotation, and anything else throws. The index grows in
        /// step with the frames list.
        /// </summary>
        public void AddFrame(ushort[,] values, DateTime time)
        {
            lock (FileLock)
            {
                if (FileMode == FileMode.Create || IsRotating)
                {
                    BinaryWriter writer = GetWriter();

                    LogicChunk previousChunk = FramesChunk;
                    // For the first frame, the offset is just past the frames list header and its
                    // 4-byte count field: a list at 1000 with header size H puts frame 0 at 1004 +
                    // H.
                    long offset = previousChunk.ToOffset + 4 + BinaryChunk.GetHeaderSize(previousChunk.ToVersion);
                    if (FramesChunk.Count > 0)
                    {
                        previousChunk = FramesChunk[FramesChunk.Count - 1];
                        // Later frames start where the previous one ends: its ToOffset plus its
                        // header size plus its ToSize.
                        offset = previousChunk.ToOffset + previousChunk.ToSize + BinaryChunk.GetHeaderSize(previousChunk.ToVersion);
                    }

                    FrameLogicChunk frameChunk = new FrameLogicChunk(values, time);
                    frameChunk.ToOffset = offset;
                    BinaryChunk ck = frameChunk.ToChunk();
                    // The frame body goes to disk now; Flush later rewrites only the frames list
                    // header and the index.
                    ChunkSeek(writer.BaseStream, frameChunk, MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    ck.Write(writer);
                    // Drops the serialized buffer and the pixel reference, so each placeholder in
                    // the list keeps only its offset, size and timestamp.
                    ck.Data = null;
                    frameChunk.IsSynchronized = true;
                    frameChunk.Values = null;

                    FramesChunk.Add(frameChunk);
                    // The index entry mirrors the frame's offset and size; ConsistencyValidation
                    // compares the two lists entry by entry.
                    FrameIndexChunk.Add(new ChunkIndex(frameChunk.ToOffset, frameChunk.ToSize));

                    // The frames list and the index must always grow together; a count mismatch
                    // throws after the frame has already been written.
                    if (FramesChunk.Count != FrameIndexChunk.Count)
                    {
                        throw new Exception("Corrupt Data");
                    }
                }
                else
                {
                    throw new Exception("This Method is not available except Create Mode");
                }
            }
        }

        /// <summary>
        /// Rewinds and returns the stored stream object itself, not a copy; it is null when no
        /// image was read or set.
        /// </summary>
        public Stream GetDCImage()
        {
            if (DCImageChunk.Stream != null)
            {
                DCImageChunk.Stream.Position = 0;
            }
            return DCImageChunk.Stream;
        }

        /// <summary>
        /// Stores the stream by reference; the image section reads it from position 0 at the next
        /// Flush, so it must stay open until then.
        /// </summary>
        public void SetDCImage(Stream stream)
        {
            DCImageChunk.Stream = stream;
        }

        /// <summary>
        /// Rewinds and returns the live audio stream; a new audio section starts with an empty
        /// MemoryStream.
        /// </summary>
        public Stream GetAudio()
        {
            AudioChunk.Stream.Position = 0;
            return AudioChunk.Stream;
        }

        /// <summary>
        /// Stored by reference and read from position 0 when the audio section is next serialized.
        /// </summary>
        public void SetAudio(Stream stream)
        {
            AudioChunk.Stream = stream;
        }

        /// <summary>
        /// Prepares a full rewrite at the current versions. It recomputes every section's layout
        /// the way Open does for Create mode, then clears every IsSynchronized flag so the next
        /// Flush writes all sections. Returns true.
        /// </summary>
        public virtual bool BeginRotate()
        {
            IsRotating = true;
            UpgradeFileVersion = true;

            ToOffset = 0;
            // UpgradeFileVersion is already set, so each ToChunk below picks the current version
            // and size.
            HeaderChunk.ToOffset = ToOffset + 4 + BinaryChunk.GetHeaderSize(VERSION);
            HeaderChunk.ToChunk();

            switch (FileCreateMode)
            {
                case MivatiaFileCreateMode.Temperature:
                    FramesChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderLogicChunk.VERSION) + HeaderChunk.ToSize;
                    FramesChunk.ToChunk();
                    break;
                case MivatiaFileCreateMode.LUT:
                    ELUTChunk.ToOffset = HeaderChunk.ToOffset + BinaryChunk.GetHeaderSize(HeaderLogicChunk.VERSION) + HeaderChunk.ToSize;
                    ELUTChunk.ToChunk();
                    FramesChunk.ToOffset = ELUTChunk.ToOffset + BinaryChunk.GetHeaderSize(ELUTLogicChunk.VERSION) + ELUTChunk.ToSize;
                    FramesChunk.ToChunk();
                    break;
            }

            FrameIndexChunk.ToOffset = FramesChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + FramesChunk.ToSize;
            FrameIndexChunk.ToChunk();
            DCImageChunk.ToOffset = FrameIndexChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + FrameIndexChunk.ToSize;
            DCImageChunk.ToChunk();
            AudioChunk.ToOffset = DCImageChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + DCImageChunk.ToSize;
            AudioChunk.ToChunk();
            InfoChunk.ToOffset = AudioChunk.ToOffset + BinaryChunk.GetHeaderSize(VERSION) + AudioChunk.ToSize;
            InfoChunk.ToChunk();
            ToChunk();

            // The ToChunk calls above can leave flags set when values did not change; clearing
            // them forces Flush to write every section.
            HeaderChunk.IsSynchronized = false;
            ELUTChunk.IsSynchronized = false;
            FramesChunk.IsSynchronized = false;
            FrameIndexChunk.IsSynchronized = false;
            DCImageChunk.IsSynchronized = false;
            AudioChunk.IsSynchronized = false;
            InfoChunk.IsSynchronized = false;
            IsSynchronized = false;

            return IsRotating;
        }

        /// <summary>
        /// With appended false the frames list and index are emptied first, so a rotation starts
        /// with (false, frame0) and continues with (true, frame1), (true, frame2) and so on.
        /// </summary>
        public virtual void AddRotateFrame(bool appended, ushort[,] values, DateTime time)
        {
            if (!appended)
            {
                FramesChunk.Clear();
                FrameIndexChunk.Clear();
            }
            Modified = true;
            AddFrame(values, time);
        }

        /// <summary>
        /// Only clears IsRotating; UpgradeFileVersion stays set until Close, so later flushes keep
        /// writing current versions.
        /// </summary>
        public virtual void EndRotate()
        {
            IsRotating = false;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Create mode positions by To values and Open mode by From values; any other mode leaves
        /// the stream where it is. For example, with FromOffset 100, header size H and FromSize 50,
        /// NextChunkBegin seeks to 150 + H.
        /// </summary>
        public static void ChunkSeek(Stream stream, LogicChunk logicChunk, MivatiaChunkSeekPosition seekPostion, FileMode mode)
        {
            switch (mode)
            {
                case FileMode.Create:
                    switch (seekPostion)
                    {
                        case MivatiaChunkSeekPosition.ChunkBegin:
                            stream.Seek(logicChunk.ToOffset, SeekOrigin.Begin);
                            break;
                        case MivatiaChunkSeekPosition.ChunkDataBegin:
                            stream.Seek(logicChunk.ToOffset + BinaryChunk.GetHeaderSize(logicChunk.ToVersion), SeekOrigin.Begin);
                            break;
                        case MivatiaChunkSeekPosition.NextChunkBegin:
                            stream.Seek(logicChunk.ToOffset + BinaryChunk.GetHeaderSize(logicChunk.ToVersion) + logicChunk.ToSize, SeekOrigin.Begin);
                            break;
                    }
                    break;
                case FileMode.Open:
                    switch (seekPostion)
                    {
                        case MivatiaChunkSeekPosition.ChunkBegin:
                            stream.Seek(logicChunk.FromOffset, SeekOrigin.Begin);
                            break;
                        case MivatiaChunkSeekPosition.ChunkDataBegin:
                            stream.Seek(logicChunk.FromOffset + BinaryChunk.GetHeaderSize(logicChunk.FromVersion), SeekOrigin.Begin);
                            break;
                        case MivatiaChunkSeekPosition.NextChunkBegin:
                            stream.Seek(logicChunk.FromOffset + BinaryChunk.GetHeaderSize(logicChunk.FromVersion) + logicChunk.FromSize, SeekOrigin.Begin);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the live marker-list object, so changes made through it are written at the next
        /// Flush.
        /// </summary>
        public InfoLogicChunk GetInfoChunk()
        {
            return InfoChunk;
        }

        /// <summary>
        /// Only changes the stored name; the subclass decides what the name is used for.
        /// </summary>
        public virtual void SetName(string fileName)
        {
            Name = fileName;
            // The file under the new name has not been written yet.
            Modified = true;
        }

        /// <summary>
        /// Reads the LUT section's type even for IRS files, unlike the RadiationType property,
        /// which reads the header for them.
        /// </summary>
        public int GetRadiationType()
        {
            return ELUTChunk.RadiationType;
        }

        /// <summary>
        /// Removes the first marker with that exact name; if none matches, nothing changes and the
        /// list is not marked dirty.
        /// </summary>
        public void RemoveMarker(string markerName)
        {
            InfoChunk.Remove(markerName);
        }

        /// <summary>
        /// Renames only the first marker whose name matches oldName; the list is marked dirty only
        /// when one is found.
        /// </summary>
        public void RenameMarker(string oldName, string newName)
        {
            InfoChunk.RenameMarker(oldName, newName);
        }

        #endregion

        #region Private

        /// <summary>
        /// Walks the sections in file order, rebuilds the offset each one should have from the
        /// sizes before it, and compares it with the section's ToOffset. It also totals the list
        /// and container sizes and checks every index entry against its frame. Any mismatch throws.
        /// </summary>
        private void ConsistencyValidation()
        {
            // Container versions below 2 are rejected outright.
            if (ToVersion < 2)
            {
                throw new Exception("No Support Version");
            }

            if (FramesChunk.Count != FrameIndexChunk.Count)
            {
                throw new Exception("Corrupt Frame Count");
            }

            long totalSize = 0;
            long framesSize = 0;
            long infoSize = 0;
            long offset = 0;

            if (ToOffset != offset)
            {
                throw new Exception("Corrupt Data");
            }
            // The container's ToSize counts the 4 bytes after its header but not the header
            // itself, while offset must advance past both.
            totalSize += 4;
            offset += 4 + BinaryChunk.GetHeaderSize(ToVersion);

            if (HeaderChunk.ToOffset != offset)
            {
                throw new Exception("Corrupt Data");
            }
            // The header section follows: with header size H and a header ToSize of 2048, the next
            // section must start at 4 + H + H + 2048.
            totalSize += BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion) + HeaderChunk.ToSize;
            offset += BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion) + HeaderChunk.ToSize;

            // The LUT section is part of the layout only from container version 2.
            if (ToVersion >= 2)
            {
                if (ELUTChunk.ToOffset != offset)
                {
                    throw new Exception("Corrupt Data");
                }
                totalSize += BinaryChunk.GetHeaderSize(ELUTChunk.ToVersion) + ELUTChunk.ToSize;
                offset += BinaryChunk.GetHeaderSize(ELUTChunk.ToVersion) + ELUTChunk.ToSize;
            }

            if (FramesChunk.ToOffset != offset)
            {
                throw new Exception("Corrupt Data");
            }
            // A list's size starts with its 4-byte count field; its frames then add their own
            // header sizes and sizes.
            framesSize += 4;
            totalSize += 4 + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion);
            offset += 4 + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion);

            for (int i = 0; i < FramesChunk.Count; i++)
            {
                if (FramesChunk[i].ToOffset != offset)
                {
                    throw new Exception("Corrupt Data");
                }
                // A frame whose ToVersion is 0 has its header size taken from the frames list's
                // version instead.
                int frameVersion = FramesChunk[i].ToVersion != 0 ? FramesChunk[i].ToVersion : FramesChunk.ToVersion;
                long frameSize = FramesChunk[i].ToSize;
                framesSize += BinaryChunk.GetHeaderSize(frameVersion) + frameSize;
                totalSize += BinaryChunk.GetHeaderSize(frameVersion) + frameSize;
                offset += BinaryChunk.GetHeaderSize(frameVersion) + frameSize;
            }

            // The list size stored in the frames section must equal 4 plus all frame headers and
            // bodies counted above.
            if (FramesChunk.ToSize != framesSize)
            {
                throw new Exception("Corrupt Data");
            }

            if (FrameIndexChunk.ToOffset != offset)
            {
                throw new Exception("Corrupt Data");
            }
            totalSize += BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion) + FrameIndexChunk.ToSize;
            offset += BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion) + FrameIndexChunk.ToSize;

            // Image and audio sections exist in the layout only from container version 3.
            if (ToVersion >= 3)
            {
                if (DCImageChunk.ToOffset != offset)
                {
                    throw new Exception("Corrupt Data");
                }
                totalSize += BinaryChunk.GetHeaderSize(DCImageChunk.ToVersion) + DCImageChunk.ToSize;
                offset += BinaryChunk.GetHeaderSize(DCImageChunk.ToVersion) + DCImageChunk.ToSize;

                if (AudioChunk.ToOffset != offset)
                {
                    throw new Exception("Corrupt Data");
                }
                totalSize += BinaryChunk.GetHeaderSize(AudioChunk.ToVersion) + AudioChunk.ToSize;
                offset += BinaryChunk.GetHeaderSize(AudioChunk.ToVersion) + AudioChunk.ToSize;
            }

            if (InfoChunk.ToOffset != offset)
            {
                throw new Exception("Corrupt Data");
            }
            // The marker list is checked like the frames list: a 4-byte count, then each marker's
            // header and body at consecutive offsets.
            infoSize = 4;
            totalSize += 4 + BinaryChunk.GetHeaderSize(InfoChunk.ToVersion);
            offset += 4 + BinaryChunk.GetHeaderSize(InfoChunk.ToVersion);

            for (int i = 0; i < InfoChunk.Count; i++)
            {
                if (InfoChunk[i].ToOffset != offset)
                {
                    throw new Exception("Corrupt Data");
                }
                int markerVersion = InfoChunk[i].ToVersion;
                long markerSize = InfoChunk[i].ToSize;
                infoSize += BinaryChunk.GetHeaderSize(markerVersion) + markerSize;
                totalSize += BinaryChunk.GetHeaderSize(markerVersion) + markerSize;
                offset += BinaryChunk.GetHeaderSize(markerVersion) + markerSize;
            }

            if (InfoChunk.ToSize != infoSize)
            {
                throw new Exception("Corrupt Data");
            }

            // The container size must equal everything counted after its own header.
            if (ToSize != totalSize)
            {
                throw new Exception("Corrupt Data");
            }

            // Each frame's offset and size must equal its index entry, so a reader using the index
            // lands on the same bytes.
            for (int i = 0; i < FramesChunk.Count; i++)
            {
                if (FramesChunk[i].ToOffset != FrameIndexChunk[i].Offset || FramesChunk[i].ToSize != FrameIndexChunk[i].Size)
                {
                    throw new Exception("Corrupt Index Data");
                }
            }
        }

        /// <summary>
        /// The container chunk must be an OWBRIFFBinaryChunk whose TypeID is DW_IRF0; anything else
        /// throws.
        /// </summary>
        protected override void OnFromChunk(BinaryChunk ck)
        {
            if (ck is OWBRIFFBinaryChunk)
            {
                if ((ck as OWBRIFFBinaryChunk).TypeID != DW_IRF0)
                {
                    throw new Exception("Inconsistent ID");
                }
            }
            else
            {
                throw new Exception("Invalid Chunk Type");
            }
        }

        /// <summary>
        /// Sets the container version with the same rule as Flush. ToSize is 4 plus each section's
        /// header size and size, so the section ToChunk calls must run first. Versions below 3
        /// leave out the image and audio sections, and versions below 2 also leave out the LUT
        /// section.
        /// </summary>
        protected override BinaryChunk OnToChunk()
        {
            ToID = DW_IRF0;

            if (FileMode == FileMode.Create || UpgradeFileVersion == true)
            {
                switch (FileCreateMode)
                {
                    case MivatiaFileCreateMode.Temperature:
                        ToVersion = 1;
                        break;
                    case MivatiaFileCreateMode.LUT:
                        ToVersion = VERSION;
                        break;
                }
            }
            else if (FromVersion == 2)
            {
                ToVersion = 3;
            }
            else
            {
                ToVersion = FromVersion;
            }

            if (ToVersion >= 3)
            {
                ToSize = 4
                    + HeaderChunk.ToSize + BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion)
                    + ELUTChunk.ToSize + BinaryChunk.GetHeaderSize(ELUTChunk.ToVersion)
                    + FramesChunk.ToSize + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion)
                    + FrameIndexChunk.ToSize + BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion)
                    + DCImageChunk.ToSize + BinaryChunk.GetHeaderSize(DCImageChunk.ToVersion)
                    + AudioChunk.ToSize + BinaryChunk.GetHeaderSize(AudioChunk.ToVersion)
                    + InfoChunk.ToSize + BinaryChunk.GetHeaderSize(InfoChunk.ToVersion);
            }
            else if (ToVersion >= 2)
            {
                ToSize = 4
                    + HeaderChunk.ToSize + BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion)
                    + ELUTChunk.ToSize + BinaryChunk.GetHeaderSize(ELUTChunk.ToVersion)
                    + FramesChunk.ToSize + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion)
                    + FrameIndexChunk.ToSize + BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion)
                    + InfoChunk.ToSize + BinaryChunk.GetHeaderSize(InfoChunk.ToVersion);
            }
            else
            {
                ToSize = 4
                    + HeaderChunk.ToSize + BinaryChunk.GetHeaderSize(HeaderChunk.ToVersion)
                    + FramesChunk.ToSize + BinaryChunk.GetHeaderSize(FramesChunk.ToVersion)
                    + FrameIndexChunk.ToSize + BinaryChunk.GetHeaderSize(FrameIndexChunk.ToVersion)
                    + InfoChunk.ToSize + BinaryChunk.GetHeaderSize(InfoChunk.ToVersion);
            }

            return new OWBRIFFBinaryChunk(ToVersion, ToSize, ToID);
        }

        /// <summary>
        /// Always starts from a copy of the factory table, so repeated changes do not compound
        /// corrections. It picks the SH or SB formula by RadiationType and covers counts 0 through
        /// ushort.MaxValue. A new array replaces LUT instead of the old one being edited.
        /// </summary>
        private void UpdateLUT()
        {
            float[] lut = ELUTChunk.LUT.Clone() as float[];
            if (RadiationType == RadiationMethod.RADIATION_TYPE_SH)
            {
                Radiation.CalculateFromFactoryLUT_SH(
                    Emissivity,
                    ReflectedTemperature,
                    AtmosphericTemperature,
                    Distance,
                    RelativeHumidity,
                    ExternalOpticsTransmission,
                    ExternalOpticsTemperature,
                    lut,
                    0,
                    ushort.MaxValue);
            }
            else
            {
                Radiation.CalculateFromFactoryLUT_SB(
                    Emissivity,
                    ReflectedTemperature,
                    AtmosphericTemperature,
                    Distance,
                    RelativeHumidity,
                    ExternalOpticsTransmission,
                    ExternalOpticsTemperature,
                    lut,
                    0,
                    ushort.MaxValue);
            }
            LUT = lut;
        }

        /// <summary>
        /// Maps each marker chunk to the public marker type with the same shape; unknown types
        /// return null, and GetMarkerList drops those.
        /// </summary>
        private MivatiaMarker ConvertNORVAVANMarkerToMivatiaMarker(MarkerChunk markerChunk)
        {
            MivatiaMarker marker;
            switch (markerChunk.MarkerType)
            {
                case MivatiaMarkerType.Spot:
                    marker = new MivatiaSpotMarker(markerChunk.Name, markerChunk.IndependentEmissivity, markerChunk.Emissivity, (markerChunk as SpotMarkerChunk).Point);
                    break;
                case MivatiaMarkerType.Rectangle:
                    marker = new MivatiaRectangleMarker(markerChunk.Name, markerChunk.IndependentEmissivity, markerChunk.Emissivity, (markerChunk as RectangleMarkerChunk).Rectangle);
                    break;
                case MivatiaMarkerType.Ellipse:
                    marker = new MivatiaEllipseMarker(markerChunk.Name, markerChunk.IndependentEmissivity, markerChunk.Emissivity, (markerChunk as EllipseMarkerChunk).Rectangle);
                    break;
                case MivatiaMarkerType.Polyline:
                    marker = new MivatiaPolylineMarker(markerChunk.Name, markerChunk.IndependentEmissivity, markerChunk.Emissivity, (markerChunk as PolylineMarkerChunk).Points);
                    break;
                case MivatiaMarkerType.Polygon:
                    marker = new MivatiaPolygonMarker(markerChunk.Name, markerChunk.IndependentEmissivity, markerChunk.Emissivity, (markerChunk as PolygonMarkerChunk).Points);
                    break;
                case MivatiaMarkerType.Delta:
                    DeltaMarkerChunk deltaChunk = markerChunk as DeltaMarkerChunk;
                    marker = new MivatiaDeltaMarker(markerChunk.Name, deltaChunk.DeltaMarkerType,
                        deltaChunk.Marker1Name, deltaChunk.Marker1TemperatureType,
                        deltaChunk.Marker2Name, deltaChunk.Marker2TemperatureType,
                        deltaChunk.Temperature, deltaChunk.Point);
                    break;
                default:
                    marker = null;
                    break;
            }
            return marker;
        }

        /// <summary>
        /// Returns temperatures. Float frames come back as stored, and count frames are mapped
        /// through LUT: a count of 1234 becomes LUT[1234]. It fails the same ways as the ushort
        /// overload, except that any value type other than the two handled here also returns false.
        /// </summary>
        private bool GetFrame(int frameIndex, out float[,] values, out DateTime time)
        {
            lock (FileLock)
            {
                values = null;
                time = DateTime.MinValue;

                if (frameIndex >= 0 && frameIndex < FramesChunk.Count)
                {
                    BinaryReader reader = GetReader();
                    FrameLogicChunk frameChunk = new FrameLogicChunk();
                    ChunkSeek(reader.BaseStream, FramesChunk[frameIndex], MivatiaChunkSeekPosition.ChunkBegin, FileMode);
                    BinaryChunk ck = new BinaryChunk(DW_DATC);
                    try
                    {
                        ck.Read(reader);
                        frameChunk.FromChunk(ck);
                    }
                    catch
                    {
                        return false;
                    }

                    if (frameChunk.FromOffset != FramesChunk[frameIndex].FromOffset || frameChunk.FromSize != FramesChunk[frameIndex].FromSize)
                    {
                        throw new Exception("Corrupt Frame Data");
                    }

                    // Frames stored at frame versions 1 and 2 already hold temperatures, so LUT is
                    // not applied.
                    if (frameChunk.Values is float[,])
                    {
                        values = frameChunk.Values as float[,];
                        int sizeX = values.GetLength(0);
                        int sizeY = values.GetLength(1);
                        if (!IsRotating)
                        {
                            if (HeaderChunk.Width != sizeX || HeaderChunk.Height != sizeY)
                            {
                                return false;
                            }
                        }
                        time = frameChunk.DateTime;
                        return true;
                    }

                    if (frameChunk.Values is ushort[,])
                    {
                        ushort[,] counts = frameChunk.Values as ushort[,];
                        int sizeX = counts.GetLength(0);
                        int sizeY = counts.GetLength(1);
                        if (!IsRotating)
                        {
                            if (HeaderChunk.Width != sizeX || HeaderChunk.Height != sizeY)
                            {
                                return false;
                            }
                        }

                        // Allocates a new array with the same x-major shape as the counts.
                        values = new float[sizeX, sizeY];
                        for (int y = 0; y < sizeY; y++)
                        {
                            for (int x = 0; x < sizeX; x++)
                            {
                                // Any ushort count is a valid index into a LUT of LUT_SIZE
                                // entries.
                                values[x, y] = LUT[counts[x, y]];
                            }
                        }
                        time = frameChunk.DateTime;
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Holds the header fields. Each setter clears IsSynchronized only on a real change, so
        /// Flush rewrites the header only when something differs. Current versions store the fields
        /// in a fixed block of VERSION_SIZE bytes.
        /// </summary>
        internal class HeaderLogicChunk : LogicChunk
        {
            /// <summary>
            /// Byte length of the header data block in current versions. The buffer is a fixed
            /// MemoryStream that cannot grow, so all fields, strings included, must fit inside it,
            /// and unused bytes stay zero.
            /// </summary>
            public const int VERSION_SIZE = 2048;
            /// <summary>
            /// Header version written for non-IRS files; IRS files get IRSVERSION, whose extra tail
            /// fields are read from version 12 onward.
            /// </summary>
            public const int VERSION = 12;
            public const int IRSVERSION = 14;

            #region Fields

            /// <summary>
            /// Back-reference used to read FileMode, FileType and UpgradeFileVersion when choosing
            /// versions and tail fields.
            /// </summary>
            private IRFileSDK _Owner;

            private string _CameraName;
            private string _SeriesNo;
            private string _PalName;

            private int _Width;
            private int _Height;

            private float _ReflectedTemperature;
            private float _AtmosphericTemperature;
            private float _Distance;
            private float _Emissivity;
            private float _RelativeHumidity;

            private float _ExternalOpticsTemperature;
            private float _ExternalOpticsTransmission;

            private int _ScaleMode;
            private float _ScaleMax;
            private float _ScaleMin;

            private bool _InvertedPalette;
            private bool _DynamicPalette;

            private IsothermItem _IsothermItem1;
            private IsothermItem _IsothermItem2;
            private IsothermItem _IsothermItem3;

            private DateTime _StartTime;
            private DateTime _StopTime;
            private double _Longitude;
            private double _Latitude;

            private string _QRCode;
            private string _Annotation;

            private int _FrameIndex;
            private bool _UseBaseFrame;
            private int _BaseFrameIndex;

            public bool _AttentionFlag;
            public string _IRTag;

            public float _BaseTemperature;
            public string _Tag0;
            public float _RangMax;
            public float _RangMin;

            public byte _ExType;
            public string _Productor;

            public byte _RadiationVersion;
            #endregion

            #region Ctor

            /// <summary>
            /// Defaults apply when creating a file and for any field an older header version does
            /// not store, because reading leaves unread fields unchanged.
            /// </summary>
            public HeaderLogicChunk(IRFileSDK owner)
            {
                Owner = owner;

                CameraName = string.Empty;
                SeriesNo = string.Empty;
                PalName = MivatiaCommons.SYS_PALETTE_IRON;

                Width = 384;
                Height = 288;

                ReflectedTemperature = 293.15f;
                AtmosphericTemperature = 293.15f;
                Distance = 1.0f;
                Emissivity = 1.0f;
                RelativeHumidity = 0.5f;

                ExternalOpticsTemperature = 293.15f;
                ExternalOpticsTransmission = 1.0f;

                ScaleMode = SCALE_MODE_AUTO;
                ScaleMax = 283.15f;
                ScaleMin = 273.15f;

                InvertedPalette = false;
                DynamicPalette = false;

                IsothermItem1 = IsothermItem.Empty;
                IsothermItem2 = IsothermItem.Empty;
                IsothermItem3 = IsothermItem.Empty;

                StartTime = DateTime.MinValue;
                StopTime = DateTime.MinValue;
                Longitude = 0.0;
                Latitude = 0.0;

                QRCode = string.Empty;
                Annotation = string.Empty;

                FrameIndex = 0;
                UseBaseFrame = false;
                BaseFrameIndex = 0;

                AttentionFlag = false;
                IRTag = string.Empty;

                BaseTemperature = 293.15f;
                Tag0 = string.Empty;
                RangMax = 423.15f;
                RangMin = 253.15f;

                ExType = 0;
                Productor = string.Empty;

                RadiationVersion = 0;
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            /// <summary>
            /// The setters below follow one pattern: compare with the stored value and clear
            /// IsSynchronized only when it differs.
            /// </summary>
            public string CameraName
            {
                get
                {
                    return _CameraName;
                }
                set
                {
                    if (_CameraName != value)
                    {
                        _CameraName = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string SeriesNo
            {
                get
                {
                    return _SeriesNo;
                }
                set
                {
                    if (_SeriesNo != value)
                    {
                        _SeriesNo = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string PalName
            {
                get
                {
                    return _PalName;
                }
                set
                {
                    if (_PalName != value)
                    {
                        _PalName = value;
                        IsSynchronized = false;
                    }
                }
            }

            public int Width
            {
                get
                {
                    return _Width;
                }
                set
                {
                    if (_Width != value)
                    {
                        _Width = value;
                        IsSynchronized = false;
                    }
                }
            }

            public int Height
            {
                get
                {
                    return _Height;
                }
                set
                {
                    if (_Height != value)
                    {
                        _Height = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float ReflectedTemperature
            {
                get
                {
                    return _ReflectedTemperature;
                }
                set
                {
                    if (_ReflectedTemperature != value)
                    {
                        _ReflectedTemperature = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float AtmosphericTemperature
            {
                get
                {
                    return _AtmosphericTemperature;
                }
                set
                {
                    if (_AtmosphericTemperature != value)
                    {
                        _AtmosphericTemperature = value;
                        IsSynchronized = false;
                    }
                }
            }

            /// <summary>
            /// Compared with Math.Equals, which resolves to object.Equals on boxed floats, so NaN
            /// counts as equal to NaN here, unlike the != comparisons used for the temperatures
            /// above.
            /// </summary>
            public float Distance
            {
                get
                {
                    return _Distance;
                }
                set
                {
                    if (!Math.Equals(_Distance, value))
                    {
                        _Distance = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float Emissivity
            {
                get
                {
                    return _Emissivity;
                }
                set
                {
                    if (!Math.Equals(_Emissivity, value))
                    {
                        _Emissivity = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float RelativeHumidity
            {
                get
                {
                    return _RelativeHumidity;
                }
                set
                {
                    if (!Math.Equals(_RelativeHumidity, value))
                    {
                        _RelativeHumidity = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float ExternalOpticsTemperature
            {
                get
                {
                    return _ExternalOpticsTemperature;
                }
                set
                {
                    if (!Math.Equals(_ExternalOpticsTemperature, value))
                    {
                        _ExternalOpticsTemperature = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float ExternalOpticsTransmission
            {
                get
                {
                    return _ExternalOpticsTransmission;
                }
                // Clamps into 0.1..1.0: 0.05 is stored as 0.1 and 1.2 as 1.0. The change test runs
                // on the unclamped value, so the flag can be cleared even when the stored value
                // ends up the same.
                set
                {
                    if (!Math.Equals(_ExternalOpticsTransmission, value))
                    {
                        if (value > 1.0f)
                        {
                            _ExternalOpticsTransmission = 1.0f;
                        }
                        else if (value < 0.1)
                        {
                            _ExternalOpticsTransmission = 0.1f;
                        }
                        else
                        {
                            _ExternalOpticsTransmission = value;
                        }
                        IsSynchronized = false;
                    }
                }
            }

            public int ScaleMode
            {
                get
                {
                    return _ScaleMode;
                }
                set
                {
                    if (_ScaleMode != value)
                    {
                        _ScaleMode = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float ScaleMax
            {
                get
                {
                    return _ScaleMax;
                }
                set
                {
                    if (!Math.Equals(_ScaleMax, value))
                    {
                        _ScaleMax = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float ScaleMin
            {
                get
                {
                    return _ScaleMin;
                }
                set
                {
                    if (!Math.Equals(_ScaleMin, value))
                    {
                        _ScaleMin = value;
                        IsSynchronized = false;
                    }
                }
            }

            public bool InvertedPalette
            {
                get
                {
                    return _InvertedPalette;
                }
                set
                {
                    if (_InvertedPalette != value)
                    {
                        _InvertedPalette = value;
                        IsSynchronized = false;
                    }
                }
            }

            public bool DynamicPalette
            {
                get
                {
                    return _DynamicPalette;
                }
                set
                {
                    if (_DynamicPalette != value)
                    {
                        _DynamicPalette = value;
                        IsSynchronized = false;
                    }
                }
            }

            public IsothermItem IsothermItem1
            {
                get
                {
                    return _IsothermItem1;
                }
                set
                {
                    // Uses IsothermItem.Equals; the isotherm is replaced as a whole value, with no
                    // field-by-field merge.
                    if (!_IsothermItem1.Equals(value))
                    {
                        _IsothermItem1 = value;
                        IsSynchronized = false;
                    }
                }
            }

            public IsothermItem IsothermItem2
            {
                get
                {
                    return _IsothermItem2;
                }
                set
                {
                    if (!_IsothermItem2.Equals(value))
                    {
                        _IsothermItem2 = value;
                        IsSynchronized = false;
                    }
                }
            }

            public IsothermItem IsothermItem3
            {
                get
                {
                    return _IsothermItem3;
                }
                set
                {
                    if (!_IsothermItem3.Equals(value))
                    {
                        _IsothermItem3 = value;
                        IsSynchronized = false;
                    }
                }
            }

            public DateTime StartTime
            {
                get
                {
                    return _StartTime;
                }
                set
                {
                    if (!_StartTime.Equals(value))
                    {
                        _StartTime = value;
                        IsSynchronized = false;
                    }
                }
            }

            public DateTime StopTime
            {
                get
                {
                    return _StopTime;
                }
                set
                {
                    if (!_StopTime.Equals(value))
                    {
                        _StopTime = value;
                        IsSynchronized = false;
                    }
                }
            }

            public double Longitude
            {
                get
                {
                    return _Longitude;
                }
                set
                {
                    if (!Math.Equals(_Longitude, value))
                    {
                        _Longitude = value;
                        IsSynchronized = false;
                    }
                }
            }

            public double Latitude
            {
                get
                {
                    return _Latitude;
                }
                set
                {
                    if (!Math.Equals(_Latitude, value))
                    {
                        _Latitude = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string QRCode
            {
                get
                {
                    return _QRCode;
                }
                set
                {
                    // object.Equals handles a null on either side, so assigning null to a null
                    // string is not a change.
                    if (!object.Equals(_QRCode, value))
                    {
                        _QRCode = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string Annotation
            {
                get
                {
                    return _Annotation;
                }
                set
                {
                    if (!object.Equals(_Annotation, value))
                    {
                        _Annotation = value;
                        IsSynchronized = false;
                    }
                }
            }

            public int FrameIndex
            {
                get
                {
                    return _FrameIndex;
                }
                set
                {
                    if (_FrameIndex != value)
                    {
                        _FrameIndex = value;
                        IsSynchronized = false;
                    }
                }
            }

            public bool UseBaseFrame
            {
                get
                {
                    return _UseBaseFrame;
                }
                set
                {
                    if (_UseBaseFrame != value)
                    {
                        _UseBaseFrame = value;
                        IsSynchronized = false;
                    }
                }
            }

            public int BaseFrameIndex
            {
                get
                {
                    return _BaseFrameIndex;
                }
                set
                {
                    if (_BaseFrameIndex != value)
                    {
                        _BaseFrameIndex = value;
                        IsSynchronized = false;
                    }
                }
            }

            public bool AttentionFlag
            {
                get
                {
                    return _AttentionFlag;
                }
                set
                {
                    if (_AttentionFlag != value)
                    {
                        _AttentionFlag = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string IRTag
            {
                get
                {
                    return _IRTag;
                }
                set
                {
                    if (_IRTag != value)
                    {
                        _IRTag = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float BaseTemperature
            {
                get
                {
                    return _BaseTemperature;
                }
                set
                {
                    if (_BaseTemperature != value)
                    {
                        _BaseTemperature = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string Tag0
            {
                get
                {
                    return _Tag0;
                }
                set
                {
                    if (_Tag0 != value)
                    {
                        _Tag0 = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float RangMax
            {
                get
                {
                    return _RangMax;
                }
                set
                {
                    if (_RangMax != value)
                    {
                        _RangMax = value;
                        IsSynchronized = false;
                    }
                }
            }

            public float RangMin
            {
                get
                {
                    return _RangMin;
                }
                set
                {
                    if (_RangMin != value)
                    {
                        _RangMin = value;
                        IsSynchronized = false;
                    }
                }
            }

            public byte ExType
            {
                get
                {
                    return _ExType;
                }
                set
                {
                    if (_ExType != value)
                    {
                        _ExType = value;
                        IsSynchronized = false;
                    }
                }
            }

            public string Productor
            {
                get
                {
                    return _Productor;
                }
                set
                {
                    if (_Productor != value)
                    {
                        _Productor = value;
                        IsSynchronized = false;
                    }
                }
            }

            public byte RadiationVersion
            {
                get
                {
                    return _RadiationVersion;
                }
                set
                {
                    if (_RadiationVersion != value)
                    {
                        _RadiationVersion = value;
                        IsSynchronized = false;
                    }
                }
            }
            #endregion

            #region Private

            /// <summary>
            /// Reads fields in stored order, gated by chunk version: SeriesNo from version 4, and
            /// scale, isotherms, times, location and text from 5. Palette options and frame
            /// settings come from 11, and FileType-specific tails from 12. Versions 1 to 4 use
            /// older isotherm layouts with padding that is skipped.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_IRFH)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                // All reads go through a reader over the chunk's own data, so a short header
                // throws inside this using block, and Open turns that into a false result.
                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        CameraName = BinaryUtil.ReadString(r);
                        if (ck.Version >= 4)
                        {
                            SeriesNo = BinaryUtil.ReadString(r);
                        }

                        PalName = BinaryUtil.ReadString(r);

                        Width = BinaryUtil.ReadInt32(r);
                        Height = BinaryUtil.ReadInt32(r);

                        ReflectedTemperature = BinaryUtil.ReadSingle(r);
                        AtmosphericTemperature = BinaryUtil.ReadSingle(r);
                        Distance = BinaryUtil.ReadSingle(r);
                        Emissivity = BinaryUtil.ReadSingle(r);
                        RelativeHumidity = BinaryUtil.ReadSingle(r);

                        ExternalOpticsTemperature = BinaryUtil.ReadSingle(r);
                        ExternalOpticsTransmission = BinaryUtil.ReadSingle(r);

                        // Versions 5 and above store the isotherm flag as a boolean; versions 3
                        // and 4 below store it as an int32.
                        if (ck.Version >= 5)
                        {

                            ScaleMode = BinaryUtil.ReadInt32(r);
                            ScaleMax = BinaryUtil.ReadSingle(r);
                            ScaleMin = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled1 = BinaryUtil.ReadBoolean(r);
                            float isothermMax1 = BinaryUtil.ReadSingle(r);
                            float isothermMin1 = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled2 = BinaryUtil.ReadBoolean(r);
                            float isothermMax2 = BinaryUtil.ReadSingle(r);
                            float isothermMin2 = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled3 = BinaryUtil.ReadBoolean(r);
                            float isothermMax3 = BinaryUtil.ReadSingle(r);
                            float isothermMin3 = BinaryUtil.ReadSingle(r);

                            IsothermItem1 = new IsothermItem(isothermEnabled1, isothermMax1, isothermMin1);
                            IsothermItem2 = new IsothermItem(isothermEnabled2, isothermMax2, isothermMin2);
                            IsothermItem3 = new IsothermItem(isothermEnabled3, isothermMax3, isothermMin3);

                            StartTime = new DateTime(BinaryUtil.ReadInt64(r));
                            StopTime = new DateTime(BinaryUtil.ReadInt64(r));
                            Longitude = BinaryUtil.ReadDouble(r);
                            Latitude = BinaryUtil.ReadDouble(r);

                            QRCode = BinaryUtil.ReadString(r);
                            Annotation = BinaryUtil.ReadString(r);
                            if (ck.Version >= 11)
                            {
                                // Two characters: 'y' in the first means inverted and 'y' in the
                                // second means dynamic, so "yn" gives inverted true and dynamic
                                // false. A shorter string leaves the missing settings unchanged.
                                string palOption = BinaryUtil.ReadString(r);
                                if (palOption.Length >= 1)
                                {
                                    InvertedPalette = palOption[0] == 'y' ? true : false;
                                }
                                if (palOption.Length >= 2)
                                {
                                    DynamicPalette = palOption[1] == 'y' ? true : false;
                                }

                                FrameIndex = BinaryUtil.ReadInt32(r);
                                UseBaseFrame = BinaryUtil.ReadBoolean(r);
                                BaseFrameIndex = BinaryUtil.ReadInt32(r);

                                // The same version numbers carry different tail fields depending
                                // on FileType: IRS files store base temperature, tag, range, type,
                                // producer and radiation byte, while others store a flag and a
                                // tag.
                                if (Owner.FileType == FileType.IRS)
                                {
                                    if (ck.Version >= 12)
                                    {
                                        BaseTemperature = BinaryUtil.ReadSingle(r);
                                        Tag0 = BinaryUtil.ReadString(r);
                                        RangMax = BinaryUtil.ReadSingle(r);
                                        RangMin = BinaryUtil.ReadSingle(r);
                                    }
                                    if (ck.Version >= 13)
                                    {
                                        ExType = BinaryUtil.ReadByte(r);
                                        Productor = BinaryUtil.ReadString(r);
                                    }
                                    if (ck.Version >= 14)
                                    {
                                        RadiationVersion = BinaryUtil.ReadByte(r);
                                    }
                                }
                                else
                                {
                                    if (ck.Version >= 12)
                                    {
                                        AttentionFlag = BinaryUtil.ReadBoolean(r);
                                        IRTag = BinaryUtil.ReadString(r);
                                    }
                                }
                            }
                        }
                        else if (ck.Version >= 3)
                        {
                            // Versions 3 and 4 store three isotherms with int32 enable flags, then
                            // twelve more slots (i = 3 to 14) of int32, float and float. Those 12
                            // × 12 = 144 bytes are read and discarded.
                            ScaleMax = BinaryUtil.ReadSingle(r);
                            ScaleMin = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled1 = BinaryUtil.ReadInt32(r) != 0 ? true : false;
                            float isothermMax1 = BinaryUtil.ReadSingle(r);
                            float isothermMin1 = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled2 = BinaryUtil.ReadInt32(r) != 0 ? true : false;
                            float isothermMax2 = BinaryUtil.ReadSingle(r);
                            float isothermMin2 = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled3 = BinaryUtil.ReadInt32(r) != 0 ? true : false;
                            float isothermMax3 = BinaryUtil.ReadSingle(r);
                            float isothermMin3 = BinaryUtil.ReadSingle(r);

                            IsothermItem1 = new IsothermItem(isothermEnabled1, isothermMax1, isothermMin1);
                            IsothermItem2 = new IsothermItem(isothermEnabled2, isothermMax2, isothermMin2);
                            IsothermItem3 = new IsothermItem(isothermEnabled3, isothermMax3, isothermMin3);

                            for (int i = 3; i < 15; i++)
                            {
                                BinaryUtil.ReadInt32(r);
                                BinaryUtil.ReadSingle(r);
                                BinaryUtil.ReadSingle(r);
                            }
                        }
                        else
                        {
                            // Versions 1 and 2 store a single isotherm followed by one int32 that
                            // is skipped.
                            ScaleMax = BinaryUtil.ReadSingle(r);
                            ScaleMin = BinaryUtil.ReadSingle(r);

                            bool isothermEnabled1 = BinaryUtil.ReadInt32(r) != 0 ? true : false;
                            float isothermMax1 = BinaryUtil.ReadSingle(r);
                            float isothermMin1 = BinaryUtil.ReadSingle(r);
                            IsothermItem1 = new IsothermItem(isothermEnabled1, isothermMax1, isothermMin1);

                            BinaryUtil.ReadInt32(r);
                        }

                        // Every version below 5 has one more int32 after the scale block, and it
                        // is discarded.
                        if (ck.Version < 5)
                        {
                            BinaryUtil.ReadInt32(r);
                        }
                    }
                    // Versions 2 to 4 end with two more floats, which are skipped.
                    if (ck.Version >= 2 && ck.Version < 5)
                    {
                        BinaryUtil.ReadSingle(r);
                        BinaryUtil.ReadSingle(r);
                    }
                }
            }

            /// <summary>
            /// Chooses the version and size, then always writes the current field order. Create or
            /// upgrade uses the current version and VERSION_SIZE bytes. Versions below 5 are
            /// labelled 5 and keep their old size, versions 5 to 9 keep both version and size, and
            /// 10 and above move to the current version and size.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_IRFH;

                if (Owner.FileMode == FileMode.Create || Owner.UpgradeFileVersion == true)
                {
                    if (Owner.FileType == FileType.IRS)
                    {
                        ToVersion = IRSVERSION;
                    }
                    else
                    {
                        ToVersion = VERSION;
                    }
                    ToSize = VERSION_SIZE;
                }
                else if (FromVersion < 5)
                {
                    ToVersion = 5;
                    ToSize = FromSize;
                }
                else if (FromVersion < 10)
                {
                    ToVersion = FromVersion;
                    ToSize = FromSize;
                }
                else
                {
                    if (Owner.FileType == FileType.IRS)
                    {
                        ToVersion = IRSVERSION;
                    }
                    else
                    {
                        ToVersion = VERSION;
                    }
                    ToSize = VERSION_SIZE;
                }

                // The buffer is sized to ToSize up front, so the chunk has exactly that many bytes
                // even when the fields use fewer.
                byte[] buffer = new byte[ToSize];

                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, CameraName);
                    BinaryUtil.Write(w, SeriesNo);
                    BinaryUtil.Write(w, PalName);

                    BinaryUtil.Write(w, Width);
                    BinaryUtil.Write(w, Height);

                    BinaryUtil.Write(w, ReflectedTemperature);
                    BinaryUtil.Write(w, AtmosphericTemperature);
                    BinaryUtil.Write(w, Distance);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, RelativeHumidity);

                    BinaryUtil.Write(w, ExternalOpticsTemperature);
                    BinaryUtil.Write(w, ExternalOpticsTransmission);

                    BinaryUtil.Write(w, ScaleMode);
                    BinaryUtil.Write(w, ScaleMax);
                    BinaryUtil.Write(w, ScaleMin);

                    BinaryUtil.Write(w, IsothermItem1.Enabled);
                    BinaryUtil.Write(w, IsothermItem1.Max);
                    BinaryUtil.Write(w, IsothermItem1.Min);

                    BinaryUtil.Write(w, IsothermItem2.Enabled);
                    BinaryUtil.Write(w, IsothermItem2.Max);
                    BinaryUtil.Write(w, IsothermItem2.Min);

                    BinaryUtil.Write(w, IsothermItem3.Enabled);
                    BinaryUtil.Write(w, IsothermItem3.Max);
                    BinaryUtil.Write(w, IsothermItem3.Min);

                    BinaryUtil.Write(w, StartTime.Ticks);
                    BinaryUtil.Write(w, StopTime.Ticks);
                    BinaryUtil.Write(w, Longitude);
                    BinaryUtil.Write(w, Latitude);

                    BinaryUtil.Write(w, QRCode);
                    BinaryUtil.Write(w, Annotation);

                    // Builds the two-character option string that OnFromChunk parses: inverted
                    // true and dynamic false gives "yn".
                    string palOption = string.Empty;
                    if (InvertedPalette == true)
                    {
                        palOption += "y";
                    }
                    else
                    {
                        palOption += "n";
                    }

                    if (DynamicPalette == true)
                    {
                        palOption += "y";
                    }
                    else
                    {
                        palOption += "n";
                    }

                    BinaryUtil.Write(w, palOption);

                    BinaryUtil.Write(w, FrameIndex);
                    BinaryUtil.Write(w, UseBaseFrame);
                    BinaryUtil.Write(w, BaseFrameIndex);

                    // Must match the read side: IRS files write the fields read from versions 12,
                    // 13 and 14, and others write the two version-12 fields.
                    if (Owner.FileType == FileType.IRS)
                    {
                        BinaryUtil.Write(w, BaseTemperature);
                        BinaryUtil.Write(w, Tag0);
                        BinaryUtil.Write(w, RangMax);
                        BinaryUtil.Write(w, RangMin);

                        BinaryUtil.Write(w, ExType);
                        BinaryUtil.Write(w, Productor);
                        BinaryUtil.Write(w, RadiationVersion);
                    }
                    else
                    {
                        BinaryUtil.Write(w, AttentionFlag);
                        BinaryUtil.Write(w, IRTag);
                    }
                }


                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// Factory count-to-temperature table plus its radiation type. Older stored forms are
        /// converted on read into the same factory form that UpdateLUT expects.
        /// </summary>
        internal class ELUTLogicChunk : LogicChunk
        {
            public const int VERSION = 12;

            #region Fields

            private IRFileSDK _Owner;
            private float[] _LUT;
            private int _RadiationType;

            #endregion

            #region Ctor

            public ELUTLogicChunk(IRFileSDK owner)
            {
                Owner = owner;

                // Identity table until a stored table is read or SetFactoryLUT replaces it.
                LUT = new float[LUT_SIZE];
                for (int i = 0; i < LUT.Length; i++)
                {
                    LUT[i] = i;
                }
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            /// <summary>
            /// The change test compares array references, so editing the current array in place
            /// does not mark the section dirty; assigning a new array does.
            /// </summary>
            internal float[] LUT
            {
                get { return _LUT; }
                set
                {
                    if (_LUT != value)
                    {
                        _LUT = value;
                        IsSynchronized = false;
                    }
                }
            }

            internal int RadiationType
            {
                get { return _RadiationType; }
                set
                {
                    if (_RadiationType != value)
                    {
                        _RadiationType = value;
                        IsSynchronized = false;
                    }
                }
            }

            #endregion

            #region Private

            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_ELUT)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    // Version 12 stores 65536 floats followed by an int32 radiation type: 4 ×
                    // 65536 + 4 = 262148 bytes.
                    if (ck.Version >= 12)
                    {
                        byte[] data = BinaryUtil.ReadBytes(r, 4 * LUT_SIZE + 4);
                        this.LUT = new float[LUT_SIZE];
                        BinaryReader br = new BinaryReader(new MemoryStream(data));
                        for (int i = 0; i < LUT_SIZE; i++)
                        {
                            this.LUT[i] = br.ReadSingle();
                        }
                        RadiationType = br.ReadInt32();
                    }
                    else if (ck.Version >= 11)
                    {
                        // Version 11 stores the table only, so RadiationType keeps the int default
                        // of 0.
                        byte[] data = BinaryUtil.ReadBytes(r, 4 * LUT_SIZE);
                        this.LUT = new float[LUT_SIZE];
                        BinaryReader br = new BinaryReader(new MemoryStream(data));
                        for (int i = 0; i < LUT_SIZE; i++)
                        {
                            this.LUT[i] = br.ReadSingle();
                        }
                    }
                    else if (ck.Version >= 2)
                    {
                        // Versions 2 to 10 store the table and then pass it through
                        // CalculateToFactoryLUT_SB with the same values the header constructor
                        // uses as defaults.
                        byte[] data = BinaryUtil.ReadBytes(r, 4 * LUT_SIZE);
                        this.LUT = new float[LUT_SIZE];
                        BinaryReader br = new BinaryReader(new MemoryStream(data));
                        for (int i = 0; i < LUT_SIZE; i++)
                        {
                            this.LUT[i] = br.ReadSingle();
                        }

                        Radiation.CalculateToFactoryLUT_SB(
                            1.0f,
                            293.15f,
                            293.15f,
                            1.0f,
                            0.5f,
                            1.0f,
                            293.15f,
                            this.LUT,
                            0,
                            ushort.MaxValue);
                    }
                    else
                    {
                        // Version 1 stores its own correction parameters and a valid count range
                        // before the table. The optics temperature is taken from the air
                        // temperature, since no separate value is stored.
                        float oldEmi = BinaryUtil.ReadSingle(r);
                        float oldTemperatureBackground = BinaryUtil.ReadSingle(r);
                        float oldTemperatureAir = BinaryUtil.ReadSingle(r);
                        float oldDistance = BinaryUtil.ReadSingle(r);
                        float oldHumidity = BinaryUtil.ReadSingle(r);
                        float oldOpticsTransmission = BinaryUtil.ReadSingle(r);
                        float oldOpticsTemperature = oldTemperatureAir;
                        int oldMinCount = BinaryUtil.ReadInt32(r);
                        int oldMaxCount = BinaryUtil.ReadInt32(r);
                        byte[] data = BinaryUtil.ReadBytes(r, 4 * LUT_SIZE);
                        float[] lut = new float[LUT_SIZE];

                        BinaryReader br = new BinaryReader(new MemoryStream(data));
                        for (int i = 0; i < LUT_SIZE; i++)
                        {
                            lut[i] = br.ReadSingle();
                        }

                        // Only counts from oldMinCount to oldMaxCount are converted here.
                        Radiation.CalculateToFactoryLUT_SB(
                            oldEmi,
                            oldTemperatureBackground,
                            oldTemperatureAir,
                            oldDistance,
                            oldHumidity,
                            oldOpticsTransmission,
                            oldOpticsTemperature,
                            lut,
                            oldMinCount,
                            oldMaxCount);

                        // Entries outside the valid range copy its edge values: with a range of
                        // 100 to 60000, entries 0 to 99 take entry 100 and entries 60001 to 65535
                        // take entry 60000.
                        for (int i = 0; i < oldMinCount; i++)
                        {
                            lut[i] = lut[oldMinCount];
                        }

                        for (int i = oldMaxCount + 1; i < LUT_SIZE; i++)
                        {
                            lut[i] = lut[oldMaxCount];
                        }

                        this.LUT = lut;
                    }
                }
            }

            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_ELUT;

                // A changed LUT of an opened file is written in place when its layout is the
                // current one.
                if (Owner.FileMode == FileMode.Create || Owner.UpgradeFileVersion == true
                    || (!IsSynchronized && FromVersion == VERSION))
                {
                    ToVersion = VERSION;
                    // 65536 floats plus an int32 radiation type: 262148 bytes.
                    ToSize = 4*LUT_SIZE +4;

                    byte[] buffer = new byte[ToSize];
                    if (LUT != null)
                    {
                        using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                        {
                            for (int i = 0; i < LUT_SIZE; i++)
                            {
                                BinaryUtil.Write(w, LUT[i]);
                            }
                            BinaryUtil.Write(w, RadiationType);
                        }
                    }

                    return new BinaryChunk(ToID, ToVersion, buffer);
                }
                else
                {
                    ToVersion = FromVersion;
                    ToSize = FromSize;
                    // Carries only version and size for layout; Flush writes this section only
                    // when it is not synchronized.
                    return new BinaryChunk(ToID, ToVersion, ToSize);
                }
            }

            #endregion
        }

        /// <summary>
        /// One frame: either float temperatures or raw ushort counts, indexed [x, y], plus a
        /// timestamp. Placeholders built from the index carry only offset and size until GetFrame
        /// reads them.
        /// </summary>
        internal class FrameLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private object _Values; // float[,] or ushort[,]
            private DateTime _DateTime;

            #endregion

            #region Ctor

            public FrameLogicChunk()
            {
                Values = null;
                DateTime = DateTime.MinValue;
            }

            /// <summary>
            /// Placeholder for a frame already in the file, built from its index entry; Values
            /// stays null until the frame is read.
            /// </summary>
            public FrameLogicChunk(long fromOffset, long fromSize)
                : base(DW_DATC, fromOffset, fromSize)
            {
                Values = null;
                DateTime = DateTime.MinValue;
            }

            public FrameLogicChunk(float[,] values, DateTime dateTime)
            {
                Values = values;
                DateTime = dateTime;
            }

            public FrameLogicChunk(ushort[,] values, DateTime dateTime)
            {
                Values = values;
                DateTime = dateTime;
            }

            #endregion

            #region Properties

            public object Values
            {
                get { return _Values; }
                set
                {
                    _Values = value;
                }
            }

            public DateTime DateTime
            {
                get { return _DateTime; }
                private set
                {
                    _DateTime = value;
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Frame data holds sizeX, sizeY, a byte length, that many value bytes, then a
            /// timestamp. Version 1 stores the time as a double converted through NORVAVANDateTime,
            /// and later versions store DateTime ticks. The value bytes are gzip data from version
            /// 11, raw from 4 to 10, and below 4 governed by a compression flag.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_DATC)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        int sizeX = BinaryUtil.ReadInt32(r);
                        int sizeY = BinaryUtil.ReadInt32(r);
                        int zipLength = BinaryUtil.ReadInt32(r);
                        byte[] zipBytes = BinaryUtil.ReadBytes(r, zipLength);

                        if (ck.Version == 1)
                        {
                            DateTime = (DateTime)new NORVAVANDateTime(BinaryUtil.ReadDouble(r));
                        }
                        else if (ck.Version >= 2)
                        {
                            DateTime = new DateTime(BinaryUtil.ReadInt64(r));
                        }

                        // read data
                        MemoryStream zipStream = new MemoryStream(zipBytes);
                        BinaryReader br = null;
                        if (ck.Version >= 11)
                        {
                            br = new BinaryReader(new GZipStream(zipStream, CompressionMode.Decompress));
                        }
                        else if (ck.Version >= 4)
                        {
                            br = new BinaryReader(zipStream);
                        }
                        else
                        {
                            // For versions below 4 the compression flag follows the timestamp in
                            // the outer data; 1 selects Deflate and any other value means raw
                            // bytes.
                            int compression = BinaryUtil.ReadInt32(r);
                            if (compression == 1)
                            {
                                br = new BinaryReader(new DeflateStream(zipStream, CompressionMode.Decompress));
                            }
                            else
                            {
                                br = new BinaryReader(zipStream);
                            }
                        }

                        // Negative dimensions are rejected before any allocation.
                        if (sizeX < 0 || sizeY < 0)
                        {
                            throw new Exception("Corrupt Frame Data");
                        }
                        // Versions 1 and 2 store 4-byte floats and later versions 2-byte counts,
                        // so a 384 × 288 count frame needs 221184 bytes.
                        int valueSize = (ck.Version == 1 || ck.Version == 2) ? 4 : 2;
                        // The product is taken as long so large dimensions cannot wrap around;
                        // ReadValueBytes rejects anything above int.MaxValue, so 50000 × 50000 × 4
                        // bytes throws.
                        br = new BinaryReader(new MemoryStream(ReadValueBytes(br.BaseStream, (long)sizeX * sizeY * valueSize)));

                        if (ck.Version == 1 || ck.Version == 2)
                        {
                            float[,] temperatureValues = new float[sizeX, sizeY];

                            // Values are stored x-major (all y for x = 0, then x = 1 and so on),
                            // matching the order OnToChunk writes.
                            for (int x = 0; x < sizeX; x++)
                            {
                                for (int y = 0; y < sizeY; y++)
                                {
                                    temperatureValues[x, y] = br.ReadSingle();
                                }
                            }

                            Values = temperatureValues;
                        }
                        else if (ck.Version >= 3)
                        {
                            ushort[,] counts = new ushort[sizeX, sizeY];
                            for (int x = 0; x < sizeX; x++)
                            {
                                for (int y = 0; y < sizeY; y++)
                                {
                                    counts[x, y] = br.ReadUInt16();
                                }
                            }

                            Values = counts;
                        }
                    }
                }
            }

            /// <summary>
            /// Reads exactly byteCount bytes in blocks of up to 81920, because Read on a
            /// decompression stream can return fewer bytes than asked. A stream that ends early
            /// throws EndOfStreamException.
            /// </summary>
            private static byte[] ReadValueBytes(Stream source, long byteCount)
            {
                if (byteCount < 0 || byteCount > int.MaxValue)
                {
                    throw new Exception("Corrupt Frame Data");
                }

                MemoryStream result = new MemoryStream();
                byte[] block = new byte[81920];
                long remaining = byteCount;
                while (remaining > 0)
                {
                    int read = source.Read(block, 0, (int)Math.Min(block.Length, remaining));
                    if (read <= 0)
                    {
                        throw new EndOfStreamException();
                    }
                    result.Write(block, 0, read);
                    remaining -= read;
                }
                return result.ToArray();
            }

            /// <summary>
            /// Float frames are written as version 2 and count frames as VERSION. The value bytes
            /// go uncompressed, which the read side treats as raw for versions 4 to 10.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                int byteLength = 0;
                byte[] valueData = null;
                int sizeX = 0;
                int sizeY = 0;

                if (Values is float[,])
                {
                    float[,] temperatureValues = Values as float[,];
                    sizeX = temperatureValues.GetLength(0);
                    sizeY = temperatureValues.GetLength(1);

                    ToID = DW_DATC;
                    ToVersion = 2;
                    byteLength = sizeX * sizeY * 4;
                    valueData = new byte[byteLength];

                    using (BinaryWriter w = new BinaryWriter(new MemoryStream(valueData)))
                    {
                        for (int x = 0; x < sizeX; x++)
                        {
                            for (int y = 0; y < sizeY; y++)
                            {
                                BinaryUtil.Write(w, temperatureValues[x, y]);
                            }
                        }
                    }
                }
                else if (Values is ushort[,])
                {
                    ushort[,] counts = Values as ushort[,];
                    sizeX = counts.GetLength(0);
                    sizeY = counts.GetLength(1);

                    ToID = DW_DATC;
                    ToVersion = VERSION;
                    byteLength = sizeX * sizeY * 2;
                    valueData = new byte[byteLength];

                    using (BinaryWriter w = new BinaryWriter(new MemoryStream(valueData)))
                    {
                        for (int x = 0; x < sizeX; x++)
                        {
                            for (int y = 0; y < sizeY; y++)
                            {
                                BinaryUtil.Write(w, counts[x, y]);
                            }
                        }
                    }
                }

                // Three int32 fields (sizeX, sizeY, byte length) plus the values plus the 8-byte
                // ticks: a 384 × 288 count frame gives 12 + 221184 + 8 = 221204.
                ToSize = 12 + byteLength + 8; // +8 : DateTime field

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, sizeX);
                    BinaryUtil.Write(w, sizeY);
                    BinaryUtil.Write(w, valueData.Length);
                    BinaryUtil.Write(w, valueData);
                    BinaryUtil.Write(w, DateTime.Ticks);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// List section holding the frame entries in file order. Its own chunk is only a list
        /// header; the frame bodies are written separately by AddFrame.
        /// </summary>
        internal class FramesLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private IRFileSDK _Owner;
            private List<FrameLogicChunk> _FrameChunks;

            #endregion

            #region Ctor

            public FramesLogicChunk(IRFileSDK owner)
            {
                Owner = owner;
                FrameChunks = new List<FrameLogicChunk>();
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            private List<FrameLogicChunk> FrameChunks
            {
                get { return _FrameChunks; }
                set
                {
                    _FrameChunks = value;
                }
            }

            public int Count
            {
                get { return FrameChunks.Count; }
            }

            public FrameLogicChunk this[int index]
            {
                get
                {
                    return FrameChunks[index];
                }
            }

            #endregion

            #region Public

            /// <summary>
            /// Empties the list and marks it dirty; AddRotateFrame clears the index at the same
            /// time, so the two counts stay equal.
            /// </summary>
            public void Clear()
            {
                FrameChunks.Clear();
                IsSynchronized = false;
            }

            public void Add(FrameLogicChunk ck)
            {
                FrameChunks.Add(ck);
                IsSynchronized = false;
            }

            #endregion

            #region Private

            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck is OWBLISTBinaryChunk)
                {
                    if ((ck as OWBLISTBinaryChunk).TypeID != DW_DATL)
                    {
                        throw new Exception("Inconsistent ID");
                    }
                }
                else
                {
                    throw new Exception("Invalid Chunk Type");
                }
            }

            /// <summary>
            /// In Create or upgrade mode the size is 4 for the count field plus each frame's header
            /// size and ToSize. Otherwise the version and size read from the file are kept.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_DATL;
                if (Owner.FileMode == FileMode.Create || Owner.UpgradeFileVersion == true)
                {
                    ToVersion = VERSION;

                    long size = 4;
                    for (int i = 0; i < FrameChunks.Count; i++)
                    {
                        size += BinaryChunk.GetHeaderSize(FrameChunks[i].ToVersion) + FrameChunks[i].ToSize;
                    }
                    ToSize = size; // subChunkNum(4) + subChunkByteSize
                }
                else
                {
                    ToVersion = FromVersion;
                    ToSize = FromSize;
                }

                return new OWBLISTBinaryChunk(ToVersion, ToSize, ToID);
            }

            #endregion
        }

        /// <summary>
        /// One index entry: a frame's offset and size in the file.
        /// </summary>
        private struct ChunkIndex
        {
            /// <summary>
            /// Bytes per entry: two int32 fields in older index versions, two int64 fields from
            /// version 10.
            /// </summary>
            public const int SIZE_INT32 = 8; // 4+4
            public const int SIZE_INT64 = 16; // 8+8

            #region Fields

            public long Offset;
            public long Size;

            #endregion

            #region Ctor

            public ChunkIndex(long offset, long size)
            {
                Offset = offset;
                Size = size;
            }

            #endregion

            #region Static

            /// <summary>
            /// VERSION here resolves to the enclosing class's constant, because the struct declares
            /// none of its own, so versions of 10 and above use 16-byte entries.
            /// </summary>
            public static int GetChunkIndexSize(int version)
            {
                if (version >= VERSION)
                {
                    return SIZE_INT64;
                }
                else
                {
                    return SIZE_INT32;
                }
            }

            #endregion

            /// <summary>
            /// Marker value with offset and size both -1.
            /// </summary>
            public static ChunkIndex Empty = new ChunkIndex(-1, -1);
        }

        /// <summary>
        /// Frame index section: one offset and size entry per frame, in the same order as the
        /// frames list.
        /// </summary>
        private class ChunkIndexLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private IRFileSDK _Owner;
            private List<ChunkIndex> _ChunkIndexList;

            #endregion

            #region Ctor

            public ChunkIndexLogicChunk(IRFileSDK owner)
            {
                Owner = owner;
                ChunkIndexList = new List<ChunkIndex>();
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            private List<ChunkIndex> ChunkIndexList
            {
                get { return _ChunkIndexList; }
                set
                {
                    _ChunkIndexList = value;
                }
            }

            public int Count
            {
                get { return ChunkIndexList.Count; }
            }

            public ChunkIndex this[int index]
            {
                get
                {
                    return ChunkIndexList[index];
                }
            }

            #endregion

            #region Public

            public void Clear()
            {
                ChunkIndexList.Clear();
                IsSynchronized = false;
            }

            public void Add(ChunkIndex chunkIndex)
            {
                ChunkIndexList.Add(chunkIndex);
                IsSynchronized = false;
            }

            #endregion

            #region Private

            /// <summary>
            /// The entry count is the data length divided by the entry size, and any remainder
            /// throws: 160 bytes at version 10 gives 10 entries, while 162 bytes is rejected.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_IDXC)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                int count = ck.Data.Length / ChunkIndex.GetChunkIndexSize(ck.Version);
                if ((ck.Data.Length % ChunkIndex.GetChunkIndexSize(ck.Version)) != (0))
                {
                    throw new Exception("Corrupt Chunk Index");
                }

                // Replaces any existing entries rather than appending to them.
                ChunkIndexList.Clear();
                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    ChunkIndex chunkIndex = ChunkIndex.Empty;
                    while (count-- > 0)
                    {
                        long indexOffset = 0;
                        long indexSize = 0;
                        if (ck.Version >= 10)
                        {
                            indexOffset = r.ReadInt64();
                            indexSize = r.ReadInt64();
                        }
                        else
                        {
                            indexOffset = r.ReadInt32();
                            indexSize = r.ReadInt32();
                        }
                        chunkIndex = new ChunkIndex(indexOffset, indexSize);
                        ChunkIndexList.Add(chunkIndex);
                    }
                }
            }

            /// <summary>
            /// In Create or upgrade mode it writes every entry as two int64 values, so 3 frames
            /// take 48 bytes. Otherwise it keeps the read version and size and produces a size-only
            /// chunk.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_IDXC;

                if (Owner.FileMode == FileMode.Create || Owner.UpgradeFileVersion == true)
                {
                    ToVersion = VERSION;

                    ToSize = ChunkIndex.GetChunkIndexSize(ToVersion) * Count;
                    byte[] buffer = new byte[ToSize];

                    using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                    {
                        foreach (var entry in ChunkIndexList)
                        {
                            BinaryUtil.Write(w, entry.Offset);
                            BinaryUtil.Write(w, entry.Size);
                        }
                    }

                    return new BinaryChunk(ToID, ToVersion, buffer);
                }
                else
                {
                    ToVersion = FromVersion;
                    ToSize = FromSize;
                    return new BinaryChunk(ToID, ToVersion, ToSize);
                }
            }

            #endregion
        }

        /// <summary>
        /// Display settings for the frames plus an optional embedded image held as a stream. The
        /// image bytes are copied into the chunk buffer at serialization time.
        /// </summary>
        internal class DCLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private IRFileSDK _Owner;

            private int _ImageMode;
            private RectangleF _PInPRectangleF;
            private byte _Transparency;
            private IsothermItem _Threshold;

            private bool _EmbededDCImage;
            private Stream _Stream;

            #endregion

            #region Ctor

            public DCLogicChunk(IRFileSDK owner)
            {
                Owner = owner;

                ImageMode = MivatiaCommons.IR_IMAGE;
                PInPRectangleF = new RectangleF(0, 0, 1, 1);
                Transparency = 255;
                Threshold = IsothermItem.Empty;

                EmbededDCImage = false;
                Stream = null;
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            /// <summary>
            /// Any mode outside IR_IMAGE..PICTURE_IN_PICTURE is replaced with IR_IMAGE before the
            /// change test.
            /// </summary>
            public int ImageMode
            {
                get
                {
                    return _ImageMode;
                }
                set
                {
                    if (value < MivatiaCommons.IR_IMAGE
                        || value > MivatiaCommons.PICTURE_IN_PICTURE)
                    {
                        value = MivatiaCommons.IR_IMAGE;
                    }

                    if (_ImageMode != value)
                    {
                        _ImageMode = value;
                        IsSynchronized = false;
                    }
                }
            }


            /// <summary>
            /// Clamps X and Y to at least 0 and Width and Height to at most 1: (-0.2, 0.1, 1.5,
            /// 0.5) becomes (0, 0.1, 1, 0.5). The sum of X and Width is not limited.
            /// </summary>
            public RectangleF PInPRectangleF
            {
                get
                {
                    return _PInPRectangleF;
                }
                set
                {
                    bool needFix = false;
                    float x = value.X;
                    float y = value.Y;
                    float w = value.Width;
                    float h = value.Height;

                    if (value.X < 0)
                    {
                        x = 0;
                        needFix = true;
                    }
                    if (value.Y < 0)
                    {
                        y = 0;
                        needFix = true;
                    }
                    if (value.Width > 1)
                    {
                        w = 1;
                        needFix = true;
                    }
                    if (value.Height > 1)
                    {
                        h = 1;
                        needFix = true;
                    }

                    if (needFix)
                    {
                        value = new RectangleF(x, y, w, h);
                    }

                    if (_PInPRectangleF != value)
                    {
                        _PInPRectangleF = value;
                        IsSynchronized = false;
                    }
                }
            }

            public byte Transparency
            {
                get
                {
                    return _Transparency;
                }
                set
                {
                    if (_Transparency != value)
                    {
                        _Transparency = value;
                        IsSynchronized = false;
                    }
                }
            }

            public IsothermItem Threshold
            {
                get
                {
                    return _Threshold;
                }
                set
                {
                    if (!_Threshold.Equals(value))
                    {
                        _Threshold = value;
                        IsSynchronized = false;
                    }
                }
            }

            public bool EmbededDCImage
            {
                get { return _EmbededDCImage; }
                set
                {
                    if (_EmbededDCImage != value)
                    {
                        _EmbededDCImage = value;
                        IsSynchronized = false;
                    }
                }
            }

            /// <summary>
            /// The change test compares stream references, so new bytes written into the same
            /// stream do not mark the section dirty.
            /// </summary>
            public Stream Stream
            {
                get { return _Stream; }
                set
                {
                    if (_Stream != value)
                    {
                        _Stream = value;
                        IsSynchronized = false;
                    }
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Reads the mode, the rectangle as four floats, transparency, the threshold (flag,
            /// max, min), the embed flag and a length-prefixed image. The image bytes are copied
            /// into a new MemoryStream, and a length of 0 leaves Stream unchanged.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_DCDT)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        ImageMode = BinaryUtil.ReadInt32(r);
                        float x = BinaryUtil.ReadSingle(r);
                        float y = BinaryUtil.ReadSingle(r);
                        float width = BinaryUtil.ReadSingle(r);
                        float height = BinaryUtil.ReadSingle(r);
                        PInPRectangleF = new RectangleF(x, y, width, height);
                        Transparency = BinaryUtil.ReadByte(r);

                        bool enabled = BinaryUtil.ReadBoolean(r);
                        float max = BinaryUtil.ReadSingle(r);
                        float min = BinaryUtil.ReadSingle(r);
                        Threshold = new IsothermItem(enabled, max, min);

                        EmbededDCImage = BinaryUtil.ReadBoolean(r);

                        int dataSize = BinaryUtil.ReadInt32(r);
                        if (dataSize != 0)
                        {
                            byte[] bytes = BinaryUtil.ReadBytes(r, dataSize);
                            MemoryStream stream = new MemoryStream();
                            stream.Write(bytes, 0, dataSize);
                            this.Stream = stream;
                        }
                    }
                }
            }

            /// <summary>
            /// The buffer is a fixed 35-byte prefix (4+4+4+4+4+1+9+1+4, with the threshold taking 1
            /// + 4 + 4) followed by the image bytes. The stream length is cast to int.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_DCDT;
                ToVersion = VERSION;

                int imageSize = 0;
                if (Stream != null)
                {
                    imageSize = (int)Stream.Length;
                }
                int buffSize = 4 + 4 + 4 + 4 + 4 + 1 + 9 + 1 + 4; // imageMode(4), left(4), top(4), width(4), height(4), transparency(1), threshold(9), embeded(1), imageSize(4)
                ToSize = buffSize + imageSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, ImageMode);
                    BinaryUtil.Write(w, PInPRectangleF.X);
                    BinaryUtil.Write(w, PInPRectangleF.Y);
                    BinaryUtil.Write(w, PInPRectangleF.Width);
                    BinaryUtil.Write(w, PInPRectangleF.Height);
                    BinaryUtil.Write(w, Transparency);
                    BinaryUtil.Write(w, Threshold.Enabled);
                    BinaryUtil.Write(w, Threshold.Max);
                    BinaryUtil.Write(w, Threshold.Min);
                    BinaryUtil.Write(w, EmbededDCImage);
                    BinaryUtil.Write(w, imageSize);
                }
                if (Stream != null)
                {
                    Stream.Position = 0;
                    // Copies the image with a single Read into the buffer right after the prefix.
                    Stream.Read(buffer, buffSize, imageSize);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// Optional audio held as a stream and stored as a length-prefixed byte block; it starts as
        /// an empty MemoryStream, so GetAudio has something to rewind.
        /// </summary>
        internal class AudioLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private IRFileSDK _Owner;
            private Stream _Stream;

            #endregion

            #region Ctor

            public AudioLogicChunk(IRFileSDK owner)
            {
                Owner = owner;
                Stream = new MemoryStream();
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            public Stream Stream
            {
                get { return _Stream; }
                set
                {
                    if (_Stream != value)
                    {
                        _Stream = value;
                        IsSynchronized = false;
                    }
                }
            }
            #endregion

            #region Private

            /// <summary>
            /// An int32 length followed by that many bytes; a length of 0 keeps the current stream.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_AUDI)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        int size = BinaryUtil.ReadInt32(r);
                        if (size != 0)
                        {
                            byte[] bytes = BinaryUtil.ReadBytes(r, size);
                            MemoryStream stream = new MemoryStream();
                            stream.Write(bytes, 0, size);
                            this.Stream = stream;
                        }
                    }
                }
            }

            /// <summary>
            /// 4 bytes of length plus the audio bytes; a null stream is written as length 0.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_AUDI;
                ToVersion = VERSION;

                int audioSize = 0;
                if (Stream != null)
                {
                    audioSize = (int)Stream.Length;
                }
                int buffSize = 4; // audioSize(4)
                ToSize = buffSize + audioSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, audioSize);
                }
                if (Stream != null)
                {
                    Stream.Position = 0;
                    Stream.Read(buffer, buffSize, audioSize);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// List section holding the marker chunks in file order; OnToChunk assigns their offsets.
        /// </summary>
        public class InfoLogicChunk : LogicChunk
        {
            public const int VERSION = 10;

            #region Fields

            private IRFileSDK _Owner;
            private List<MarkerChunk> _MarkerChunks;

            #endregion

            #region Ctor

            public InfoLogicChunk(IRFileSDK owner)
            {
                Owner = owner;
                MarkerChunks = new List<MarkerChunk>();
            }

            #endregion

            #region Properties

            private IRFileSDK Owner
            {
                get { return _Owner; }
                set
                {
                    _Owner = value;
                }
            }

            private List<MarkerChunk> MarkerChunks
            {
                get { return _MarkerChunks; }
                set
                {
                    _MarkerChunks = value;
                }
            }

            public int Count
            {
                get { return MarkerChunks.Count; }
            }

            public MarkerChunk this[int index]
            {
                get
                {
                    return MarkerChunks[index];
                }
            }
            #endregion

            #region Private

            /// <summary>
            /// Appends and marks the list dirty; there is no check for duplicate names, and Remove
            /// and RenameMarker act on the first match.
            /// </summary>
            public void Add(MarkerChunk ck)
            {
                MarkerChunks.Add(ck);
                IsSynchronized = false;

            }

            /// <summary>
            /// Finds the first marker with that exact name before removing it, so the list is never
            /// changed while being enumerated.
            /// </summary>
            public void Remove(string markerName)
            {
                MarkerChunk removedMarker = null;
                foreach (var markerChunk in MarkerChunks)
                {
                    if (markerChunk.Name == markerName)
                    {
                        removedMarker = markerChunk;
                        break;
                    }
                }

                if (removedMarker != null)
                {
                    MarkerChunks.Remove(removedMarker);
                    IsSynchronized = false;
                }
            }

            public void RenameMarker(string oldName, string newName)
            {
                MarkerChunk markerChunk = null;
                foreach (var markerChunkTemp in MarkerChunks)
                {
                    if (markerChunkTemp.Name == oldName)
                    {
                        markerChunk = markerChunkTemp;
                        break;
                    }
                }

                if (markerChunk != null)
                {
                    markerChunk.Name = newName;
                    IsSynchronized = false;
                }
            }

            /// <summary>
            /// Marks the list dirty only when it actually held markers.
            /// </summary>
            public void Clear()
            {
                if (MarkerChunks.Count != 0)
                {
                    MarkerChunks.Clear();
                    IsSynchronized = false;
                }
            }

            /// <summary>
            /// Dispatches each sub-chunk by ID to the matching marker class; IDs matching none of
            /// the six are skipped. Markers are appended to the existing list, which is empty on a
            /// fresh section.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck is OWBLISTBinaryChunk)
                {
                    OWBLISTBinaryChunk listChunk = ck as OWBLISTBinaryChunk;

                    if (listChunk.TypeID != DW_INFL)
                    {
                        throw new Exception("Inconsistent ID");
                    }

                    if (listChunk.Data != null)
                    {
                        for (int i = 0; i < listChunk.Data.Length; i++)
                        {
                            if (listChunk.Data[i].ID == DW_SPOT)
                            {
                                SpotMarkerChunk subChunk = new SpotMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                            else if (listChunk.Data[i].ID == DW_RECT)
                            {
                                RectangleMarkerChunk subChunk = new RectangleMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                            else if (listChunk.Data[i].ID == DW_ELLI)
                            {
                                EllipseMarkerChunk subChunk = new EllipseMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                            else if (listChunk.Data[i].ID == DW_POLY)
                            {
                                PolylineMarkerChunk subChunk = new PolylineMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                            else if (listChunk.Data[i].ID == DW_PYGN)
                            {
                                PolygonMarkerChunk subChunk = new PolygonMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                            else if (listChunk.Data[i].ID == DW_DLTA)
                            {
                                DeltaMarkerChunk subChunk = new DeltaMarkerChunk();
                                subChunk.FromChunk(listChunk.Data[i]);
                                this.MarkerChunks.Add(subChunk);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Chunk Type");
                }
            }

            /// <summary>
            /// Serializes each marker, then gives it the next ToOffset: first the list start plus 4
            /// plus the list header size, then each following offset advanced by the previous
            /// marker's header size and ToSize. ToChunk must run first because it sets the ToSize
            /// used.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_INFL;
                ToVersion = VERSION;

                long listSize = sizeof(int);
                long nextOffset = ToOffset + sizeof(int) + BinaryChunk.GetHeaderSize(ToVersion);

                BinaryChunk[] subChunkArray = new BinaryChunk[this.MarkerChunks.Count];
                for (int i = 0; i < MarkerChunks.Count; i++)
                {
                    subChunkArray[i] = this.MarkerChunks[i].ToChunk();
                    this.MarkerChunks[i].ToOffset = nextOffset;
                    nextOffset += BinaryChunk.GetHeaderSize(MarkerChunks[i].ToVersion) + MarkerChunks[i].ToSize;
                    listSize += BinaryChunk.GetHeaderSize(MarkerChunks[i].ToVersion) + MarkerChunks[i].ToSize;
                }
                ToSize = listSize;
                return new OWBLISTBinaryChunk(ToVersion, subChunkArray, ToID);
            }
            #endregion
        }

        /// <summary>
        /// Base for marker sub-chunks: name and emissivity settings shared by all shapes; each
        /// subclass supplies MarkerType and its own layout.
        /// </summary>
        public abstract class MarkerChunk : LogicChunk
        {
            #region Fields

            private string _Name;
            private bool _IndependentEmissivity;
            private float _Emissivity;

            #endregion

            #region Ctor

            public MarkerChunk()
            {
                Name = string.Empty;
                IndependentEmissivity = false;
                Emissivity = 1;
            }

            public MarkerChunk(string name, bool independentEmissivity, float emissivity)
            {
                Name = name;
                IndependentEmissivity = independentEmissivity;
                Emissivity = emissivity;
            }

            /// <summary>
            /// Length of a leading block present in marker versions below 6; readers skip it.
            /// </summary>
            public const int GUID_SIZE = 16;
            #endregion

            #region Properties

            public abstract MivatiaMarkerType MarkerType { get; }

            public string Name
            {
                get { return _Name; }
                set
                {
                    _Name = value;
                }
            }

            public bool IndependentEmissivity
            {
                get { return _IndependentEmissivity; }
                set
                {
                    _IndependentEmissivity = value;
                }
            }

            public float Emissivity
            {
                get { return _Emissivity; }
                set
                {
                    _Emissivity = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Single-point marker stored under DW_SPOT.
        /// </summary>
        internal class SpotMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private Point _Point;

            #endregion

            #region Ctor

            public SpotMarkerChunk()
            {
                Point = Point.Empty;
            }

            public SpotMarkerChunk(string name, bool independentEmissivity, float emissivity, Point point)
                : base(name, independentEmissivity, emissivity)
            {
                Point = point;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Spot; }
            }

            public Point Point
            {
                get { return _Point; }
                set
                {
                    _Point = value;
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Marker versions below 6 start with a GUID_SIZE block to skip. Versions 7 and above
            /// store a name string plus the emissivity flag and value, and earlier versions a char
            /// count and chars. Versions below 7 end with fields that are read and discarded
            /// depending on version.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_SPOT)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        if (ck.Version < 6)
                        {
                            BinaryUtil.ReadBytes(r, GUID_SIZE);
                        }

                        if (ck.Version >= 7)
                        {
                            Name = BinaryUtil.ReadString(r);
                            IndependentEmissivity = BinaryUtil.ReadBoolean(r);
                            Emissivity = BinaryUtil.ReadSingle(r);
                        }
                        else
                        {
                            int charCount = BinaryUtil.ReadInt32(r);
                            Name = new string(BinaryUtil.ReadChars(r, charCount));
                        }

                        int x = BinaryUtil.ReadInt32(r);
                        int y = BinaryUtil.ReadInt32(r);
                        Point = new Point(x, y);
                    }

                    if (ck.Version < 7)
                    {
                        if (ck.Version >= 2)
                        {
                            BinaryUtil.ReadBoolean(r); // b_ind
                            BinaryUtil.ReadSingle(r); // emissivity
                            BinaryUtil.ReadSingle(r); // temperature
                        }
                        if (ck.Version >= 3)
                        {
                            BinaryUtil.ReadSingle(r); // spotMax
                            BinaryUtil.ReadSingle(r); // spotAvg
                            BinaryUtil.ReadSingle(r); // spotMin

                            BinaryUtil.ReadSingle(r); // diffAbs		
                            BinaryUtil.ReadSingle(r); // diffMax		
                            BinaryUtil.ReadSingle(r); // diffMin		
                        }
                        if (ck.Version >= 4)
                        {
                            BinaryUtil.ReadInt32(r); // averageSize								
                        }
                        if (ck.Version >= 5)
                        {
                            BinaryUtil.ReadInt32(r); // x;							
                            BinaryUtil.ReadInt32(r); // y;		
                        }
                    }
                }
            }

            /// <summary>
            /// Size is the name's encoded length plus 13 bytes: flag (1), emissivity (4) and x and
            /// y (4 each).
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_SPOT;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += 1 + 4 + 4 + 4; // independentEmissivity(1), emissivity(4), x(4), y(4)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, IndependentEmissivity);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, Point.X);
                    BinaryUtil.Write(w, Point.Y);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// Rectangle marker stored under DW_RECT, with the same name and emissivity header as the
        /// other shapes.
        /// </summary>
        internal class RectangleMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private Rectangle _Rectangle;

            #endregion

            #region Ctor

            public RectangleMarkerChunk()
            {
                Rectangle = Rectangle.Empty;
            }

            public RectangleMarkerChunk(string name, bool independentEmissivity, float emissivity, Rectangle rectangle)
                : base(name, independentEmissivity, emissivity)
            {
                Rectangle = rectangle;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Rectangle; }
            }

            public Rectangle Rectangle
            {
                get { return _Rectangle; }
                set
                {
                    _Rectangle = value;
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Same version handling as the spot marker, with four int32 rectangle fields in place
            /// of the point.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_RECT)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        if (ck.Version < 6)
                        {
                            BinaryUtil.ReadBytes(r, GUID_SIZE);
                        }

                        if (ck.Version >= 7)
                        {
                            Name = BinaryUtil.ReadString(r);
                            IndependentEmissivity = BinaryUtil.ReadBoolean(r);
                            Emissivity = BinaryUtil.ReadSingle(r);
                        }
                        else
                        {
                            int charCount = BinaryUtil.ReadInt32(r);
                            Name = new string(BinaryUtil.ReadChars(r, charCount));
                        }

                        int x = BinaryUtil.ReadInt32(r);
                        int y = BinaryUtil.ReadInt32(r);
                        int width = BinaryUtil.ReadInt32(r);
                        int height = BinaryUtil.ReadInt32(r);
                        Rectangle = new Rectangle(x, y, width, height);

                    }

                    if (ck.Version < 7)
                    {
                        if (ck.Version >= 2)
                        {
                            BinaryUtil.ReadBoolean(r); // b_ind
                            BinaryUtil.ReadSingle(r); // emissivity
                            BinaryUtil.ReadSingle(r); // temperature
                        }
                        if (ck.Version >= 3)
                        {
                            BinaryUtil.ReadSingle(r); // spotMax
                            BinaryUtil.ReadSingle(r); // spotAvg
                            BinaryUtil.ReadSingle(r); // spotMin

                            BinaryUtil.ReadSingle(r); // diffAbs		
                            BinaryUtil.ReadSingle(r); // diffMax		
                            BinaryUtil.ReadSingle(r); // diffMin		
                        }
                        if (ck.Version >= 4)
                        {
                            BinaryUtil.ReadInt32(r); // averageSize							
                        }
                        if (ck.Version >= 5)
                        {
                            BinaryUtil.ReadInt32(r); // x;								
                            BinaryUtil.ReadInt32(r); // y;
                        }
                    }
                }
            }

            /// <summary>
            /// Size is the name's encoded length plus 21 bytes: flag (1), emissivity (4) and x, y,
            /// width and height (4 each).
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_RECT;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += 1 + 4 + 4 + 4 + 4 + 4; // independentEmissivity(1), emissivity(4), x(4), y(4), width(4), height(4)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, IndependentEmissivity);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, Rectangle.X);
                    BinaryUtil.Write(w, Rectangle.Y);
                    BinaryUtil.Write(w, Rectangle.Width);
                    BinaryUtil.Write(w, Rectangle.Height);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            #endregion
        }

        /// <summary>
        /// Ellipse marker stored under DW_ELLI; its layout matches the rectangle marker, with the
        /// bounding rectangle as the geometry.
        /// </summary>
        internal class EllipseMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private Rectangle _Rectangle;

            #endregion

            #region Ctor

            public EllipseMarkerChunk()
            {
                Rectangle = Rectangle.Empty;
            }

            public EllipseMarkerChunk(string name, bool independentEmissivity, float emissivity, Rectangle rectangle)
                : base(name, independentEmissivity, emissivity)
            {
                Rectangle = rectangle;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Ellipse; }
            }

            public Rectangle Rectangle
            {
                get { return _Rectangle; }
                set
                {
                    _Rectangle = value;
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Same 21-byte tail after the name as the rectangle marker, under a different ID.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_ELLI;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += 1 + 4 + 4 + 4 + 4 + 4; // independentEmissivity(1), emissivity(4), x(4), y(4), width(4), height(4)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, IndependentEmissivity);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, Rectangle.X);
                    BinaryUtil.Write(w, Rectangle.Y);
                    BinaryUtil.Write(w, Rectangle.Width);
                    BinaryUtil.Write(w, Rectangle.Height);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            /// <summary>
            /// Same version handling as the rectangle marker.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_ELLI)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        if (ck.Version < 6)
                        {
                            BinaryUtil.ReadBytes(r, GUID_SIZE);
                        }

                        if (ck.Version >= 7)
                        {
                            Name = BinaryUtil.ReadString(r);
                            IndependentEmissivity = BinaryUtil.ReadBoolean(r);
                            Emissivity = BinaryUtil.ReadSingle(r);
                        }
                        else
                        {
                            int charCount = BinaryUtil.ReadInt32(r);
                            Name = new string(BinaryUtil.ReadChars(r, charCount));
                        }

                        int x = BinaryUtil.ReadInt32(r);
                        int y = BinaryUtil.ReadInt32(r);
                        int width = BinaryUtil.ReadInt32(r);
                        int height = BinaryUtil.ReadInt32(r);
                        Rectangle = new Rectangle(x, y, width, height);
                    }
                    if (ck.Version < 7)
                    {
                        if (ck.Version >= 2)
                        {
                            BinaryUtil.ReadBoolean(r); // b_ind
                            BinaryUtil.ReadSingle(r); // emissivity
                            BinaryUtil.ReadSingle(r); // temperature
                        }
                        if (ck.Version >= 3)
                        {
                            BinaryUtil.ReadSingle(r); // spotMax
                            BinaryUtil.ReadSingle(r); // spotAvg
                            BinaryUtil.ReadSingle(r); // spotMin

                            BinaryUtil.ReadSingle(r); // diffAbs		
                            BinaryUtil.ReadSingle(r); // diffMax		
                            BinaryUtil.ReadSingle(r); // diffMin		
                        }
                        if (ck.Version >= 4)
                        {
                            BinaryUtil.ReadInt32(r); // averageSize						
                        }
                        if (ck.Version >= 5)
                        {
                            BinaryUtil.ReadInt32(r); // x;									
                            BinaryUtil.ReadInt32(r); // y;
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Open-path marker stored under DW_POLY; Points is copied on both get and set, so callers
        /// never share the stored array.
        /// </summary>
        internal class PolylineMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private Point[] _Points;

            #endregion

            #region Ctor

            public PolylineMarkerChunk()
            {
                Points = new Point[0];
            }

            public PolylineMarkerChunk(string name, bool independentEmissivity, float emissivity, Point[] points)
                : base(name, independentEmissivity, emissivity)
            {
                Points = points;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Polyline; }
            }

            public Point[] Points
            {
                get { return _Points.Clone() as Point[]; }
                set
                {
                    _Points = value.Clone() as Point[];
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Size is the name's length plus 9 bytes (flag 1, emissivity 4, count 4) plus 8 per
            /// point: 3 points add 33 bytes after the name.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_POLY;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += 1 + 4 + 4 + 8 * Points.Length; // independentEmissivity(1), emissivity(4), pointCount(4), point(8)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, IndependentEmissivity);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, Points.Length);
                    for (int i = 0; i < Points.Length; i++)
                    {
                        BinaryUtil.Write(w, Points[i].X);
                        BinaryUtil.Write(w, Points[i].Y);
                    }
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            /// <summary>
            /// The point count comes from the data, followed by that many x, y int32 pairs; the
            /// older-version handling matches the other markers.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_POLY)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        if (ck.Version < 6)
                        {
                            BinaryUtil.ReadBytes(r, GUID_SIZE);
                        }

                        if (ck.Version >= 7)
                        {
                            Name = BinaryUtil.ReadString(r);
                            IndependentEmissivity = BinaryUtil.ReadBoolean(r);
                            Emissivity = BinaryUtil.ReadSingle(r);
                        }
                        else
                        {
                            int charCount = BinaryUtil.ReadInt32(r);
                            Name = new string(BinaryUtil.ReadChars(r, charCount));
                        }

                        int pointsCount = BinaryUtil.ReadInt32(r);
                        Point[] points = new Point[pointsCount];
                        for (int i = 0; i < pointsCount; i++)
                        {
                            points[i].X = BinaryUtil.ReadInt32(r);
                            points[i].Y = BinaryUtil.ReadInt32(r);
                        }
                        Points = points;
                    }
                    if (ck.Version < 7)
                    {
                        if (ck.Version >= 2)
                        {
                            BinaryUtil.ReadBoolean(r); // b_ind
                            BinaryUtil.ReadSingle(r); // emissivity
                            BinaryUtil.ReadSingle(r); // temperature
                        }
                        if (ck.Version >= 3)
                        {
                            BinaryUtil.ReadSingle(r); // spotMax
                            BinaryUtil.ReadSingle(r); // spotAvg
                            BinaryUtil.ReadSingle(r); // spotMin

                            BinaryUtil.ReadSingle(r); // diffAbs		
                            BinaryUtil.ReadSingle(r); // diffMax		
                            BinaryUtil.ReadSingle(r); // diffMin
                        }
                        if (ck.Version >= 4)
                        {
                            BinaryUtil.ReadInt32(r); // averageSize						
                        }
                        if (ck.Version >= 5)
                        {
                            BinaryUtil.ReadInt32(r); // x;								
                            BinaryUtil.ReadInt32(r); // y;								
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Closed-shape marker stored under DW_PYGN; its layout and copy rules match the polyline
        /// marker.
        /// </summary>
        internal class PolygonMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private Point[] _Points;

            #endregion

            #region Ctor

            public PolygonMarkerChunk()
            {
                Points = new Point[0];
            }

            public PolygonMarkerChunk(string name, bool independentEmissivity, float emissivity, Point[] points)
                : base(name, independentEmissivity, emissivity)
            {
                Points = points;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Polygon; }
            }

            public Point[] Points
            {
                get { return _Points.Clone() as Point[]; }
                set
                {
                    _Points = value.Clone() as Point[];
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Same size rule as the polyline: name plus 9 bytes plus 8 per point.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_PYGN;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += 1 + 4 + 4 + 8 * Points.Length; // independentEmissivity(1), emissivity(4), pointCount(4), point(8)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, IndependentEmissivity);
                    BinaryUtil.Write(w, Emissivity);
                    BinaryUtil.Write(w, Points.Length);
                    for (int i = 0; i < Points.Length; i++)
                    {
                        BinaryUtil.Write(w, Points[i].X);
                        BinaryUtil.Write(w, Points[i].Y);
                    }
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }

            /// <summary>
            /// Same reading rules as the polyline marker, under a different ID.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_PYGN)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        if (ck.Version < 6)
                        {
                            BinaryUtil.ReadBytes(r, GUID_SIZE);
                        }

                        if (ck.Version >= 7)
                        {
                            Name = BinaryUtil.ReadString(r);
                            IndependentEmissivity = BinaryUtil.ReadBoolean(r);
                            Emissivity = BinaryUtil.ReadSingle(r);
                        }
                        else
                        {
                            int charCount = BinaryUtil.ReadInt32(r);
                            Name = new string(BinaryUtil.ReadChars(r, charCount));
                        }

                        int pointsCount = BinaryUtil.ReadInt32(r);
                        Point[] points = new Point[pointsCount];
                        for (int i = 0; i < pointsCount; i++)
                        {
                            points[i].X = BinaryUtil.ReadInt32(r);
                            points[i].Y = BinaryUtil.ReadInt32(r);
                        }
                        Points = points;
                    }
                    if (ck.Version < 7)
                    {
                        if (ck.Version >= 2)
                        {
                            BinaryUtil.ReadBoolean(r); // b_ind
                            BinaryUtil.ReadSingle(r); // emissivity
                            BinaryUtil.ReadSingle(r); // temperature
                        }
                        if (ck.Version >= 3)
                        {
                            BinaryUtil.ReadSingle(r); // spotMax
                            BinaryUtil.ReadSingle(r); // spotAvg
                            BinaryUtil.ReadSingle(r); // spotMin

                            BinaryUtil.ReadSingle(r); // diffAbs		
                            BinaryUtil.ReadSingle(r); // diffMax		
                            BinaryUtil.ReadSingle(r); // diffMin		
                        }
                        if (ck.Version >= 4)
                        {
                            BinaryUtil.ReadInt32(r); // averageSize						
                        }
                        if (ck.Version >= 5)
                        {
                            BinaryUtil.ReadInt32(r); // x;							
                            BinaryUtil.ReadInt32(r); // y;							
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Marker comparing two other markers by name; its emissivity fields are fixed at false and
        /// 1 by its constructor.
        /// </summary>
        internal class DeltaMarkerChunk : MarkerChunk
        {
            public const int VERSION = 10;

            #region Fields

            private MivatiaDeltaMarkerType _DeltaMarkerType;

            private string _Marker1Name;
            private MivatiaTemperatureType _Marker1TemperatureType;

            private string _Marker2Name;
            private MivatiaTemperatureType _Marker2TemperatureType;

            private float _Temperature;

            private Point _Point;

            #endregion

            #region Ctor

            public DeltaMarkerChunk()
            {
                DeltaMarkerType = MivatiaDeltaMarkerType.Marker;

                Marker1Name = string.Empty;
                Marker1TemperatureType = MivatiaTemperatureType.Avg;

                Marker2Name = string.Empty;
                Marker2TemperatureType = MivatiaTemperatureType.Avg;

                Temperature = 293.15f;

                Point = Point.Empty;
            }

            public DeltaMarkerChunk(string name, MivatiaDeltaMarkerType deltaType,
                string marker1Name, MivatiaTemperatureType marker1TemperatureType,
                string marker2Name, MivatiaTemperatureType marker2TemperatureType,
                float temperature, Point point)
                : base(name, false, 1)
            {
                DeltaMarkerType = deltaType;

                Marker1Name = marker1Name;
                Marker1TemperatureType = marker1TemperatureType;

                Marker2Name = marker2Name;
                Marker2TemperatureType = marker2TemperatureType;

                Temperature = temperature;

                Point = point;
            }

            #endregion

            #region Properties

            public override MivatiaMarkerType MarkerType
            {
                get { return MivatiaMarkerType.Delta; }
            }

            public MivatiaDeltaMarkerType DeltaMarkerType
            {
                get { return _DeltaMarkerType; }
                set
                {
                    _DeltaMarkerType = value;
                }
            }

            public string Marker1Name
            {
                get { return _Marker1Name; }
                set
                {
                    _Marker1Name = value;
                }
            }

            public MivatiaTemperatureType Marker1TemperatureType
            {
                get { return _Marker1TemperatureType; }
                set
                {
                    _Marker1TemperatureType = value;
                }
            }

            public string Marker2Name
            {
                get { return _Marker2Name; }
                set
                {
                    _Marker2Name = value;
                }
            }

            public MivatiaTemperatureType Marker2TemperatureType
            {
                get { return _Marker2TemperatureType; }
                set
                {
                    _Marker2TemperatureType = value;
                }
            }

            public float Temperature
            {
                get { return _Temperature; }
                set
                {
                    _Temperature = value;
                }
            }

            public Point Point
            {
                get { return _Point; }
                private set
                {
                    _Point = value;
                }
            }
            #endregion

            #region Private


            /// <summary>
            /// A single layout: name, delta type byte, two name and temperature-type pairs, a float
            /// temperature and an int32 point.
            /// </summary>
            protected override void OnFromChunk(BinaryChunk ck)
            {
                if (ck.ID != DW_DLTA)
                {
                    throw new Exception("Inconsistent ID");
                }

                if (ck.Data == null)
                {
                    throw new Exception("null data");
                }

                using (BinaryReader r = new BinaryReader(new MemoryStream(ck.Data)))
                {
                    if (ck.Version >= 1)
                    {
                        Name = BinaryUtil.ReadString(r);

                        DeltaMarkerType = (MivatiaDeltaMarkerType)BinaryUtil.ReadByte(r);

                        Marker1Name = BinaryUtil.ReadString(r);
                        Marker1TemperatureType = (MivatiaTemperatureType)BinaryUtil.ReadByte(r);

                        Marker2Name = BinaryUtil.ReadString(r);
                        Marker2TemperatureType = (MivatiaTemperatureType)BinaryUtil.ReadByte(r);

                        Temperature = BinaryUtil.ReadSingle(r);

                        int x = BinaryUtil.ReadInt32(r);
                        int y = BinaryUtil.ReadInt32(r);
                        this.Point = new Point(x, y);
                    }
                }
            }

            /// <summary>
            /// Size is the three names' encoded lengths plus 15 bytes: three type bytes, the
            /// temperature and the two point coordinates.
            /// </summary>
            protected override BinaryChunk OnToChunk()
            {
                ToID = DW_DLTA;
                ToVersion = VERSION;

                int buffSize = 0;
                buffSize += BinaryUtil.GetByteCount(Name);
                buffSize += BinaryUtil.GetByteCount(Marker1Name);
                buffSize += BinaryUtil.GetByteCount(Marker2Name);
                buffSize += 1 + 1 + 1 + 4 + 4 + 4; // deltaType(1), type1(1), type2(1), temperature(4), x(4), y(4)
                ToSize = buffSize;

                byte[] buffer = new byte[ToSize];
                using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
                {
                    BinaryUtil.Write(w, Name);
                    BinaryUtil.Write(w, (byte)DeltaMarkerType);

                    BinaryUtil.Write(w, Marker1Name);
                    BinaryUtil.Write(w, (byte)Marker1TemperatureType);

                    BinaryUtil.Write(w, Marker2Name);
                    BinaryUtil.Write(w, (byte)Marker2TemperatureType);

                    BinaryUtil.Write(w, Temperature);

                    BinaryUtil.Write(w, Point.X);
                    BinaryUtil.Write(w, Point.Y);
                }

                return new BinaryChunk(ToID, ToVersion, buffer);
            }
            #endregion
        }

        /// <summary>
        /// BinaryReader over UTF-8 that also records which file object owns it; a null owner throws
        /// at construction.
        /// </summary>
        public class IRBinaryReader : BinaryReader
        {
            #region Fields

            private IRFileSDK _Owner;

            #endregion

            #region Ctor

            public IRBinaryReader(Stream input, IRFileSDK owner)
                : base(input, Encoding.UTF8)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("Null Argument");
                }
                else
                {
                    Owner = owner;
                }
            }
            #endregion

            #region Properties

            public IRFileSDK Owner
            {
                get { return _Owner; }
                private set
                {
                    _Owner = value;
                }
            }

            #endregion

            #region Public

            public override void Close()
            {
                base.Close();
            }

            #endregion
        }

        /// <summary>
        /// BinaryWriter over UTF-8 tied to its owning file object; closing it in Create mode
        /// flushes the owner's layout first.
        /// </summary>
        public class IRBinaryWriter : BinaryWriter
        {
            #region Fields

            private IRFileSDK _Owner;

            #endregion

            #region Ctor

            public IRBinaryWriter(Stream output, IRFileSDK owner)
                : base(output, Encoding.UTF8)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("Null Argument");
                }
                else
                {
                    Owner = owner;
                }
            }
            #endregion

            #region Properties

            public IRFileSDK Owner
            {
                get { return _Owner; }
                private set
                {
                    _Owner = value;
                }
            }

            #endregion

            #region Public

            /// <summary>
            /// Flushes the owner before the base close, so the sections are written while the
            /// stream is still open.
            /// </summary>
            public override void Close()
            {
                if (Owner.FileMode == FileMode.Create)
                {
                    Owner.Flush();
                }

                base.Close();
            }

            /// <summary>
            /// Counts UTF-8 bytes per char by code value: below 128 is 1 byte, below 2048 is 2
            /// bytes and anything else 3 bytes, so "aé中" counts 1 + 2 + 3 = 6.
            /// </summary>
            public static int SizeOfChars(char[] chars)
            {
                int size = 0;
                for (int i = 0; i < chars.Length; i++)
                {
                    ushort c = Convert.ToUInt16(chars[i]);
                    size += c < 128 ? 1 : (c < 2048 ? 2 : 3);
                }

                return size;
            }
            #endregion
        }
    }
}
