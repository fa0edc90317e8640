using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WelviMex.DesktopObjects
{
    /// <summary>
    /// An observable collection that can take many items at once and tell the bound views of them
    /// with one reset instead of one notice an item.
    /// </summary>
    public class GarroraObservableCollection<T> : ObservableCollection<T>
    {
        public GarroraObservableCollection()
        {
        }

        public GarroraObservableCollection(IEnumerable<T> collection) : base(collection ?? new T[0])
        {
        }

        /// <summary>
        /// Adds the items; with notifyEachItem false the views hear of them once, after the last.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool notifyEachItem)
        {
            if (items == null)
            {
                return;
            }
            if (notifyEachItem)
            {
                foreach (T item in items)
                {
                    Add(item);
                }
                return;
            }
            CheckReentrancy();
            foreach (T item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
