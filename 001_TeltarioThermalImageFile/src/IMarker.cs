namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// A measuring marker on the thermal image. The shapes add their geometry and results.
    /// </summary>
    public interface IMarker
    {
        MarkerType Type { get; }

        string Name { get; set; }

        LocalThermalParams ThermalParams { get; set; }
    }
}
