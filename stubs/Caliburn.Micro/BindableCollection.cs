// Stand-in for Caliburn.Micro 3.x BindableCollection<T>: an observable collection that can also
// be filled from a sequence and added to in one go.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Caliburn.Micro
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>Tells bound views to read every item again (a Reset change), the items staying as they are.</summary>
        public void Refresh()
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Adds the items in order.</summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        /// <summary>Removes every item the predicate matches; returns how many were removed.</summary>
        public int RemoveAll(System.Predicate<T> match)
        {
            int removed = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (match(this[i]))
                {
                    RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>Removes each of the items (its first occurrence); items not held are passed over.</summary>
        public virtual void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Remove(item);
        }
    }
}
