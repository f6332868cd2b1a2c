/*
 * Keeps one MivatiaMarkerTemperatureObject per marker name and refreshes their numbers as the
 * image or its markers change. Opening an image replaces every entry except the global marker's.
 * Add, remove and rename events each edit a single entry. Update and UpdateSingleMarker recompute
 * numbers through either a shared LUT or per-marker thermal parameters. Every dictionary access
 * happens under _fileLock, and CreateDeltaParams reads only through Get, which takes the lock
 * itself.
 */
using System.Collections.Generic;
using Teltario.ThermalImageFile;
using System.Linq;

namespace Mivatia.AnalyzIRFileSDK
{
    class TemperatureObjectManager
    {
        readonly object _fileLock = new object();
        /// <summary>
        /// Keyed by marker name. Each key must match its object's Owner.Name, because several
        /// methods search by Owner.Name instead of by key.
        /// </summary>
        Dictionary<string, MivatiaMarkerTemperatureObject> _items = new Dictionary<string, MivatiaMarkerTemperatureObject>();

        public TemperatureObjectManager()
        { }

        /// <summary>
        /// 图像打开时
        /// </summary>
        /// <param name="file"></param>
        public void InitObjects(IRFileSDK file, float[] lut)
        {
            lock (_fileLock)
            {
                // Dictionary.Add below throws on any duplicate key, including a name still held by
                // the kept global entry.
                ClearMarkersNotGlobal();

                var markerList = file.GetMarkerList();
                foreach (var marker in markerList)
                {
                    var to = new MivatiaMarkerTemperatureObject(marker);
                    _items.Add(to.Owner.Name, to);
                    // Numbers here come from the shared LUT for every marker; only Update switches
                    // independent-emissivity markers to their own parameters.
                    to.UpdateNumbers(file, lut);
                }
            }
        }

        public void InitObjects(IRFileSDK file,List<MivatiaMarker> list, float[] lut)
        {
            lock (_fileLock)
            {
                ClearMarkersNotGlobal();

                foreach (var marker in list)
                {
                    var to = new MivatiaMarkerTemperatureObject(marker);
                    _items.Add(to.Owner.Name, to);
                    to.UpdateNumbers(file, lut);
                }
            }
        }

        public void AddGlobalMarker(MivatiaMarker globalMarker, IRFileSDK file, float[] lut)
        {
            lock (_fileLock)
            {
                // An existing entry with the same name is replaced by a new object rather than
                // rejected.
                if (_items.ContainsKey(globalMarker.Name))
                    _items.Remove(globalMarker.Name);

                var to = new MivatiaMarkerTemperatureObject(globalMarker);
                _items.Add(to.Owner.Name, to);
                to.UpdateNumbers(file, lut);
            }
        }

