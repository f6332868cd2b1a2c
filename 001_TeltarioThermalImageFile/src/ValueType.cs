namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Which statistic of a marker one side of a delta reads. Each spelling of one statistic has
    /// the same value. The name clashes with System.ValueType, so callers alias or qualify it.
    /// </summary>
    public enum ValueType
    {
        MaxTemp = 1,
        MinTemp = 2,
        AvgTemp = 3,
        TVMax = MaxTemp,
        TVMin = MinTemp,
        TVAvg = AvgTemp,
        VT_MAX = MaxTemp,
        VT_MIN = MinTemp,
        VT_AVG = AvgTemp
    }
}
