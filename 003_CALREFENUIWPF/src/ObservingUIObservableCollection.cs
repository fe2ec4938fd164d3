/*
 * Observable collection that relays PropertyChanged from every contained item through a single
 * ItemPropertyChanged event, with the item as sender. Handlers are attached as items arrive and
 * removed as they leave, driven by the collection-change notifications and by ClearItems.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF
{
	public class ObservingUIObservableCollection<T>
		: UIObservableCollection<T>
		where T : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler ItemPropertyChanged;

		public ObservingUIObservableCollection()
		{ }

		public ObservingUIObservableCollection(IEnumerable<T> collection)
			: base(collection)
		{
			Subscribe(this);
		}

		public ObservingUIObservableCollection(List<T> list)
			: base(list)
		{
			Subscribe(list);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Old items are detached before new ones are attached, so replacing an item with
			// itself leaves it subscribed exactly once.
			Unsubscribe(e.OldItems);
			Subscribe(e.NewItems);
			base.OnCollectionChanged(e);
		}

		void InvokeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ItemPropertyChanged?.Invoke(sender, e);
		}

		/// <summary>
		/// Clearing is handled here because a Reset notification carries no old items, so the
		/// Unsubscribe in OnCollectionChanged would find nothing to detach.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (T item in this)
			{
				item.PropertyChanged -= InvokeItemPropertyChanged;
			}
			base.ClearItems();
		}

		void Subscribe(IEnumerable items)
		{
			if (items == null)
				return;

			foreach (T item in items)
			{
				item.PropertyChanged += InvokeItemPropertyChanged;
			}
		}

		void Unsubscribe(IEnumerable items)
		{
			if (items == null)
				return;

			foreach (T item in items)
			{
				item.PropertyChanged -= InvokeItemPropertyChanged;
			}
		}
	}
}
