/*
 * Keeps a tree of item view models and its single selected item in step with each item's own
 * IsSelected and IsExpanded flags. Assigning Items or changing that collection attaches top-level
 * items to this tree with no parent item, and detaches removed ones. Items call back through the
 * internal On… methods when their flags change or when they are attached. ExpansionMode decides
 * whether every item is opened, whether the parents of a selection are opened, or whether opening
 * an item closes its siblings. A change of selection is announced by PropertyChanged, then the
 * virtual hook, then SelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Tree of item view models with one selected item; every item below Items knows this tree and
    /// its parent item.
    /// </summary>
    public abstract class TreeViewModelBase<TTree, TItem> : ViewModelBase
        where TTree : TreeViewModelBase<TTree, TItem>
        where TItem : TreeItemViewModelBase<TTree, TItem>
    {
        private UIObservableCollection<TItem> _items;
        private TItem _selectedItem;
        private TreeExpansionMode _expansionMode;

        public event EventHandler SelectedItemChanged;

        public UIObservableCollection<TItem> Items
        {
            get => _items;
            set
            {
                // Assigning the same instance again does nothing and raises no notification.
                if (ReferenceEquals(value, _items))
                    return;

                // This unhooks the old collection so its later changes no longer reach this tree;
                // its items are not detached here.
                if (_items != null)
                    _items.CollectionChanged -= ItemsOnCollectionChanged;
                _items = value;
                if (_items != null)
                {
                    _items.CollectionChanged += ItemsOnCollectionChanged;
                    // Attaching with a null parent makes each item a top-level item of this tree.
                    foreach (var item in _items)
                        item.Attach((TTree)this, null);
                }

                OnPropertyChanged(nameof(Items));
                // After the swap, a selection that is not found among the new items or their
                // descendants is cleared.
                if (_selectedItem != null && !EnumerateItemsDepthFirst().Contains(_selectedItem))
                    SelectedItem = null;
            }
        }

        public TreeExpansionMode ExpansionMode
        {
            get => _expansionMode;
            set
            {
                if (value == _expansionMode)
                    return;

                _expansionMode = value;
                OnPropertyChanged(nameof(ExpansionMode));
                // Expands every item present now; items attached later are expanded in
                // OnItemAttached.
                if (value == TreeExpansionMode.AllExpanded)
                {
                    foreach (var item in EnumerateItemsDepthFirst())
                        item.IsExpanded = true;
                }
                else if (value == TreeExpansionMode.RevealSelectedItem)
                {
                    // Reveal does nothing for a null selection.
                    Reveal(_selectedItem);
                }
            }
        }

        public TItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                // This guard also ends the round trip if setting IsSelected below makes the item
                // call OnItemIsSelectedChanged, because _selectedItem already holds the new value.
                if (ReferenceEquals(value, _selectedItem))
                    return;

                var oldItem = _selectedItem;
                // The field is updated before the flags change, so a callback from clearing
                // oldItem.IsSelected finds oldItem no longer selected and cannot reset the
                // selection to null.
                _selectedItem = value;
                if (oldItem != null)
                    oldItem.IsSelected = false;
                if (value != null)
                    value.IsSelected = true;
                if (ExpansionMode == TreeExpansionMode.RevealSelectedItem)
                    Reveal(value);

                OnPropertyChanged(nameof(SelectedItem));
                OnSelectedItemChanged(value, oldItem);
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectedItemChanged(TItem newItem, TItem oldItem)
        {
        }

        /// <summary>
        /// Selects the item and expands all its parents.
        /// </summary>
        public void SelectAndExpandTo(TItem item)
        {
            // Parents are expanded before selecting, so the item is already visible when selection
            // listeners run.
            Reveal(item);
            SelectedItem = item;
        }

        /// <summary>
        /// All items, each before its sub-items.
        /// </summary>
        public IEnumerable<TItem> EnumerateItemsDepthFirst()
        {
            // Empty when Items is null; otherwise each top-level item yields itself and then its
            // descendants.
            return _items == null ? Enumerable.Empty<TItem>() : _items.SelectMany(item => item.EnumerateDepthFirst());
        }

        private static void Reveal(TItem item)
        {
            // Starts at the parent, so the item itself keeps its state, and climbs until it
            // reaches a top-level item whose ParentItem is null.
            for (var parent = item?.ParentItem; parent != null; parent = parent.ParentItem)
                parent.IsExpanded = true;
        }

        internal void OnItemIsSelectedChanged(TItem item)
        {
            // Example: A is selected and B's IsSelected becomes true, so B becomes the selection
            // and A is deselected. If A's IsSelected becomes false while it is selected, nothing
            // stays selected. Deselecting any other item changes nothing.
            if (item.IsSelected)
                SelectedItem = item;
            else if (ReferenceEquals(item, _selectedItem))
                SelectedItem = null;
        }

        internal void OnItemIsExpandedChanged(TItem item)
        {
            // Only Single mode acts, and only when an item opens; closing an item does nothing.
            if (ExpansionMode != TreeExpansionMode.Single || !item.IsExpanded)
                return;

            // Siblings are the parent's sub-items, or the top-level Items for an item with no
            // parent.
            var siblings = item.ParentItem?.SubItems ?? _items;
            foreach (var sibling in siblings.Where(x => !ReferenceEquals(x, item)))
                sibling.IsExpanded = false;
        }

        internal void OnItemAttached(TItem item)
        {
            // Applies the current mode and any existing IsSelected flag as the item joins the
            // tree; when several attached items are flagged, the last one becomes the selection.
            if (ExpansionMode == TreeExpansionMode.AllExpanded)
                item.IsExpanded = true;
            if (item.IsSelected)
                SelectedItem = item;
        }

        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TItem item in e.OldItems)
                {
                    // An item that is still in the collection stays attached, for example one
                    // reported by a Move.
                    if (!_items.Contains(item))
                        item.Attach(null, null);
                }
            }

            // With no NewItems, as for Remove or Reset, every remaining item is attached again.
            foreach (var item in e.NewItems?.Cast<TItem>() ?? _items)
                item.Attach((TTree)this, null);

            // A selection that no longer belongs to any tree is cleared.
            if (_selectedItem != null && _selectedItem.Tree == null)
                SelectedItem = null;
        }
    }
}
