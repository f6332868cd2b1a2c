/*
 * Builds a read-only, per-frame view of thermal measurements. For one IR frame, it copies the
 * owner file's marker and delta definitions into its own objects and fills in their temperatures.
 * The constructor builds markers first: a whole-frame rectangle named "global", then the file's
 * markers. Each marker goes through Sync, which reads raw AD values for the marker's shape from
 * the frame and converts them with the owner's temperature calculator. Deltas are built next,
 * because each one reads computed values from markers found by name in this image's collection.
 * Public setters and mutators throw InvalidProgramException; only the internal AddInternal and
 * Clear change the collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Teltario.ThermalImageFile;
using ValueType = Teltario.ThermalImageFile.ValueType;

namespace Mivatia.AnalyzIRFileSDK
{
    internal class ThermalImage : IThermalImage
    {
        public IThermalImageFile Owner { get; private set; }

        private MarkerCollection _markers;
        public IMarkerCollection Markers { get { return _markers; } }

        private DeltaCollection _deltas;
        public IDeltaCollection Deltas { get { return _deltas; } }

        /// <summary>
        /// Source of the raw AD values for every marker region, so all temperatures in this image
        /// describe this one frame.
        /// </summary>
        private IRFrame _irFrame;

        internal ThermalImage(ThermalImageFile owner, IRFrame irFrame)
        {
            Owner = owner;
            _irFrame = irFrame;

            // Markers must be built and synced before deltas. Sync(Delta) looks markers up by name
            // in _markers, and the name indexer throws if the name is not yet present.
            _markers = new MarkerCollection(this);
            InitMarkerCollection();

            _deltas = new DeltaCollection(this);
            InitDeltaCollection();
        }

        public DateTime GetShotTime()
        {
            // DateTime.ToUniversalTime converts Local or Unspecified times from local time and
            // returns Utc-kind times unchanged.
            return _irFrame.Time.ToUniversalTime();
        }

        private void InitMarkerCollection()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending
            // duplicates.
            _markers.Clear();

            // These values have no effect on the result: LocalParams is false, so Sync uses the
            // file-wide parameters. 273.15 + 20 gives 293.15, a 20 °C reflected temperature in
            // kelvin.
            LocalThermalParams thermalParams = new LocalThermalParams();
            thermalParams.Emissivity = 1.0f;
            thermalParams.Distance = 1.0f;
            thermalParams.ReflTemp = 273.15f + 20.0f;
            thermalParams.LocalParams = false;

            Size thermalSize = Owner.GetThermalSize();
            // The global rectangle spans (0, 0) to the file's thermal width and height, and it is
            // added before any file marker, so it sits at index 0.
            Marker marker = new MarkerRectangle(this, "global", thermalParams, new Rectangle(0, 0, thermalSize.Width, thermalSize.Height));
            Sync(marker);
            _markers.AddInternal(marker);

            // Each file marker is recreated as this image's own marker type with the same name,
            // parameters and geometry, so its temperatures are measured on this frame.
            foreach (IMarker m in Owner.Markers)
            {
                switch (m.Type)
                {
                    case MarkerType.Spot:
                        // The `as` cast relies on Type matching the interface the marker
                        // implements; a mismatch yields null and a NullReferenceException when
                        // Point is read.
                        marker = new MarkerSpot(this, m.Name, m.ThermalParams, (m as IMarkerSpot).Point);
                        break;
                    case MarkerType.Rectangle:
                        marker = new MarkerRectangle(this, m.Name, m.ThermalParams, (m as IMarkerRectangle).Rectangle);
                        break;
                    case MarkerType.Ellipse:
                        marker = new MarkerEllipse(this, m.Name, m.ThermalParams, (m as IMarkerEllipse).Rectangle);
                        break;
                    case MarkerType.Polyline:
                        marker = new MarkerPolyline(this, m.Name, m.ThermalParams, (m as IMarkerPolyline).Points);
                        break;
                    case MarkerType.Polygon:
                        marker = new MarkerPolygon(this, m.Name, m.ThermalParams, (m as IMarkerPolygon).Points);
                        break;
                    default:
                        // Marker types not listed are skipped entirely, so they do not appear in
                        // this image's collection.
                        continue;
                }

                Sync(marker);
                _markers.AddInternal(marker);
            }
        }

        /// <summary>
        /// Measures a marker's region on this frame and converts it to temperatures, writing the
        /// results into the marker's internal fields.
        /// </summary>
        private void Sync(Marker marker)
        {
            MarkerADPoint adValue = MarkerADPoint.Empty;
            // When the frame reports no AD data for the shape, the marker keeps its constructor
            // defaults (313.15, 293.15 and 303.15 for max, min and average).
            if (GetADValue(marker, out adValue))
            {
                ThermalParams thermalParams = Owner.GetThermalParams();
                LocalThermalParams markerThermalParams = marker.ThermalParams;

                // Only the emissivity, distance and reflected temperature are overridden per
                // marker; all other parameters come from the file.
                if (markerThermalParams.LocalParams)
                {
                    thermalParams.Emissivity = markerThermalParams.Emissivity;
                    thermalParams.Distance = markerThermalParams.Distance;
                    thermalParams.ReflTemp = markerThermalParams.ReflTemp;
                }

                // The cast is valid because the constructor only accepts a ThermalImageFile as
                // owner.
                MarkerTemperaturePoint tempPoint = (Owner as ThermalImageFile).TemperatureCalculator.GetTemperature(
                    adValue, thermalParams);

                marker.MaxInternal = tempPoint.Max.Value;
                marker.MinInternal = tempPoint.Min.Value;
                marker.AvgInternal = tempPoint.Avg;

                // The hot and cold spots are the pixel positions at which the calculator found the
                // maximum and minimum.
                marker.HotSpotInternal = new Point(tempPoint.Max.X, tempPoint.Max.Y);
                marker.ColdSpotInternal = new Point(tempPoint.Min.X, tempPoint.Min.Y);

                // Area and Length on the shaped markers return this field, so they read 0 after a
                // successful sync.
                marker.MeasuredValueInternal = 0;
            } 
        }

        /// <summary>
        /// Dispatches to the IRFrame reader that matches the marker's shape and passes the marker's
        /// geometry. Returns false with Empty for unrecognised types, which leaves Sync's results
        /// untouched.
        /// </summary>
        private bool GetADValue(Marker marker, out MarkerADPoint value)
        {
            switch (marker.Type)
            {
                case MarkerType.Spot:
                    return _irFrame.GetSpotAD((marker as MarkerSpot).Point, false, out value);
                case MarkerType.Rectangle:
                    return _irFrame.GetRectangleAD((marker as MarkerRectangle).Rectangle, false, out value);
                case MarkerType.Ellipse:
                    return _irFrame.GetEllipseAD((marker as MarkerEllipse).Rectangle, false, out value);
                case MarkerType.Polyline:
                    return _irFrame.GetPolylineAD((marker as MarkerPolyline).Points, false, out value);
                case MarkerType.Polygon:
                    return _irFrame.GetPolygonAD((marker as MarkerPolygon).Points, false, out value);
                default:
                    value = MarkerADPoint.Empty;
                    return false;
            }
        }

        private void InitDeltaCollection()
        {
            _deltas.Clear();

            // Each delta keeps the file delta's name and parameters; its Value is computed here
            // from this frame's markers.
            foreach (IDelta d in Owner.Deltas)
            {
                Delta delta = new Delta(this, d.Name, d.DeltaParams);

                Sync(delta);
                _deltas.AddInternal(delta);
            }
        }

        /// <summary>
        /// Computes source minus destination. Each side is either the fixed temperature stored in
        /// DeltaParams, when its name is "TRef", or a chosen statistic of a marker in this image.
        /// </summary>
        private void Sync(Delta delta)
        {
            DeltaParams deltaParams = delta.DeltaParams;
            float srcValue = 0, destValue = 0;
            // The "TRef" check runs before any marker lookup, so a marker actually named "TRef"
            // can never be used as a delta endpoint.
            if (deltaParams.SrcName == "TRef") 
            {
                srcValue = deltaParams.SrcTemp;
            } else
            {
                // Delta sources are resolved against this frame's _markers, so the values read here
                // are what Sync(Marker) computed for this frame.
                IMarker srcMarker = _markers[deltaParams.SrcName];
                // There is no default case. A value type other than Max, Min or Average leaves
                // srcValue at 0. A missing marker name throws from the indexer before this switch
                // runs.
                switch (deltaParams.SrcValueType)
                {
                    case ValueType.Max:
                        srcValue = (srcMarker as Marker).MaxInternal;
                        break;
                    case ValueType.Min:
                        srcValue = (srcMarker as Marker).MinInternal;
                        break;
                    case ValueType.Average:
                        srcValue = (srcMarker as Marker).AvgInternal;
                        break;
                }
            }

            if (deltaParams.DestName == "TRef")
            {
                destValue = deltaParams.DestTemp;
            }
            else
            {
                IMarker destMarker = _markers[deltaParams.DestName];
                switch (deltaParams.DestValueType)
                {
                    case ValueType.Max:
                        destValue = (destMarker as Marker).MaxInternal;
                        break;
                    case ValueType.Min:
                        destValue = (destMarker as Marker).MinInternal;
                        break;
                    case ValueType.Average:
                        destValue = (destMarker as Marker).AvgInternal;
                        break;
                }
            }

            // Example: a source marker with Max 313.15 and a TRef destination of 293.15 give a
            // Value of 20.
            delta.Value = srcValue - destValue;
        }

        /// <summary>
        /// Common base for the shape markers. It holds the name, the local parameters and the
        /// measured results that Sync writes through the internal setters. Name and ThermalParams
        /// are fixed at construction; their public setters throw.
        /// </summary>
        internal abstract class Marker : IMarker
        {
            public IThermalImage Owner { get; private set; }

            private string _name;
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

            private LocalThermalParams _thermalParams;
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

            internal float MaxInternal { get; set; }
            internal float MinInternal { get; set; }
            internal float AvgInternal { get; set; }
            internal Point HotSpotInternal { get; set; }
            internal Point ColdSpotInternal { get; set; }
            internal float MeasuredValueInternal { get; set; }

            public Marker(ThermalImage owner, string name, LocalThermalParams thermalParams)
            {
                Owner = owner;

                _name = name;
                _thermalParams = thermalParams;

                // Placeholder results in kelvin (40, 20 and 30 °C). They stay visible whenever
                // Sync cannot read AD data for the marker.
                MaxInternal = 40.0f + 273.15f;
                MinInternal = 20.0f + 273.15f;
                AvgInternal = 30.0f + 273.15f;

                HotSpotInternal = Point.Empty;
                ColdSpotInternal = Point.Empty;

                MeasuredValueInternal = 0;
            }

            public abstract MarkerType Type { get; }
        }

        internal class MarkerSpot : Marker, IMarkerSpot
        {
            private Point _point;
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
            /// A spot reports its Max as its single value; for one pixel, max, min and average come
            /// from the same reading.
            /// </summary>
            public float Value { get { return MaxInternal; } }

            public MarkerSpot(ThermalImage owner, string name, LocalThermalParams thermalParams, Point point)
                : base(owner, name, thermalParams)
            {
                _point = point;
            }

            public override MarkerType Type { get { return MarkerType.Spot; } }
        }

        internal class MarkerRectangle : Marker, IMarkerRectangle
        {
            private Rectangle _rectangle;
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

            public float Max { get { return MaxInternal; } }
            public float Min { get { return MinInternal; } }
            public float Avg { get { return AvgInternal; } }
            public Point HotSpot { get { return HotSpotInternal; } }
            public Point ColdSpot { get { return ColdSpotInternal; } }
            /// <summary>
            /// Area returns MeasuredValueInternal, which Sync sets to 0.
            /// </summary>
            public float Area { get { return MeasuredValueInternal; } }

            public MarkerRectangle(ThermalImage owner, string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(owner, name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type { get { return MarkerType.Rectangle; } }
        }

        internal class MarkerEllipse : Marker, IMarkerEllipse
        {
            private Rectangle _rectangle;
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

            public float Max { get { return MaxInternal; } }
            public float Min { get { return MinInternal; } }
            public float Avg { get { return AvgInternal; } }
            public Point HotSpot { get { return HotSpotInternal; } }
            public Point ColdSpot { get { return ColdSpotInternal; } }
            public float Area { get { return MeasuredValueInternal; } }

            public MarkerEllipse(ThermalImage owner, string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(owner, name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type { get { return MarkerType.Ellipse; } }
        }

        internal class MarkerPolygon : Marker, IMarkerPolygon
        {
            private Point[] _points;
            public Point[] Points
            {
                get
                {
                    // The getter returns a copy, so callers cannot change the stored points.
                    // Because Point is a struct, Clone copies every coordinate.
                    return _points.Clone() as Point[];
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Max { get { return MaxInternal; } }
            public float Min { get { return MinInternal; } }
            public float Avg { get { return AvgInternal; } }
            public Point HotSpot { get { return HotSpotInternal; } }
            public Point ColdSpot { get { return ColdSpotInternal; } }
            public float Area { get { return MeasuredValueInternal; } }

            public MarkerPolygon(ThermalImage owner, string name, LocalThermalParams thermalParams, Point[] points)
                : base(owner, name, thermalParams)
            {
                // The array is stored exactly as passed, so the caller's array and this marker
                // share contents until the getter copies it.
                _points = points;
            }

            public override MarkerType Type { get { return MarkerType.Polygon; } }
        }

        internal class MarkerPolyline : Marker, IMarkerPolyline
        {
            private Point[] _points;
            public Point[] Points
            {
                get
                {
                    return _points.Clone() as Point[];
                }
                set
                {
                    throw new InvalidProgramException();
                }
            }

            public float Max { get { return MaxInternal; } }
            public float Min { get { return MinInternal; } }
            public float Avg { get { return AvgInternal; } }
            public Point HotSpot { get { return HotSpotInternal; } }
            public Point ColdSpot { get { return ColdSpotInternal; } }
            /// <summary>
            /// Length is backed by the same field that the area markers use for Area.
            /// </summary>
            public float Length { get { return MeasuredValueInternal; } }

            public MarkerPolyline(ThermalImage owner, string name, LocalThermalParams thermalParams, Point[] points)
                : base(owner, name, thermalParams)
            {
                _points = points;
            }

            public override MarkerType Type { get { return MarkerType.Polyline; } }
        }

        internal class MarkerCollection : IMarkerCollection
        {
            /// <summary>
            /// The list keeps insertion order: the global marker first, then the file's markers in
            /// enumeration order.
            /// </summary>
            private readonly List<IMarker> _entries = new List<IMarker>();

            public IThermalImage Owner { get; private set; }
            public int Count { get { return _entries.Count; } }
            public IMarker this[int index] { get { return _entries[index]; } }
            
            /// <summary>
            /// Linear scan with an ordinal, case-sensitive comparison. With duplicate names the
            /// first match wins, and an absent name throws a plain Exception rather than returning
            /// null.
            /// </summary>
            public IMarker this[string name]
            {
                get
                {
                    for (int i = 0; i < _entries.Count; i++)
                    {
                        if (String.Equals(_entries[i].Name, name))
                        {
                            return _entries[i];
                        }
                    }

                    throw new Exception("name not existed");
                }
            }

            public MarkerCollection(ThermalImage owner)
            {
                Owner = owner;
            }

            /// <summary>
            /// Name generation is not supported on this per-frame view; reading any of these
            /// properties throws.
            /// </summary>
            public string NextSpotName { get { throw new InvalidProgramException(); } }
            public string NextAreaName { get { throw new InvalidProgramException(); } }
            public string NextPolylineName { get { throw new InvalidProgramException(); } }

            public int IndexOf(string name)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    if (String.Equals(_entries[i].Name, name))
                    {
                        return i;
                    }
                }
                // Unlike the name indexer, IndexOf reports a missing name as -1, so it can be used
                // to test for a name before indexing.
                return -1;
            }

            /// <summary>
            /// The only way to add a marker. It performs no duplicate-name check, so callers
            /// control uniqueness.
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

            public void Clear(ClearType clearType)
            {
                throw new InvalidProgramException();
            }

            internal void Clear()
            {
                _entries.Clear();
            }

            /// <summary>
            /// Non-generic enumeration over the stored IMarker items in list order.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return _entries.GetEnumerator();
            }
        }

        /// <summary>
        /// One temperature difference between two markers or reference temperatures. Value is
        /// written only by ThermalImage.Sync(Delta).
        /// </summary>
        internal class Delta : IDelta
        {
            public IThermalImage Owner { get; private set; }
            public string Name { get; private set; }
            public float Value { get; internal set; }

            private DeltaParams _deltaParams;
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

            public Delta(ThermalImage owner, string name, DeltaParams deltaParams)
            {
                Owner = owner;
                Name = name;
                _deltaParams = deltaParams;
            }
        }

        /// <summary>
        /// Same read-only pattern as MarkerCollection: lookups by index or name, public mutators
        /// throw, and only AddInternal and Clear change the list.
        /// </summary>
        internal class DeltaCollection : IDeltaCollection
        {
            private readonly List<IDelta> _entries = new List<IDelta>();

            public IThermalImage Owner { get; private set; }
            public int Count { get { return _entries.Count; } }
            public IDelta this[int index] { get { return _entries[index]; } }

            /// <summary>
            /// Returns the first delta whose name matches ordinally and throws a plain Exception
            /// when none does.
            /// </summary>
            public IDelta this[string name]
            {
                get
                {
                    for (int i = 0; i < _entries.Count; i++)
                    {
                        if (String.Equals(_entries[i].Name, name))
                        {
                            return _entries[i];
                        }
                    }

                    throw new Exception("name not existed");
                }
            }

            public DeltaCollection(ThermalImage owner)
            {
                Owner = owner;
            }

            public string NextDeltaName { get { throw new InvalidProgramException(); } }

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

            public IEnumerator GetEnumerator()
            {
                return _entries.GetEnumerator();
            }
        }
    }
}
