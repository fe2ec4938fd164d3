/*
 * Lets a listener follow property changes on every item of an observable collection through the
 * single ItemPropertyChanged event. Each item gets a shared forwarding handler when it enters the
 * collection, and that handler is detached when the item leaves. Add, remove and replace arrive
 * through OnCollectionChanged. A clear is handled in ClearItems, because its reset notification
 * carries no old items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Observable collection that Observes proeprty changes in its items.
    /// </summary>
    public class ObservingObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructs the collection.
        /// </summary>
        public ObservingObservableCollection()
        {
        }

        /// <summary>
        /// Constructs the collection.
        /// </summary>
        public ObservingObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            // Items passed to the base constructor are added without raising CollectionChanged, so
            // they must be subscribed here.
            Subscribe(this);
        }

        /// <summary>
        /// Constructs the collection.
        /// </summary>
        public ObservingObservableCollection(List<T> list)
            : base(list)
        {
            Subscribe(list);
        }

        /// <summary>
        /// Occurs when one of the item's properties is changed.
        /// </summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        /// <see cref="ObservableCollection{T}.OnCollectionChanged(NotifyCollectionChangedEventArgs)"/>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Detaching old items before attaching new ones lets a replace that puts back the same
            // item leave it with exactly one handler.
            Unsubscribe(e.OldItems);
            Subscribe(e.NewItems);

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Forwards the item itself as the sender, so a listener can tell which element changed.
        /// </summary>
        void InvokeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Detaches handlers while the items are still present; the reset raised by base.ClearItems
        /// lists no old items for OnCollectionChanged to unsubscribe.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in this)
                item.PropertyChanged -= InvokeItemPropertyChanged;
            base.ClearItems();
        }

        /// <summary>
        /// A null list is accepted because OldItems or NewItems is null for kinds of change that
        /// have no old or new items.
        /// </summary>
        private void Subscribe(IEnumerable items)
        {
            if (items == null)
                return;

            foreach (T item in items)
                item.PropertyChanged += InvokeItemPropertyChanged;
        }

        private void Unsubscribe(IEnumerable items)
        {
            if (items == null)
                return;

            foreach (T item in items)
                item.PropertyChanged -= InvokeItemPropertyChanged;
        }
    }
}
