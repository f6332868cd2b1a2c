namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Temperature alarm of the image.
    /// </summary>
    public struct Alarm
    {
        public static readonly Alarm DEFAULT = new Alarm { Type = AlarmType.Standard };

        public AlarmType Type;
    }
}
