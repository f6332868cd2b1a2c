namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Kind of temperature alarm.
    /// </summary>
    public enum AlarmType
    {
        Standard = 1
    }
}
