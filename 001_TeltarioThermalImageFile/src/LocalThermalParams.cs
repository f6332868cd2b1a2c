namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Measurement parameters of one marker; used instead of the file's when LocalParams is set.
    /// </summary>
    public struct LocalThermalParams
    {
        public bool LocalParams;
        public float Emissivity;
        /// <summary>
        /// Metres.
        /// </summary>
        public float Distance;
        /// <summary>
        /// Reflected temperature, kelvin.
        /// </summary>
        public float ReflTemp;
    }
}