        public void ReinitSingleObject(IRFileSDK file, string markerName)
        {
            lock (_fileLock)
            {
                MivatiaMarkerTemperatureObject curTo = null;
                // The matching object is detached, so any later UpdateNumbers call on it resets it
                // to the defaults.
                foreach (MivatiaMarkerTemperatureObject vto in _items.Values)
                {
                    if (vto.Owner.Name == markerName)
                    {
                        vto.Detach();
                        curTo = vto;
                        break;
                    }
                }
                if (curTo != null)
                    _items.Remove(markerName);

                // The replacement is built from the file's current marker list, but its numbers
                // are not computed, so it holds the defaults until an update call. If the file no
                // longer has the name, the entry is simply gone.
                var markerList = file.GetMarkerList();
                foreach (var marker in markerList)
                {
                    if (marker.Name == markerName)
                    {
                        var to = new MivatiaMarkerTemperatureObject(marker);
                        _items.Add(to.Owner.Name, to);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 当原图前台分析修改，只有该修改的Marker需要重新更新温度值
        /// </summary>
        /// <param name="file"></param>
        /// <param name="markerName"></param>
        /// <param name="local"></param>
        public void UpdateSingleMarker(IRFileSDK file, string markerName, LocalThermalParams local)
        {
            lock (_fileLock)
            {
                foreach (MivatiaMarkerTemperatureObject vto in _items.Values)
                {
                    if (vto.Owner.Name == markerName)
                    {
                        vto.UpdateNumbers(file, local);
                        break;
                    }
                }
            }
        }

        public void UpdateSingleMarker(IRFileSDK file, string markerName, float[] lut)
        {
            lock (_fileLock)
            {
                foreach (MivatiaMarkerTemperatureObject vto in _items.Values)
                {
                    if (vto.Owner.Name == markerName)
                    {
                        vto.UpdateNumbers(file, lut);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 当文件修改时，所有的Marker需要重新更新温度值
        /// </summary>
        /// <param name="file"></param>
        public void Update(IRFileSDK file, float[] lut)
        {
            lock (_fileLock)
            {
                foreach (MivatiaMarkerTemperatureObject vto in _items.Values)
                {
                    // Markers with their own emissivity get a LocalThermalParams from Helper and,
                    // through TemperatureCalculator, a LUT built for them alone; every other
                    // marker uses the given LUT.
                    if (vto.Owner.IndependentEmissivity)
                    {
                        var local = Helper.Instance.CreateLocalThermalParams(vto.Owner);
                        vto.UpdateNumbers(file, local);
                    }
                    else
                        vto.UpdateNumbers(file, lut);
                }
            }
        }

        public void MarkerAdded(IRFileSDK.MarkerChunk markerChunk, IRFileSDK file, float[] lut)
        {
            lock (_fileLock)
            {
                // Names already known are ignored, so a repeated add event keeps the existing
                // object and its numbers.
                if (_items.ContainsKey(markerChunk.Name))
                    return;

               var marker = Helper.Instance.ConvertNORVAVANMarkerToMivatiaMarker(markerChunk);
                // Chunks that Helper cannot convert get no entry.
                if(marker==null)
                    return;
                var to = new MivatiaMarkerTemperatureObject(marker);
                _items.Add(to.Owner.Name, to);
                to.UpdateNumbers(file, lut);
            }
        }

        public void MarkerRemoved(string markerName)
        {
            lock (_fileLock)
            {
                if (_items.ContainsKey(markerName))
                {
                    // Detaching clears Owner, so a later UpdateNumbers call on this object resets
                    // it to the defaults instead of measuring a removed marker.
                    _items[markerName].Detach();
                    _items.Remove(markerName);
                }
            }
        }

        /// <summary>
        /// 当温度对象的name更改时
        /// 重新创建Dictionary
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void MarkerRenamed(string oldName, string newName)
        {
            lock (_fileLock)
            {
                // An unknown old name leaves the dictionary unchanged.
                if (_items.ContainsKey(oldName))
                {
                    var temperatureObject = _items[oldName];
                    _items.Remove(oldName);
                    // Add throws if newName is already used. The object's Owner takes the new name
                    // too, since the other methods look objects up by Owner.Name.
                    _items.Add(newName, temperatureObject);
                    temperatureObject.Owner.Name = newName;
                }
            }
        }

        public MivatiaMarkerTemperatureObject Get(string markerName)
        {
            lock (_fileLock)
            {
                // Unknown names get the shared Empty object, never null, so callers read the
                // default numbers.
                if (_items.ContainsKey(markerName))
                    return _items[markerName];

                return MivatiaMarkerTemperatureObject.Empty;
            }
        }

        public DeltaParams CreateDeltaParams(MivatiaDeltaMarker deltaMarker)
        {
            DeltaParams deltaParams = new DeltaParams();
            deltaParams.SrcName = deltaMarker.Marker1Name;

            // Example: Marker1 "R1" with Max and Marker2 "TRef" with Temperature 300 give SrcTemp
            // = R1's Max and DestTemp = 300. A name not held here reads Empty's defaults, such as
            // 313.15 for Max. A temperature type other than Avg, Max or Min leaves the value type
            // at its default and the temperature at 0.
            float srcTemp = 0;
            var srcObject = Get(deltaMarker.Marker1Name);
            if (deltaMarker.Marker1TemperatureType == MivatiaTemperatureType.Avg)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.VT_AVG;
                srcTemp = srcObject.Average;
            }
            else if (deltaMarker.Marker1TemperatureType == MivatiaTemperatureType.Max)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.VT_MAX;
                srcTemp = srcObject.Max;
            }
            else if (deltaMarker.Marker1TemperatureType == MivatiaTemperatureType.Min)
            {
                deltaParams.SrcValueType = Teltario.ThermalImageFile.ValueType.VT_MIN;
                srcTemp = srcObject.Min;
            }
            // A fixed-temperature side takes the temperature stored in the delta.
            if (deltaMarker.Marker1Name == MivatiaCommons.FIXED_TEMP_NAME)
                srcTemp = deltaMarker.Temperature;
            deltaParams.SrcTemp = srcTemp;

            deltaParams.DestName = deltaMarker.Marker2Name;

            float destTemp = 0;
            var destObject = Get(deltaMarker.Marker2Name);
            if (deltaMarker.Marker2TemperatureType == MivatiaTemperatureType.Avg)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.VT_AVG;
                destTemp = destObject.Average;
            }
            else if (deltaMarker.Marker2TemperatureType == MivatiaTemperatureType.Max)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.VT_MAX;
                destTemp = destObject.Max;
            }
            else if (deltaMarker.Marker2TemperatureType == MivatiaTemperatureType.Min)
            {
                deltaParams.DestValueType = Teltario.ThermalImageFile.ValueType.VT_MIN;
                destTemp = destObject.Min;
            }
            if (deltaMarker.Marker2Name == MivatiaCommons.FIXED_TEMP_NAME)
                destTemp = deltaMarker.Temperature;
            deltaParams.DestTemp = destTemp;

            return deltaParams;
        }

        /// <summary>
        /// Called only while the caller holds _fileLock.
        /// </summary>
        private void ClearMarkersNotGlobal()
        {
            int index = 0;
            // The values are copied first, because removing keys while enumerating _items.Values
            // would throw InvalidOperationException.
            List<MivatiaMarkerTemperatureObject> temperObjectList = new List<MivatiaMarkerTemperatureObject>();
            temperObjectList.AddRange(_items.Values);
            index = temperObjectList.Count - 1;
            while (index >= 0)
            {
                var to = temperObjectList[index];
                index--;
                // Only the entry named IRFileSDK.GLOBAL_MARKER is kept; every other object is
                // removed and detached.
                if (to.Owner.Name == IRFileSDK.GLOBAL_MARKER)
                    continue;
                _items.Remove(to.Owner.Name);
                to.Detach();
            }
        }
    }
}
