/*
 * Reads and writes one binary chunk: an Int32 ID, an Int32 version, a size field, then a body of
 * that many bytes, through BinaryReader and BinaryWriter. The constructor fixes the Access mode.
 * Read-mode chunks fill themselves through ReadHeader and then ReadBody, and each call sets one
 * Status flag. Write-mode chunks start with those flags already set. Public getters throw until
 * the matching flag is set, and virtual OnRead/OnWrite hooks let subclasses change the layout. The
 * size field is Int32 for versions below VERSION_INT64 and Int64 from that version on, and static
 * helpers pack four characters into an ID and back.
 */
using System;
using System.IO;

namespace Mivatia.AnalyzIRFileSDK
{
    public class BinaryChunk
    {
        #region Constructors
        /// <summary>
        /// Read-mode chunk that takes whatever ID the stream holds; nothing is readable until
        /// ReadHeader and ReadBody have run.
        /// </summary>
        public BinaryChunk()
        {
            InnerOffset = -1;
            InnerID = 0;
            InnerVersion = 0;
            InnerData = null;
            Access = MivatiaChunkAccess.Read;
            Status = MivatiaChunkStatus.Invalid;
        }
        
        /// <summary>
        /// Read-mode chunk that expects this ID, so OnReadHeader throws on a different one; passing
        /// 0 behaves like the parameterless constructor.
        /// </summary>
        public BinaryChunk(int id)
        {
            InnerOffset = -1;
            InnerID = id;
            InnerVersion = 0;
            InnerData = null;
            Access = MivatiaChunkAccess.Read;
            Status = MivatiaChunkStatus.Invalid;
        }
        
        /// <summary>
        /// Write-mode chunk with only HeaderValid set, so Data and WriteBody throw for it, and its
        /// size comes from the argument rather than from a byte array.
        /// </summary>
        public BinaryChunk(int id, int version, long size)
        {
            InnerOffset = -1;
            InnerID = id;
            InnerVersion = version;
            InnerSize = size;
            Access = MivatiaChunkAccess.Write;
            Status = MivatiaChunkStatus.HeaderValid;
        }
        
        /// <summary>
        /// Assigning InnerData here also sets InnerSize to the array length, or 0 when data is
        /// null.
        /// </summary>
        public BinaryChunk(int id, int version, byte[] data)
        {
            InnerOffset = -1;
            InnerID = id;
            InnerVersion = version;
            InnerData = data;
            Access = MivatiaChunkAccess.Write;
            Status = MivatiaChunkStatus.HeaderValid | MivatiaChunkStatus.BodyValid;
        }
        #endregion
        #region Members
        #region ID
        private int _ID;
        protected int InnerID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        
        /// <summary>
        /// Throws until the header has been read, or unless the chunk was built for writing.
        /// </summary>
        public int ID
        {
            get
            {
                if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                    return InnerID;
                else
                    throw new Exception("Header Invalid");
            }
        }
        #endregion
        #region Version
        private int _Version;
        protected int InnerVersion
        {
            get { return _Version; }
            set { _Version = value; }
        }
        
        public int Version
        {
            get
            {
                if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                    return InnerVersion;
                else
                    throw new Exception("Header Invalid");
            }
        }
        #endregion
        #region Size
        private long _Size;
        protected long InnerSize
        {
            get { return _Size; }
            set { _Size = value; }
        }
        
        public long Size
        {
            get
            {
                if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                    return InnerSize;
                else
                    throw new Exception("Header Invalid");
            }
            // Only write-mode chunks with a valid header accept a size here; read-mode chunks get
            // theirs only inside OnReadHeader.
            protected set
            {
                if (Access == MivatiaChunkAccess.Write)
                {
                    if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                        InnerSize = value;
                    else
                        throw new Exception("Header Invalid");
                }
                else
                    throw new Exception("Read Access");
            }
        }
        #endregion
        #region Data
        /// <summary>
        /// Each assignment keeps InnerSize equal to the array length, so replacing the body also
        /// changes the size that OnWriteHeader writes.
        /// </summary>
        protected byte[] InnerData
        {
            // Returns null when _Data holds something other than a byte array.
            get { return _Data as byte[]; }
            set
            {
                _Data = value;
                InnerSize = (value == null) ? 0 : value.Length;
            }
        }
        
        protected object _Data;
        
        /// <summary>
        /// A read chunk whose Size was 0 returns null here, because OnReadBody leaves the body
        /// unset in that case.
        /// </summary>
        public byte[] Data
        {
            get
            {
                if ((Status & MivatiaChunkStatus.BodyValid) == MivatiaChunkStatus.BodyValid)
                    return InnerData;
                else
                    throw new Exception("Body Invalid");
            }
            // Needs write mode and BodyValid, so a chunk built from a size alone can never be
            // given data through this setter.
            set
            {
                if (Access == MivatiaChunkAccess.Write)
                {
                    if ((Status & MivatiaChunkStatus.BodyValid) == MivatiaChunkStatus.BodyValid)
                        InnerData = value;
                    else
                        throw new Exception("Body Invalid");
                }
                else
                    throw new Exception("Read Access");
            }
        }
        #endregion
        #region Offset
        private long _Offset;
        protected long InnerOffset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }
        
