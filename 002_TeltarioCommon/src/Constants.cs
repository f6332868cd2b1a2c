/*
 * Holds the shared list of file extensions, each lower case with its leading dot.
 */
using System.Collections.Generic;
using System.Windows;

namespace Teltario.Common
{
    public static class Constants
    {
        public static readonly List<string> FILTER_EXTENSIONS =new List<string>(){ ".irs", ".jpg", ".png", ".bmp", ".gif", ".jpeg", ".avi", ".mp4", ".doc",".docx" };
    }
}
