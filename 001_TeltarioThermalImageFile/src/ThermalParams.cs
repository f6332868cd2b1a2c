namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Measurement parameters of the whole file. Temperatures are kelvin.
    /// </summary>
    public struct ThermalParams
    {
        /// <summary>
        /// The values a new file header holds.
        /// </summary>
        public static readonly ThermalParams DEFAULT = new ThermalParams
        {
            ReflTemp = 293.15f,
            AtmTemp = 293.15f,
            Distance = 1.0f,
            RelHumidity = 0.5f,
            Emissivity = 1.0f,
            ExtOptTemp = 293.15f,
            ExtOptTrans = 1.0f
        };

        public float ReflTemp;
        public float AtmTemp;
        public float Distance;
        /// <summary>
        /// Fraction 0..1.
        /// </summary>
        public float RelHumidity;
        public float Emissivity;
        /// <summary>
        /// Temperature of external optics (window), kelvin.
        /// </summary>
        public float ExtOptTemp;
        /// <summary>
        /// Transmission of external optics, 0..1.
        /// </summary>
        public float ExtOptTrans;
    }
}
