namespace Mivatia.AnalyzIRFileSDK
{
    ///<summary>
    /// The access mode that allows the caller to read or write the 
    /// underlying Record Chunk. The fields in a Record can be read or written
    /// for each Record Chunk. The access mode is set, when the respective
    /// Record Chunk instance gets instantiated from the IRI File or by 
    /// instantiating a new Record Chunk instance that gets added to the IRI File.
    /// The access mode cannot be changed for a Record Chunk instance after
    /// instantiation and initialization.
    /// </summary>
    public enum MivatiaChunkAccess
    {
        ///<summary>
        /// For instantiations, where the Record Chunk already exists in
        /// the IRI File, only read access is allowed. The data of a Record Chunk
        /// cannot be changed or updated, when by the MivatiaChunkAccess::Read 
        /// access mode set. This access mode is used for all dedicated read kind
        /// of applications. This is also the default access mode, when no mode is
        /// explicitly specified when instantiating a Record Chunk instance from
        /// an IRF File.
        /// </summary>
        Read=0,
        ///<summary>
        /// The fields in a Record can be read and written for each Record Chunk.
        /// For this mode, a Record Chunk, where the read/write access mode is set,
        /// creates (if necessary) a memory mapped file or part thereof being 
        /// outsourced from the IRF File. All data setting access methods when
        /// instantiated and initialized will use this memory mapped file. 
        /// Finally by calling IRFFrame::Close(), the memory mapped file is closed.
        /// The modified data are then transferred back to the underlying IRF File.
        /// </summary>
        Write=1
    }

    ///<summary>
    ///The seek position used for seeking a start position for a read and write
    ///operation in the underlying memory mapped file that holds the Record Chunk
    ///Data.
    ///</summary>
    public enum MivatiaChunkSeekPosition
    {
        ///<summary>
        ///Start of the data of this Record Chunk 
        ///</summary>
        ChunkBegin,
        
        ///<summary>
        ///Start following the start Id, chunk name, version, body version,
        ///and visible flag fields of this Record Chunk.
        ///</summary>
        ChunkDataBegin,

        ///<summary>
        ///Start of the Chunk Header of the next Record Chunk that follows
        ///this Record Chunk in the underlying IRF File. Useful when a 
        ///Record Chunk of a foreign version needs to be skipped.
        ///</summary>
        NextChunkBegin
    }

    ///<summary>
    /// The status of Record Chunk in the IRF File. This enum indicates, if the
    /// Record Chunk instance is still valid and can be read as expected. 
    /// Possible reasons why a Record Chunk cannot be valid is that for example
    /// the chunk is truncated because of an incomplete/corrupted and therefore
    /// unsuccessful download of an IRF File to a developer's work station.
    /// </summary>
    public enum MivatiaChunkStatus
    {
        ///<summary>
        /// Record Chunk is invalid since a check indicated errors in the chunk
        /// header information. Chunk cannot be accessed. 
        ///</summary>
        Invalid=0,

        ///<summary>
        /// Record Chunk header is valid, but Record Chunk body is not read
        /// compatible. The Record Chunk exists in a foreign version. Therefore
        /// the access methods for a Record Chunk instance should not be used. 
        /// But after accessing the version information, we can assume that the 
        /// underlying Record Chunk is still valid in terms of Chunk 
        /// Header information. This way the Record Chunk can be skipped and
        /// the remaining Record Chunks in the IRF File are still accessible.
        ///</summary>
        HeaderValid,

        ///<summary>
        /// Record Chunk's Header and Body could be checked successfully and
        /// thus it is read and  write compatible. When opening a Record Chunk,
        /// this status indicates that also its header belonging to chunk Id,
        /// version id, and chunk body version could be successfully read from 
        /// the underlying IRI File. As consequence, the data belonging to this
        /// Record Chunk instance may be accessed as it belongs to a valid 
        /// Record Chunk in terms of the MivatiaSDK's data definition as defined 
        /// in IRF File Record Chunk Specification [AD-4].
        ///</summary>
        BodyValid
    }


    //
    // ENUMs CommonChunk
    //
    ///<summary>
    /// File Origination Type
    /// </summary>
    public enum FileType { 
        /// <summary>
        /// The numbers are explicit, so members can be reordered without changing their values. A
        /// zero-initialised FileType reads as JPG.
        /// </summary>
        JPG=0, //JPG FILE, IN ANALYZIR 1.0 CAMERAS ONLY
        IRS=1  //IRS FILE 0.8, 0.9, 1.0 FILE
    };

    //
    // ENUMs MeasureFuncChunk
    //

    ///<summary>
    /// To set the temperature unit.
    /// </summary>
    public enum TemperatureUnit {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a named unit, and a zero-initialised TemperatureUnit
        /// matches no member.
        /// </summary>
        Celsiur=1,//DEFAULT_TEMPERATURE
        /// <summary>
        /// Kelvin has the implicit value 2. Inserting a member above it would shift its value and
        /// that of Fahrenheit.
        /// </summary>
        Kelvin,
        /// <summary>
        /// Fahrenheit has the implicit value 3, one more than Kelvin.
        /// </summary>
        Fahrenheit
    };

    ///<summary>
    /// Markers.
    /// </summary>
    public enum MivatiaTemperatureType{None=0,Max=1,Min=2,Avg=3};     //NONE is for computing deltaTemperature(Max,Min,Avg)
    /// <summary>
    /// Members are numbered from 1, so default(MivatiaMarkerType) is 0 and names no marker shape.
    /// Delta is 6, the last value.
    /// </summary>
    public enum MivatiaMarkerType{Spot=1,Rectangle=2,Ellipse=3,Polyline=4,Polygon=5,Delta=6};

    ///<summary>
    /// Delta markers.
    /// </summary>
    public enum MivatiaDeltaMarkerType { None=0,Marker=1,Temperature=2};

    //
    // ENUMs ImageChunk
    //
    ///<summary>
    ///for CreateClone function. If you want temperature array for a new density file enter Temperature,if LUT enter LUT.
    /// </summary>
    public enum MivatiaFileCreateMode{Temperature=1,LUT};

    /// <summary>
    /// The values are implicit: Original is 0 and Difference is 1. Original is the value of any
    /// unassigned FrameType, and reordering these two swaps their numbers.
    /// </summary>
    public enum FrameType { Original,Difference};
}
