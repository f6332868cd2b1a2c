using System.Collections;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The markers of an image, by position or by name.
    /// </summary>
    public interface IMarkerCollection : IEnumerable
    {
        int Count { get; }

        IMarker this[int index] { get; }

        IMarker this[string name] { get; }

        /// <summary>
        /// A free name for a new spot, area or polyline marker.
        /// </summary>
        string NextSpotName { get; }
        string NextAreaName { get; }
        string NextPolylineName { get; }

        /// <summary>
        /// Position of the marker with that name, or -1.
        /// </summary>
        int IndexOf(string name);

        void Add(IMarker marker);

        bool Remove(string name);

        void RemoveAt(int index);

        void Clear(ClearType clearType);
    }
}
