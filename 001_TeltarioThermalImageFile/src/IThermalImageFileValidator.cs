namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Recognises the files of one loader and creates that loader.
    /// </summary>
    public interface IThermalImageFileValidator
    {
        string Name { get; }

        IThermalImageFile Create();

        /// <summary>
        /// The file's type, or FileType.None if this loader cannot read it.
        /// </summary>
        FileType IsValidFile(string fileName);
    }
}
