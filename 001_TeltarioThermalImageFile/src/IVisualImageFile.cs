using System;
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// A visible-light photo file.
    /// </summary>
    public interface IVisualImageFile : IImageFile
    {
        ushort FileVersion { get; }

        Bitmap CoverImage { get; }

        GeoLocation GeoLocation { get; }

        string NoteAnnotation { get; set; }

        /// <summary>
        /// UTC.
        /// </summary>
        DateTime ShotTime { get; }

        /// <summary>
        /// Starts a new, empty file of the given type under that name.
        /// </summary>
        bool Create(string fileName, FileType fileType);
    }
}
