/*
 * Holds one reference marker as four values: a delta marker type, a temperature type, a name and a
 * temperature. The constructor sets them all, and only the name can change afterwards.
 */
namespace Mivatia.AnalyzIRFileSDK
{
    public class NORVAVANRefMarker
    {
        #region fields
        MivatiaDeltaMarkerType _DeltaMarkerType;
        MivatiaTemperatureType _TemperatureType;
        string _Name;
        float _Temperature;
        #endregion

        #region constructor

        /// <summary>
        /// Stores each argument through its property setter, with no checks, so a null name or any
        /// float is kept as given.
        /// </summary>
        public NORVAVANRefMarker(MivatiaDeltaMarkerType deltaType, MivatiaTemperatureType temperatureType,
            string name, float temperature)
        {
            this.DeltaMarkerType = deltaType;
            this.TemperatureType = temperatureType;
            this.Name = name;
            this.Temperature = temperature;
        }
        #endregion

        #region properties

        public MivatiaDeltaMarkerType DeltaMarkerType
        {
            get { return this._DeltaMarkerType; }
            private set { this._DeltaMarkerType = value; }
        }

        public MivatiaTemperatureType TemperatureType
        {
            get { return this._TemperatureType; }
            private set { this._TemperatureType = value; }
        }

        public string Name
        {
            get { return this._Name; }
            // This is the only public setter; the other three properties keep their constructor
            // values.
            set { this._Name = value; }
        }

        public float Temperature
        {
            get { return this._Temperature; }
            private set { this._Temperature = value; }
        }

        #endregion

    }//class
}//namespace
