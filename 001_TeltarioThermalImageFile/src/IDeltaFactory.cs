namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Creates deltas of a file; they take effect when added to its Deltas.
    /// </summary>
    public interface IDeltaFactory
    {
        IDelta CreateDelta(string deltaName, DeltaParams deltaParams);
    }
}
