namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The lens used for the shot. The loaders keep no lens data.
    /// </summary>
    public struct LensInfo
    {
        public static readonly LensInfo DEFAULT = new LensInfo();
    }
}
