/*
 * Bindable tyre of one car whose IsChecked notifies on change; CompareTo sorts tyres first by
 * their car's name and then by short name, both ignoring case, so the tyres of each car stay
 * together.
 */
using System;
using System.ComponentModel;

namespace acServerManager.Models
{
    /// <summary>
    /// A tyre of a car from a tyre table; IsChecked marks it legal.
    /// </summary>
    public class TyreModel : IComparable<TyreModel>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public CarModel Car { get; private set; }
        public string Name { get; private set; }
        public string ShortName { get; private set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            // Setting the value it already holds raises nothing.
            set { if (_isChecked != value) { _isChecked = value; OnPropertyChanged("IsChecked"); } }
        }

        public TyreModel(CarModel car, string name, string shortName)
        {
            Car = car;
            Name = name;
            ShortName = shortName;
        }

        public int CompareTo(TyreModel other)
        {
            // Example: (ferrari, SM) sorts before (ferrari, SS), and every ferrari tyre sorts
            // before every lotus tyre.
            int res = string.Compare(Car.Name, other.Car.Name, StringComparison.OrdinalIgnoreCase);
            if (res == 0)
                res = string.Compare(ShortName, other.ShortName, StringComparison.OrdinalIgnoreCase);
            return res;
        }
    }
}
