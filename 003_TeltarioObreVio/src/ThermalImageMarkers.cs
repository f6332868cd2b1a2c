/*
 * Defines the marker shapes placed on a thermal image (spot, rectangle, ellipse, polygon,
 * polyline) and the collection that holds them. Each shape inherits one shared set of measurement
 * slots from Marker, and the subclasses only rename those slots for their interface. So a
 * rectangle's Area and a polyline's Length both read MeasuredValueInternal, and a spot's Value
 * reads the Max slot. Names, thermal parameters and geometry are fixed by the constructor, and
 * every public setter throws InvalidProgramException. Measurements and collection entries are
 * written only through internal members used inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Drawing;

using Teltario.ThermalImageFile;

namespace Teltario.ObreVio
{
    partial class ThermalImage
    {
        /// <summary>
        /// Base for every marker type: stores the name and local thermal parameters and owns the
        /// measurement slots the subclasses expose.
        /// </summary>
        internal abstract class Marker : IMarker
        {
            private string _name;
            private LocalThermalParams _thermalParams;

            /// <summary>
            /// Lets callers tell shapes apart without type checks, since each subclass returns one
            /// fixed value.
            /// </summary>
            public abstract MarkerType Type { get; }

            public Marker(string name, LocalThermalParams thermalParams)
            {
                _name = name;
                _thermalParams = thermalParams;
                // Starting readings hold until assembly code overwrites them: 40, 20 and 30
                // degrees Celsius shifted to kelvin by adding 273.15. That gives 313.15, 293.15
                // and 303.15, so a fresh marker already satisfies Min < Avg < Max.
                MaxInternal = 40 + 273.15f;
                MinInternal = 20 + 273.15f;
                AvgInternal = 30 + 273.15f;
                // Point.Empty is (0, 0), so an unset hot or cold spot reads the same as one at the
                // image origin.
                HotSpotInternal = Point.Empty;
                ColdSpotInternal = Point.Empty;
                // Zero until written, and reported as Area for closed shapes and as Length for a
                // polyline.
                MeasuredValueInternal = 0f;
            }

            /// <summary>
            /// Set from inside the assembly, because the constructor leaves it null.
            /// </summary>
            public IThermalImage Owner { get; internal set; }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public LocalThermalParams ThermalParams
            {
                get
                {
                    return _thermalParams;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            /// <summary>
            /// Setters are internal, so only this assembly fills in measurements. The public
            /// properties of each subclass are read-only views of these slots.
            /// </summary>
            internal float MaxInternal { get; set; }
            internal float MinInternal { get; set; }
            internal float AvgInternal { get; set; }
            internal Point HotSpotInternal { get; set; }
            internal Point ColdSpotInternal { get; set; }
            internal float MeasuredValueInternal { get; set; }
        }

        internal class MarkerSpot : Marker, IMarkerSpot
        {
            private Point _point;

            public MarkerSpot(string name, LocalThermalParams thermalParams, Point point)
                : base(name, thermalParams)
            {
                _point = point;
            }

            public override MarkerType Type
            {
                get { return MarkerType.Spot; }
            }

            public Point Point
            {
                get
                {
                    return _point;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            /// <summary>
            /// A spot exposes a single reading taken from the Max slot, so code filling a spot must
            /// write MaxInternal. Min, Avg and the hot and cold spots are not visible through this
            /// class's public members.
            /// </summary>
            public float Value
            {
                get { return MaxInternal; }
            }
        }

        /// <summary>
        /// Rectangle marker whose statistics come straight from the base slots. Area returns
        /// MeasuredValueInternal unchanged, not a value computed from the rectangle.
        /// </summary>
        internal class MarkerRectangle : Marker, IMarkerRectangle
        {
            private Rectangle _rectangle;

            public MarkerRectangle(string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type
            {
                get { return MarkerType.Rectangle; }
            }

            public Rectangle Rectangle
            {
                get
                {
                    return _rectangle;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            #region IMarkerRectangle Members

            public float Max
            {
                get { return MaxInternal; }
            }

            public float Min
            {
                get { return MinInternal; }
            }

            public float Avg
            {
                get { return AvgInternal; }
            }

            public Point HotSpot
            {
                get { return HotSpotInternal; }
            }

            public Point ColdSpot
            {
                get { return ColdSpotInternal; }
            }

            public float Area
            {
                get { return MeasuredValueInternal; }
            }

            #endregion
        }

        /// <summary>
        /// Same slot mapping as MarkerRectangle, with the shape described only by the Rectangle
        /// given at construction.
        /// </summary>
        internal class MarkerEllipse : Marker, IMarkerEllipse
        {
            private Rectangle _rectangle;

            public MarkerEllipse(string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type
            {
                get { return MarkerType.Ellipse; }
            }

            #region IMarkerEllipse Members
            public Rectangle Rectangle
            {
                get
                {
                    return _rectangle;
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Max
            {
                get { return MaxInternal; }
            }

            public float Min
            {
                get { return MinInternal; }
            }

            public float Avg
            {
                get { return AvgInternal; }
            }

            public Point HotSpot
            {
                get { return HotSpotInternal; }
            }

            public Point ColdSpot
            {
                get { return ColdSpotInternal; }
            }

            public float Area
            {
                get { return MeasuredValueInternal; }
            }
            #endregion
        }

        internal class MarkerPolygon : Marker, IMarkerPolygon
        {
            private Point[] _points;

            /// <summary>
            /// Stores the caller's array itself, not a copy, so later changes the caller makes to
            /// that array show through Points.
            /// </summary>
            public MarkerPolygon(string name, LocalThermalParams thermalParams, Point[] points)
                : base(name, thermalParams)
            {
                _points = points;
            }

            public override MarkerType Type
            {
                get { return MarkerType.Polygon; }
            }

            #region IMarkerPolygon Members
            public Point[] Points
            {
                get
                {
                    // Returns a fresh copy on each call, and since Point is a struct, editing the
                    // returned array leaves the marker's vertices unchanged. A null array passed
                    // to the constructor makes this throw.
                    return (Point[])_points.Clone();
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Max
            {
                get { return MaxInternal; }
            }

            public float Min
            {
                get { return MinInternal; }
            }

            public float Avg
            {
                get { return AvgInternal; }
            }

            public Point HotSpot
            {
                get { return HotSpotInternal; }
            }

            public Point ColdSpot
            {
                get { return ColdSpotInternal; }
            }

            public float Area
            {
                get { return MeasuredValueInternal; }
            }

            #endregion
        }

        internal class MarkerPolyline : Marker, IMarkerPolyline
        {
            private Point[] _points;

            public MarkerPolyline(string name, LocalThermalParams thermalParams, Point[] points)
                : base(name, thermalParams)
            {
                _points = points;
            }

            public override MarkerType Type
            {
                get { return MarkerType.Polyline; }
            }

            #region IMarkerPolyline Members
            public Point[] Points
            {
                get
                {
                    // Copied on each call for the same reason as in MarkerPolygon.
                    return (Point[])_points.Clone();
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Max
            {
                get { return MaxInternal; }
            }

            public float Min
            {
                get { return MinInternal; }
            }

            public float Avg
            {
                get { return AvgInternal; }
            }

            public Point HotSpot
            {
                get { return HotSpotInternal; }
            }

            public Point ColdSpot
            {
                get { return ColdSpotInternal; }
            }

            /// <summary>
            /// The polyline reports MeasuredValueInternal as Length, where the closed shapes report
            /// it as Area.
            /// </summary>
            public float Length
            {
                get { return MeasuredValueInternal; }
            }


            #endregion
        }

        /// <summary>
        /// Ordered list of markers for one image. Only AddInternal and the internal Clear change
        /// it, and the public editing members all throw.
        /// </summary>
        internal class MarkerCollection : IMarkerCollection
        {
            #region Entry Collection
            readonly List<IMarker> _entries = new List<IMarker>();
            #endregion

            public MarkerCollection(ThermalImage owner)
            {
                Owner = owner;
            }

            public IThermalImage Owner { get; private set; }

            #region IMarkerCollection Members
            public int Count
            {
                get { return _entries.Count; }
            }

            public IMarker this[int index]
            {
                get { return _entries[index]; }
            }

            /// <summary>
            /// Returns the first match by ordinal, case-sensitive name comparison, and throws when
            /// no marker has that name, unlike IndexOf.
            /// </summary>
            public IMarker this[string name]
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

            /// <summary>
            /// This collection provides no name generation, and all three Next*Name getters throw.
            /// </summary>
            public string NextSpotName
            {
                get { throw new InvalidProgramException(); }
            }

            public string NextAreaName
            {
                get { throw new InvalidProgramException(); }
            }

            public string NextPolylineName
            {
                get { throw new InvalidProgramException(); }
            }

            /// <summary>
            /// Returns the position of the first marker whose name matches exactly, or -1. With
            /// entries "Sp1" then "Ar1", IndexOf("Ar1") gives 1 and IndexOf("ar1") gives -1,
            /// because the comparison is case-sensitive.
            /// </summary>
            public int IndexOf(string name)
            {
                for (int i = 0; i < _entries.Count; ++i)
                {
                    if (String.Equals(_entries[i].Name, name))
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// No duplicate-name check, so a second marker with an existing name is reachable by
            /// index but never by name lookup.
            /// </summary>
            internal void AddInternal(IMarker marker)
            {
                _entries.Add(marker);
            }

            public void Add(IMarker marker)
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

            /// <summary>
            /// The public, ClearType-based clear throws, and only the internal overload below
            /// empties the list.
            /// </summary>
            public void Clear(ClearType clearType)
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
            /// Enumerates the live list, so changing it mid-enumeration makes the enumerator throw.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return _entries.GetEnumerator();
            }

            #endregion
        }
    }
}