        /// <summary>
        /// Stream position where the ID starts, recorded by OnReadHeader or OnWriteHeader; it is -1
        /// before either runs.
        /// </summary>
        public long Offset
        {
            get
            {
                if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                    return InnerOffset;
                else
                    throw new Exception("Header Invalid");
            }
            protected set
            {
                if (Access == MivatiaChunkAccess.Write)
                {
                    if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
                        InnerOffset = value;
                    else
                        throw new Exception("Header Invalid");
                }
                else
                    throw new Exception("Read Access");
            }
        }
        #endregion
        #region Name
        /// <summary>
        /// Throws the same way as ID when the header is not valid.
        /// </summary>
        public string Name
        {
            get { return FromFourCC(ID); }
        }
        #endregion
        #region Data Access
        private MivatiaChunkAccess _Access;
        
        public MivatiaChunkAccess Access
        {
            get { return _Access; }
            private set { _Access = value; }
        }
        #endregion
        #region Data Status
        private MivatiaChunkStatus _Status;
        
        public MivatiaChunkStatus Status
        {
            get { return _Status; }
            private set { _Status = value; }
        }
        
        public const int DWORD_SIZE = 4;
        #endregion
        #endregion
        #region Methods
        #region Static Methods
        /// <summary>
        /// Example: version 10 gives 16 bytes (4 ID + 4 version + 8 size), and version 9 gives 12
        /// bytes with a 4-byte size.
        /// </summary>
        public static int GetHeaderSize(int version)
        {
            if (version >= VERSION_INT64)
                return HEADER_SIZE_INT64;
            else
                return HEADER_SIZE_INT32;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// The header must come first, because OnReadBody reads Size, which throws until
        /// HeaderValid is set.
        /// </summary>
        public void Read(BinaryReader rd)
        {
            ReadHeader(rd);
            ReadBody(rd);
        }
        
        public void ReadHeader(BinaryReader rd)
        {
            if (Access == MivatiaChunkAccess.Write)
                throw new Exception("Write Access");
            OnReadHeader(rd);
            // The flag is set only after OnReadHeader returns, so an exception partway through
            // leaves the header invalid.
            Status |= MivatiaChunkStatus.HeaderValid;
        }
        
        public void ReadBody(BinaryReader rd)
        {
            if (Access == MivatiaChunkAccess.Write)
                throw new Exception("Write Access");
            OnReadBody(rd);
            // As with the header, BodyValid is set only once OnReadBody has finished.
            Status |= MivatiaChunkStatus.BodyValid;
        }
        
        protected virtual void OnReadHeader(BinaryReader rd)
        {
            // Taken before any byte is consumed, so Offset points at the first byte of the ID.
            InnerOffset = rd.BaseStream.Position;
            
            // Read Header
            int id = BinaryUtil.ReadInt32(rd);
            // Only a chunk built with a nonzero ID checks it; with ID 0 the value read is simply
            // kept.
            if (InnerID != 0 && InnerID != id)
                throw new Exception("Expect Chunk " + FromFourCC(InnerID));
            InnerID = id;
            
            InnerVersion = BinaryUtil.ReadInt32(rd);
            
            long size = 0;
            if (InnerVersion >= VERSION_INT64)
            {
                size = BinaryUtil.ReadInt64(rd);
            }
            else
            {
                size = BinaryUtil.ReadInt32(rd);
            }
            
            // A negative size from the stream is rejected before it is stored.
            if (size < 0)
                throw new Exception("Wrong size in Chunk " + FromFourCC(InnerID));
            InnerSize = size;
        }
        
        protected virtual void OnReadBody(BinaryReader rd)
        {
            // Read Data
            if (Size > 0)
            {
                // A body larger than Int32.MaxValue bytes cannot fit in one array, so it throws
                // instead.
                if (Size > Int32.MaxValue)
                {
                    throw new InvalidOperationException();
                }
                Stream stream = rd.BaseStream;
                // On seekable streams an oversized claim fails before allocation; for example,
                // Size 100 with 40 bytes left throws.
                if (stream.CanSeek && Size > stream.Length - stream.Position)
                    throw new Exception("Wrong size in Chunk " + FromFourCC(InnerID));
                int count = (int)Size;
                InnerData = new byte[count];
                BinaryUtil.Read(rd, InnerData, 0, count);
            }
        }
        
        public void Write(BinaryWriter wr)
        {
            // The header goes first because OnWriteHeader records Offset at the current position
            // before writing the ID.
            WriteHeader(wr);
            WriteBody(wr);
        }
        
        public void WriteHeader(BinaryWriter wr)
        {
            // Needs HeaderValid and must not be in read mode; read-mode chunks can never be
            // written.
            if ((Status & MivatiaChunkStatus.HeaderValid) == MivatiaChunkStatus.HeaderValid)
            {
                if (Access == MivatiaChunkAccess.Read)
                    throw new Exception("Read Access");
                OnWriteHeader(wr);
            }
            else
                throw new Exception("Header Invalid");
        }
        
        public void WriteBody(BinaryWriter wr)
        {
            if ((Status & MivatiaChunkStatus.BodyValid) == MivatiaChunkStatus.BodyValid)
            {
                if (Access == MivatiaChunkAccess.Read)
                    throw new Exception("Read Access");
                OnWriteBody(wr);
            }
            else
                throw new Exception("Body Invalid");
        }
        
        protected virtual void OnWriteHeader(BinaryWriter wr)
        {
            // Write Header
            Offset = wr.BaseStream.Position;

            BinaryUtil.Write(wr, ID);
            BinaryUtil.Write(wr, Version);
            // The size width follows the same version rule as OnReadHeader and GetHeaderSize, so a
            // written header can be read back.
            if (Version >= VERSION_INT64)
                BinaryUtil.Write(wr, Size);
            else
                BinaryUtil.Write(wr, (int)Size);
        }
        
        protected virtual void OnWriteBody(BinaryWriter wr)
        {
            // Write Body
            if (Size > 0 && Data != null)
            {
                BinaryUtil.Write(wr, Data);   
                
            }
        }
        #endregion
        #region FourCC Helper Methods
        /// <summary>
        /// The lowest byte becomes the first character; for example, 0x44434241 gives "ABCD".
        /// </summary>
        public static string FromFourCC(int FourCC)
        {
            char[] chars = new char[]{
                (char)((FourCC >> 0) & 0xff),
                (char)((FourCC >> 8) & 0xff),
                (char)((FourCC >> 16) & 0xff),
                (char)((FourCC >> 24) & 0xff)};

            return new String(chars);
        }
        
        public static int ToFourCC(string FourCC)
        {
            if (FourCC.Length != 4)
                throw new Exception("FourCC strings must be 4 characters long " + FourCC);
            
            // This is the inverse of FromFourCC: the first character goes into the lowest byte, so
            // "ABCD" gives 0x44434241.
            return (FourCC[3] << 24) | (FourCC[2] << 16) | (FourCC[1] << 8) | FourCC[0];
        }
        
        public static int ToFourCC(char[] FourCC)
        {
            if (FourCC.Length != 4)
                throw new Exception("FourCC char arrays must be 4 characters long " + new String(FourCC));

            return (FourCC[3] << 24) | (FourCC[2] << 16) | (FourCC[1] << 8) | FourCC[0];
        }
        
        public static int ToFourCC(char c0, char c1, char c2, char c3)
        {
            // Uses the same packing as the string overload, with c0 in the lowest byte.
            return (c3 << 24) | (c2 << 16) | (c1 << 8) | c0;
        }
        #endregion
        #endregion
        #region Variables
        /// <summary>
        /// Header with a 4-byte ID, a 4-byte version and a 4-byte size.
        /// </summary>
        const int HEADER_SIZE_INT32 = 12;
        /// <summary>
        /// Header with a 4-byte ID, a 4-byte version and an 8-byte size.
        /// </summary>
        const int HEADER_SIZE_INT64 = 16;
        /// <summary>
        /// First version whose header stores the size as Int64.
        /// </summary>
        public const int VERSION_INT64 = 10;
        #endregion
    }
    
