namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Digital zoom of the shot. The loaders keep no zoom data.
    /// </summary>
    public struct ZoomInfo
    {
        public static readonly ZoomInfo DEFAULT = new ZoomInfo();
    }
}
