using System;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The marker an event is about; on a rename also its former name.
    /// </summary>
    public class MarkerEventArgs : EventArgs
    {
        public MarkerEventArgs(IMarker marker)
            : this(null, marker)
        {
        }

        public MarkerEventArgs(string oldName, IMarker marker)
        {
            OldName = oldName;
            Marker = marker;
        }

        public string OldName { get; private set; }

        public IMarker Marker { get; private set; }
    }
}
