using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Observable collection for bound views: CollectionChanged is raised on the thread that created
    /// the collection, and it can be sorted with Move notifications only.
    /// </summary>
    public class UIObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public UIObservableCollection()
        {
        }

        public UIObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public UIObservableCollection(List<T> list)
            : base(list)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// Copies the items to an array while holding the collection's SyncRoot, so callers can
        /// iterate a snapshot.
        /// </summary>
        public T[] ToArrayLocked()
        {
            lock (((System.Collections.ICollection)this).SyncRoot)
            {
                return this.ToArray();
            }
        }

        public void SortWithoutReset<TKey>(Func<T, TKey> keySelector)
        {
            SortWithoutReset(this.OrderBy(keySelector).ToList());
        }

        public void SortWithoutReset(Comparison<T> comparison)
        {
            // OrderBy is stable, so equal items keep their order.
            SortWithoutReset(this.OrderBy(x => x, Comparer<T>.Create(comparison)).ToList());
        }

        private void SortWithoutReset(List<T> sorted)
        {
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = IndexOf(sorted[i], i);
                if (oldIndex != i)
                {
                    Move(oldIndex, i);
                }
            }
        }

        private int IndexOf(T item, int start)
        {
            for (int i = start; i < Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(this[i], item))
                {
                    return i;
                }
            }

            return IndexOf(item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_context != null && SynchronizationContext.Current != _context)
            {
                _context.Send(_ => base.OnCollectionChanged(e), null);
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
