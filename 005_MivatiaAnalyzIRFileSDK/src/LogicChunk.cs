/*
 * Tracks one chunk's ID, offset, size and version in two sets: the From values as last read from
 * or written to a BinaryChunk, and the To values a caller may change before writing. FromChunk
 * loads both sets from a chunk and marks them synchronized. ToChunk lets the subclass build the
 * chunk and then copies the To values into the From values. IsSynchronized reports true only when
 * the stored flag is set and all four pairs match, and every setter that changes a value clears
 * the flag.
 */
using System;

namespace Mivatia.AnalyzIRFileSDK
{
    public abstract class LogicChunk
    {
        /// <summary>
        /// Binary constants
        /// </summary>
        public const int BYTE_SIZE = 1;
        public const int WORD_SIZE = 2;
        public const int DWORD_SIZE = 4;
        public const int TWO_DWORDS_SIZE = 8;

        /// <summary>
        /// Versions
        /// </summary>
        public const int VERSION1 = 1;
        public const int VERSION2 = 2;
        public const int VERSION3 = 3;
        public const int VERSION4 = 4;
        public const int VERSION5 = 5;
        public const int VERSION6 = 6;
        public const int VERSION7 = 7;
        public const int VERSION8 = 8;
        public const int VERSION9 = 9;
        public const int VERSION10 = 10;
        public const int VERSION11 = 11;
        public const int VERSION12 = 12;
        public const int VERSION13 = 13;
        public const int VERSION14 = 14;
        public const int VERSION15 = 15;
        public const int VERSION16 = 16;
        public const int VERSION17 = 17;
        public const int VERSION18 = 18;
        public const int VERSION19 = 19;
        public const int VERSION20 = 20;

        private int _FromID;
        private long _FromOffset;
        private long _FromSize;
        private int _FromVersion;
        private int _ToID;
        private long _ToOffset;
        private long _ToSize;
        private int _ToVersion;

        /// <summary>
        /// Stored flag only; the getter also requires the From and To values to match.
        /// </summary>
        private bool _IsSynchronized;

        /// <summary>
        /// Contructor
        /// </summary>
        public LogicChunk()
        {
            // Starts with no chunk loaded: IDs and versions are 0, offsets and sizes are -1, and
            // the flag is cleared.
            this.FromID = 0;
            this.FromOffset = -1;
            this.FromSize = -1;
            this.FromVersion = 0;

            this.ToID = 0;
            this.ToOffset = -1;
            this.ToSize = -1;
            this.ToVersion = 0;

            this.IsSynchronized = false;
        }
        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="fromID">ID</param>
        /// <param name="fromOffset">Offset</param>
        /// <param name="fromSize">Size</param>
        public LogicChunk(int fromID, long fromOffset, long fromSize)
        {
            // Both sets start equal, the versions stay 0 and the flag is cleared, so the object
            // stays unsynchronized until FromChunk runs.
            this.FromID = this.ToID = fromID;
            this.FromOffset = this.ToOffset = fromOffset;
            this.FromSize = this.ToSize = fromSize;
            this.IsSynchronized = false;
        }

        public bool IsSynchronized
        {
            get
            {
                // A mismatch in any pair, for example ToOffset moved from 100 to 120, reports
                // false whatever the stored flag says.
                if (this.FromID != this.ToID ||
                    this.FromOffset != this.ToOffset ||
                    this.FromSize != this.ToSize ||
                    this.FromVersion != this.ToVersion)
                {
                    return false;
                }
                return this._IsSynchronized;
            }
            set
            {
                this._IsSynchronized = value;
            }
        }

        public int FromID
        {
            get
            {
                return _FromID;
            }
            private set
            {
                // The flag is cleared only on a real change; assigning the same value keeps it.
                if (_FromID != value)
                {
                    _FromID = value;
                    this.IsSynchronized = false;
                }
            }
        }

        public long FromOffset
        {
            get
            {
                return _FromOffset;
            }
            private set
            {
                if (_FromOffset != value)
                {
                    _FromOffset = value;
                    this.IsSynchronized = false;
                }
            }
        }
        public long FromSize
        {
            get
            {
                return _FromSize;
            }
            private set
            {
                if (_FromSize != value)
                {
                    _FromSize = value;
                    this.IsSynchronized = false;
                }
            }
        }
        public int FromVersion
        {
            get
            {
                return _FromVersion;
            }
            private set
            {
                if (_FromVersion != value)
                {
                    _FromVersion = value;
                    this.IsSynchronized = false;
                }
            }
        }

        public int ToID
        {
            get
            {
                return _ToID;
            }
            set
            {
                if (_ToID != value)
                {
                    _ToID = value;
                    this.IsSynchronized = false;
                }
            }
        }
        public long ToOffset
        {
            get
            {
                return _ToOffset;
            }
            set
            {
                if (_ToOffset != value)
                {
                    _ToOffset = value;
                    this.IsSynchronized = false;
                }
            }
        }
        public long ToSize
        {
            get
            {
                return _ToSize;
            }
            set
            {
                if (_ToSize != value)
                {
                    _ToSize = value;
                    this.IsSynchronized = false;
                }
            }
        }
        public int ToVersion
        {
            get
            {
                return _ToVersion;
            }
            set
            {
                if (_ToVersion != value)
                {
                    _ToVersion = value;
                    this.IsSynchronized = false;
                }
            }
        }

        /// <summary>
        /// From BinaryChunk.
        /// </summary>
        /// <param name="ck">Binary chunk.</param>
        public void FromChunk(BinaryChunk ck)
        {
            // A collection is identified by its TypeID rather than its ID.
            if (ck is BinaryChunkCollection)
            {
                this.FromID = this.ToID = (ck as BinaryChunkCollection).TypeID;
            }
            else
            {
                this.FromID = this.ToID = ck.ID;
            }
            this.FromOffset = this.ToOffset = ck.Offset;
            this.FromSize = this.ToSize = ck.Size;
            this.FromVersion = this.ToVersion = ck.Version;
            this.OnFromChunk(ck);
            // The flag is set last, after OnFromChunk, because the setters above clear it whenever
            // a value changes.
            this.IsSynchronized = true;
        }

        /// <summary>
        /// To BinaryChunk.
        /// </summary>
        /// <returns>Binary chunk.</returns>
        public BinaryChunk ToChunk()
        {
            // OnToChunk runs before the copy below, so while it runs the From values still hold
            // the previous state alongside the new To values.
            BinaryChunk retVal = this.OnToChunk();
            // Copying To into From does not set the flag. If a value changed, its From setter
            // clears the flag, so the chunk stays unsynchronized until FromChunk runs or
            // IsSynchronized is set.
            this.FromID = this.ToID;
            this.FromOffset = this.ToOffset;
            this.FromSize = this.ToSize;
            this.FromVersion = this.ToVersion;
            return retVal;
        }

        protected abstract void OnFromChunk(BinaryChunk ck);

        protected abstract BinaryChunk OnToChunk();
    }
}
