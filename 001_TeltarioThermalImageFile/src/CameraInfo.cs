/*
 * Camera identity kept with a shot; DEFAULT, with empty strings and a null logo, is what
 * ThermalImageFile.GetCameraInfo always returns.
 */
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The camera that took the shot.
    /// </summary>
    public struct CameraInfo
    {
        public static readonly CameraInfo DEFAULT = new CameraInfo
        {
            SerialNo = string.Empty,
            Model = string.Empty,
            Company = string.Empty,
            Brand = string.Empty,
            Logo = null
        };

        public string SerialNo;
        public string Model;
        public string Company;
        public string Brand;
        /// <summary>
        /// Null when no logo is held.
        /// </summary>
        public Bitmap Logo;
    }
}
