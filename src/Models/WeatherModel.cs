/*
 * Bindable weather slot of the server: each setter raises PropertyChanged with its own property
 * name and only when the value changes, and the constructor fills the backing fields directly, so
 * a new weather raises nothing. Temperatures, their variations and the wind values are signed
 * shorts, so temperatures below zero fit, while Number is a ushort.
 */
using System.ComponentModel;

namespace acServerManager.Models
{
    /// <summary>
    /// One weather of the server: its graphics, temperatures and wind. Number is 1-based; only
    /// a removable weather may be removed.
    /// </summary>
    public class WeatherModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private WeatherIniModel _graphics;
        public WeatherIniModel Graphics
        {
            get { return _graphics; }
            // Reference comparison: picking another WeatherIniModel object notifies even when it
            // names the same folder.
            set { if (_graphics != value) { _graphics = value; OnPropertyChanged("Graphics"); } }
        }
        /// <summary>
        /// Not set by the constructor, so it is null until assigned.
        /// </summary>
        private string _raceTime;
        public string RaceTime
        {
            get { return _raceTime; }
            set { if (_raceTime != value) { _raceTime = value; OnPropertyChanged("RaceTime"); } }
        }
        private ushort _number;
        public ushort Number
        {
            get { return _number; }
            // Stored as given; nothing here keeps numbers unique or consecutive.
            set { if (_number != value) { _number = value; OnPropertyChanged("Number"); } }
        }
        private short _baseAmbientTemp;
        /// <summary>
        /// All temperature and wind values are stored as given, with no range check and no check
        /// that the wind minimum stays below the maximum.
        /// </summary>
        public short BaseAmbientTemp
        {
            get { return _baseAmbientTemp; }
            set { if (_baseAmbientTemp != value) { _baseAmbientTemp = value; OnPropertyChanged("BaseAmbientTemp"); } }
        }
        private short _baseRoadTemp;
        public short BaseRoadTemp
        {
            get { return _baseRoadTemp; }
            set { if (_baseRoadTemp != value) { _baseRoadTemp = value; OnPropertyChanged("BaseRoadTemp"); } }
        }
        private short _ambientVar;
        public short AmbientVar
        {
            get { return _ambientVar; }
            set { if (_ambientVar != value) { _ambientVar = value; OnPropertyChanged("AmbientVar"); } }
        }
        private short _roadVar;
        public short RoadVar
        {
            get { return _roadVar; }
            set { if (_roadVar != value) { _roadVar = value; OnPropertyChanged("RoadVar"); } }
        }
        private short _windBaseSpeedMin;
        public short WindBaseSpeedMin
        {
            get { return _windBaseSpeedMin; }
            set { if (_windBaseSpeedMin != value) { _windBaseSpeedMin = value; OnPropertyChanged("WindBaseSpeedMin"); } }
        }
        private short _windBaseSpeedMax;
        public short WindBaseSpeedMax
        {
            get { return _windBaseSpeedMax; }
            set { if (_windBaseSpeedMax != value) { _windBaseSpeedMax = value; OnPropertyChanged("WindBaseSpeedMax"); } }
        }
        private short _windBaseDirection;
        public short WindBaseDirection
        {
            get { return _windBaseDirection; }
            set { if (_windBaseDirection != value) { _windBaseDirection = value; OnPropertyChanged("WindBaseDirection"); } }
        }
        private short _windVariationDirection;
        public short WindVariationDirection
        {
            get { return _windVariationDirection; }
            set { if (_windVariationDirection != value) { _windVariationDirection = value; OnPropertyChanged("WindVariationDirection"); } }
        }
        private bool _isRemovable;
        public bool IsRemovable
        {
            get { return _isRemovable; }
            // Notifies on change, so bound views follow a slot gaining or losing removability.
            set { if (_isRemovable != value) { _isRemovable = value; OnPropertyChanged("IsRemovable"); } }
        }

        /// <summary>
        /// Argument order differs from property order: isRemovable and number come between the
        /// temperatures and the wind. Example: WeatherModel(g, 18, 24, 1, 2, true, 1, 3, 15, 30,
        /// 10) gives ambient 18, road 24, variations 1 and 2, a removable slot numbered 1, wind
        /// speed 3 to 15, direction 30 and direction variation 10.
        /// </summary>
        public WeatherModel(WeatherIniModel graphics, short baseAmbientTemp, short baseRoadTemp, short ambientVar, short roadVar, bool isRemovable, ushort number, short windBaseSpeedMin, short windBaseSpeedMax, short windBaseDirection, short windVariationDirection)
        {
            _graphics = graphics;
            _baseAmbientTemp = baseAmbientTemp;
            _baseRoadTemp = baseRoadTemp;
            _ambientVar = ambientVar;
            _roadVar = roadVar;
            _isRemovable = isRemovable;
            _number = number;
            _windBaseSpeedMin = windBaseSpeedMin;
            _windBaseSpeedMax = windBaseSpeedMax;
            _windBaseDirection = windBaseDirection;
            _windVariationDirection = windVariationDirection;
        }
    }
}
