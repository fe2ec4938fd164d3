using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Item of a TreeViewModelBase with its own sub-items; selection and expansion are reported to
    /// the tree.
    /// </summary>
    public abstract class TreeItemViewModelBase<TTree, TItem> : ViewModelBase
        where TTree : TreeViewModelBase<TTree, TItem>
        where TItem : TreeItemViewModelBase<TTree, TItem>
    {
        private UIObservableCollection<TItem> _subItems;
        private bool _isSelected;
        private bool _isExpanded;

        protected TreeItemViewModelBase()
        {
            ExpandCommand = new RelayCommand(() => IsExpanded = !IsExpanded);
        }

        /// <summary>
        /// Toggles IsExpanded.
        /// </summary>
        public ICommand ExpandCommand { get; }

        public ICommand LeftClickCommand { get; protected set; }

        public ICommand LeftDoubleClickCommand { get; protected set; }

        /// <summary>
        /// The tree that holds this item; null while it is in none.
        /// </summary>
        public TTree Tree { get; private set; }

        /// <summary>
        /// The item whose SubItems hold this item; null for a top-level item.
        /// </summary>
        public TItem ParentItem { get; private set; }

        public UIObservableCollection<TItem> SubItems
        {
            get => _subItems;
            set
            {
                if (ReferenceEquals(value, _subItems))
                    return;

                if (_subItems != null)
                    _subItems.CollectionChanged -= SubItemsOnCollectionChanged;
                _subItems = value;
                if (_subItems != null)
                {
                    _subItems.CollectionChanged += SubItemsOnCollectionChanged;
                    foreach (var item in _subItems)
                        item.Attach(Tree, (TItem)this);
                }

                OnPropertyChanged(nameof(SubItems));
            }
        }

        /// <summary>
        /// Whether any item stands under this one.
        /// </summary>
        public bool HasItems => _subItems != null && _subItems.Count > 0;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                Tree?.OnItemIsSelectedChanged((TItem)this);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded)
                    return;

                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                Tree?.OnItemIsExpandedChanged((TItem)this);
            }
        }

        /// <summary>
        /// The other items of the collection that holds this item: the parent's sub-items, or the
        /// tree's top-level items. Empty while the item is in no tree.
        /// </summary>
        public IEnumerable<TItem> Siblings
        {
            get
            {
                var items = ParentItem != null ? ParentItem.SubItems : Tree?.Items;
                return items?.Where(x => !ReferenceEquals(x, this)) ?? Enumerable.Empty<TItem>();
            }
        }

        /// <summary>
        /// This item, then its sub-items depth first.
        /// </summary>
        public IEnumerable<TItem> EnumerateDepthFirst()
        {
            yield return (TItem)this;
            if (_subItems == null)
                yield break;
            foreach (var item in _subItems.SelectMany(x => x.EnumerateDepthFirst()))
                yield return item;
        }

        internal void Attach(TTree tree, TItem parentItem)
        {
            Tree = tree;
            ParentItem = parentItem;
            if (_subItems != null)
            {
                foreach (var item in _subItems)
                    item.Attach(tree, (TItem)this);
            }

            tree?.OnItemAttached((TItem)this);
        }

        private void SubItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TItem item in e.OldItems)
                {
                    if (!_subItems.Contains(item))
                        item.Attach(null, null);
                }
            }

            foreach (var item in e.NewItems?.Cast<TItem>() ?? _subItems)
                item.Attach(Tree, (TItem)this);
        }
    }
}
