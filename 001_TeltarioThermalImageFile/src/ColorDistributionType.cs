namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Values start at 1, so a default (zero) value matches no member.
    /// </summary>
    public enum ColorDistributionType
    {
        /// <summary>
        /// гистограммное выравнивание
        /// </summary>
        HistEqual = 1,
        /// <summary>
        /// равномерное распределение температур
        /// (в ущерб контрастности)
        /// </summary>
        TempLinear = 2,
        /// <summary>
        /// равномерное распределение АЦП
        /// (максимальная контрастность)
        /// </summary>
        ADLinear = 3
    }
}
