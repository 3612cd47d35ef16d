/*
 * Observable collection that can add or replace many items while raising one change notification
 * instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ValdaRen.View.ContentViews
{
    public class ObservableCollectionExtended<T>:ObservableCollection<T>
    {
        public ObservableCollectionExtended()
        {
        }

        public ObservableCollectionExtended(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableCollectionExtended(List<T> list)
            : base(list)
        {
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                // Adding to Items bypasses the per-item notifications that Add would raise.
                this.Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // A Reset event tells listeners to reread the whole list, since no per-item details
            // are given; it fires even for an empty range.
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> range)
        {
            this.Items.Clear();
            this.AddRange(range);
        }
    }
}
