using System;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The delta an event is about.
    /// </summary>
    public class DeltaEventArgs : EventArgs
    {
        public DeltaEventArgs(IDelta delta)
        {
            Delta = delta;
        }

        public IDelta Delta { get; private set; }
    }
}
