/*
 * Observable collection that relays each item's PropertyChanged event through ItemPropertyChanged,
 * passing the item as sender. Handlers are attached and detached in OnCollectionChanged as items
 * enter and leave, and ClearItems is handled separately.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CALREFEN.Toolkit.Model
{
    public class ObservingObservableCollection<T> : ObservableCollection<T>
        where T: INotifyPropertyChanged
    {
        public ObservingObservableCollection()
            : base()
        {
        }

        public ObservingObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            Subscribe(this);
        }

        public ObservingObservableCollection(List<T> list)
            : base(list)
        {
            // The base copies the list, so subscribing to the list's items subscribes the same
            // objects the collection now holds.
            Subscribe(list);
        }

        public event PropertyChangedEventHandler ItemPropertyChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Unsubscribing before subscribing keeps a moved item, or one replaced by itself,
            // subscribed exactly once. Such an item appears in both OldItems and NewItems, so the
            // reverse order would leave it detached.
            Unsubscribe(e.OldItems);
            Subscribe(e.NewItems);
            base.OnCollectionChanged(e);
        }

        private void InvokeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var handler = ItemPropertyChanged;
            handler?.Invoke(sender, e);
        }

        protected override void ClearItems()
        {
            // Clearing raises a Reset event without OldItems, so handlers must be removed here
            // before the base empties the collection.
            foreach (var item in this)
            {
                item.PropertyChanged -= InvokeItemPropertyChanged;
            }

            base.ClearItems();
        }

        private void Subscribe(IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            foreach (T t in items)
            {
                t.PropertyChanged += InvokeItemPropertyChanged;
            }
        }

        private void Unsubscribe(IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            foreach (T t in items)
            {
                t.PropertyChanged -= InvokeItemPropertyChanged;
            }
        }
    }
}