    /// <summary>
    /// Each constructor forwards to BinaryChunkCollection with DW_LIST as the first argument and
    /// its own arguments unchanged.
    /// </summary>
    class OWBLISTBinaryChunk : BinaryChunkCollection
    {
        public OWBLISTBinaryChunk() : base(DW_LIST) { }
        
        public OWBLISTBinaryChunk(int typeID) : base(DW_LIST, typeID) { }
        
        public OWBLISTBinaryChunk(int version, long size, int typeID) : base(DW_LIST, version, size, typeID) { }
        
        public OWBLISTBinaryChunk(int version, BinaryChunk[] chunks, int typeID) : base(DW_LIST, version, chunks, typeID) { }
    }
    
    /// <summary>
    /// Same forwarding pattern as OWBLISTBinaryChunk, with DW_RIFF as the first argument.
    /// </summary>
    class OWBRIFFBinaryChunk : BinaryChunkCollection
    {
        public OWBRIFFBinaryChunk() : base(DW_RIFF) { }
        
        public OWBRIFFBinaryChunk(int typeID) : base(DW_RIFF, typeID) { }
        
        public OWBRIFFBinaryChunk(int version, long size, int typeID) : base(DW_RIFF, version, size, typeID) { }
        
        public OWBRIFFBinaryChunk(int version, BinaryChunk[] chunks, int typeID) : base(DW_RIFF, version, chunks, typeID) { }
    }
}
