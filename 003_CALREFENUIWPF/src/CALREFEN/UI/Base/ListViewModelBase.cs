/*
 * Keeps the list of item view models, the items' back-reference to the list, and the selection in
 * step. Items report IsSelected changes through OnItemIsSelectedChanged, and Single mode is
 * enforced through SelectOnly, which sets a flag so the changes it causes do not come back in.
 * SelectedItem is never stored by its setter; it is stored only by UpdateSelection, which
 * recomputes it from the items' flags and raises the change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// List of item view models that keeps SelectedItem and SelectedItems in step with the items'
    /// IsSelected. Every item in Items knows this list as its List.
    /// </summary>
    public abstract class ListViewModelBase<TList, TItem> : ViewModelBase
        where TList : ListViewModelBase<TList, TItem>
        where TItem : ListItemViewModelBase<TList, TItem>
    {
        /// <summary>
        /// Items may be set to null; HasItems and SelectedItems treat null as empty.
        /// </summary>
        private UIObservableCollection<TItem> _items = new UIObservableCollection<TItem>();
        private TItem _selectedItem;
        private TItem _currentItem;
        private ListSelectionMode _selectionMode = ListSelectionMode.Single;
        /// <summary>
        /// Set while SelectOnly changes IsSelected of several items, so OnItemIsSelectedChanged
        /// ignores the callbacks those changes cause.
        /// </summary>
        private bool _isUpdatingSelection;

        protected ListViewModelBase()
        {
            _items.CollectionChanged += ItemsOnCollectionChanged;
        }

        public event EventHandler ItemsChanged;
        public event EventHandler SelectedItemChanged;
        public event EventHandler SelectedItemsChanged;

        public UIObservableCollection<TItem> Items
        {
            get => _items;
            set
            {
                if (ReferenceEquals(value, _items))
                    return;

                if (_items != null)
                {
                    _items.CollectionChanged -= ItemsOnCollectionChanged;
                    // Only items absent from the new collection lose their List; items in both
                    // keep it, and Attach sets it again below.
                    Detach(_items.Where(item => value == null || !value.Contains(item)));
                }

                _items = value;
                if (_items != null)
                {
                    _items.CollectionChanged += ItemsOnCollectionChanged;
                    Attach(_items);
                }

                OnPropertyChanged(nameof(Items));
                OnItemsChanged();
                ItemsChanged?.Invoke(this, EventArgs.Empty);
                // The new items may carry their own IsSelected flags and selected items may be
                // gone, so the selection is recomputed.
                UpdateSelection();
            }
        }

        /// <summary>
        /// True when the list holds at least one item.
        /// </summary>
        public bool HasItems => _items != null && _items.Count > 0;

        public ListSelectionMode SelectionMode
        {
            get => _selectionMode;
            set
            {
                if (value == _selectionMode)
                    return;

                _selectionMode = value;
                OnPropertyChanged(nameof(SelectionMode));
                // Switching to Single keeps SelectedItem and deselects every other item.
                if (value == ListSelectionMode.Single && SelectedItem != null)
                    SelectOnly(SelectedItem);
            }
        }

        /// <summary>
        /// Whether a click may leave the list without selection; items read it, the list does not enforce it.
        /// </summary>
        public bool AllowNoSelection { get; set; }

        /// <summary>
        /// The first selected item, or in Single mode the one selected item.
        /// </summary>
        public TItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (ReferenceEquals(value, _selectedItem))
                    return;

                // Null clears every item's flag; each clearing calls back into
                // OnItemIsSelectedChanged, and the UpdateSelection below stores the result.
                if (value == null)
                {
                    foreach (var item in SelectedItems.ToList())
                        item.IsSelected = false;
                }
                else if (SelectionMode == ListSelectionMode.Single)
                {
                    // Setting the flag calls back into OnItemIsSelectedChanged, which deselects
                    // the other items in Single mode.
                    value.IsSelected = true;
                }
                else
                {
                    // In Multiple and Toggle modes, setting SelectedItem still leaves this item as
                    // the only one selected.
                    SelectOnly(value);
                }

                UpdateSelection();
            }
        }

        /// <summary>
        /// The item that has the focus, selected or not.
        /// </summary>
        public TItem CurrentItem
        {
            get => _currentItem;
            set
            {
                if (ReferenceEquals(value, _currentItem))
                    return;

                _currentItem = value;
                OnPropertyChanged(nameof(CurrentItem));
            }
        }

        /// <summary>
        /// Built anew on each read, in Items order.
        /// </summary>
        public IList<TItem> SelectedItems => _items?.Where(item => item.IsSelected).ToList() ?? new List<TItem>();

        protected virtual void OnItemsChanged()
        {
        }

        protected virtual void OnSelectedItemChanged(TItem oldSelectedItem)
        {
        }

        protected virtual void OnSelectedItemsChanged()
        {
        }

        public void SelectAll()
        {
            foreach (var item in _items.ToList())
                item.IsSelected = true;
        }

        public void ClearSelection()
        {
            SelectedItem = null;
        }

        /// <summary>
        /// Called by an item when its IsSelected changed.
        /// </summary>
        internal void OnItemIsSelectedChanged(TItem item)
        {
            // Changes made by SelectOnly come back here and are ignored, so SelectOnly is not
            // re-entered.
            if (_isUpdatingSelection)
                return;

            if (item.IsSelected && SelectionMode == ListSelectionMode.Single)
                SelectOnly(item);

            UpdateSelection();
        }

        private void SelectOnly(TItem selected)
        {
            _isUpdatingSelection = true;
            try
            {
                foreach (var item in _items.Where(item => item.IsSelected && !ReferenceEquals(item, selected)).ToList())
                    item.IsSelected = false;
                selected.IsSelected = true;
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }

        private void UpdateSelection()
        {
            var oldSelectedItem = _selectedItem;
            var selectedItems = SelectedItems;
            // The previous SelectedItem is kept while it is still selected, otherwise the first
            // selected item in Items order wins; e.g. with items A, B, C, selecting B and then A
            // keeps B, and clearing B then makes A the SelectedItem.
            _selectedItem = oldSelectedItem != null && selectedItems.Contains(oldSelectedItem)
                                ? oldSelectedItem
                                : selectedItems.FirstOrDefault();

            // SelectedItems is announced on every call, even without a change; SelectedItem only
            // when the reference changed.
            OnPropertyChanged(nameof(SelectedItems));
            OnSelectedItemsChanged();
            SelectedItemsChanged?.Invoke(this, EventArgs.Empty);

            if (ReferenceEquals(oldSelectedItem, _selectedItem))
                return;

            OnPropertyChanged(nameof(SelectedItem));
            OnSelectedItemChanged(oldSelectedItem);
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move changes neither membership nor flags.
            if (e.Action == NotifyCollectionChangedAction.Move)
                return;

            if (e.OldItems != null)
                Detach(e.OldItems.Cast<TItem>().Where(item => !_items.Contains(item)));
            // A reset brings no NewItems, so every current item is attached again.
            Attach(e.NewItems?.Cast<TItem>() ?? _items);

            if (SelectionMode == ListSelectionMode.Single && e.NewItems != null)
            {
                // When several added items arrive selected, the last of them stays selected in
                // Single mode.
                var selected = e.NewItems.Cast<TItem>().LastOrDefault(item => item.IsSelected);
                if (selected != null)
                    SelectOnly(selected);
            }

            UpdateSelection();
        }

        private void Attach(IEnumerable<TItem> items)
        {
            foreach (var item in items)
                item.List = (TList)this;
        }

        private static void Detach(IEnumerable<TItem> items)
        {
            foreach (var item in items.ToList())
                item.List = null;
        }
    }
}
