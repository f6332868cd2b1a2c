using System;
using System.Collections.Generic;
using System.IO;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// A container chunk (RIFF or LIST): the common header, then a four-character type ID, then
    /// the child chunks back to back. Size counts the type ID and every child with its header.
    /// </summary>
    public class BinaryChunkCollection : BinaryChunk
    {
        public static readonly int DW_RIFF = ToFourCC("RIFF");
        public static readonly int DW_LIST = ToFourCC("LIST");

        private int _TypeID;

        /// <summary>
        /// A collection for reading that must carry the given ID; it accepts any type ID.
        /// </summary>
        public BinaryChunkCollection(int id)
            : base(id)
        {
            _TypeID = 0;
        }

        /// <summary>
        /// A collection for reading that must carry the given ID and type ID.
        /// </summary>
        public BinaryChunkCollection(int id, int typeID)
            : base(id)
        {
            _TypeID = typeID;
        }

        /// <summary>
        /// A write-access collection with only the header valid; size includes the type ID.
        /// </summary>
        public BinaryChunkCollection(int id, int version, long size, int typeID)
            : base(id, version, size)
        {
            _TypeID = typeID;
        }

        /// <summary>
        /// A write-access collection holding the given children; the size is the type ID plus
        /// each child with its header.
        /// </summary>
        public BinaryChunkCollection(int id, int version, BinaryChunk[] chunks, int typeID)
            : base(id, version, (byte[])null)
        {
            _TypeID = typeID;
            _Data = chunks;
            long size = DWORD_SIZE;
            for (int i = 0; i < chunks.Length; i++)
            {
                size += GetHeaderSize(chunks[i].Version) + chunks[i].Size;
            }
            InnerSize = size;
        }

        public int TypeID
        {
            get { return _TypeID; }
        }

        /// <summary>
        /// The child chunks.
        /// </summary>
        public new BinaryChunk[] Data
        {
            get
            {
                if ((Status & MivatiaChunkStatus.BodyValid) == MivatiaChunkStatus.BodyValid)
                    return _Data as BinaryChunk[];
                else
                    throw new Exception("Body Invalid");
            }
        }

        protected override void OnReadHeader(BinaryReader rd)
        {
            base.OnReadHeader(rd);
            int typeID = BinaryUtil.ReadInt32(rd);
            if (_TypeID != 0 && _TypeID != typeID)
                throw new Exception("Expect Type " + FromFourCC(_TypeID));
            _TypeID = typeID;
        }

        protected override void OnReadBody(BinaryReader rd)
        {
            List<BinaryChunk> chunks = new List<BinaryChunk>();
            long remaining = Size - DWORD_SIZE;
            while (remaining > 0)
            {
                BinaryChunk ck = new BinaryChunk();
                ck.Read(rd);
                remaining -= GetHeaderSize(ck.Version) + ck.Size;
                chunks.Add(ck);
            }
            if (remaining < 0)
                throw new Exception("Wrong size in Chunk " + FromFourCC(InnerID));
            _Data = chunks.ToArray();
        }

        protected override void OnWriteHeader(BinaryWriter wr)
        {
            base.OnWriteHeader(wr);
            BinaryUtil.Write(wr, TypeID);
        }

        protected override void OnWriteBody(BinaryWriter wr)
        {
            BinaryChunk[] chunks = Data;
            if (chunks != null)
            {
                for (int i = 0; i < chunks.Length; i++)
                {
                    chunks[i].Write(wr);
                }
            }
        }
    }
}
