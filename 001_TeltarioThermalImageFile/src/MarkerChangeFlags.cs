using System;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Each flag is a separate bit, so several changes combine with OR.
    /// </summary>
    [Flags]
    public enum MarkerChangeFlags
    {
        /// <summary>
        /// Zero means no change is flagged.
        /// </summary>
        Default = 0,
        /// <summary>
        /// маркер переименован
        /// </summary>
        Name = 1,
        /// <summary>
        /// изменение границ
        /// </summary>
        Shape = 1 << 1,
        ThermalParams = 1 << 2,
        LocalThermalParams = 1 << 3,
        /// <summary>
        /// опорный кадр
        /// </summary>
        Reference = 1 << 4,
        /// <summary>
        /// изменение последовательности изображений
        /// </summary>
        FrameIndex = 1 << 5
    }
}
