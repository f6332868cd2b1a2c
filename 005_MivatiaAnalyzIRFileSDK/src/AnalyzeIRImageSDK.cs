using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Teltario.ThermalImageFile;
using ValueType = Teltario.ThermalImageFile.ValueType;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// Events are raised only from the private `Do*` methods, each after a null check, so raising
    /// with no subscribers does nothing. The `Handle*` methods chain several `Do*` calls in the
    /// order a given change needs, for example resyncing markers before announcing a rotation.
    /// </summary>
    internal class AnalyzeIRImageSDK : IThermalImageFile, IImageFile, IPaletteCreator, IMarkerFactory, IDeltaFactory
    {
        #region IMarker implementation

        /// <summary>
        /// Base of the five marker wrappers below. It holds the name, the local thermal parameters
        /// and the last measured statistics, which `Sync` copies from the owner's temperature
        /// object of the same name. Subclasses keep their own geometry and hand every change to the
        /// owner's `SetMarker`, rolling the value back if that call reports failure.
        /// </summary>
        internal abstract class Marker : IMarker
        {
            #region Constructor

            /// <summary>
            /// Constructing a marker neither writes the file nor touches the temperature manager.
            /// The initial statistics and empty hot and cold spots stay until the first `Sync`, and
            /// the wrapper still has to go through `Markers.Add` to reach the file.
            /// </summary>
            public Marker(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams)
            {
                this._owner = owner;
                // `Owner` exposes the same instance as `_owner` through the interface type.
                // `_owner` keeps the concrete type so the private owner methods (`RenameMarker`,
                // `SetMarker`, the `Handle*` events) can be called directly.
                this.Owner = owner;
                this._name = name;
                this.thermalParams = thermalParams;

                this.MaxInternal = 313.15f;  // 40.00C
                this.MinInternal = 293.15f;  // 20.00C
                this.AvgInternal = 303.15f;  // 30.00C
                this.HotSpotInternal = Point.Empty;
                this.ColdSpotInternal = Point.Empty;
                this.MeasuredValueInternal = 0f; // 区域或线的物理量值
            }

            #endregion

            #region IMarker Members

            /// <summary>
            /// Each subclass returns a fixed `MarkerType`. `SaveThermalFile`, `SetFileMarker` and
            /// `AddFileMarker` switch on it and then cast to the concrete class, so the value must
            /// match the class that returns it.
            /// </summary>
            public abstract MarkerType Type
            {
                get;
            }

            public IThermalImageFile Owner { get; private set; }

            public string Name
            {
                get
                {
                    return _name;
                }

                set
                {
                    // Assigning the current name returns here, so no rename reaches the file and
                    // no `MarkerRenamed` event is raised.
                    if (string.Equals(_name, value))
                    {
                        return;
                    }

                    string oldName = this._name;
                    // The new name is stored before the owner is called, so `RenameMarker` and any
                    // handler it triggers already see the new name on this wrapper.
                    this._name = value;

                    // `RenameMarker` returns false only when the owner has no file. In that case
                    // the old name is restored and no event is raised, so the wrapper keeps
                    // matching the file.
                    if (_owner.RenameMarker(oldName, this._name))
                    {
                        _owner.HandleMarkerRenamedEvent(oldName, this);
                    }
                    else
                    {
                        this._name = oldName;
                    }
                }
            }

            public LocalThermalParams ThermalParams
            {
                get
                {
                    return thermalParams;
                }

                set
                {
                    // Same commit-or-roll-back pattern as the geometry setters: store the new
                    // parameters, let `SetMarker` rewrite the chunk and remeasure with them, and
                    // restore the old value when that fails.
                    LocalThermalParams oldThermalParams = this.thermalParams;
                    this.thermalParams = value;

                    if (_owner.SetMarker(this))
                    {
                        // `GetReference` in this class returns `Reference.DEFAULT`. This branch
                        // runs only for a marker whose name equals that reference's name, which
                        // resyncs every marker. Any other marker raises its own change and the
                        // changes of deltas that name it.
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            _owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            _owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        this.thermalParams = oldThermalParams;
                    }
                }
            }

            #endregion

            #region Internal Members

            /// <summary>
            /// These hold the statistics from the constructor or the last `Sync`. The public
            /// `IMeasurable` getters below only read them, so the values are as fresh as the last
            /// sync.
            /// </summary>
            internal float MaxInternal { get; set; }
            internal float MinInternal { get; set; }
            internal float AvgInternal { get; set; }
            internal Point HotSpotInternal { get; set; }
            internal Point ColdSpotInternal { get; set; }
            /// <summary>
            /// Backs `Area` and `MarkerPolyline.Length`. The base `Sync` resets it to 0, so both
            /// report 0 once a marker has been synced.
            /// </summary>
            internal float MeasuredValueInternal { get; set; }

            #endregion

            #region Private Members

            /// <summary>
            /// Backing field for `Name`. Outside the constructor it changes only through the `Name`
            /// setter, which keeps the file and the temperature manager in step.
            /// </summary>
            private string _name;
            private AnalyzeIRImageSDK _owner;

            #endregion

            #region Protected Members

            /// <summary>
            /// Protected so subclasses can read the parameters. The public `ThermalParams` setter
            /// is the route that also updates the file and the temperature objects.
            /// </summary>
            protected LocalThermalParams thermalParams;

            #endregion

            #region IMeasurable Members

            public float Area => MeasuredValueInternal;

            public float Max => MaxInternal;

            public float Min => MinInternal;

            public float Avg => AvgInternal;

            public Point HotSpot => HotSpotInternal;

            public Point ColdSpot => ColdSpotInternal;

            #endregion

            #region Private Methods

            /// <summary>
            /// Copies, and does not compute. The temperature object must already be up to date, so
            /// `SetMarker` calls `ReinitSingleObject` and `UpdateSingleMarker` before calling this.
            /// `TempManager` is only created by a successful `Open`, so syncing before that fails
            /// on the null manager.
            /// </summary>
            public virtual void Sync()
            {
                // 所有相关属性值信息均通过调用温度对象计算所得
                MivatiaMarkerTemperatureObject tempObject = this._owner.TempManager.Get(this.Name);
                MaxInternal = tempObject.Max;
                MinInternal = tempObject.Min;
                AvgInternal = tempObject.Average;
                HotSpotInternal = tempObject.MaxPoint;
                ColdSpotInternal = tempObject.MinPoint;
                // No area or length value is taken from the temperature object, so this field is
                // cleared on every sync.
                MeasuredValueInternal = 0;
            }

            #endregion
        }

        #endregion

        #region Concrete IMarker implementations

        /// <summary>
        /// Single-point marker whose geometry is one pixel coordinate in frame space. `RotateImage`
        /// and `MirrorImage` remap it with `RotateSpot` and `MirrorSpot` together with the file's
        /// spot chunk.
        /// </summary>
        internal class MarkerSpot : Marker, IMarkerSpot, IMarker
        {
            private Point _point;

            public MarkerSpot(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams, Point point)
                : base(owner, name, thermalParams)
            {
                _point = point;
            }

            public override MarkerType Type
            {
                get
                {
                    return MarkerType.Spot;
                }
            }

            public Point Point
            {
                get
                {
                    return _point;
                }

                set
                {
                    // An unchanged point returns before `SetMarker`, so there is no file write and
                    // no event. The rectangle and point-array setters have no such check and go
                    // through the owner on every assignment.
                    if (_point == value)
                    {
                        return;
                    }

                    Point oldPoint = this._point;
                    this._point = value;

                    // `Owner` is set once in the constructor. The cast therefore always yields the
                    // collection owner that created this wrapper.
                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetMarker(this))
                    {
                        // Marker setters branch on the reference name, like `ThermalParams`: a
                        // match resyncs all markers through `HandleReferenceChangedEvent`,
                        // otherwise only this marker and its dependent deltas are announced.
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        // Restoring the old point keeps the wrapper equal to what the file holds
                        // when the owner has no file.
                        this._point = oldPoint;
                    }
                }
            }

            public float Value
            {
                get
                {
                    // Max = Avg = Min 这点即是 Value
                    return this.MaxInternal;
                }
            }

            /// <summary>
            /// Adds nothing to the base copy. All five subclasses override `Sync` only to forward
            /// to the base.
            /// </summary>
            public override void Sync()
            {
                base.Sync();
            }
        }

        /// <summary>
        /// Axis-aligned rectangle marker in frame pixel coordinates. `RotateRect` swaps its width
        /// and height for quarter turns, and `MirrorRect` reflects it across the frame.
        /// </summary>
        internal class MarkerRectangle : Marker, IMarkerRectangle, IMarker
        {
            private Rectangle _rectangle;

            public MarkerRectangle(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(owner, name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type
            {
                get
                {
                    return MarkerType.Rectangle;
                }
            }

            public Rectangle Rectangle
            {
                get
                {
                    return _rectangle;
                }

                set
                {
                    // `Rectangle` is a value type, so `oldRect` is an independent copy that the
                    // rollback can restore.
                    Rectangle oldRect = this._rectangle;
                    this._rectangle = value;

                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetMarker(this))
                    {
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        this._rectangle = oldRect;
                    }
                }
            }

            public override void Sync()
            {
                base.Sync();
            }
        }

        /// <summary>
        /// Ellipse marker stored by its bounding rectangle. Its geometry code matches
        /// `MarkerRectangle`, but `Type` makes the file side build an ellipse chunk instead of a
        /// rectangle chunk.
        /// </summary>
        internal class MarkerEllipse : Marker, IMarkerEllipse, IMarker
        {
            private Rectangle _rectangle;

            public MarkerEllipse(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams, Rectangle rectangle)
                : base(owner, name, thermalParams)
            {
                _rectangle = rectangle;
            }

            public override MarkerType Type
            {
                get
                {
                    return MarkerType.Ellipse;
                }
            }

            public Rectangle Rectangle
            {
                get
                {
                    return _rectangle;
                }

                set
                {
                    Rectangle oldRect = this._rectangle;
                    this._rectangle = value;

                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetMarker(this))
                    {
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        this._rectangle = oldRect;
                    }
                }
            }

            public override void Sync()
            {
                base.Sync();
            }
        }

        /// <summary>
        /// Closed polygon marker held as an array of frame points.
        /// </summary>
        internal class MarkerPolygon : Marker, IMarkerPolygon, IMarker
        {
            private Point[] _points;

            public MarkerPolygon(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams, Point[] points)
                : base(owner, name, thermalParams)
            {
                // Unlike the `Points` setter, the constructor keeps the caller's array itself
                // rather than a clone.
                _points = points;
            }

            public override MarkerType Type
            {
                get
                {
                    return MarkerType.Polygon;
                }
            }

            public Point[] Points
            {
                get
                {
                    // Returns a copy so callers cannot change the vertices without the setter and
                    // `SetMarker`. The clone is shallow, but `Point` is a value type, so the copy
                    // is complete.
                    return (Point[])(this._points.Clone());
                }

                set
                {
                    Point[] oldPoints = this._points;
                    // The incoming array is cloned, so the caller may reuse it afterwards. A null
                    // value throws here before any state changes.
                    this._points = (Point[])(value.Clone());

                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetMarker(this))
                    {
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        this._points = oldPoints;
                    }
                }
            }

            public override void Sync()
            {
                base.Sync();
            }
        }

        /// <summary>
        /// Open line through frame points. `Length` reads `MeasuredValueInternal` the same way
        /// `Area` does.
        /// </summary>
        internal class MarkerPolyline : Marker, IMarkerPolyline, IMarker
        {
            private Point[] _points;

            public MarkerPolyline(AnalyzeIRImageSDK owner, string name, LocalThermalParams thermalParams, Point[] points)
                : base(owner, name, thermalParams)
            {
                _points = points;
            }

            public override MarkerType Type
            {
                get
                {
                    return MarkerType.Polyline;
                }
            }

            public Point[] Points
            {
                get
                {
                    return (Point[])(this._points.Clone());
                }

                set
                {
                    Point[] oldPoints = this._points;
                    this._points = (Point[])(value.Clone());

                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetMarker(this))
                    {
                        if (string.Equals(Owner.GetReference().Name, Name))
                        {
                            owner.HandleReferenceChangedEvent();
                        }
                        else
                        {
                            owner.HandleMarkerChangedEvent(this);
                        }
                    }
                    else
                    {
                        this._points = oldPoints;
                    }
                }
            }

            public float Length => this.MeasuredValueInternal;

            public override void Sync()
            {
                base.Sync();
            }
        }

        #endregion

        #region IMarkerCollection implementation

        /// <summary>
        /// Ordered list of marker wrappers with two modes chosen by the owner's `IsMarkersSynced`.
        /// While that flag is false (during `CreateMarkerCollection` and `Close`), adds and removes
        /// touch only the list. While it is true, each change also goes through the owner to update
        /// the file and the temperature manager and to raise events. Once built, index 0 holds the
        /// whole-frame marker.
        /// </summary>
        internal class MarkerCollection : IMarkerCollection, System.Collections.IEnumerable
        {
            public MarkerCollection(AnalyzeIRImageSDK owner)
            {
                Owner = owner;
            }

            public IThermalImageFile Owner { get; private set; }

            public int Count => _entries.Count;

            /// <summary>
            /// A bad index throws `ArgumentOutOfRangeException` from the underlying
            /// `List&lt;T&gt;`.
            /// </summary>
            public IMarker this[int index] => this._entries[index];

            /// <summary>
            /// `string.Equals` compares ordinally and case-sensitively. The first match wins, and
            /// -1 means no entry has the name.
            /// </summary>
            public int IndexOf(string name)
            {
                for (int i = 0; i < _entries.Count; ++i)
                {
                    if (string.Equals(_entries[i].Name, name))
                    {
                        return i;
                    }
                }

                return -1;
            }

            public void Add(IMarker marker)
            {
                AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                // Unsynced mode appends without writing the file or raising `MarkerAdded`.
                // `CreateMarkerCollection` uses this while wrapping markers that already exist in
                // the file.
                if (!owner.IsMarkersSynced)
                {
                    this._entries.Add(marker);
                    return;
                }
                else
                {
                    // `SetMarker` writes or updates the chunk and measures the marker before it is
                    // listed, so `MarkerAdded` subscribers see synced statistics. A name already
                    // present is not rejected: `SetFileMarker` updates the existing chunk, and the
                    // list then holds two wrappers with that name.
                    if (owner.SetMarker(marker))
                    {
                        this._entries.Add(marker);
                        owner.HandleMarkerAddedEvent(marker);
                        return;
                    }
                }

                // Reached only when `SetMarker` returns false, which happens when the owner has no
                // file.
                throw new Exception("add failed");
            }

            public bool Remove(string name)
            {
                int index = -1;
                // The loop does not stop at the first match. With duplicate names, the last
                // matching entry is the one removed.
                for (int i = 0; i < _entries.Count; ++i)
                {
                    if (string.Equals(_entries[i].Name, name))
                    {
                        index = i;
                    }
                }

                if (index == -1)
                {
                    return false;
                }

                RemoveAt(index);
                return true;
            }

            public void RemoveAt(int index)
            {
                IMarker marker = this._entries[index];
                AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                // Unsynced removal drops only the wrapper. The file chunk and the temperature
                // object stay as they are.
                if (!owner.IsMarkersSynced)
                {
                    _entries.RemoveAt(index);
                    return;
                }
                else
                {
                    // `RemoveMarker` also deletes file deltas that name this marker. The entry is
                    // removed before `HandleMarkerRemovedEvent` runs, and that handler then drops
                    // the matching delta wrappers and resyncs the reference if needed.
                    if (owner.RemoveMarker(marker.Name))
                    {
                        this._entries.RemoveAt(index);
                        owner.HandleMarkerRemovedEvent(marker);
                        return;
                    }
                }

                throw new Exception("remove failed");
            }

            /// <summary>
            /// Only `ClearType.AllMarkers` does anything. It walks backwards so removing entry i
            /// leaves the lower, unvisited indices in place, and it keeps the whole-frame marker
            /// named `IRFileSDK.GLOBAL_MARKER`. Each removal goes through `Remove`, so in synced
            /// mode the file and the events follow.
            /// </summary>
            public void Clear(ClearType clearType)
            {
                if (clearType == ClearType.AllMarkers)
                {
                    for (int i = this._entries.Count - 1; i >= 0; --i)
                    {
                        IMarker marker = this._entries[i];
                        if (string.Equals(marker.Name, IRFileSDK.GLOBAL_MARKER))
                        {
                            continue;
                        }
                        else
                        {
                            this.Remove(marker.Name);
                        }
                    }
                }
            }

            /// <summary>
            /// Removes every entry, the whole-frame marker included. `Close` calls it after
            /// clearing `IsMarkersSynced`, so only the list is emptied.
            /// </summary>
            internal void Clear()
            {
                for (int i = this._entries.Count - 1; i >= 0; --i)
                {
                    IMarker marker = this._entries[i];
                    this.Remove(marker.Name);
                }
            }

            #region Private Members

            private readonly List<IMarker> _entries = new List<IMarker>();

            #endregion

            #region IEnumerable Members

            public System.Collections.IEnumerator GetEnumerator()
            {
                return this._entries.GetEnumerator();
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Collects the numbers that follow the prefix into a sorted dictionary, then counts up
            /// from 1 and stops at the first key that differs from the count. Example: names Sp1,
            /// Sp2, Sp4 and Ar1 with prefix Sp give keys 1, 2 and 4; the walk passes 1 and 2, meets
            /// 4 where it expects 3, and returns 3.
            /// </summary>
            private int GetNextIndex(string prefix)
            {
                int index;
                SortedDictionary<int, int> sortedDictionary = new SortedDictionary<int, int>();
                for (int i = 0; i < _entries.Count; ++i)
                {
                    string name = this._entries[i].Name;
                    // Names without the prefix are skipped. Suffixes that do not parse as an int,
                    // such as Sp1a, are skipped as well.
                    if (!name.StartsWith(prefix))
                    {
                        continue;
                    }
                    if (!int.TryParse(name.Substring(prefix.Length), out index))
                    {
                        continue;
                    }
                    // Two names may parse to the same number, for example "Sp1" and "Sp01".
                    sortedDictionary[index] = index;
                }

                // Counting starts at 1, so an empty collection, or one with no prefixed names,
                // yields 1 and the first spot becomes Sp1.
                index = 1;
                foreach (KeyValuePair<int, int> item in sortedDictionary)
                {
                    if (item.Key != index)
                    {
                        break;
                    }
                    index++;
                }

                return index;
            }

            #endregion

            #region IMarkerCollection Members

            /// <summary>
            /// Unlike `IndexOf`, a missing name throws a plain `Exception` instead of returning a
            /// sentinel. Call `IndexOf` first when absence is possible.
            /// </summary>
            public IMarker this[string name]
            {
                get
                {
                    for (int i = 0; i < _entries.Count; ++i)
                    {
                        if (string.Equals(_entries[i].Name, name))
                        {
                            return _entries[i];
                        }
                    }

                    throw new Exception("name not existed");
                }
            }

            /// <summary>
            /// For example, with Sp1 and Sp3 present this yields Sp2, because the gap at 2 is
            /// reused before higher numbers.
            /// </summary>
            public string NextSpotName => string.Format("{0}{1}", SPOT_PREFIX, GetNextIndex(SPOT_PREFIX));

            public string NextAreaName => string.Format("{0}{1}", AREA_PREFIX, GetNextIndex(AREA_PREFIX));

            public string NextPolylineName => string.Format("{0}{1}", POLYLINE_PREFIX, GetNextIndex(POLYLINE_PREFIX));

            #endregion
        }

        #endregion

        #region IDelta implementation

        /// <summary>
        /// Difference between two temperatures. Each side comes from a named marker statistic
        /// (average, max or min) or, when that side's name is `FIXED_TEMP_NAME`, from the
        /// temperature stored in the params. `Value` changes only when `Sync` runs.
        /// </summary>
        internal class Delta : IDelta
        {
            public Delta(AnalyzeIRImageSDK owner, string name, DeltaParams deltaParams)
            {
                Owner = owner;
                Name = name;
                _deltaParams = deltaParams;
            }

            public IThermalImageFile Owner { get; private set; }

            public string Name { get; private set; }

            /// <summary>
            /// Written only by `Sync`. Outside this assembly it is read-only.
            /// </summary>
            public float Value { get; internal set; }

            public DeltaParams DeltaParams
            {
                get
                {
                    return this._deltaParams;
                }

                set
                {
                    // Commit-or-roll-back: `SetDelta` writes the delta chunk and resyncs `Value`
                    // before `DeltaChanged` is raised. The old params are restored when the owner
                    // has no file.
                    DeltaParams oldDeltaParams = this._deltaParams;
                    this._deltaParams = value;

                    AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                    if (owner.SetDelta(this))
                    {
                        owner.HandleDeltaChangedEvent(this);
                    }
                    else
                    {
                        this._deltaParams = oldDeltaParams;
                    }
                }
            }

            /// <summary>
            /// Example: `SrcName` Sp1 with `MaxTemp`, where Sp1's max is 310.5 K, and `DestName`
            /// TRef with `DestTemp` 300 K, give `Value` 10.5. A `ValueType` outside the three
            /// handled cases leaves that side at 0.
            /// </summary>
            public void Sync()
            {
                float srcTemp = 0f, destTemp = 0f;

                if (this._deltaParams.SrcName == FIXED_TEMP_NAME)
                {
                    srcTemp = this._deltaParams.SrcTemp;
                }
                else
                {
                    // A marker side reads the temperature object by name, so the marker must
                    // already exist in `TempManager`. `Open` builds the markers before the deltas
                    // for this reason.
                    MivatiaMarkerTemperatureObject srcObject = (Owner as AnalyzeIRImageSDK).TempManager.Get(this._deltaParams.SrcName);
                    switch (this._deltaParams.SrcValueType)
                    {
                        case ValueType.AvgTemp:
                            srcTemp = srcObject.Average;
                            break;

                        case ValueType.MaxTemp:
                            srcTemp = srcObject.Max;
                            break;

                        case ValueType.MinTemp:
                            srcTemp = srcObject.Min;
                            break;
                    }
                }

                if (this._deltaParams.DestName == FIXED_TEMP_NAME)
                {
                    destTemp = this._deltaParams.DestTemp;
                }
                else
                {
                    MivatiaMarkerTemperatureObject destObject = (Owner as AnalyzeIRImageSDK).TempManager.Get(this._deltaParams.DestName);
                    switch (this._deltaParams.DestValueType)
                    {
                        case ValueType.AvgTemp:
                            destTemp = destObject.Average;
                            break;

                        case ValueType.MaxTemp:
                            destTemp = destObject.Max;
                            break;

                        case ValueType.MinTemp:
                            destTemp = destObject.Min;
                            break;
                    }
                }

                Value = srcTemp - destTemp;
            }

            #region Private Members

            private DeltaParams _deltaParams;

            #endregion
        }

        #endregion

        #region IDeltaCollection implementation

        /// <summary>
        /// Same two-mode list as `MarkerCollection`, switched by the owner's `IsDeltasSynced`:
        /// unsynced changes touch only the list, synced ones also update the file and raise delta
        /// events.
        /// </summary>
        internal class DeltaCollection : IDeltaCollection, System.Collections.IEnumerable
        {
            public DeltaCollection(AnalyzeIRImageSDK owner)
            {
                this.Owner = owner;
            }

            public IThermalImageFile Owner { get; private set; }

            public int Count => this._entries.Count;

            public IDelta this[int index] => this._entries[index];

            public IDelta this[string name]
            {
                get
                {
                    for (int i = 0; i < _entries.Count; ++i)
                    {
                        if (string.Equals(this._entries[i].Name, name))
                        {
                            return this._entries[i];
                        }
                    }

                    throw new Exception("name not existed");
                }
            }

            /// <summary>
            /// Gives De1 for an empty collection, otherwise De followed by the first unused number
            /// counting from 1.
            /// </summary>
            public string NextDeltaName => $"{DELTA_PREFIX}{GetNextIndex(DELTA_PREFIX)}";

            public void Add(IDelta delta)
            {
                AnalyzeIRImageSDK owner = this.Owner as AnalyzeIRImageSDK;
                // Unsynced adds are used by `CreateDeltaCollection` for deltas that already exist
                // in the file.
                if (!owner.IsDeltasSynced)
                {
                    this._entries.Add(delta);
                    return;
                }
                else
                {
                    // `SetDelta` writes or updates the chunk and computes `Value` before the delta
                    // is listed and announced.
                    if (owner.SetDelta(delta))
                    {
                        this._entries.Add(delta);
                        owner.HandleDeltaAddedEvent(delta);
                        return;
                    }
                }

                throw new Exception("add failed");
            }

            public bool Remove(string name)
            {
                int index = -1;
                // As with markers, the scan keeps the last match, so a repeated name removes the
                // later entry.
                for (int i = 0; i < _entries.Count; ++i)
                {
                    if (string.Equals(_entries[i].Name, name))
                    {
                        index = i;
                    }
                }

                if (index == -1)
                {
                    return false;
                }

                RemoveAt(index);
                return true;
            }

            public void RemoveAt(int index)
            {
                IDelta delta = _entries[index];
                AnalyzeIRImageSDK owner = Owner as AnalyzeIRImageSDK;
                if (!owner.IsDeltasSynced)
                {
                    this._entries.RemoveAt(index);
                    return;
                }
                else
                {
                    // The file keeps deltas as marker chunks, so `RemoveDelta` deletes them
                    // through `_file.RemoveMarker`.
                    if (owner.RemoveDelta(delta.Name))
                    {
                        this._entries.RemoveAt(index);
                        owner.HandleDeltaRemovedEvent(delta);
                        return;
                    }
                }

                throw new Exception("remove failed");
            }

            /// <summary>
            /// Walks backwards so each removal leaves the remaining lower indices valid. `Close`
            /// calls it after clearing `IsDeltasSynced`, so only the list is emptied.
            /// </summary>
            internal void Clear()
            {
                for (int i = this._entries.Count - 1; i >= 0; --i)
                {
                    IDelta delta = this._entries[i];
                    Remove(delta.Name);
                }
            }

            #region Private Members

            private readonly List<IDelta> _entries = new List<IDelta>();

            #endregion

            #region IEnumerable Members

            public System.Collections.IEnumerator GetEnumerator()
            {
                return this._entries.GetEnumerator();
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Same numbering rule as `MarkerCollection.GetNextIndex`. For example, De1 and De2
            /// present give 3.
            /// </summary>
            private int GetNextIndex(string prefix)
            {
                int index;
                SortedDictionary<int, int> sortedDictionary = new SortedDictionary<int, int>();
                for (int i = 0; i < _entries.Count; ++i)
                {
                    string name = _entries[i].Name;
                    if (!name.StartsWith(prefix))
                    {
                        continue;
                    }
                    if (!int.TryParse(name.Substring(prefix.Length), out index))
                    {
                        continue;
                    }
                    sortedDictionary[index] = index;
                }

                index = 1;
                foreach (KeyValuePair<int, int> item in sortedDictionary)
                {
                    if (item.Key != index)
                    {
                        break;
                    }
                    index++;
                }

                return index;
            }

            #endregion
        }

        #endregion

        #region IThermalImageFile implementation

        public event EventHandler ReferenceChanged;

        public event MarkerEventHandler MarkerAdded;

        public event MarkerEventHandler MarkerChanged;

        public event MarkerEventHandler MarkerRenamed;

        public event MarkerEventHandler MarkerRemoved;

        public event DeltaEventHandler DeltaAdded;

        public event DeltaEventHandler DeltaChanged;

        public event DeltaEventHandler DeltaRemoved;

        public event EventHandler ImageChanged;

        public event EventHandler PaletteChanged;

        public event EventHandler GainChanged;

        public event EventHandler RotationTypeChanged;

        public event EventHandler MirrorTypeChanged;

        public event EventHandler ViewInfoChanged;

        public event EventHandler MappingInfoChanged;

        public event EventHandler AlarmChanged;

        /// <summary>
        /// Collections start empty and unsynced, and no file is open, so `IsValid` stays false
        /// until `Open` succeeds. `TempManager` is left null here and is created by `Open`.
        /// </summary>
        public AnalyzeIRImageSDK()
        {
            this._isMarkersSynced = false;
            this._markers = new MarkerCollection(this);
            this._isDeltasSynced = false;
            this._deltas = new DeltaCollection(this);
            this._referenceCache = Reference.DEFAULT;
            this._thermalImageCache = null;
            this._paletteImageCache = null;
            this._visualImageCache = null;
            this._coverImageCache = null;
            this._markerChanged = true;
            this._deltaChanged = true;
            this._isValid = false;

            // Until `Open` loads a real table, the LUT is the identity, LUT[i] = i, so a raw value
            // of 1000 reads as 1000.
            this.LUT = new float[IRFileSDK.LUT_SIZE];
            for (int i = 0; i < LUT.Length; ++i)
            {
                LUT[i] = i;
            }

            // 首先创建对象，再行读取至本地，重写先前文件的方法
            this._file = new JPGIRFileSDK(MivatiaFileCreateMode.LUT);
        }

        /// <summary>
        /// Set by the setters that change the file and by rotation and mirroring. `SaveThermalFile`
        /// writes only when it is true and clears it afterwards.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Holds the per-marker temperature objects. A new manager replaces the old one on each
        /// successful `Open`, and it is null before the first.
        /// </summary>
        private TemperatureObjectManager TempManager
        {
            get
            {
                return _tempManager;
            }

            set
            {
                _tempManager = value;
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
        }

        /// <summary>
        /// Set to `IRFmt` by a successful `Open` and never changed elsewhere.
        /// </summary>
        public Teltario.ThermalImageFile.FileType FileType
        {
            get
            {
                return this._fileType;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no file object.
        /// </summary>
        public string FileName
        {
            get
            {
                return this._file == null ? string.Empty : this._file.Name;
            }
        }

        public IMarkerCollection Markers
        {
            get
            {
                return _markers;
            }

            private set
            {
                _markers = value;
            }
        }

        public IDeltaCollection Deltas
        {
            get
            {
                return _deltas;
            }

            private set
            {
                _deltas = value;
            }
        }

        /// <summary>
        /// Decides whether the collections write through to the file. It is false while `Open`
        /// builds the collections and while `Close` empties them.
        /// </summary>
        private bool IsMarkersSynced
        {
            get
            {
                return _isMarkersSynced;
            }

            set
            {
                _isMarkersSynced = value;
            }
        }

        private bool IsDeltasSynced
        {
            get
            {
                return _isDeltasSynced;
            }

            set
            {
                _isDeltasSynced = value;
            }
        }

        /// <summary>
        /// Smallest allowed gap between `AutoMax` and `AutoMin`. It is 4 by default, and the two
        /// setters halve it to 2 in fixed scale mode.
        /// </summary>
        private float MinSpan
        {
            get
            {
                return _minSpan;
            }

            set
            {
                _minSpan = value;
            }
        }

        private float[] LUT
        {
            get
            {
                return _lut;
            }

            set
            {
                _lut = value;
            }
        }

        private float AutoMax
        {
            get
            {
                return _autoMax;
            }

            set
            {
                // The gap depends on the scale mode at the moment of assignment, so `SetGain`
                // switches the mode before setting the bounds.
                float limit = this.MinSpan;
                if (_file.ScaleMode == IRFileSDK.SCALE_MODE_FIXED)
                {
                    limit = this.MinSpan / 2;
                }

                // NORVAVAN 曲线为何有超高头部？
                if (value - limit < LUT[0])
                {
                    // Lower clamp leaves room for `AutoMin` above `LUT[0]`. Example with `LUT[0]`
                    // = 250 in auto mode (limit 4): `AutoMax` = 252 becomes 254.
                    value = LUT[0] + limit;
                }

                // Upper clamp to the hottest LUT entry. Because the LUT is indexed by raw value,
                // its last entry is the highest temperature the file can express.
                if (value > LUT[LUT.Length - 1])
                {
                    value = LUT[LUT.Length - 1];
                }

                // `Math.Equals` here resolves to `object.Equals` on boxed floats, which compares
                // the values exactly. An unchanged value skips the palette rebuild.
                if (!Math.Equals(_autoMax, value))
                {
                    this._autoMax = value;

                    // Pushes the lower bound down to keep the gap. Continuing the example, an
                    // `AutoMin` of 253 becomes 254 − 4 = 250.
                    if (_autoMin > _autoMax - limit)
                    {
                        _autoMin = _autoMax - limit;
                    }

                    // Rebuilds the palette with the new bounds and the current isotherm items, so
                    // the next render uses the new range. The thermal cache is not cleared here;
                    // the callers raise the change events that clear it.
                    this._palette = NORVAVANPalettes.UpdatePalette(_palette, _file.InvertedPalette, _autoMax, _autoMin, _palette.IsothermItem1, _palette.IsothermItem2, _palette.IsothermItem3);
                }
            }
        }

        private float AutoMin
        {
            get
            {
                return _autoMin;
            }

            set
            {
                float limit = this.MinSpan;
                if (_file.ScaleMode == IRFileSDK.SCALE_MODE_FIXED)
                {
                    limit = this.MinSpan / 2;
                }

                // NORVAVAN 曲线为何有超低头部？
                if (value < LUT[0])
                {
                    // Lower clamp to the coldest LUT entry.
                    value = LUT[0];
                }

                if (value + limit > LUT[LUT.Length - 1])
                {
                    // Upper clamp leaves room for `AutoMax`. Example with `LUT[last]` = 400 in
                    // auto mode: `AutoMin` = 398 becomes 396.
                    value = LUT[LUT.Length - 1] - limit;
                }

                if (!Math.Equals(_autoMin, value))
                {
                    this._autoMin = value;

                    // Pushes the upper bound up to keep the gap. With `_autoMax` at 397 and
                    // `_autoMin` now 396, `_autoMax` becomes 400.
                    if (_autoMax < _autoMin + limit)
                    {
                        _autoMax = _autoMin + limit;
                    }

                    this._palette = NORVAVANPalettes.UpdatePalette(_palette, _file.InvertedPalette, _autoMax, _autoMin, _palette.IsothermItem1, _palette.IsothermItem2, _palette.IsothermItem3);
                }
            }
        }

        /// <summary>
        /// Reads each thermal parameter straight from the file. Without a file it returns
        /// `ThermalParams.DEFAULT`.
        /// </summary>
        public ThermalParams GetThermalParams()
        {
            if (_file == null)
            {
                return ThermalParams.DEFAULT;
            }

            return new ThermalParams
            {
                ReflTemp = _file.ReflectedTemperature,
                AtmTemp = _file.AtmosphericTemperature,
                Distance = _file.Distance,
                RelHumidity = _file.RelativeHumidity,
                Emissivity = _file.Emissivity,
                ExtOptTemp = _file.ExternalOpticsTemperature,
                ExtOptTrans = _file.ExternalOpticsTransmission
            };
        }

        public bool SetThermalParams(ThermalParams value)
        {
            if (_file == null)
            {
                return false;
            }

            // Writes the global parameters into the file first, because the LUT below is built
            // from the file.
            this._file.ReflectedTemperature = value.ReflTemp;
            this._file.AtmosphericTemperature = value.AtmTemp;
            this._file.Distance = value.Distance;
            this._file.RelativeHumidity = value.RelHumidity;
            this._file.Emissivity = value.Emissivity;
            this._file.ExternalOpticsTemperature = value.ExtOptTemp;
            this._file.ExternalOpticsTransmission = value.ExtOptTrans;
            // The raw-to-temperature table depends on these parameters, so it is rebuilt before
            // any temperature is recomputed.
            this.LUT = LUTHelper.GetLUT(this._file);
            this.IsModified = true;

            // Recomputes the temperature objects with the new LUT before the auto range and the
            // marker statistics are read from them.
            TempManager.Update(_file, LUT);

            // 计算 Global 最大值
            MivatiaMarkerTemperatureObject item = TempManager.Get(IRFileSDK.GLOBAL_MARKER);
            // The whole-frame object drives the gain bounds in every scale mode here. The setters
            // clamp the values and rebuild the palette.
            if (item != null)
            {
                // 自动放缩
                this.AutoMax = item.Max;
                this.AutoMin = item.Min;
            }
            // Resyncs and announces the deltas first, then the markers, from the freshly updated
            // temperature objects.
            this.HandleThermalParamsChangedEvent();

            // 纯自动增益
            if (this.GetGain().Mode == GainMode.Auto)
            {
                // Only auto gain follows the new range on screen, so `GainChanged` (with its image
                // and palette events) is raised only in that mode.
                this.HandleGainChangedEvent();
            }

            return true;
        }

        public CameraInfo GetCameraInfo()
        {
            if (_file == null)
            {
                return CameraInfo.DEFAULT;
            }

            CameraInfo cameraInfo = new CameraInfo();
            cameraInfo.SerialNo = _file.SeriesNo;
            cameraInfo.Model = _file.CameraName;
            cameraInfo.Company = string.Empty;
            cameraInfo.Company = string.Empty;
            cameraInfo.Brand = string.Empty;
            // Clones the resource bitmap so the caller can dispose the logo without affecting the
            // shared resource.
            cameraInfo.Logo = Mivatia.AnalyzIRFileSDK.Properties.Resources.PictureLogo.Clone() as Bitmap;

            return cameraInfo;
        }

        public bool SetCameraInfo(CameraInfo value)
        {
            if (_file == null)
            {
                return false;
            }

            _file.SeriesNo = value.SerialNo;
            _file.CameraName = value.Model;
            IsModified = true;

            return true;
        }

        /// <summary>
        /// Later calls return the cached bitmap itself, so callers share one instance and should
        /// not dispose it. `SetCoverImage` drops the cache.
        /// </summary>
        public Bitmap GetCoverImage()
        {
            if (_file == null)
            {
                return null;
            }

            if (_coverImageCache != null)
            {
                return _coverImageCache;
            }

            _coverImageCache = new Bitmap(_file.CoverImage.Clone() as Image);

            return _coverImageCache;
        }

        public bool SetCoverImage(Bitmap value)
        {
            if (value == null || _file == null)
            {
                return false;
            }

            _coverImageCache = null;
            // The image is re-encoded as JPEG into a `MemoryStream` that is left open, because an
            // image made by `Image.FromStream` needs its stream for its whole lifetime.
            MemoryStream ms = new MemoryStream();
            value.Save(ms, ImageFormat.Jpeg);
            _file.CoverImage = Image.FromStream(ms);
            IsModified = true;

            return true;
        }

        /// <summary>
        /// Decodes the embedded visual image once and caches it. It returns null when the file has
        /// none. `SetVisualImage`, rotation and mirroring clear the cache.
        /// </summary>
        public Bitmap GetVisualImage()
        {
            if (_file == null)
            {
                return null;
            }

            if (_visualImageCache != null)
            {
                return _visualImageCache;
            }

            if (_file.GetDCImage() == null)
            {
                return null;
            }

            _visualImageCache = new Bitmap(_file.GetDCImage() as MemoryStream);

            return _visualImageCache;
        }

        public bool SetVisualImage(Bitmap value)
        {
            if (_file == null)
            {
                return false;
            }

            MemoryStream stream = new MemoryStream();
            // Visual images set here are stored as BMP, while cover images and rotated or mirrored
            // visual images are stored as JPEG.
            value.Save(stream, ImageFormat.Bmp);
            _file.SetDCImage(stream);
            _visualImageCache = null;
            IsModified = true;

            return true;
        }

        public Bitmap GetPaletteImage()
        {
            if (_file == null)
            {
                return null;
            }

            // Builds a new strip from the current palette with `ToImage(1, 256)` on every call.
            // Nothing is cached, and the caller owns the result.
            return new Bitmap(_palette.ToImage(1, 256));
        }

        public Bitmap GetThermalImage()
        {
            // Records whether the cache was rebuilt in this call, so picture-in-picture mode
            // renders at most once per call.
            bool refresh = false;
            if (_thermalImageCache == null)
            {
                refresh = true;
                RefreshThermalImage();
            }

            // In picture-in-picture mode the palette render is refreshed on each call even when it
            // is cached, then composed with the visual image. The other modes return the cache.
            if (_file.ImageMode == MivatiaCommons.PICTURE_IN_PICTURE)
            {
                if (!refresh)
                {
                    RefreshThermalImage();
                }

                if (_file.Threshold.Enabled)
                {
                    // Isotherm view: `SetAlpha` makes pixels outside the threshold range
                    // transparent, then the thermal layer is merged over the visual image clipped
                    // to the mapping area.
                    RectangleF pInP = GetMappingInfo().MappingArea;
                    ViewInfo viewInfo = GetViewInfo();
                    float max = viewInfo.Max;
                    float min = viewInfo.Min;
                    // The work is done on clones inside using blocks so the cached thermal and
                    // visual bitmaps stay intact. The returned bitmap is a fresh copy that the
                    // caller owns.
                    using (Bitmap thermalClone = _thermalImageCache.Clone() as Bitmap)
                    using (Bitmap thermalImageClone = SetAlpha(thermalClone, max, min))
                    using (Image merged = ImageHelper.MergeImage(ImageHelper.ClipImage(this.GetVisualImage().Clone() as Bitmap, pInP), thermalImageClone))
                    {
                        return new Bitmap(merged);
                    }
                }
                else if (_file.Transparency != 255)
                {
                    // Fusion view, using the same test as `GetViewInfo`: the thermal layer is
                    // merged without threshold masking.
                    RectangleF pInP = GetMappingInfo().MappingArea;
                    using (Bitmap thermalClone = _thermalImageCache.Clone() as Bitmap)
                    using (Image merged = ImageHelper.MergeImage(ImageHelper.ClipImage(this.GetVisualImage().Clone() as Bitmap, pInP), thermalClone))
                    {
                        return new Bitmap(merged);
                    }
                }
                else
                {
                    // An opaque picture-in-picture view returns the shared cache, as the other
                    // modes do.
                    return _thermalImageCache;
                }
            }
            else
            {
                return _thermalImageCache;
            }
        }

        public LensInfo GetLensInfo()
        {
            // Lens data is not kept. The setter returns false so callers can tell that nothing was
            // stored.
            return LensInfo.DEFAULT;
        }

        public bool SetLensInfo(LensInfo value)
        {
            return false;
        }

        public TempRange GetTempRange()
        {
            if (_file == null)
            {
                return TempRange.DEFAULT;
            }

            // The file's measuring range bounds (`RangMax`, `RangMin`), separate from the gain
            // bounds in `GetGain`.
            return new TempRange
            {
                Max = _file.RangMax,
                Min = _file.RangMin
            };
        }

        public bool SetTempRange(TempRange value)
        {
            if (_file == null)
            {
                return false;
            }

            this._file.RangMax = value.Max;
            this._file.RangMin = value.Min;
            this.IsModified = true;

            return true;
        }

        public Size GetThermalSize()
        {
            if (_file == null)
            {
                return new Size(0, 0);
            }

            return new Size(this._file.Width, this._file.Height);
        }

        public bool SetThermalSize(Size value)
        {
            if (_file == null)
            {
                return false;
            }

            // Changes only the stored size. The frame, the markers and the LUT are left untouched.
            this._file.Width = value.Width;
            this._file.Height = value.Height;
            this.IsModified = true;

            return true;
        }

        public GeoLocation GetGeoLocation()
        {
            if (_file == null)
            {
                return GeoLocation.DEFAULT;
            }

            // GPS counts as valid only when both coordinates are non-zero, so a point on the
            // equator or the prime meridian reads as invalid. Direction is reported as 0.
            GeoLocation geoLocation = GeoLocation.DEFAULT;
            geoLocation.Longitude = _file.Longitude;
            geoLocation.Latitude = _file.Latitude;

            // NORVAVAN 不存储高度和方向...
            geoLocation.IsGPSValid = geoLocation.Longitude != 0 && geoLocation.Latitude != 0;
            geoLocation.Direction = 0;
            return geoLocation;
        }

        public bool SetGeoLocation(GeoLocation value)
        {
            if (_file == null)
            {
                return false;
            }

            _file.Longitude = value.Longitude;
            _file.Latitude = value.Latitude;
            IsModified = true;

            return true;
        }

        public DateTime GetShotTime()
        {
            if (_file == null)
            {
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }

            // The epoch value above is what callers get when there is no file.
            return _file.StartTime;
        }

        public bool SetShotTime(DateTime value)
        {
            if (_file == null)
            {
                return false;
            }

            // Start and stop times are both set to the shot time, so a single image has no
            // duration.
            _file.StartTime = value;
            _file.StopTime = value;
            IsModified = true;

            return true;
        }

        public DateTime GetModifiedTime()
        {
            // NORVAVAN 不处理方法
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public AudioAnnotation GetAudioAnnotation()
        {
            if (_file == null)
            {
                return new AudioAnnotation(false, AudioType.Empty, null);
            }

            // `Read` copies from the stream's current position up to `Length` bytes. An empty
            // stream gives `exist` false and an empty array, and the type is reported as WAV
            // either way.
            var audioStream = _file.GetAudio() as MemoryStream;

            // 本文件中仅有 WAV
            bool exist = audioStream.Length != 0;
            var type = AudioType.Wave;
            byte[] data = new byte[audioStream.Length];
            audioStream.Read(data, 0, (int)audioStream.Length);

            return new AudioAnnotation(exist, type, data);
        }

        public bool SetAudioAnnotation(AudioAnnotation value)
        {
            if (_file == null)
            {
                return false;
            }

            // Wraps the annotation bytes in a stream for the file. A null `Data` makes the
            // `MemoryStream` constructor throw `ArgumentNullException`.
            MemoryStream stream = new MemoryStream(value.Data);
            _file.SetAudio(stream);
            IsModified = true;

            return true;
        }

        public string GetNoteAnnotation()
        {
            if (_file == null)
            {
                return string.Empty;
            }

            return this._file.Annotation;
        }

        public bool SetNoteAnnotation(string value)
        {
            if (_file == null)
            {
                return false;
            }

            this._file.Annotation = value;
            this.IsModified = true;

            return true;
        }

        public string[] GetTagAnnotation()
        {
            if (_file == null)
            {
                return new string[] { };
            }

            // Tags live in the file's QRCode field, separated by newlines. Empty entries are
            // dropped, so "a\n\nb" reads back as two tags, a and b.
            return GetUserData(USER_DATA_KEY_TAG).Split(new string[] { USER_DATA_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool SetTagAnnotation(string[] value)
        {
            if (_file == null)
            {
                return false;
            }

            // Joins the tags with a newline through `SetUserData`. A tag that itself contains a
            // newline comes back from `GetTagAnnotation` as two tags.
            return SetUserData(USER_DATA_KEY_TAG, string.Join(USER_DATA_SEPARATOR, value));
        }

        public bool GetFavorite()
        {
            if (_file == null)
            {
                return false;
            }

            // True only for exactly "Y", which is what `GetUserData` produces from
            // `AttentionFlag`.
            return USER_DATA_FAVORITE_YES.Equals(GetUserData(USER_DATA_KEY_FAVORITE));
        }

        public bool SetFavorite(bool value)
        {
            if (_file == null)
            {
                return false;
            }

            return SetUserData(USER_DATA_KEY_FAVORITE, value ? USER_DATA_FAVORITE_YES : USER_DATA_FAVORITE_NO);
        }

        public string[] GetGroupFiles()
        {
            // Group files, timer data, references, alarms and zoom are not kept in this format.
            // The getters return empty or default values and the setters return false.
            return new string[] { };
        }

        public bool SetGroupFiles(string[] value)
        {
            return false;
        }

        public TimerFileInfo GetTimerFileInfo()
        {
            return null;
        }

        public bool SetTimerFileInfo(TimerFileInfo value)
        {
            return false;
        }

        public Reference GetReference()
        {
            // Returns the default reference every time. Marker setters and rename handling compare
            // marker names against it.
            return Reference.DEFAULT;
        }

        public bool SetReference(Reference value)
        {
            return false;
        }

        public Gain GetGain()
        {
            if (_file == null)
            {
                return Gain.DEFAULT;
            }

            Gain gain = new Gain();
            // Maps the file's scale mode to a gain mode. Manual reports `_scaleMax` and
            // `_scaleMin` (the values written back on save), Auto reports the clamped `AutoMax`
            // and `AutoMin`, and intelligent mode leaves Max and Min unset.
            if (_file.ScaleMode == IRFileSDK.SCALE_MODE_FIXED)
            {
                gain.Mode = GainMode.Manual;
                gain.Max = this._scaleMax;
                gain.Min = this._scaleMin;
            }
            else if (_file.ScaleMode == IRFileSDK.SCALE_MODE_AUTO)
            {
                gain.Mode = GainMode.Auto;
                gain.Max = AutoMax;
                gain.Min = AutoMin;
            }
            else if (_file.ScaleMode == IRFileSDK.SCALE_MODE_INTELLIGENT)
            {
                gain.Mode = GainMode.OnlyOne;
            }
            // The span settings are reported from the fields stored by `SetGain` in every mode.
            gain.FixedSpan = _fixedSpan;
            gain.Span = _gainSpan;

            return gain;
        }

        public bool SetGain(Gain value)
        {
            if (_file == null)
            {
                return false;
            }

            if (value.Mode == GainMode.Manual)
            {
                // The scale mode is switched before the bounds are assigned, because the
                // `AutoMax`/`AutoMin` setters read it to choose the gap: 2 in fixed mode, 4
                // otherwise.
                _file.ScaleMode = IRFileSDK.SCALE_MODE_FIXED;
                // `Max` is assigned before `Min`, so the result can differ from the request.
                // Example in fixed mode with `AutoMin` 300 and a request of Max 299, Min 298:
                // `AutoMax` becomes 299 and drags `AutoMin` to 297, then `AutoMin` becomes 298 and
                // pushes `AutoMax` to 300.
                AutoMax = value.Max;
                AutoMin = value.Min;
            }
            else if (value.Mode == GainMode.Auto)
            {
                _file.ScaleMode = IRFileSDK.SCALE_MODE_AUTO;
                // Only the whole-frame object is remeasured with the current LUT, so the auto
                // range reflects the current frame and parameters.
                TempManager.UpdateSingleMarker(_file, IRFileSDK.GLOBAL_MARKER, this.LUT);
                MivatiaMarkerTemperatureObject tempObject = TempManager.Get(IRFileSDK.GLOBAL_MARKER);
                AutoMax = tempObject.Max;
                AutoMin = tempObject.Min;

                // NORVAVAN 自动放缩情况下固定差值变灰不可用，这里强制设置为 false
                value.FixedSpan = false;
            }
            else if (value.Mode == GainMode.OnlyOne)
            {
                // Intelligent mode changes only the mode; the previous `AutoMax`/`AutoMin` carry
                // over into the stored scale below.
                _file.ScaleMode = IRFileSDK.SCALE_MODE_INTELLIGENT;
            }

            // NORVAVAN 中 ScaleMax 存储最高值和最低值两个0..255椭圆区间
            // 通过调色板观察到，高位0对应浅色，最低位0255对应深色，虽命名为最大值和最小值一样
            _scaleMax = AutoMax;
            // The stored scale mirrors the effective bounds in every mode. `SaveThermalFile`
            // writes it to the file only outside auto mode.
            _scaleMin = AutoMin;

            _gainSpan = value.Span;
            // In auto mode `value.FixedSpan` was forced to false above, so the stored flag is
            // false as well.
            _fixedSpan = value.FixedSpan;

            // Rebuilds the palette from the stored bounds, keeping its inversion and isotherm
            // items, so the next render uses the new gain.
            _palette = NORVAVANPalettes.UpdatePalette(_palette, _palette.InvertedPalette, _scaleMax, _scaleMin, _palette.IsothermItem1, _palette.IsothermItem2, _palette.IsothermItem3);

            IsModified = true;
            // Clears the thermal cache and raises `ImageChanged`, then `GainChanged`.
            // `PaletteChanged` is raised as well when the alarm type is not Standard.
            DoGainChanged();

            return true;
        }

        public Alarm GetAlarm()
        {
            return Alarm.DEFAULT;
        }

        public bool SetAlarm(Alarm value)
        {
            return false;
        }

        public Palette GetPalette()
        {
            if (_file == null)
            {
                return Palette.DEFAULT;
            }

            // Converts the current palette, with its inversion and bounds, into the interface's
            // `Palette` form.
            return Helper.Instance.ConvertNORVAVANPaletteToPalette(_palette);
        }

        public bool SetPalette(Palette value)
        {
            if (_file == null)
            {
                return false;
            }

            // `RefNo` selects the palette. Inversion and name are written to the file so they are
            // saved with it.
            var norvavanPalette = NORVAVANPalettes.GetPalette(value.RefNo);
            _file.InvertedPalette = value.Inverted;
            _file.PalName = norvavanPalette.Name;

            // For the same palette only the inversion changes and the current isotherm items are
            // kept. A different palette brings its own isotherm items. Both paths keep the current
            // `ScaleMax`/`ScaleMin`, so changing the palette leaves the gain alone.
            if (norvavanPalette.Name.Equals(this._palette.Name))
            {
                this._palette = NORVAVANPalettes.UpdatePalette(_palette, value.Inverted, _palette.ScaleMax, _palette.ScaleMin, _palette.IsothermItem1, _palette.IsothermItem2, _palette.IsothermItem3);
            }
            else
            {
                this._palette = NORVAVANPalettes.UpdatePalette(norvavanPalette, value.Inverted, _palette.ScaleMax, _palette.ScaleMin, norvavanPalette.IsothermItem1, norvavanPalette.IsothermItem2, norvavanPalette.IsothermItem3);
            }
            IsModified = true;
            // Raises `ImageChanged` twice and `PaletteChanged` once: once from `DoImageChanged`,
            // then both from `DoPaletteChanged`.
            HandlePaletteChangedEvent();

            return true;
        }

        public ViewInfo GetViewInfo()
        {
            if (_file == null)
            {
                return ViewInfo.DEFAULT;
            }

            ViewInfo viewInfo = new ViewInfo();

            if (_file.ImageMode == MivatiaCommons.IR_IMAGE)
            {
                // Both the infrared-only and the visual-only file modes report `VisualOnly`. Only
                // picture-in-picture can report another type.
                viewInfo.Type = ViewType.VisualOnly;
            }
            else if (_file.ImageMode == MivatiaCommons.DC_IMAGE)
            {
                viewInfo.Type = ViewType.VisualOnly;
            }
            else if (_file.ImageMode == MivatiaCommons.PICTURE_IN_PICTURE)
            {
                // In picture-in-picture mode an enabled threshold takes precedence over
                // transparency when choosing the view type.
                if (_file.Threshold.Enabled)
                {
                    viewInfo.Type = ViewType.Isotherm;
                }
                else if (_file.Transparency != 255)
                {
                    viewInfo.Type = ViewType.Fusion;
                }
                else
                {
                    viewInfo.Type = ViewType.VisualOnly;
                }
            }

            viewInfo.Max = _file.Threshold.Max;
            viewInfo.Min = _file.Threshold.Min;
            // Transparency 0..255 maps to a 0..100 percentage that is truncated: 254 gives 99.6,
            // stored as 99, and 255 gives 100.
            viewInfo.Alpha = (byte)(_file.Transparency / 255.0f * 100.0f);

            return viewInfo;
        }

        public bool SetViewInfo(ViewInfo value)
        {
            if (_file == null)
            {
                return false;
            }

            IsothermItem isothermItem = new IsothermItem();
            // The threshold starts disabled and only the Isotherm case enables it. Its bounds are
            // stored in every case, so they survive a later switch to Isotherm.
            isothermItem.Enabled = false;
            isothermItem.Max = value.Max;
            isothermItem.Min = value.Min;

            switch (value.Type)
            {
                case ViewType.VisualOnly:
                    _file.ImageMode = MivatiaCommons.IR_IMAGE;
                    _file.Threshold = isothermItem;
                    // Percent to 0..255 with truncation: an alpha of 50 gives 127.5, stored as
                    // 127.
                    _file.Transparency = (byte)(value.Alpha * 255.0f / 100.0f);
                    break;

                case ViewType.Fusion:
                    _file.ImageMode = MivatiaCommons.PICTURE_IN_PICTURE;
                    _file.Threshold = isothermItem;

                    // NORVAVAN 全部为整数, 100% 将越界
                    byte alpha = (byte)(value.Alpha * 255.0f / 100.0f);
                    // 255 is avoided because `GetViewInfo` reads a picture-in-picture file with
                    // transparency 255 and no threshold as `VisualOnly`. An alpha of 100 therefore
                    // stores 254, which reads back as 99.
                    _file.Transparency = alpha == 255 ? (byte)254 : alpha;
                    break;

                case ViewType.Isotherm:
                    _file.ImageMode = MivatiaCommons.PICTURE_IN_PICTURE;
                    isothermItem.Enabled = true;

                    _file.Threshold = isothermItem;
                    // Full opacity lets the isotherm test in `GetViewInfo` apply; the caller's
                    // alpha is ignored for this view.
                    _file.Transparency = 255;
                    break;
            }

            IsModified = true;
            // Only `DoViewInfoChanged` runs; it clears the thermal cache and raises `ImageChanged`
            // and `ViewInfoChanged`.
            DoViewInfoChanged();

            return true;
        }

        public MappingInfo GetMappingInfo()
        {
            if (_file == null)
            {
                return MappingInfo.DEFAULT;
            }

            // `VisualSize` comes from decoding the embedded visual image on every call, and that
            // bitmap is disposed at once. Without a visual image it keeps the value from
            // `MappingInfo.DEFAULT`.
            MappingInfo mappingInfo = MappingInfo.DEFAULT;

            // 这一步赋值尤为关键，与保存图像匹配
            if (_file.GetDCImage() != null)
            {
                var stream = _file.GetDCImage() as MemoryStream;
                if (stream != null)
                {
                    using (Bitmap bmp = new Bitmap(stream))
                    {
                        mappingInfo.VisualSize = new Size(bmp.Width, bmp.Height);
                    }
                }
            }

            // 保存前，叠加区域很关键
            mappingInfo.MappingArea = _file.PInPRectangleF;
            // `MappingArea` is the overlay rectangle in fractions of the frame, which is how the
            // rotation and mirror code treat it (for example 1 − Bottom).
            return mappingInfo;
        }

        public bool SetMappingInfo(MappingInfo value)
        {
            if (_file == null)
            {
                return false;
            }

            // 保存前，叠加区域很关键
            _file.PInPRectangleF = value.MappingArea;
            IsModified = true;
            // Outside `VisualOnly` the thermal cache is cleared and `ImageChanged` raised first.
            // `DoMappingInfoChanged` then clears the cache again and raises both events.
            HandleMappingInfoChangedEvent();

            return true;
        }

        public ZoomInfo GetZoomInfo()
        {
            return ZoomInfo.DEFAULT;
        }

        public bool SetZoomInfo(ZoomInfo value)
        {
            return false;
        }

        public bool Open(string fileName)
        {
            if (_file == null)
            {
                return false;
            }

            // Closing first empties the old collections without touching the file, since `Close`
            // clears both synced flags before clearing.
            this.Close();
            this._isMarkersSynced = false;

            // The file object is reused across opens. The result also becomes `IsValid`.
            bool result = _file.Open(fileName, FileMode.Open);

            this._isValid = result; // 图像文件是否检测合法

            if (this._isValid)
            {
                // 主界面切换不去除从而温度对象正确
                TempManager = new TemperatureObjectManager();

                this._fileType = Teltario.ThermalImageFile.FileType.IRFmt;
                // The stored scale becomes the manual gain bounds that `GetGain` reports and
                // `SaveThermalFile` writes back.
                this._scaleMax = this._file.ScaleMax;
                this._scaleMin = this._file.ScaleMin;
                // The LUT must exist before `CreateMarkerCollection`, which passes it to the
                // temperature manager.
                this.LUT = LUTHelper.GetLUT(this._file);
                // Markers are built before deltas because building the delta parameters and
                // syncing the deltas read the marker temperature objects.
                this.Markers = this.CreateMarkerCollection();
                this.Deltas = this.CreateDeltaCollection();
                // The palette is looked up by the name saved in the file. Its bounds are set
                // further down.
                this._palette = NORVAVANPalettes.GetPalette(this._file.PalName);
                // The gain setters below do not touch `IsModified`, so a freshly opened file stays
                // unmodified.
                this.IsModified = false;

                // 与 Timer 对象匹配
                if (_file.ScaleMode == IRFileSDK.SCALE_MODE_AUTO)
                {
                    // In auto mode the range comes from the whole-frame statistics; other modes
                    // use the stored scale.
                    MivatiaMarkerTemperatureObject item = TempManager.Get(IRFileSDK.GLOBAL_MARKER);
                    if (item != null)
                    {
                        AutoMax = item.Max;
                        AutoMin = item.Min;
                    }
                }
                else
                {
                    AutoMax = _file.ScaleMax;
                    AutoMin = _file.ScaleMin;
                }

                // The palette bounds follow the clamped `AutoMax`/`AutoMin`, which can differ from
                // the scale stored in the file.
                this._palette = NORVAVANPalettes.UpdatePalette(_palette, _file.InvertedPalette, AutoMax, AutoMin, _palette.IsothermItem1, _palette.IsothermItem2, _palette.IsothermItem3);
            }

            // A failed open leaves the instance closed: `IsValid` is false, the collections are
            // empty and the previous `TempManager` remains.
            return result;
        }

        public void Close()
        {
            // The synced flags are cleared before clearing, so the collections drop their entries
            // without file writes, temperature updates or removal events. The file object itself
            // is kept and reused by the next `Open`.
            this._isValid = false;
            this._isMarkersSynced = false;
            this.ClearAllMarkers();
            this._isDeltasSynced = false;
            this.ClearAllDeltas();
            this._markerChanged = false;
            this._deltaChanged = false;
            _referenceCache = Reference.DEFAULT;
            _thermalImageCache = null;
            _paletteImageCache = null;
            _visualImageCache = null;
            _coverImageCache = null;
            this.IsModified = false;
        }

        public bool Save()
        {
            if (_file == null)
            {
                return false;
            }

            // Returns false both when there is no file and when nothing changed since the last
            // save.
            return this.SaveThermalFile(_file);
        }

        public bool SaveFJPG()
        {
            return this.Save();
        }

        public bool SaveAs(string fileName)
        {
            if (_file == null)
            {
                return false;
            }

            // The file object takes the new name before the write.
            _file.SetName(fileName);
            // The new file has to be written even when nothing was changed.
            this.IsModified = true;
            return this.SaveThermalFile(_file);
        }

        public bool SaveAsFJPG(string fileName)
        {
            return false;
        }

        public string[] GetUserDataKeys()
        {
            // Only these two keys are read or written by `GetUserData` and `SetUserData`.
            return new string[] { USER_DATA_KEY_FAVORITE, USER_DATA_KEY_TAG };
        }

        public string GetUserData(string key)
        {
            if (_file == null)
            {
                return string.Empty;
            }

            // `FAVORITE` maps `AttentionFlag` to Y or N. `TAG` returns the file's QRCode field as
            // stored. Any other key gives an empty string.
            if (key == USER_DATA_KEY_FAVORITE)
            {
                return _file.AttentionFlag ? USER_DATA_FAVORITE_YES : USER_DATA_FAVORITE_NO;
            }
            else if (key == USER_DATA_KEY_TAG)
            {
                return _file.QRCode;
            }

            return string.Empty;
        }

        public bool SetUserData(string key, string value)
        {
            if (_file == null)
            {
                return false;
            }

            if (key == USER_DATA_KEY_FAVORITE)
            {
                // Favorite values are matched case-insensitively, so "y" also sets the flag. Any
                // other value leaves the flag unchanged.
                if (string.Compare(value, USER_DATA_FAVORITE_YES, true) == 0)
                {
                    this._file.AttentionFlag = true;
                }

                if (string.Compare(value, USER_DATA_FAVORITE_NO, true) == 0)
                {
                    this._file.AttentionFlag = false;
                }
            }

            if (key == USER_DATA_KEY_TAG)
            {
                _file.QRCode = value;
            }
            // Unknown keys are accepted too: with a file present the method marks the file
            // modified and returns true in every case.
            IsModified = true;

            return true;
        }

        public float GetValueAt(Point value)
        {
            LocalThermalParams thermalParams = new LocalThermalParams();
            // `LocalParams` is false, so the other overload uses the shared LUT. The emissivity,
            // distance and reflected temperature copied here do not change the result.
            thermalParams.LocalParams = false;
            thermalParams.Emissivity = _file.Emissivity;
            thermalParams.Distance = _file.Distance;
            thermalParams.ReflTemp = _file.ReflectedTemperature;

            return this.GetValueAt(value, thermalParams);
        }

        public float GetValueAt(Point point, LocalThermalParams thermalParams)
        {
            if (_file == null)
            {
                return 0;
            }

            ushort[,] integerValues;
            DateTime time;
            // The whole frame is fetched for a single point on each call.
            _file.GetFrame(out integerValues, out time);

            float temperature = 0;
            try
            {
                // The frame is indexed [X, Y]. Any out-of-range point or table index is caught and
                // reported as 0, so callers cannot tell zero apart from an invalid point. Local
                // parameters get their own table, as for markers.
                ushort rawValue = integerValues[point.X, point.Y];
                temperature = (thermalParams.LocalParams ? LUTHelper.GetLUT(_file, thermalParams) : this.LUT)[rawValue];
            }
            catch
            {
                temperature = 0;
            }

            return temperature;
        }

        public float[] GetValues(Rectangle value)
        {
            LocalThermalParams thermalParams = new LocalThermalParams();
            // With `LocalParams` false the overload uses the shared LUT, as `GetValueAt(Point)`
            // does.
            thermalParams.LocalParams = false;

            return this.GetValues(value, thermalParams);
        }

        /// <summary>
        /// Temperatures of the rectangle row by row (index y * Width + x), read as GetValueAt
        /// reads a point: points outside the frame give 0.
        /// </summary>
        public float[] GetValues(Rectangle rectangle, LocalThermalParams thermalParams)
        {
            // An empty or inverted rectangle gives an empty array instead of throwing.
            if (_file == null || rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return new float[] { };
            }

            ushort[,] integerValues;
            DateTime time;
            _file.GetFrame(out integerValues, out time);

            // A local table, when needed, is built once per call rather than once per pixel.
            float[] lut = thermalParams.LocalParams ? LUTHelper.GetLUT(_file, thermalParams) : this.LUT;
            // Holds Width × Height entries. A 3×2 rectangle gives 6 slots, and pixel (x 1, y 1)
            // lands at index 1 * 3 + 1 = 4.
            float[] temperatures = new float[rectangle.Width * rectangle.Height];
            for (int y = 0; y < rectangle.Height; ++y)
            {
                for (int x = 0; x < rectangle.Width; ++x)
                {
                    int px = rectangle.X + x;
                    int py = rectangle.Y + y;
                    // Points off the frame, or a missing frame, leave their slot at float's
                    // default of 0.
                    if (integerValues != null && px >= 0 && py >= 0 && px < integerValues.GetLength(0) && py < integerValues.GetLength(1))
                    {
                        temperatures[y * rectangle.Width + x] = lut[integerValues[px, py]];
                    }
                }
            }

            return temperatures;
        }

        public void Rotate(RotateType rotation)
        {
            // Geometry is rewritten first. Only then is the file marked modified and are markers
            // resynced and announced by `HandleRotationTypeChangedEvent`.
            this.RotateImage(rotation);
            this.IsModified = true;
            this.HandleRotationTypeChangedEvent();
        }

        public void Mirror(MirrorType mirror)
        {
            // Same order as `Rotate`: rewrite the geometry, mark the file modified, then resync
            // and announce through `HandleMirrorTypeChangedEvent`.
            this.MirrorImage(mirror);
            this.IsModified = true;
            this.HandleMirrorTypeChangedEvent();
        }

        public IMarkerSpot CreateMarkerSpot(string name, LocalThermalParams thermalParams, Point point)
        {
            // The factories only build wrappers bound to this owner. Nothing reaches the file or
            // the temperature manager until the wrapper is passed to `Markers.Add`.
            return new MarkerSpot(this, name, thermalParams, point);
        }

        public IMarkerRectangle CreateMarkerRectangle(string name, LocalThermalParams thermalParams, Rectangle rectangle)
        {
            return new MarkerRectangle(this, name, thermalParams, rectangle);
        }

        public IMarkerEllipse CreateMarkerEllipse(string name, LocalThermalParams thermalParams, Rectangle rectangle)
        {
            return new MarkerEllipse(this, name, thermalParams, rectangle);
        }

        public IMarkerPolygon CreateMarkerPolygon(string name, LocalThermalParams thermalParams, Point[] points)
        {
            return new MarkerPolygon(this, name, thermalParams, points);
        }

        public IMarkerPolyline CreateMarkerPolyline(string name, LocalThermalParams thermalParams, Point[] points)
        {
            return new MarkerPolyline(this, name, thermalParams, points);
        }

        public IDelta CreateDelta(string deltaName, DeltaParams deltaParams)
        {
            // Like the marker factories, this builds a delta without writing it; `Deltas.Add` does
            // that.
            return new Delta(this, deltaName, deltaParams);
        }

        public List<PresetPalette> GetPresetPalettes()
        {
            List<PresetPalette> list = new List<PresetPalette>();
            // `RefNo` counts from 1 in `PaletteNames` order.
            byte refNo = 1;
            foreach (var name in NORVAVANPalettes.PaletteNames)
            {
                list.Add(new PresetPalette { RefNo = refNo, Name = name });
                refNo++;
            }
            return list;
        }

        public Bitmap GetPresetPaletteImage(byte refNo)
        {
            // Builds the preview strip on each call from the palette selected by `refNo`; the
            // caller owns the bitmap.
            NORVAVANPalette norvavanPalette = NORVAVANPalettes.GetPalette(refNo);
            return new Bitmap(norvavanPalette.ToImage(1, 256));
        }

        #endregion

        #region Marker And Delta Storage

        /// <summary>
        /// Write-through for one marker. It updates the chunk with that name or appends a new one
        /// (which also registers a temperature object), rebuilds that object, measures it with the
        /// marker's own parameters or the shared LUT, and copies the results into the wrapper.
        /// </summary>
        private bool SetMarker(IMarker marker)
        {
            if (_file == null)
            {
                return false;
            }

            if (!this.SetFileMarker(marker))
            {
                this.AddFileMarker(marker);
            }

            // The object is reinitialised after the chunk is written and before it is measured, so
            // the measurement follows the new chunk values.
            TempManager.ReinitSingleObject(_file, marker.Name);
            if (marker.ThermalParams.LocalParams)
            {
                TempManager.UpdateSingleMarker(_file, marker.Name, marker.ThermalParams);
            }
            else
            {
                TempManager.UpdateSingleMarker(_file, marker.Name, LUT);
            }

            (marker as Marker).Sync();
            // `_markerChanged` and `IsModified` mark that the in-memory markers differ from the
            // saved file.
            this._markerChanged = true;
            this.IsModified = true;

            // Returns true whenever a file exists.
            return true;
        }

        private bool RemoveMarker(string name)
        {
            if (_file == null)
            {
                return false;
            }

            // Drops the file entry first. The loop that follows also removes the deltas that name
            // this marker.
            _file.RemoveMarker(name);
            // Deltas measuring the removed marker go with it; HandleMarkerRemovedEvent then drops
            // them from Deltas.
            foreach (MivatiaMarker mk in _file.GetMarkerList())
            {
                MivatiaDeltaMarker deltaMarker = mk as MivatiaDeltaMarker;
                if (deltaMarker != null && (deltaMarker.Marker1Name == name || deltaMarker.Marker2Name == name))
                {
                    _file.RemoveMarker(deltaMarker.Name);
                }
            }
            // The marker's temperature object is dropped after its file entry.
            TempManager.MarkerRemoved(name);
            this._markerChanged = true;
            this.IsModified = true;

            return true;
        }

        private bool RenameMarker(string fromName, string toName)
        {
            if (_file == null)
            {
                return false;
            }

            // The file and the temperature objects are renamed before the wrappers, so a `Sync`
            // triggered later finds the object under the new name.
            _file.RenameMarker(fromName, toName);
            TempManager.MarkerRenamed(fromName, toName);
            // Looks for a wrapper that still carries the old name. The wrapper whose setter
            // started the rename already holds the new one.
            foreach (Marker marker in this.Markers)
            {
                if (marker.Name == fromName)
                {
                    marker.Name = toName;
                    break;
                }
            }

            this._markerChanged = true;
            this.IsModified = true;

            // Always true here, because `_markerChanged` was just set.
            return this._markerChanged;
        }

        private bool SetDelta(IDelta delta)
        {
            if (_file == null)
            {
                return false;
            }

            // Update or append the delta chunk, then recompute `Value` from the current
            // temperature objects.
            if (!this.SetFileDelta(delta))
            {
                this.AddFileDelta(delta);
            }

            (delta as Delta).Sync();
            this._deltaChanged = true;
            this.IsModified = true;

            return true;
        }

        private bool RemoveDelta(string name)
        {
            if (_file == null)
            {
                return false;
            }

            // Deltas are file markers, so the chunk goes through `RemoveMarker` and the
            // temperature manager forgets the name.
            _file.RemoveMarker(name);
            TempManager.MarkerRemoved(name);
            this._deltaChanged = true;
            this.IsModified = true;

            return true;
        }

        #endregion

        #region Event Handlers

        private void DoAlarmChanged()
        {
            // Drops the palette and thermal caches before raising `PaletteChanged`, `ImageChanged`
            // and `AlarmChanged`, so listeners redraw from fresh renders.
            this._paletteImageCache = null;
            this._thermalImageCache = null;

            if (this.PaletteChanged != null)
            {
                this.PaletteChanged(this, new EventArgs());
            }

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.AlarmChanged != null)
            {
                this.AlarmChanged(this, new EventArgs());
            }
        }

        private void DoPaletteChanged()
        {
            // Same cache drop as `DoAlarmChanged`, but raises `ImageChanged` before
            // `PaletteChanged`.
            this._paletteImageCache = null;
            this._thermalImageCache = null;

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.PaletteChanged != null)
            {
                this.PaletteChanged(this, new EventArgs());
            }
        }

        private void DoImageChanged()
        {
            // Invalidates only the thermal render; the visual and cover caches survive.
            this._thermalImageCache = null;

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }
        }

        private void DoMappingInfoChanged()
        {
            // The overlay area changes the composed image, so the thermal cache goes before
            // `ImageChanged` and `MappingInfoChanged`.
            this._thermalImageCache = null;
            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.MappingInfoChanged != null)
            {
                this.MappingInfoChanged(this, new EventArgs());
            }
        }

        private void DoViewInfoChanged()
        {
            // The view type decides how `GetThermalImage` composes the result, so the thermal
            // cache is cleared before the events.
            this._thermalImageCache = null;
            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.ViewInfoChanged != null)
            {
                this.ViewInfoChanged(this, new EventArgs());
            }
        }

        private void DoMirrorTypeChanged()
        {
            // The visual cache is dropped as well because the visual image was flipped. Each
            // marker is resynced and announced before `ImageChanged` and `MirrorTypeChanged`.
            this._visualImageCache = null;
            this._thermalImageCache = null;
            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();

                if (MarkerChanged != null)
                {
                    MarkerChanged(this, new MarkerEventArgs(marker));
                }
            }

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.MirrorTypeChanged != null)
            {
                this.MirrorTypeChanged(this, new EventArgs());
            }
        }

        private void DoRotationTypeChanged()
        {
            // Rotation replaced both the visual image and the frame, so both caches go, and each
            // marker is resynced before the image and rotation events.
            this._visualImageCache = null;
            this._thermalImageCache = null;
            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();

                if (MarkerChanged != null)
                {
                    MarkerChanged(this, new MarkerEventArgs(marker));
                }
            }

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.RotationTypeChanged != null)
            {
                this.RotationTypeChanged(this, new EventArgs());
            }
        }

        private void DoGainChanged()
        {
            this._thermalImageCache = null;
            // `GetAlarm` returns the default alarm in this class, so whether `PaletteChanged`
            // fires depends on that default's `Type`.
            if (this.GetAlarm().Type != AlarmType.Standard)
            {
                this._paletteImageCache = null;
                if (this.PaletteChanged != null)
                {
                    this.PaletteChanged(this, new EventArgs());
                }
            }

            if (this.ImageChanged != null)
            {
                this.ImageChanged(this, new EventArgs());
            }

            if (this.GainChanged != null)
            {
                this.GainChanged(this, new EventArgs());
            }
        }

        private void DoReferenceChanged()
        {
            // Refreshes the cached reference before the markers are resynced, so later name checks
            // against `_referenceCache` use the current reference.
            this._referenceCache = this.GetReference();
            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();

                if (MarkerChanged != null)
                {
                    MarkerChanged(this, new MarkerEventArgs(marker));
                }
            }

            if (this.ReferenceChanged != null)
            {
                this.ReferenceChanged(this, new EventArgs());
            }
        }

        private void DoMarkerAdded(IMarker marker)
        {
            if (this.MarkerAdded != null)
            {
                this.MarkerAdded(this, new MarkerEventArgs(marker));
            }
        }

        private void DoMarkerChanged(IMarker marker)
        {
            // Deltas that name the marker on either side are resynced and announced before
            // `MarkerChanged` itself.
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];
                DeltaParams deltaParams = delta.DeltaParams;
                if (string.Equals(deltaParams.SrcName, marker.Name) || string.Equals(deltaParams.DestName, marker.Name))
                {
                    (delta as Delta).Sync();

                    if (DeltaChanged != null)
                    {
                        DeltaChanged(this, new DeltaEventArgs(delta));
                    }
                }
            }

            if (this.MarkerChanged != null)
            {
                this.MarkerChanged(this, new MarkerEventArgs(marker));
            }
        }

        private void DoMarkerRemoved(IMarker marker)
        {
            // Removing the reference marker triggers a full reference change.
            if (string.Equals(this._referenceCache.Name, marker.Name))
            {
                this.DoReferenceChanged();
            }

            // Drops delta wrappers whose names no longer appear among the file's delta markers and
            // raises `DeltaRemoved` for each of them.
            List<string> deltaNames = new List<string>(GetDeltaNames());
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];
                if (deltaNames.Contains(delta.Name))
                {
                    continue;
                }

                this.Deltas.RemoveAt(i);
                if (DeltaRemoved != null)
                {
                    this.DeltaRemoved(this, new DeltaEventArgs(delta));
                }
            }

            if (this.MarkerRemoved != null)
            {
                this.MarkerRemoved(this, new MarkerEventArgs(marker));
            }
        }

        private void DoMarkerRenamed(string oldName, IMarker marker)
        {
            // Runs after `HandleMarkerRenamedEvent` has already repointed the matching deltas to
            // the new name and resynced them.
            Reference reference = this.GetReference();
            if (string.Equals(reference.Name, oldName))
            {
                this._referenceCache = reference;
                if (this.ReferenceChanged != null)
                {
                    this.ReferenceChanged(this, new EventArgs());
                }
            }

            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];
                DeltaParams deltaParams = delta.DeltaParams;
                if (string.Equals(deltaParams.SrcName, oldName) || string.Equals(deltaParams.DestName, oldName))
                {
                    (delta as Delta).Sync();

                    if (DeltaChanged != null)
                    {
                        DeltaChanged(this, new DeltaEventArgs(delta));
                    }
                }
            }

            if (this.MarkerRenamed != null)
            {
                this.MarkerRenamed(this, new MarkerEventArgs(oldName, marker));
            }
        }

        private void DoDeltaAdded(IDelta delta)
        {
            if (this.DeltaAdded != null)
            {
                this.DeltaAdded(this, new DeltaEventArgs(delta));
            }
        }

        private void DoDeltaChanged(IDelta delta)
        {
            if (this.DeltaChanged != null)
            {
                this.DeltaChanged(this, new DeltaEventArgs(delta));
            }
        }

        private void DoDeltaRemoved(IDelta delta)
        {
            if (this.DeltaRemoved != null)
            {
                this.DeltaRemoved(this, new DeltaEventArgs(delta));
            }
        }

        private void HandleAlarmChangedEvent()
        {
            // Raises `ImageChanged` three times, `PaletteChanged` twice and `AlarmChanged` once
            // across the three calls.
            this.DoImageChanged();
            this.DoPaletteChanged();
            this.DoAlarmChanged();
        }

        private void HandleMappingInfoChangedEvent()
        {
            // The overlay area matters only when the visual image takes part in the view, so
            // `VisualOnly` skips the extra image refresh.
            if (this.GetViewInfo().Type != ViewType.VisualOnly)
            {
                this.DoImageChanged();
            }

            this.DoMappingInfoChanged();
        }

        private void HandleViewInfoChangedEvent()
        {
            this.DoImageChanged();
            this.DoViewInfoChanged();
        }

        private void HandleMirrorTypeChangedEvent()
        {
            // Markers are synced and announced here and again in `DoMirrorTypeChanged`, so each
            // marker raises `MarkerChanged` twice per mirror.
            this.DoImageChanged();
            for (int i = 0; i < this.Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();
                this.DoMarkerChanged(marker);
            }

            this.DoMirrorTypeChanged();
        }

        private void HandleRotationTypeChangedEvent()
        {
            // Same double announcement as for mirroring: markers are announced here and again in
            // `DoRotationTypeChanged`.
            this.DoImageChanged();
            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();
                this.DoMarkerChanged(marker);
            }

            this.DoRotationTypeChanged();
        }

        private void HandleGainChangedEvent()
        {
            // Raises `ImageChanged` three times and `PaletteChanged` once, plus once more from
            // `DoGainChanged` when the alarm type is not Standard.
            this.DoImageChanged();
            this.GetAlarm();

            this.DoPaletteChanged();
            this.DoGainChanged();
        }

        private void HandlePaletteChangedEvent()
        {
            this.DoImageChanged();
            this.DoPaletteChanged();
        }

        private void HandleThermalParamsChangedEvent()
        {
            // Deltas are synced first from the temperature objects that `SetThermalParams` has
            // already recomputed. The markers follow, and each marker change resyncs its dependent
            // deltas again.
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];
                ((Delta)delta).Sync();

                this.DoDeltaChanged(delta);
            }

            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();
                this.DoMarkerChanged(marker);
            }
        }

        private void HandleReferenceChangedEvent()
        {
            // All markers are resynced before the reference is refreshed, because their statistics
            // may depend on it.
            for (int i = 0; i < Markers.Count; ++i)
            {
                IMarker marker = this.Markers[i];
                (marker as Marker).Sync();
                this.DoMarkerChanged(marker);
            }

            this.DoReferenceChanged();
        }

        #region Marker Event

        private void HandleMarkerAddedEvent(IMarker marker)
        {
            this.DoMarkerAdded(marker);
        }

        private void HandleMarkerChangedEvent(IMarker marker)
        {
            // Dependent deltas are synced and announced here and again inside `DoMarkerChanged`,
            // so each such delta raises `DeltaChanged` twice.
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];

                DeltaParams deltaParams = delta.DeltaParams;
                if (string.Equals(deltaParams.SrcName, marker.Name) || string.Equals(deltaParams.DestName, marker.Name))
                {
                    (delta as Delta).Sync();
                    DoDeltaChanged(delta);
                }
            }

            this.DoMarkerChanged(marker);
        }

        private void HandleMarkerRemovedEvent(IMarker marker)
        {
            // Removing the reference marker resyncs every marker before the deltas are cleaned up.
            if (string.Equals(this._referenceCache.Name, marker.Name))
            {
                this.HandleReferenceChangedEvent();
            }

            // Snapshot of the delta names still in the file after `RemoveMarker` deleted the
            // dependent ones. Wrappers missing from it are removed.
            List<string> deltaNames = new List<string>(GetDeltaNames());
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];
                if (deltaNames.Contains(delta.Name))
                {
                    continue;
                }
                // RemoveAt raises DeltaRemoved; the next delta moves into slot i.
                this.Deltas.RemoveAt(i--);
            }

            this.DoMarkerRemoved(marker);
        }

        private void HandleMarkerRenamedEvent(string oldName, Marker marker)
        {
            // A renamed reference marker changes the reference, so it is refreshed before the
            // deltas are updated.
            Reference reference = GetReference();
            if (string.Equals(reference.Name, oldName))
            {
                this.DoReferenceChanged();
            }

            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];

                DeltaParams deltaParams = delta.DeltaParams;
                // Either side may name the renamed marker, and a delta comparing a marker with
                // itself has both sides updated.
                if (string.Equals(deltaParams.SrcName, oldName) || string.Equals(deltaParams.DestName, oldName))
                {
                    // The delta follows the renamed marker; the setter writes the file, syncs and
                    // raises DeltaChanged.
                    deltaParams.SrcName = string.Equals(deltaParams.SrcName, oldName) ? marker.Name : deltaParams.SrcName;
                    deltaParams.DestName = string.Equals(deltaParams.DestName, oldName) ? marker.Name : deltaParams.DestName;
                    delta.DeltaParams = deltaParams;
                }
            }

            // Announces the rename after the deltas point at the new name.
            this.DoMarkerRenamed(oldName, marker);
        }

        #endregion

        #region Delta Event

        private void HandleDeltaAddedEvent(IDelta delta)
        {
            // The delta handlers only forward to their `Do*` counterparts; deltas have no
            // dependents to resync.
            this.DoDeltaAdded(delta);
        }

        private void HandleDeltaChangedEvent(IDelta delta)
        {
            this.DoDeltaChanged(delta);
        }

        private void HandleDeltaRemovedEvent(IDelta delta)
        {
            this.DoDeltaRemoved(delta);
        }

        #endregion

        #endregion

        #region Private Methods

        private string[] GetDeltaNames()
        {
            // Names of the delta markers currently in the file. `HandleMarkerRemovedEvent` uses it
            // to find delta wrappers whose file entries were removed.
            List<string> names = new List<string>();
            if (_file == null)
            {
                return names.ToArray();
            }

            foreach (var mk in _file.GetMarkerList())
            {
                if (mk.MarkerType == MivatiaMarkerType.Delta)
                {
                    names.Add(mk.Name);
                }
            }
            return names.ToArray();
        }

        private MarkerCollection CreateMarkerCollection()
        {
            // Unsynced, so `Add` only appends; the chunks already exist in the file and must not
            // be written again.
            this._isMarkersSynced = false;
            var markerCollection = new MarkerCollection(this);
            Marker m;

            // 修复温度对象
            MivatiaMarker globalMarker = new MivatiaRectangleMarker(IRFileSDK.GLOBAL_MARKER,
                false, _file.Emissivity,
                new Rectangle(0, 0, _file.Width, _file.Height));

            // The whole-frame rectangle is built here rather than read from the file, registered
            // first and wrapped as `Markers[0]`. `SaveThermalFile` and the rotate and mirror code
            // skip index 0 for that reason.
            TempManager.AddGlobalMarker(globalMarker, _file, LUT);

            // Creates the temperature objects for the file's own markers, using the LUT that
            // `Open` has just built.
            TempManager.InitObjects(_file, LUT);

            m = new MarkerRectangle(this, globalMarker.Name,
                Helper.Instance.CreateLocalThermalParams(globalMarker),
                (globalMarker as MivatiaRectangleMarker).Rectangle);
            m.Sync();
            markerCollection.Add(m);

            foreach (MivatiaMarker fileMarker in this._file.GetMarkerList())
            {
                // Delta chunks are skipped here; `CreateDeltaCollection` wraps them once the
                // markers exist.
                if (fileMarker.MarkerType == MivatiaMarkerType.Delta)
                {
                    continue;
                }

                LocalThermalParams thermalParams = Helper.Instance.CreateLocalThermalParams(fileMarker);
                switch (fileMarker.MarkerType)
                {
                    case MivatiaMarkerType.Spot:
                        m = new MarkerSpot(this, fileMarker.Name, thermalParams, (fileMarker as MivatiaSpotMarker).Point);
                        // Markers with their own emissivity are remeasured with their own
                        // parameters before `Sync`, so their statistics do not come from the
                        // shared LUT.
                        if (fileMarker.IndependentEmissivity)
                        {
                            TempManager.UpdateSingleMarker(_file, fileMarker.Name, thermalParams);
                        }
                        m.Sync();
                        markerCollection.Add(m);
                        break;

                    case MivatiaMarkerType.Rectangle:
                        m = new MarkerRectangle(this, fileMarker.Name, thermalParams, (fileMarker as MivatiaRectangleMarker).Rectangle);
                        if (fileMarker.IndependentEmissivity)
                        {
                            TempManager.UpdateSingleMarker(_file, fileMarker.Name, thermalParams);
                        }
                        m.Sync();
                        markerCollection.Add(m);
                        break;

                    case MivatiaMarkerType.Ellipse:
                        m = new MarkerEllipse(this, fileMarker.Name, thermalParams, (fileMarker as MivatiaEllipseMarker).Rectangle);
                        if (fileMarker.IndependentEmissivity)
                        {
                            TempManager.UpdateSingleMarker(_file, fileMarker.Name, thermalParams);
                        }
                        m.Sync();
                        markerCollection.Add(m);
                        break;

                    case MivatiaMarkerType.Polyline:
                        m = new MarkerPolyline(this, fileMarker.Name, thermalParams, (fileMarker as MivatiaPolylineMarker).Points);
                        if (fileMarker.IndependentEmissivity)
                        {
                            TempManager.UpdateSingleMarker(_file, fileMarker.Name, thermalParams);
                        }
                        m.Sync();
                        markerCollection.Add(m);
                        break;

                    case MivatiaMarkerType.Polygon:
                        m = new MarkerPolygon(this, fileMarker.Name, thermalParams, (fileMarker as MivatiaPolygonMarker).Points);
                        if (fileMarker.IndependentEmissivity)
                        {
                            TempManager.UpdateSingleMarker(_file, fileMarker.Name, thermalParams);
                        }
                        m.Sync();
                        markerCollection.Add(m);
                        break;
                }
            }

            // From here on, collection changes write through to the file and raise events.
            this._isMarkersSynced = true;

            return markerCollection;
        }

        private DeltaCollection CreateDeltaCollection()
        {
            this._isDeltasSynced = false;
            var deltaCollection = new DeltaCollection(this);

            foreach (MivatiaMarker fileMarker in this._file.GetMarkerList())
            {
                if (fileMarker.MarkerType != MivatiaMarkerType.Delta)
                {
                    continue;
                }

                MivatiaDeltaMarker norvavanDeltaMarker = fileMarker as MivatiaDeltaMarker;

                // 创建 Delta 前创建所需温度对象，计算所有相关参数
                DeltaParams deltaParams = TempManager.CreateDeltaParams(norvavanDeltaMarker);

                // 创建 Delta 对象
                Delta delta = new Delta(this, fileMarker.Name, deltaParams);
                // `Sync` runs before `Add` because `Add` in unsynced mode only appends and never
                // computes `Value`.
                delta.Sync();

                deltaCollection.Add(delta);
            }

            // From now on, delta changes write through to the file and raise events.
            this._isDeltasSynced = true;

            return deltaCollection;
        }

        private void ClearAllMarkers()
        {
            (Markers as MarkerCollection).Clear();
        }

        private void ClearAllDeltas()
        {
            (this.Deltas as DeltaCollection).Clear();
        }

        /// <summary>
        /// `Type.GetProperty(string)` finds public properties only. A null type, an empty name or
        /// an unknown name is silently ignored, while a property without a setter makes `SetValue`
        /// throw `ArgumentException`.
        /// </summary>
        private void ReflectionSetProperty(Type type, string propertyName, object obj, object value)
        {
            if (type == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            System.Reflection.PropertyInfo property = type.GetProperty(propertyName);
            if (property == null)
            {
                return;
            }

            property.SetValue(obj, value, null);
        }

        private void RotateImage(RotateType rotateType)
        {
            // When `BeginRotate` returns false the whole rotation is skipped and nothing changes.
            if (!this._file.BeginRotate())
            {
                return;
            }

            // 旋转前计算并记录每个点的温度
            List<MivatiaMarker> markerInfo = this._file.GetMarkerList();

            // 遍历，重新设置每个点或区域 Marker 对象的坐标
            for (int i = 0; i < markerInfo.Count; ++i)
            {
                MivatiaMarker m = markerInfo[i];

                // 开始针对每个实例对象重新设置坐标
                m.BeginRotate();
                // Each file marker is remapped while `Width` and `Height` still hold the
                // pre-rotation size, which `RotateSpot` and `RotateRect` rely on.
                switch (m.MarkerType)
                {
                    case MivatiaMarkerType.Spot:
                        MivatiaSpotMarker spotM = m as MivatiaSpotMarker;
                        ReflectionSetProperty(spotM.GetType(), "Point", spotM, RotateSpot(spotM.Point, rotateType));
                        break;

                    case MivatiaMarkerType.Rectangle:
                        MivatiaRectangleMarker rectM = m as MivatiaRectangleMarker;
                        ReflectionSetProperty(rectM.GetType(), "Rectangle", rectM, RotateRect(rectM.Rectangle, rotateType));
                        break;

                    case MivatiaMarkerType.Ellipse:
                        MivatiaEllipseMarker ellipseM = m as MivatiaEllipseMarker;
                        ReflectionSetProperty(ellipseM.GetType(), "Rectangle", ellipseM, RotateRect(ellipseM.Rectangle, rotateType));
                        break;

                    case MivatiaMarkerType.Polyline:
                        MivatiaPolylineMarker lineM = m as MivatiaPolylineMarker;
                        ReflectionSetProperty(lineM.GetType(), "Points", lineM, RotatePoints(lineM.Points, rotateType));
                        break;

                    case MivatiaMarkerType.Polygon:
                        MivatiaPolygonMarker polygonM = m as MivatiaPolygonMarker;
                        ReflectionSetProperty(polygonM.GetType(), "Points", polygonM, RotatePoints(polygonM.Points, rotateType));
                        break;

                    case MivatiaMarkerType.Delta:
                        MivatiaDeltaMarker deltaM = m as MivatiaDeltaMarker;
                        // Delta markers rotate their display point like a spot.
                        ReflectionSetProperty(deltaM.GetType(), "Point", deltaM, RotateSpot(deltaM.Point, rotateType));
                        break;
                }
                m.EndRotate();
            }

            // 设置叠加区域，先交换宽高，再截取与待测点发生变化的相等区域
            var originWidth = this._file.Width;
            var originHeight = this._file.Height;
            var originInPRectangleF = this._file.PInPRectangleF;
            // Quarter turns swap width and height; a half turn keeps them.
            switch (rotateType)
            {
                case RotateType.Rotate90:
                case RotateType.Rotate270:
                    this._file.Width = originHeight;
                    this._file.Height = originWidth;
                    break;

                case RotateType.Rotate180:
                    this._file.Width = originWidth;
                    this._file.Height = originHeight;
                    break;
            }
            // Re-setting the overlay area means any rotation value without a case below keeps the
            // original area.
            _file.PInPRectangleF = originInPRectangleF;

            switch (rotateType)
            {
                case RotateType.Rotate90:
                    // The area is in frame fractions. Example for Rotate90 with X 0.1, Y 0.2, W
                    // 0.5, H 0.4 (Bottom 0.6): new X = 1 − 0.6 = 0.4, Y = 0.1, W = 0.4, H = 0.5.
                    _file.PInPRectangleF = new RectangleF(1 - originInPRectangleF.Bottom, originInPRectangleF.X,
                        originInPRectangleF.Height, originInPRectangleF.Width);
                    break;

                case RotateType.Rotate270:
                    // Rotate270 with the same area (Right 0.6): X = 0.2, Y = 1 − 0.6 = 0.4, W =
                    // 0.4, H = 0.5.
                    _file.PInPRectangleF = new RectangleF(originInPRectangleF.Y, 1 - originInPRectangleF.Right,
                        originInPRectangleF.Height, originInPRectangleF.Width);
                    break;

                case RotateType.Rotate180:
                    // Half turn with the same area: X = 1 − 0.6 = 0.4, Y = 1 − 0.6 = 0.4, size
                    // unchanged.
                    _file.PInPRectangleF = new RectangleF(1 - originInPRectangleF.Right, 1 - originInPRectangleF.Bottom,
                        originInPRectangleF.Width, originInPRectangleF.Height);
                    break;
            }

            // 重新设置可见光图像
            var fileStream = _file.GetDCImage() as System.IO.MemoryStream;

            Image image = null;
            if (fileStream != null)
            {
                // 此 Bitmap 用完即释放，否则最终会出现非托管内存不足的问题
                image = Bitmap.FromStream(fileStream);
            }

            // Without an embedded visual image there is nothing to rotate, and only the thermal
            // data changes.
            if (image != null)
            {
                switch (rotateType)
                {
                    case RotateType.Rotate90:
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;

                    case RotateType.Rotate270:
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;

                    case RotateType.Rotate180:
                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                }

                var jpegStream = new MemoryStream();
                image.Save(jpegStream, ImageFormat.Jpeg);
                // The rotated JPEG replaces the visual image only when the file embeds one.
                // `jpegStream` is handed to `SetDCImage` and not disposed here.
                if (_file.EmbededDCImage)
                {
                    _file.SetDCImage(jpegStream);
                }
                image.Dispose();
            }

            // 相机原始数据需保持，否则叠加时会出问题
            int index = 1;

            // The raw counts are rotated too, so each temperature stays on the pixel it belongs to
            // under the new geometry.
            OWBIRFrame frame = GetFrame();
            ushort[,] values = frame.GetValues();

            switch (rotateType)
            {
                case RotateType.Rotate270:
                    values = frame.GetValues(RotateType.Rotate270);
                    break;

                case RotateType.Rotate90:
                    values = frame.GetValues(RotateType.Rotate90);
                    break;

                case RotateType.Rotate180:
                    values = frame.GetValues(RotateType.Rotate180);
                    break;
            }

            // 2015年4月14日，修改 Delta 无法旋转的问题
            _file.AddRotateFrame(false, values, frame.Time);

            // The LUT is rebuilt from the file after the rotated frame has been added.
            this.LUT = LUTHelper.GetLUT(this._file);

            // The temperature objects are recreated from the rotated marker list and the new LUT.
            TempManager.InitObjects(_file, markerInfo, LUT);

            // 需重新计算 global 参数 (a 90 or 270 degree turn swaps the whole-frame rectangle)
            TempManager.AddGlobalMarker(new MivatiaRectangleMarker(Markers[0].Name, false, _file.Emissivity,
                new Rectangle(0, 0, _file.Width, _file.Height)), _file, LUT);
            
            (this.Markers[0] as AnalyzeIRImageSDK.Marker).Sync();

            // `markerInfo` and `Markers` are walked in step. `index` starts at 1 to skip the
            // whole-frame wrapper and advances only for non-delta file markers, which assumes
            // `Markers` after index 0 follows the file's non-delta markers in order, as
            // `CreateMarkerCollection` builds it.
            for (int i = 0; i < markerInfo.Count; ++i)
            {
                MivatiaMarker fileMarker = markerInfo[i];

                if (fileMarker.MarkerType == MivatiaMarkerType.Delta)
                {
                    // 更新 Delta 数据计算参数
                    for (int di = 0; di < this.Deltas.Count; ++di)
                    {
                        IDelta delta = this.Deltas[di];
                        if (delta.Name.Equals(fileMarker.Name))
                        {
                            // Rebuilt from the rotated delta marker. `CreateDeltaParams` reads the
                            // marker statistics from the wrappers, and the `DeltaParams` setter
                            // writes the chunk, resyncs `Value` and raises `DeltaChanged`.
                            delta.DeltaParams = this.CreateDeltaParams(this, fileMarker);
                        }
                    }
                }
                else
                {
                    // 跳过原始参考的 LocalThermalParams 内存对象
                    IMarker marker = this.Markers[index];
                    ++index;

                    // Each case writes the new geometry to the chunk first and then to the
                    // wrapper. The wrapper setter calls `SetMarker`, which remeasures the marker
                    // and raises the change events.
                    switch (fileMarker.MarkerType)
                    {
                        case MivatiaMarkerType.Spot:
                            IMarkerSpot spot = marker as IMarkerSpot;
                            Point p = (fileMarker as MivatiaSpotMarker).Point;
                            (GetChunk(fileMarker.Name) as IRFileSDK.SpotMarkerChunk).Point = p;
                            (spot as MarkerSpot).Point = p;
                            break;

                        case MivatiaMarkerType.Rectangle:
                            IMarkerRectangle rect = marker as IMarkerRectangle;
                            Rectangle r = (fileMarker as MivatiaRectangleMarker).Rectangle;
                            (GetChunk(fileMarker.Name) as IRFileSDK.RectangleMarkerChunk).Rectangle = r;
                            (rect as MarkerRectangle).Rectangle = r;
                            break;

                        case MivatiaMarkerType.Ellipse:
                            IMarkerEllipse ellipse = marker as IMarkerEllipse;
                            Rectangle e = (fileMarker as MivatiaEllipseMarker).Rectangle;
                            (GetChunk(fileMarker.Name) as IRFileSDK.EllipseMarkerChunk).Rectangle = e;
                            (ellipse as MarkerEllipse).Rectangle = e;
                            break;

                        case MivatiaMarkerType.Polyline:
                            IMarkerPolyline polyline = marker as IMarkerPolyline;
                            Point[] pl = (fileMarker as MivatiaPolylineMarker).Points;
                            (GetChunk(fileMarker.Name) as IRFileSDK.PolylineMarkerChunk).Points = pl;
                            (polyline as MarkerPolyline).Points = pl;
                            break;

                        case MivatiaMarkerType.Polygon:
                            IMarkerPolygon polygon = marker as IMarkerPolygon;
                            Point[] pg = (fileMarker as MivatiaPolygonMarker).Points;
                            (GetChunk(fileMarker.Name) as IRFileSDK.PolygonMarkerChunk).Points = (fileMarker as MivatiaPolygonMarker).Points;
                            (polygon as MarkerPolygon).Points = pg;
                            break;
                    }
                }
            }

            // Ends the rotation begun by `BeginRotate`; the file is marked modified afterwards.
            this._file.EndRotate();
            this.IsModified = true;
        }

        private void MirrorImage(MirrorType mirrorType)
        {
            // A false `BeginRotate` skips the mirror entirely, as for rotation.
            if (!this._file.BeginRotate())
            {
                return;
            }

            // 镜像前计算并记录每个点的温度，这里记录多余
            List<MivatiaMarker> markerInfo = this._file.GetMarkerList();
            for (int i = 0; i < markerInfo.Count; ++i)
            {
                MivatiaMarker m = markerInfo[i];

                // 开始针对每个实例对象重新设置坐标
                m.BeginRotate();
                // Mirroring uses the same width and height before and after, so the order relative
                // to the size update does not affect these coordinates.
                switch (m.MarkerType)
                {
                    case MivatiaMarkerType.Spot:
                        MivatiaSpotMarker spotM = m as MivatiaSpotMarker;
                        ReflectionSetProperty(spotM.GetType(), "Point", spotM, MirrorSpot(spotM.Point, mirrorType));
                        break;

                    case MivatiaMarkerType.Rectangle:
                        MivatiaRectangleMarker rectM = m as MivatiaRectangleMarker;
                        ReflectionSetProperty(rectM.GetType(), "Rectangle", rectM, MirrorRect(rectM.Rectangle, mirrorType));
                        break;

                    case MivatiaMarkerType.Ellipse:
                        MivatiaEllipseMarker ellipseM = m as MivatiaEllipseMarker;
                        ReflectionSetProperty(ellipseM.GetType(), "Rectangle", ellipseM, MirrorRect(ellipseM.Rectangle, mirrorType));
                        break;

                    case MivatiaMarkerType.Polyline:
                        MivatiaPolylineMarker lineM = m as MivatiaPolylineMarker;
                        ReflectionSetProperty(lineM.GetType(), "Points", lineM, MirrorPoints(lineM.Points, mirrorType));
                        break;

                    case MivatiaMarkerType.Polygon:
                        MivatiaPolygonMarker polygonM = m as MivatiaPolygonMarker;
                        ReflectionSetProperty(polygonM.GetType(), "Points", polygonM, MirrorPoints(polygonM.Points, mirrorType));
                        break;

                    case MivatiaMarkerType.Delta:
                        MivatiaDeltaMarker deltaM = m as MivatiaDeltaMarker;
                        ReflectionSetProperty(deltaM.GetType(), "Point", deltaM, MirrorSpot(deltaM.Point, mirrorType));
                        break;
                }
                m.EndRotate();
            }

            // 设置叠加区域，先交换宽高，再截取与待测点发生变化的相等区域
            var originWidth = this._file.Width;
            var originHeight = this._file.Height;
            var originInPRectangleF = this._file.PInPRectangleF;
            // Mirroring keeps width and height, so these assignments rewrite the same values.
            switch (mirrorType)
            {
                case MirrorType.Vertical:
                case MirrorType.Horizontal:
                    this._file.Width = originWidth;
                    this._file.Height = originHeight;
                    break;
            }

            switch (mirrorType)
            {
                case MirrorType.Vertical:
                    // A vertical mirror flips X. With X 0.1 and W 0.5 (Right 0.6), the new X is 1
                    // − 0.6 = 0.4.
                    _file.PInPRectangleF = new RectangleF(1 - originInPRectangleF.Right,
                        originInPRectangleF.Y,
                        originInPRectangleF.Width,
                        originInPRectangleF.Height);
                    break;

                case MirrorType.Horizontal:
                    // A horizontal mirror flips Y the same way through `Bottom`. With Y 0.2 and H
                    // 0.4, the new Y is 0.4.
                    _file.PInPRectangleF = new RectangleF(originInPRectangleF.X,
                        1 - originInPRectangleF.Bottom,
                        originInPRectangleF.Width,
                        originInPRectangleF.Height);
                    break;
            }

            // 重新设置可见光图像
            var fileStream = _file.GetDCImage() as System.IO.MemoryStream;

            Image image = null;
            if (fileStream != null)
            {
                // 此 Bitmap 用完即释放，否则最终会出现非托管内存不足的问题
                image = Bitmap.FromStream(fileStream);
            }

            if (image != null)
            {
                switch (mirrorType)
                {
                    case MirrorType.Vertical:
                        // Vertical mirror is a left-right flip, matching the X reflection in
                        // `MirrorSpot`.
                        image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;

                    case MirrorType.Horizontal:
                        // `Rotate180FlipX` is the same transform as a top-bottom flip, matching
                        // the Y reflection in `MirrorSpot`.
                        image.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                }

                var jpegStream = new MemoryStream();
                image.Save(jpegStream, ImageFormat.Jpeg);
                if (_file.EmbededDCImage)
                {
                    _file.SetDCImage(jpegStream);
                }
                image.Dispose();
            }

            // 相机原始数据需保持，否则叠加时会出问题
            int index = 1;

            var frame = this.GetFrame();
            ushort[,] values = frame.GetValues();

            switch (mirrorType)
            {
                case MirrorType.Vertical:
                case MirrorType.Horizontal:
                    // `frame.GetValues` takes the mirror type directly, so raw counts move with
                    // their pixels.
                    values = frame.GetValues(mirrorType);
                    break;
            }

            // 2015年4月14日，修改 Delta 无法旋转的问题
            _file.AddRotateFrame(false, values, frame.Time);

            // The LUT is rebuilt from the file after the mirrored frame has been added.
            LUT = LUTHelper.GetLUT(_file);

            // Because the size is unchanged, the whole-frame object is only remeasured with
            // `UpdateNumbers` below instead of being re-added as after a rotation.
            TempManager.InitObjects(_file, markerInfo, LUT);
            // 需重新计算 global 参数
            TempManager.Get(Markers[0].Name).UpdateNumbers(_file, LUT);

            (this.Markers[0] as AnalyzeIRImageSDK.Marker).Sync();
            for (int i = 0; i < markerInfo.Count; ++i)
            {
                MivatiaMarker fileMarker = markerInfo[i];

                if (fileMarker.MarkerType == MivatiaMarkerType.Delta)
                {
                    // 更新 Delta 数据计算参数
                    for (int di = 0; di < this.Deltas.Count; ++di)
                    {
                        IDelta delta = this.Deltas[di];
                        if (delta.Name.Equals(fileMarker.Name))
                        {
                            delta.DeltaParams = this.CreateDeltaParams(this, fileMarker);
                        }
                    }
                }
                else
                {
                    // 跳过原始参考的 LocalThermalParams 内存对象
                    IMarker marker = this.Markers[index];
                    ++index;

                    switch (fileMarker.MarkerType)
                    {
                        case MivatiaMarkerType.Spot:
                            IMarkerSpot spot = marker as IMarkerSpot;
                            Point p = (fileMarker as MivatiaSpotMarker).Point;
                            (GetChunk(fileMarker.Name) as IRFileSDK.SpotMarkerChunk).Point = p;
                            (spot as MarkerSpot).Point = p;
                            break;

                        case MivatiaMarkerType.Rectangle:
                            IMarkerRectangle rect = marker as IMarkerRectangle;
                            Rectangle r = (fileMarker as MivatiaRectangleMarker).Rectangle;
                            (GetChunk(fileMarker.Name) as IRFileSDK.RectangleMarkerChunk).Rectangle = r;
                            (rect as MarkerRectangle).Rectangle = r;
                            break;

                        case MivatiaMarkerType.Ellipse:
                            IMarkerEllipse ellipse = marker as IMarkerEllipse;
                            Rectangle e = (fileMarker as MivatiaEllipseMarker).Rectangle;
                            (GetChunk(fileMarker.Name) as IRFileSDK.EllipseMarkerChunk).Rectangle = e;
                            (ellipse as MarkerEllipse).Rectangle = e;
                            break;

                        case MivatiaMarkerType.Polyline:
                            IMarkerPolyline polyline = marker as IMarkerPolyline;
                            Point[] pl = (fileMarker as MivatiaPolylineMarker).Points;
                            (GetChunk(fileMarker.Name) as IRFileSDK.PolylineMarkerChunk).Points = pl;
                            (polyline as MarkerPolyline).Points = pl;
                            break;

                        case MivatiaMarkerType.Polygon:
                            IMarkerPolygon polygon = marker as IMarkerPolygon;
                            Point[] pg = (fileMarker as MivatiaPolygonMarker).Points;
                            (GetChunk(fileMarker.Name) as IRFileSDK.PolygonMarkerChunk).Points = (fileMarker as MivatiaPolygonMarker).Points;
                            (polygon as MarkerPolygon).Points = pg;
                            break;
                    }
                }
            }

            this._file.EndRotate();
            this.IsModified = true;
        }

        /// <summary>
        /// 创建 Delta 需抽象具体实现类
        /// </summary>
        private Teltario.ThermalImageFile.DeltaParams CreateDeltaParams(AnalyzeIRImageSDK owner, MivatiaMarker norvavanMarker)
        {
            // Maps a file delta marker to interface params. Each side gets its value type, and its
            // temperature comes from the named wrapper's Avg, Max or Min, or from the delta's
            // `Temperature` when the side is `FIXED_TEMP_NAME`. A name that matches no wrapper
            // leaves that side at 0.
            MivatiaDeltaMarker del = norvavanMarker as MivatiaDeltaMarker;

            Teltario.ThermalImageFile.DeltaParams deltaParams = new Teltario.ThermalImageFile.DeltaParams();
            deltaParams.SrcName = del.Marker1Name;
            if (del.Marker1TemperatureType == MivatiaTemperatureType.Avg)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.AvgTemp;
            }
            else if (del.Marker1TemperatureType == MivatiaTemperatureType.Max)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.MaxTemp;
            }
            else if (del.Marker1TemperatureType == MivatiaTemperatureType.Min)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.MinTemp;
            }

            // 指定温度
            float temperature = 0;
            // A fixed-temperature side keeps the name FIXED_TEMP_NAME, and the fixed value is
            // taken from the delta's Temperature field.
            if (del.Marker1Name == FIXED_TEMP_NAME)
            {
                temperature = del.Temperature;
            }
            else
            {
                // Wrapper statistics are read as they were at their last `Sync`.
                foreach (Marker mk in owner.Markers)
                {
                    if (mk.Name != del.Marker1Name)
                    {
                        continue;
                    }

                    if (del.Marker1TemperatureType == MivatiaTemperatureType.Avg)
                    {
                        temperature = mk.Avg;
                    }
                    else if (del.Marker1TemperatureType == MivatiaTemperatureType.Max)
                    {
                        temperature = mk.Max;
                    }
                    else if (del.Marker1TemperatureType == MivatiaTemperatureType.Min)
                    {
                        temperature = mk.Min;
                    }
                    break;
                }
            }
            deltaParams.SrcTemp = temperature;

            // The destination side repeats the source logic. When both sides are
            // `FIXED_TEMP_NAME`, both receive `del.Temperature`.
            deltaParams.DestName = del.Marker2Name;
            if (del.Marker2TemperatureType == MivatiaTemperatureType.Avg)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.AvgTemp;
            }
            else if (del.Marker2TemperatureType == MivatiaTemperatureType.Max)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.MaxTemp;
            }
            else if (del.Marker2TemperatureType == MivatiaTemperatureType.Min)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.MinTemp;
            }

            // 指定 Delta 温度
            temperature = 0;
            if (del.Marker2Name == FIXED_TEMP_NAME)
            {
                temperature = del.Temperature;
            }
            else
            {
                foreach (Marker mk in owner.Markers)
                {
                    if (mk.Name != del.Marker2Name)
                    {
                        continue;
                    }

                    if (del.Marker2TemperatureType == MivatiaTemperatureType.Avg)
                    {
                        temperature = mk.Avg;
                    }
                    else if (del.Marker2TemperatureType == MivatiaTemperatureType.Max)
                    {
                        temperature = mk.Max;
                    }
                    else if (del.Marker2TemperatureType == MivatiaTemperatureType.Min)
                    {
                        temperature = mk.Min;
                    }
                    break;
                }
            }
            deltaParams.DestTemp = temperature;

            return deltaParams;
        }

        // 多帧测试发现，第二帧以下才出现卡夹
        private OWBIRFrame GetFrame()
        {
            // Raw frame used by the rotation, mirror and render code.
            return TemperatureCalculator.GetFrame(this._file);
        }

        #region Rotate And Mirror

        private System.Drawing.Point RotateSpot(System.Drawing.Point point, RotateType rotateType)
        {
            // Maps using the current, pre-rotation size. For 320×240 and the point (10, 20):
            // Rotate90 gives (240 − 1 − 20, 10) = (219, 10), which fits the new 240-wide frame;
            // Rotate270 gives (20, 320 − 1 − 10) = (20, 309); Rotate180 gives (309, 219).
            switch (rotateType)
            {
                case RotateType.Rotate90:
                    return new Point(_file.Height - 1 - point.Y, point.X);

                case RotateType.Rotate270:
                    return new Point(point.Y, _file.Width - 1 - point.X);

                case RotateType.Rotate180:
                    return new Point(_file.Width - 1 - point.X, _file.Height - 1 - point.Y);

                default:
                    return point;
            }
        }

        private System.Drawing.Point MirrorSpot(System.Drawing.Point point, MirrorType mirrorType)
        {
            // For a 320×240 frame, a vertical mirror sends (10, 20) to (320 − 1 − 10, 20) = (309,
            // 20), and a horizontal mirror sends it to (10, 219).
            switch (mirrorType)
            {
                case MirrorType.Vertical:
                    return new Point(_file.Width - 1 - point.X, point.Y);

                case MirrorType.Horizontal:
                    return new Point(point.X, _file.Height - 1 - point.Y);

                default:
                    return point;
            }
        }

        private System.Drawing.Rectangle RotateRect(System.Drawing.Rectangle rect, RotateType rotateType)
        {
            // Uses `Right` and `Bottom`, which are exclusive edges, so no −1 is needed as in
            // `RotateSpot`. For 320×240 and the rectangle (10, 20, 30, 40): Rotate90 gives (240 −
            // 60, 10, 40, 30) = (180, 10, 40, 30), and Rotate270 gives (20, 320 − 40, 40, 30) =
            // (20, 280, 40, 30).
            switch (rotateType)
            {
                case RotateType.Rotate90:
                    return new Rectangle(_file.Height - rect.Bottom, rect.X, rect.Height, rect.Width);

                case RotateType.Rotate270:
                    return new Rectangle(rect.Y, _file.Width - rect.Right, rect.Height, rect.Width);

                case RotateType.Rotate180:
                    return new Rectangle(_file.Width - rect.Right, _file.Height - rect.Bottom, rect.Width, rect.Height);

                default:
                    return rect;
            }
        }

        private System.Drawing.Rectangle MirrorRect(System.Drawing.Rectangle rect, MirrorType mirrorType)
        {
            // For a 320-wide frame, a vertical mirror of (10, 20, 30, 40) gives (320 − 40, 20, 30,
            // 40) = (280, 20, 30, 40).
            switch (mirrorType)
            {
                case MirrorType.Vertical:
                    return new Rectangle(_file.Width - rect.Right, rect.Y, rect.Width, rect.Height);

                case MirrorType.Horizontal:
                    return new Rectangle(rect.X, _file.Height - rect.Bottom, rect.Width, rect.Height);

                default:
                    return rect;
            }
        }

        private Point[] RotatePoints(Point[] points, RotateType rotateType)
        {
            // Returns a new array and leaves the input unchanged. An empty input gives an empty
            // result.
            int length = points.GetLength(0);
            Point[] result = new Point[length];
            for (int i = 0; i < length; ++i)
            {
                result[i] = this.RotateSpot(points[i], rotateType);
            }

            return result;
        }

        private Point[] MirrorPoints(Point[] points, MirrorType mirrorType)
        {
            // Same per-point mapping as `RotatePoints`, using `MirrorSpot`.
            int length = points.GetLength(0);
            Point[] result = new Point[length];
            for (int i = 0; i < length; ++i)
            {
                result[i] = this.MirrorSpot(points[i], mirrorType);
            }

            return result;
        }

        #endregion

        private bool SaveThermalFile(JPGIRFileSDK file)
        {
            // An unmodified file is not written, and the method reports false.
            if (!this.IsModified)
            {
                return false;
            }

            this.IsModified = false;
            // The list is rebuilt from the wrappers starting at index 1, so the whole-frame marker
            // at index 0 is not saved as a file marker.
            List<MivatiaMarker> norvavanMarkerList = new List<MivatiaMarker>();

            // Marker 的 Name 均相同可通过对象的 Name 属性获取，无需再行枚举
            for (int i = 1; i < Markers.Count; ++i)
            {
                // 这里很关键，「Marker.ThermalParams.Emissivity」已在
                // 「MarkerInfo」修改方式基础修改，暂不使用「temperatureObject.Emissivity」

                IMarker m = Markers[i];
                switch (m.Type)
                {
                    case MarkerType.Spot:
                        norvavanMarkerList.Add(new MivatiaSpotMarker(m.Name, m.ThermalParams.LocalParams, m.ThermalParams.Emissivity, (m as MarkerSpot).Point));
                        break;

                    case MarkerType.Rectangle:
                        norvavanMarkerList.Add(new MivatiaRectangleMarker(m.Name, m.ThermalParams.LocalParams, m.ThermalParams.Emissivity, (m as MarkerRectangle).Rectangle));
                        break;

                    case MarkerType.Ellipse:
                        norvavanMarkerList.Add(new MivatiaEllipseMarker(m.Name, m.ThermalParams.LocalParams, m.ThermalParams.Emissivity, (m as MarkerEllipse).Rectangle));
                        break;

                    case MarkerType.Polyline:
                        norvavanMarkerList.Add(new MivatiaPolylineMarker(m.Name, m.ThermalParams.LocalParams, m.ThermalParams.Emissivity, (m as MarkerPolyline).Points));
                        break;

                    case MarkerType.Polygon:
                        norvavanMarkerList.Add(new MivatiaPolygonMarker(m.Name, m.ThermalParams.LocalParams, m.ThermalParams.Emissivity, (m as MarkerPolygon).Points));
                        break;
                }
            }

            // Deltas whose chunk is missing are left out of the saved list. The ones that are
            // saved keep their chunk's display point.
            for (int i = 0; i < Deltas.Count; ++i)
            {
                IDelta delta = this.Deltas[i];

                MivatiaTemperatureType srcType = ToTemperatureType(delta.DeltaParams.SrcValueType);
                MivatiaTemperatureType destType = ToTemperatureType(delta.DeltaParams.DestValueType);

                var deltaChunk = this.GetDeltaChunk(delta.Name) as IRFileSDK.DeltaMarkerChunk;
                if (deltaChunk != null)
                {
                    MivatiaDeltaMarker norvavanDeltaMarker = new MivatiaDeltaMarker(delta.Name, MivatiaDeltaMarkerType.Marker,
                        delta.DeltaParams.SrcName, srcType,
                        delta.DeltaParams.DestName, destType,
                        GetDeltaChunkTemperature(delta), deltaChunk.Point);

                    norvavanMarkerList.Add(norvavanDeltaMarker);
                }
            }

            // 如使用温度计算矩形去最大值，不能使用强制转换，测试发现两个值是一致的，实际应取整
            if (_file.ScaleMode != IRFileSDK.SCALE_MODE_AUTO)
            {
                // In auto mode the file keeps its stored scale; the other modes save the current
                // gain bounds.
                _file.ScaleMax = _scaleMax;
                _file.ScaleMin = _scaleMin;
            }
            // The rebuilt list replaces the file's markers before the file is written.
            file.SetMarkerList(norvavanMarkerList);

            // 数据存储时已转换，直接提交流
            _file.Flush();
            this.IsModified = false;

            return true;
        }

        /// <summary>
        /// The delta chunk's Temperature is read back as the fixed ("TRef") side's temperature, so
        /// that side's value is stored there; a delta between two markers stores its value.
        /// </summary>
        private static float GetDeltaChunkTemperature(IDelta delta)
        {
            // Example: Src marker Sp1 and Dest TRef with `DestTemp` 300 store 300. Two markers
            // with `Value` 10.5 store 10.5.
            DeltaParams deltaParams = delta.DeltaParams;
            if (deltaParams.SrcName == FIXED_TEMP_NAME)
            {
                return deltaParams.SrcTemp;
            }

            return deltaParams.DestName == FIXED_TEMP_NAME ? deltaParams.DestTemp : delta.Value;
        }

        private static MivatiaTemperatureType ToTemperatureType(ValueType valueType)
        {
            // Value types without a mapping become `None`.
            switch (valueType)
            {
                case ValueType.AvgTemp:
                    return MivatiaTemperatureType.Avg;

                case ValueType.MaxTemp:
                    return MivatiaTemperatureType.Max;

                case ValueType.MinTemp:
                    return MivatiaTemperatureType.Min;

                default:
                    return MivatiaTemperatureType.None;
            }
        }

        private IRFileSDK.MarkerChunk GetChunk(string name)
        {
            // Returns the first chunk with the name, of any type, or null when there is none. It
            // also resets `_deltaChanged`.
            IRFileSDK.MarkerChunk resultInfo = null;
            for (int i = 0; i < this._file.GetInfoChunk().Count; ++i)
            {
                if (this._file.GetInfoChunk()[i].Name.Equals(name))
                {
                    resultInfo = this._file.GetInfoChunk()[i];
                    break;
                }
            }

            this._deltaChanged = false;
            return resultInfo;
        }

        private IRFileSDK.MarkerChunk GetDeltaChunk(string name)
        {
            // Only a chunk of type `Delta` matches, so a delta is not confused with a marker of
            // the same name.
            IRFileSDK.MarkerChunk resultInfo = null;
            for (int i = 0; i < this._file.GetInfoChunk().Count; ++i)
            {
                if (this._file.GetInfoChunk()[i].Name.Equals(name) && this._file.GetInfoChunk()[i].MarkerType == MivatiaMarkerType.Delta)
                {
                    resultInfo = this._file.GetInfoChunk()[i];
                    break;
                }
            }

            return resultInfo;
        }

        private void RefreshThermalImage()
        {
            // Renders with the palette's own `ScaleMax`/`ScaleMin`, which the gain setters keep
            // current through `UpdatePalette`. The intermediate image is copied into a new
            // `Bitmap` for the cache.
            Image image = this.GetFrame().ToImage(this._file, this._palette, this._palette.ScaleMax, this._palette.ScaleMin);
            _thermalImageCache = new Bitmap(image);
        }

        private Bitmap SetAlpha(Bitmap input, float max, float min)
        {
            // Builds an ARGB copy in which each pixel outside [min, max] becomes fully transparent
            // and the rest fully opaque, keeping the RGB values. Pixel (w, h) is tested against
            // the raw frame value at [w, h], so the render and the frame must have the same size.
            // If the frame cannot be read, the new bitmap is returned without any pixels set.
            int width = input.Width, height = input.Height;
            Bitmap output = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Color colorInput, colorOutput;
            ushort[,] values = null;
            // Replaces the shared LUT with the file's table before the per-pixel test. `_lut` is
            // the same array passed by ref to `IsOutOfRange`.
            LUT = _file.LUT;
            DateTime time = DateTime.MinValue;
            if (_file.GetFrame(out values, out time))
            {
                // Uses `GetPixel`/`SetPixel` per pixel, so the cost grows with width × height.
                for (int w = 0; w < output.Width; w++)  //w
                {
                    for (int h = 0; h < output.Height; h++) //h
                    {
                        //修改为一个个像素点设置
                        colorInput = input.GetPixel(w, h);
                        //判断像素点Alpha
                        if (IsOutOfRange(ref values, w, h, ref _lut, max, min))
                        {
                            colorOutput = Color.FromArgb(0, colorInput.R, colorInput.G, colorInput.B);
                        }
                        else
                        {
                            colorOutput = Color.FromArgb(255, colorInput.R, colorInput.G, colorInput.B);
                        }
                        output.SetPixel(w, h, colorOutput);
                    }
                }
            }
            return output;
        }

        private bool IsOutOfRange(ref ushort[,] values, int w, int h, ref float[] lut, float maxTemp, float minTemp)
        {
            // Example: with min 300 and max 310, a pixel at 305 is in range and stays opaque,
            // while one at 311 is out of range and becomes transparent.
            bool returnValue = true;

            ushort rawValue = values[w, h];
            var temperature = lut[rawValue];
            // The range check is inclusive at both ends, in kelvin like the thresholds. A pixel
            // exactly at Min or Max stays opaque.
            if (temperature <= maxTemp && temperature >= minTemp)
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        private bool SetFileMarker(IMarker marker)
        {
            bool found = false;
            // Matches on name only and the first chunk wins. It copies the local-emissivity flag,
            // the emissivity and the geometry. Returning false tells `SetMarker` to append a new
            // chunk.
            for (int i = 0; i < this._file.GetInfoChunk().Count; ++i)
            {
                if (this._file.GetInfoChunk()[i].Name == marker.Name)
                {
                    IRFileSDK.MarkerChunk norvavanChunk = this._file.GetInfoChunk()[i];
                    norvavanChunk.IndependentEmissivity = marker.ThermalParams.LocalParams;
                    switch (marker.Type)
                    {
                        case MarkerType.Spot:
                            norvavanChunk.Emissivity = marker.ThermalParams.Emissivity;
                            (norvavanChunk as IRFileSDK.SpotMarkerChunk).Point = (marker as MarkerSpot).Point;
                            TempManager.Get(marker.Name);
                            break;

                        case MarkerType.Rectangle:
                            norvavanChunk.Emissivity = marker.ThermalParams.Emissivity;
                            (norvavanChunk as IRFileSDK.RectangleMarkerChunk).Rectangle = (marker as MarkerRectangle).Rectangle;
                            break;

                        case MarkerType.Ellipse:
                            norvavanChunk.Emissivity = marker.ThermalParams.Emissivity;
                            (norvavanChunk as IRFileSDK.EllipseMarkerChunk).Rectangle = (marker as MarkerEllipse).Rectangle;
                            break;

                        case MarkerType.Polyline:
                            norvavanChunk.Emissivity = marker.ThermalParams.Emissivity;
                            (norvavanChunk as IRFileSDK.PolylineMarkerChunk).Points = (marker as MarkerPolyline).Points;
                            break;

                        case MarkerType.Polygon:
                            norvavanChunk.Emissivity = marker.ThermalParams.Emissivity;
                            (norvavanChunk as IRFileSDK.PolygonMarkerChunk).Points = (marker as MarkerPolygon).Points;
                            break;
                    }

                    found = true;
                    break;
                }
            }

            return found;
        }

        private void AddFileMarker(IMarker marker)
        {
            // Builds the chunk class that matches the marker type from the wrapper's name, local
            // flag, emissivity and geometry.
            IRFileSDK.MarkerChunk chunk = null;
            switch (marker.Type)
            {
                case MarkerType.Spot:
                    chunk = new IRFileSDK.SpotMarkerChunk(marker.Name, marker.ThermalParams.LocalParams, marker.ThermalParams.Emissivity, (marker as MarkerSpot).Point);
                    break;

                case MarkerType.Rectangle:
                    chunk = new IRFileSDK.RectangleMarkerChunk(marker.Name, marker.ThermalParams.LocalParams, marker.ThermalParams.Emissivity, (marker as MarkerRectangle).Rectangle);
                    break;

                case MarkerType.Ellipse:
                    chunk = new IRFileSDK.EllipseMarkerChunk(marker.Name, marker.ThermalParams.LocalParams, marker.ThermalParams.Emissivity, (marker as MarkerEllipse).Rectangle);
                    break;

                case MarkerType.Polyline:
                    chunk = new IRFileSDK.PolylineMarkerChunk(marker.Name, marker.ThermalParams.LocalParams, marker.ThermalParams.Emissivity, (marker as MarkerPolyline).Points);
                    break;

                case MarkerType.Polygon:
                    chunk = new IRFileSDK.PolygonMarkerChunk(marker.Name, marker.ThermalParams.LocalParams, marker.ThermalParams.Emissivity, (marker as MarkerPolygon).Points);
                    break;
            }

            // Appended to the file's chunk list, so a new marker follows the existing ones.
            this._file.GetInfoChunk().Add(chunk);

            // Registers a temperature object for the new chunk so `SetMarker` can reinitialise and
            // measure it straight away.
            TempManager.MarkerAdded(chunk, _file, LUT);
        }

        private bool SetFileDelta(IDelta delta)
        {
            for (int i = 0; i < this._file.GetInfoChunk().Count; ++i)
            {
                // Only a chunk of type `Delta` with the name matches, so a marker and a delta with
                // the same name stay separate.
                if (this._file.GetInfoChunk()[i].Name == delta.Name && this._file.GetInfoChunk()[i].MarkerType == MivatiaMarkerType.Delta)
                {
                    IRFileSDK.DeltaMarkerChunk deltaChunk = this._file.GetInfoChunk()[i] as IRFileSDK.DeltaMarkerChunk;

                    deltaChunk.Marker1Name = delta.DeltaParams.SrcName;
                    switch (delta.DeltaParams.SrcValueType)
                    {
                        case ValueType.AvgTemp:
                            deltaChunk.Marker1TemperatureType = MivatiaTemperatureType.Avg;
                            break;

                        case ValueType.MaxTemp:
                            deltaChunk.Marker1TemperatureType = MivatiaTemperatureType.Max;
                            break;

                        case ValueType.MinTemp:
                            deltaChunk.Marker1TemperatureType = MivatiaTemperatureType.Min;
                            break;

                        default:
                            deltaChunk.Marker1TemperatureType = MivatiaTemperatureType.None;
                            break;
                    }
                    // The stored temperature follows `GetDeltaChunkTemperature`: the fixed side's
                    // value, or the difference when both sides are markers.
                    deltaChunk.Temperature = GetDeltaChunkTemperature(delta);
                    deltaChunk.Marker2Name = delta.DeltaParams.DestName;
                    switch (delta.DeltaParams.DestValueType)
                    {
                        case ValueType.AvgTemp:
                            deltaChunk.Marker2TemperatureType = MivatiaTemperatureType.Avg;
                            break;

                        case ValueType.MaxTemp:
                            deltaChunk.Marker2TemperatureType = MivatiaTemperatureType.Max;
                            break;

                        case ValueType.MinTemp:
                            deltaChunk.Marker2TemperatureType = MivatiaTemperatureType.Min;
                            break;

                        default:
                            deltaChunk.Marker2TemperatureType = MivatiaTemperatureType.None;
                            break;
                    }
                    return true;
                }
            }
            return false;
        }

        private void AddFileDelta(IDelta delta)
        {
            string name = delta.Name;
            MivatiaDeltaMarkerType type = MivatiaDeltaMarkerType.Marker;
            string marker1Name = delta.DeltaParams.SrcName;
            MivatiaTemperatureType marker1TemperatureType = MivatiaTemperatureType.None;
            switch (delta.DeltaParams.SrcValueType)
            {
                case ValueType.AvgTemp:
                    marker1TemperatureType = MivatiaTemperatureType.Avg;
                    break;

                case ValueType.MaxTemp:
                    marker1TemperatureType = MivatiaTemperatureType.Max;
                    break;

                case ValueType.MinTemp:
                    marker1TemperatureType = MivatiaTemperatureType.Min;
                    break;
            }
            string marker2Name = delta.DeltaParams.DestName;
            MivatiaTemperatureType marker2TemperatureType = MivatiaTemperatureType.None;
            switch (delta.DeltaParams.DestValueType)
            {
                case ValueType.AvgTemp:
                    marker2TemperatureType = MivatiaTemperatureType.Avg;
                    break;

                case ValueType.MaxTemp:
                    marker2TemperatureType = MivatiaTemperatureType.Max;
                    break;

                case ValueType.MinTemp:
                    marker2TemperatureType = MivatiaTemperatureType.Min;
                    break;
            }
            float measuredValue = GetDeltaChunkTemperature(delta);

            // New delta chunks start at display point (0, 0).
            IRFileSDK.DeltaMarkerChunk item = new IRFileSDK.DeltaMarkerChunk(name, type, marker1Name, marker1TemperatureType, marker2Name, marker2TemperatureType, measuredValue, new Point());
            this._file.GetInfoChunk().Add(item);
            // Registers the delta with the temperature manager, like a new marker chunk.
            TempManager.MarkerAdded(item, _file, LUT);
        }

        #region 默认实现

        public static readonly string PALLETE_IRON = "Iron";
        /// <summary>
        /// A delta side with this name uses the stored fixed temperature instead of a marker
        /// statistic.
        /// </summary>
        private const string FIXED_TEMP_NAME = "TRef";
        private const string USER_DATA_KEY_FAVORITE = "FAVORITE";

        private const string USER_DATA_KEY_TAG = "TAG";
        private const string USER_DATA_KEY_GROUPFILES = "GROUPFILES";
        private const string USER_DATA_KEY_TIMERFILE = "TIMERFILE";
        /// <summary>
        /// Tags are stored joined by this newline and split on it when read.
        /// </summary>
        private const string USER_DATA_SEPARATOR = "\n";
        private const string USER_DATA_FAVORITE_YES = "Y";
        private const string USER_DATA_FAVORITE_NO = "N";
        /// <summary>
        /// Prefixes for generated names such as Sp1, Ar2, Li1 and De3. `GetNextIndex` parses the
        /// number after them.
        /// </summary>
        private const string SPOT_PREFIX = "Sp";
        private const string AREA_PREFIX = "Ar";
        private const string POLYLINE_PREFIX = "Li";
        private const string DELTA_PREFIX = "De";

        private Teltario.ThermalImageFile.FileType _fileType;

        /// <summary>
        /// Raw-value-to-temperature table indexed by the ushort raw count. It is the identity until
        /// `Open`, is rebuilt after thermal parameter changes, rotation and mirroring, and is
        /// replaced by `SetAlpha`.
        /// </summary>
        private float[] _lut;

        // 标识仅第一次 Open 有效，关闭走 public 方法 Close 方法
        private bool _isMarkersSynced;

        /// <summary>
        /// Backing field for `Markers`; replaced by `Open` with a freshly built collection.
        /// </summary>
        private IMarkerCollection _markers;

        private bool _isDeltasSynced;

        private IDeltaCollection _deltas;

        /// <summary>
        /// Last reference seen by `DoReferenceChanged`. Marker removal compares names against it.
        /// </summary>
        private Reference _referenceCache;

        /// <summary>
        /// Cached renders. The `Do*` methods null them when their source changes, and `Close`
        /// clears them all.
        /// </summary>
        private Bitmap _thermalImageCache;
        private Bitmap _paletteImageCache;
        private Bitmap _visualImageCache;
        private Bitmap _coverImageCache;

        /// <summary>
        /// Current palette with its scale bounds, inversion and isotherm items.
        /// `RefreshThermalImage` renders with it.
        /// </summary>
        private NORVAVANPalette _palette;
        private bool _markerChanged;
        private bool _deltaChanged;
        private bool _isValid;

        private JPGIRFileSDK _file;

        /// <summary>
        /// Stored by `SetGain` and reported by `GetGain`, along with `_fixedSpan`.
        /// </summary>
        private float _gainSpan = 2.0f;
        private bool _fixedSpan;

        /// <summary>
        /// Effective gain bounds as of the last `SetGain` or `Open`. Outside auto mode they are
        /// written to the file on save.
        /// </summary>
        private float _scaleMax;

        private float _scaleMin; // 最低位 0 的阴影图变浅色

        /// <summary>
        /// Current gain range, kept at least `MinSpan` apart (half of it in fixed mode) and inside
        /// the LUT's range by the property setters.
        /// </summary>
        private float _autoMax;
        private float _autoMin;
        private float _minSpan = 4.0f; // NORVAVAN 中为灰度，屏幕也可为饱和度，这里灰度范围 #0000-#FFFF

        /// <summary>
        /// Backing field for `TempManager`.
        /// </summary>
        private TemperatureObjectManager _tempManager;

        static AnalyzeIRImageSDK()
        {
            // Fills `_items` with 16 preset entries numbered 1 to 16, the first named by
            // `PALLETE_IRON`.
            if (AnalyzeIRImageSDK._items == null)
            {
                AnalyzeIRImageSDK._items = new List<PresetPalette>();
                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 1,
                    Name = AnalyzeIRImageSDK.PALLETE_IRON,
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 2,
                    Name = "Grey"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 3,
                    Name = "Iron10"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 4,
                    Name = "Rainbow"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 5,
                    Name = "Grey10"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 6,
                    Name = "GreyRed"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 7,
                    Name = "MidGrey"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 8,
                    Name = "Yellow"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 9,
                    Name = "Rain"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 10,
                    Name = "Rain10"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 11,
                    Name = "Blue"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 12,
                    Name = "GlowBow"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 13,
                    Name = "Medical"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 14,
                    Name = "MidGreen"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 15,
                    Name = "Prism"
                });

                AnalyzeIRImageSDK._items.Add(new PresetPalette
                {
                    RefNo = 16,
                    Name = "Medical10"
                });
            }
        }

        #endregion 默认实现

        private static List<PresetPalette> _items;

        #endregion
    }
}
