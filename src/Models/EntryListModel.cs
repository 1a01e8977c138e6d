/*
 * Bindable entry of the entry list: every setter raises PropertyChanged with its own property
 * name, and only when the new value differs from the old. The constructor writes the backing
 * fields directly, so building an entry raises no events, and it gives the entry an empty
 * DriverModel, so Driver starts non-null.
 */
using System.ComponentModel;

namespace acServerManager.Models
{
    /// <summary>
    /// One entry of the entry list: a car's skin with its number, ballast, restrictor, fixed
    /// setup and driver.
    /// </summary>
    public class EntryListModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private SkinModel _skin;
        public SkinModel Skin
        {
            get { return _skin; }
            // Reference comparison: assigning a different SkinModel object for the same folder
            // still notifies.
            set { if (_skin != value) { _skin = value; OnPropertyChanged("Skin"); } }
        }
        private ushort _number;
        public ushort Number
        {
            get { return _number; }
            set { if (_number != value) { _number = value; OnPropertyChanged("Number"); } }
        }
        private ushort _maxBallast;
        public ushort MaxBallast
        {
            get { return _maxBallast; }
            set { if (_maxBallast != value) { _maxBallast = value; OnPropertyChanged("MaxBallast"); } }
        }
        private ushort _ballast;
        public ushort Ballast
        {
            get { return _ballast; }
            set { if (_ballast != value) { _ballast = value; OnPropertyChanged("Ballast"); } }
        }
        private ushort _restrictor;
        public ushort Restrictor
        {
            get { return _restrictor; }
            set { if (_restrictor != value) { _restrictor = value; OnPropertyChanged("Restrictor"); } }
        }
        private bool _hasFixedSetup;
        public bool HasFixedSetup
        {
            get { return _hasFixedSetup; }
            set { if (_hasFixedSetup != value) { _hasFixedSetup = value; OnPropertyChanged("HasFixedSetup"); } }
        }
        private FixedSetupModel _selectedFixedSetup;
        public FixedSetupModel SelectedFixedSetup
        {
            get { return _selectedFixedSetup; }
            set { if (_selectedFixedSetup != value) { _selectedFixedSetup = value; OnPropertyChanged("SelectedFixedSetup"); } }
        }
        private DriverModel _driver;
        public DriverModel Driver
        {
            get { return _driver; }
            // A new driver object makes WPF re-read every binding through Driver, such as its name
            // and team; null is accepted and notifies like any other value.
            set { if (_driver != value) { _driver = value; OnPropertyChanged("Driver"); } }
        }

        /// <summary>
        /// Ballast, Restrictor, HasFixedSetup and SelectedFixedSetup keep their defaults: 0, 0,
        /// false and null.
        /// </summary>
        public EntryListModel(SkinModel skin, ushort number, ushort maxBallast)
        {
            _skin = skin;
            _number = number;
            _maxBallast = maxBallast;
            // A fresh driver has empty GUID, name and team, so bindings through Driver have values
            // to show.
            _driver = new DriverModel();
        }
    }
}
