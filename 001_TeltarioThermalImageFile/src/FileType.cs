namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Kind of an image file. The loaders spell some kinds differently; each spelling of one kind
    /// has the same value, so a value written under one name reads as the other.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Not a file any loader recognises.
        /// </summary>
        None = 0,
        UNKNOWN = None,
        FILE_TYPE_NONE = None,
        RIT = 1,
        IRT = 2,
        RAW = 3,
        PT = 4,
        /// <summary>
        /// Visible-light photo.
        /// </summary>
        IMAGE_VISIBLE = 5,
        /// <summary>
        /// Radiometric JPG: the validator reports it as FILE_TYPE_JPG, the loader as IRFmt.
        /// </summary>
        IRFmt = 6,
        FILE_TYPE_JPG = IRFmt
    }
}
