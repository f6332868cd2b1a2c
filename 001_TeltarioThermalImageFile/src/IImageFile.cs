namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// An image file that can be opened, saved and closed.
    /// </summary>
    public interface IImageFile
    {
        bool IsModified { get; }

        /// <summary>
        /// A file is open.
        /// </summary>
        bool IsValid { get; }

        FileType FileType { get; }

        string FileName { get; }

        bool Open(string fileName);

        bool Save();

        bool SaveAs(string fileName);

        void Close();
    }
}
