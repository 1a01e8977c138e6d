using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using acServerManager.Utilities;

namespace acServerManager.Models
{
    /// <summary>
    /// A driver of the driver list or of an entry. Skins holds pairs of a car's folder name (upper
    /// case) and the skin folder (lower case) the driver uses with it.
    /// </summary>
    public class DriverModel : IComparable<DriverModel>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _guid = string.Empty;
        public string GUID
        {
            get { return _guid; }
            set { if (_guid != value) { _guid = value; OnPropertyChanged("GUID"); } }
        }
        private string _driverName = string.Empty;
        public string DriverName
        {
            get { return _driverName; }
            set { if (_driverName != value) { _driverName = value; OnPropertyChanged("DriverName"); } }
        }
        private string _team = string.Empty;
        public string Team
        {
            get { return _team; }
            set { if (_team != value) { _team = value; OnPropertyChanged("Team"); } }
        }
        public ObservableCollection<Pair<string, string>> Skins { get; private set; }

        public DriverModel()
        {
            Skins = new ObservableCollection<Pair<string, string>>();
        }

        public int CompareTo(DriverModel other)
        {
            return string.Compare(DriverName, other.DriverName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
