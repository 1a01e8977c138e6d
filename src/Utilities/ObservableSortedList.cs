using System;
using System.Collections.ObjectModel;

namespace acServerManager.Utilities
{
    /// <summary>
    /// An observable collection that keeps its items in order: an added item goes to its sorted
    /// place, after the items equal to it.
    /// </summary>
    public class ObservableSortedList<T> : ObservableCollection<T> where T : IComparable<T>
    {
        protected override void InsertItem(int index, T item)
        {
            index = 0;
            while (index < Count && this[index].CompareTo(item) <= 0)
            {
                index++;
            }
            base.InsertItem(index, item);
        }
    }
}
