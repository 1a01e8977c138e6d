/*
 * Car model for data binding: IsChecked and Count raise PropertyChanged only when their value
 * really changes, while Name, Folder and IsSelected change without notice. CarFixedSetups starts
 * empty and is filled from outside, and CompareTo orders cars by Name ignoring case.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace acServerManager.Models
{
    /// <summary>
    /// A car folder of the game. Count is the number of its entries; CarFixedSetups holds the
    /// fixed setups made for it.
    /// </summary>
    public class CarModel : IComparable<CarModel>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; private set; }
        public DirectoryInfo Folder { get; private set; }
        /// <summary>
        /// Plain auto-property: setting it notifies no binding.
        /// </summary>
        public bool IsSelected { get; set; }
        public ObservableCollection<FixedSetupModel> CarFixedSetups { get; private set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { if (_isChecked != value) { _isChecked = value; OnPropertyChanged("IsChecked"); } }
        }
        private int _count;
        public int Count
        {
            get { return _count; }
            set { if (_count != value) { _count = value; OnPropertyChanged("Count"); } }
        }

        public CarModel(string name, DirectoryInfo folder)
        {
            Name = name;
            Folder = folder;
            // Created here so the collection is never null when setups are added to it.
            CarFixedSetups = new ObservableCollection<FixedSetupModel>();
        }

        public int CompareTo(CarModel other)
        {
            // Ordinal and case-insensitive, so "audi" and "Audi" compare equal and no culture
            // rules apply; a null other throws.
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
