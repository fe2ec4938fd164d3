/*
 * Adds many items with a single collection notification. AddRange turns off OnCollectionChanged
 * while calling Add for each item, then raises one Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CALREFEN.UI.WPF
{
    public class FastObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressOnCollectionChanged;

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            // An empty sequence returns with no Reset. The sequence is enumerated twice, once here
            // and once to add the items.
            if (!(from e in items
                  select true).Any())
                return;
            try
            {
                suppressOnCollectionChanged = true;
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                // The flag is cleared and Reset is raised even if an Add throws, so listeners
                // resync with the items added so far.
                suppressOnCollectionChanged = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!suppressOnCollectionChanged)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
