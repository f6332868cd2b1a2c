namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// A temperature difference between two markers, or a marker and a fixed temperature.
    /// </summary>
    public interface IDelta
    {
        string Name { get; }

        DeltaParams DeltaParams { get; set; }

        /// <summary>
        /// Source minus destination, kelvin.
        /// </summary>
        float Value { get; }
    }
}
