/*
 * Holds a read-only view of one thermal image: its owning file, its shot time, and collections of
 * markers and deltas. Data reaches these objects only through internal members (property setters,
 * AddInternal, Clear) used inside this assembly. Every public mutator on a delta or delta
 * collection throws InvalidProgramException, so callers outside the assembly can read but not
 * edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using Teltario.ThermalImageFile;

namespace Teltario.ObreVio
{
    partial class ThermalImage : IThermalImage
    {
        /// <summary>
        /// Markers and Deltas are not set here and stay null until code in this assembly assigns
        /// them.
        /// </summary>
        internal ThermalImage(ThermalImageFile owner)
        {
            this.Owner = owner;
        }

        public IThermalImageFile Owner { get; private set; }

        public IMarkerCollection Markers { get; internal set; }

        public IDeltaCollection Deltas { get; internal set; }

        internal System.DateTime ShotTime { get; set; }

        public DateTime GetShotTime()
        {
            return ShotTime;
        }

        internal class Delta : IDelta
        {
            public Delta(string name, DeltaParams deltaParams)
            {
                Name = name;
                _deltaParams = deltaParams;
            }

            /// <summary>
            /// Not set by the constructor, so it stays null until assembly code assigns it.
            /// </summary>
            public IThermalImage Owner { get; internal set; }

            public string Name { get; private set; }

            /// <summary>
            /// Fixed at construction, because the public setter below always throws.
            /// </summary>
            DeltaParams _deltaParams;
            public DeltaParams DeltaParams
            {
                get
                {
                    return _deltaParams;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Value { get; internal set; }
        }

        internal class DeltaCollection : IDeltaCollection
        {
            #region Entry Collection
            readonly List<IDelta> _entries = new List<IDelta>();
            #endregion

            public DeltaCollection(ThermalImage owner)
            {
                Owner = owner;
            }

            public IThermalImage Owner { get; private set; }

            #region IDeltaCollection Members
            public int Count
            {
                get { return _entries.Count; }
            }

            public IDelta this[int index]
            {
                get { return _entries[index]; }
            }

            /// <summary>
            /// Linear search comparing names with ordinal, case-sensitive String.Equals. With
            /// duplicate names the first added entry wins, and a missing name throws rather than
            /// returning null.
            /// </summary>
            public IDelta this[string name]
            {
                get
                {
                    for (int i = 0; i < _entries.Count; ++i)
                    {
                        if (String.Equals(_entries[i].Name, name))
                        {
                            return _entries[i];
                        }
                    }
                    throw new Exception("name not existed");
                }
            }

            public string NextDeltaName
            {
                get
                {
                    throw new InvalidProgramException();
                }
            }

            /// <summary>
            /// Appends without checking for duplicate names, so the order of calls becomes the
            /// order of indexing and enumeration.
            /// </summary>
            internal void AddInternal(IDelta delta)
            {
                _entries.Add(delta);
            }
            public void Add(IDelta delta)
            {
                throw new InvalidProgramException();
            }

            public bool Remove(string name)
            {
                throw new InvalidProgramException();
            }

            public void RemoveAt(int index)
            {
                throw new InvalidProgramException();
            }

            internal void Clear()
            {
                _entries.Clear();
            }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// Enumerates the live list, so adding or clearing during enumeration makes the
            /// enumerator throw on its next step.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return _entries.GetEnumerator();
            }

            #endregion
        }
    }
}
