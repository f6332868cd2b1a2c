using System.Collections;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// The deltas of an image, by position or by name.
    /// </summary>
    public interface IDeltaCollection : IEnumerable
    {
        int Count { get; }

        IDelta this[int index] { get; }

        IDelta this[string name] { get; }

        /// <summary>
        /// A free name for a new delta.
        /// </summary>
        string NextDeltaName { get; }

        void Add(IDelta delta);

        bool Remove(string name);

        void RemoveAt(int index);
    }
}
