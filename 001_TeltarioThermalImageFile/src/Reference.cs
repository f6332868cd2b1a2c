namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The reference marker, named by Name; an empty name means none.
    /// </summary>
    public struct Reference
    {
        public static readonly Reference DEFAULT = new Reference { Name = string.Empty };

        public string Name;
    }
}
