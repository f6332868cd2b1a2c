namespace Mivatia.AnalyzIRFileSDK
{
/// <summary>
///     Defines the delta marker type.
/// </summary>
internal enum DeltaMarkerType
{
    None,
    Marker,
    Temperature
}

/// <summary>
///     Identifies the access mode for a <see cref="Chunk" />.
/// </summary>
internal enum ChunkAccess
{
    Read,
    Write
}

/// <summary>
///     Identifies the seek settings for the <see cref="Chunk.Seek" />-method.
/// </summary>
internal enum ChunkSeekPosition
{
    ChunkBegin,
    ChunkDataBegin,
    NextChunkBegin
}

/// <summary>
///     Identifies the current state of a <see cref="Chunk" />.
/// </summary>
internal enum ChunkStatus
{
    Invalid,
    HeaderValid,
    BodyValid
}

/// <summary>
///     Defines the marker types that can appear within a file.
/// </summary>
internal enum FileMarkerType
{
    /// <summary>
    /// These values are explicit and start at 1. They appear to be the numeric marker codes stored
    /// in files, so they must not be renumbered.
    /// </summary>
    Spot = 1,
    Rectangle = 2,
    Ellipse = 3,
    Polyline = 4,
    Polygon = 5,
    Delta = 6
}

/// <summary>
///     Enumerator for file write modes.
/// </summary>
internal enum FileCreateMode
{
    /// <summary>
    /// These values are explicit and start at 1, so they should not be renumbered.
    /// </summary>
    Temperature = 1,
    LUT = 2
}

/// <summary>
///     Defines the temperature types.
/// </summary>
internal enum TemperatureType
{
    None,
    Max,
    Min,
    Avg
}
}
