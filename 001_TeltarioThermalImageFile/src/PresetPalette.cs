namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// A palette a loader offers by number.
    /// </summary>
    public struct PresetPalette
    {
        public byte RefNo;
        public string Name;
    }
}
