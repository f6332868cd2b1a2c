namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Link of a shot to a timed series; null where the file holds none.
    /// </summary>
    public class TimerFileInfo
    {
    }
}
