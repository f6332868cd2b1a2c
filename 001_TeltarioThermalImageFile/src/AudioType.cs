namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Format of an audio annotation.
    /// </summary>
    public enum AudioType
    {
        Empty = 0,
        Wave = 1
    }
}
