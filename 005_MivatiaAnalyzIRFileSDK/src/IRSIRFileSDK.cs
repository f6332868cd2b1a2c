using System.IO;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// IRScanner IRFileSDK
    /// </summary>
    public class IRSIRFileSDK : IRFileSDK
    {
        #region Contructors/Destructor
        public IRSIRFileSDK(
            MivatiaFileCreateMode createMode) :
            base(createMode)
        { }
        #endregion

        #region Properties
        public override FileType FileType
        {
            get
            {
                return FileType.IRS;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reader and writer are never both open on the file: getting the reader closes any writer
        /// first, so each file handle is opened exclusively in turn.
        /// </summary>
        protected override BinaryReader GetReader()
        {
            if (this.Writer != null)
            {
                this.Writer.Close();
                this.Writer = null;
            }
            if (this.Reader == null ||
                this.Reader.BaseStream == null ||
                this.Reader.BaseStream.CanRead == false)
            {
                // The file is reopened read-write even for reading, and only when there is no
                // reader or its stream can no longer be read.
                this.Reader = new IRBinaryReader(File.Open(this.Name, FileMode.Open,
                        FileAccess.ReadWrite), this);
            }
            return this.Reader;
        }

        /// <summary>
        /// Mirror of GetReader: any open reader is closed before a writer is created, so only one
        /// handle is open on the file at a time.
        /// </summary>
        protected override BinaryWriter GetWriter()
        {
            if (this.Reader != null)
            {
                this.Reader.Close();
                this.Reader = null;
            }
            if (this.Writer == null ||
                this.Writer.BaseStream == null ||
                this.Writer.BaseStream.CanWrite == false)
            {
                // OpenOrCreate keeps the existing bytes, so writes overwrite in place; Flush cuts
                // off what lies after the RIFF end.
                this.Writer = new IRBinaryWriter(File.Open(this.Name, FileMode.OpenOrCreate,
                        FileAccess.ReadWrite), this);
            }
            return this.Writer;
        }

        /// <summary>
        /// Chunks are written in place and only where they changed, so the file under the new name
        /// starts as a copy of the current one, and the open reader or writer is let go.
        /// </summary>
        public override void SetName(string fileName)
        {
            lock (this.FileLock)
            {
                if (this.Reader != null)
                {
                    this.Reader.Close();
                    this.Reader = null;
                }
                if (this.Writer != null)
                {
                    this.Writer.Close();
                    this.Writer = null;
                }
                if (File.Exists(this.Name) && Path.GetFullPath(this.Name) != Path.GetFullPath(fileName))
                {
                    File.Copy(this.Name, fileName, true);
                }
                base.SetName(fileName);
            }
        }

        /// <summary>
        /// The file ends where the RIFF chunk ends, so a longer old file leaves no bytes behind.
        /// </summary>
        public override void Flush()
        {
            lock (this.FileLock)
            {
                base.Flush();
                this.GetWriter().BaseStream.SetLength(this.ToOffset + BinaryChunk.GetHeaderSize(this.ToVersion) + this.ToSize);
            }
        }
        #endregion
    }
}
