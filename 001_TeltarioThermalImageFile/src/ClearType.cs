namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Which markers IMarkerCollection.Clear removes.
    /// </summary>
    public enum ClearType
    {
        /// <summary>
        /// Every marker except the whole-frame one.
        /// </summary>
        AllMarkers = 1
    }
}
