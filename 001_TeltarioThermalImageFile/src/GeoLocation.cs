namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Where the shot was taken.
    /// </summary>
    public struct GeoLocation
    {
        /// <summary>
        /// No position and no direction.
        /// </summary>
        public static readonly GeoLocation DEFAULT = new GeoLocation();

        public bool IsGPSValid;
        public double Longitude;
        public double Latitude;
        public double Altitude;
        public bool IsCompassValid;
        /// <summary>
        /// Compass direction, degrees.
        /// </summary>
        public double Direction;
    }
}
