using System;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// Captured thermogram exposing its markers, temperature deltas and shot time.
    /// </summary>
    public interface IThermalImage
    {
        IDeltaCollection Deltas { get; }
        IMarkerCollection Markers { get; }

        /// <summary>
        /// Возвращает момент выполнения тепловизионной съемки
        /// </summary>
        DateTime GetShotTime();
    }
}
