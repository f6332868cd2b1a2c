namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The two sides of a temperature difference: source minus destination. Each side is one
    /// statistic of a named marker, or a fixed temperature (kelvin).
    /// </summary>
    public struct DeltaParams
    {
        public string SrcName;
        public ValueType SrcValueType;
        public float SrcTemp;
        public string DestName;
        public ValueType DestValueType;
        public float DestTemp;
    }
}
