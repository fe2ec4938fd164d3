using System;
using System.Windows.Input;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Item of a ListViewModelBase; IsSelected is reported to the list that holds the item.
    /// </summary>
    public abstract class ListItemViewModelBase<TList, TItem> : ViewModelBase
        where TList : ListViewModelBase<TList, TItem>
        where TItem : ListItemViewModelBase<TList, TItem>
    {
        private bool _isSelected;

        public event EventHandler IsSelectedChanged;

        /// <summary>
        /// The list that holds this item; null while it is in none.
        /// </summary>
        public TList List { get; internal set; }

        /// <summary>
        /// Run when the item is double-clicked; null when the item does nothing on a double click.
        /// </summary>
        public ICommand LeftDoubleClickCommand { get; set; }

        private bool _showSeparator;

        /// <summary>
        /// Whether a separator is drawn below the item, e.g. after the last item of a group.
        /// </summary>
        public bool ShowSeparator
        {
            get => _showSeparator;
            set
            {
                if (value == _showSeparator)
                    return;

                _showSeparator = value;
                OnPropertyChanged(nameof(ShowSeparator));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnIsSelectedChanged();
                IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                List?.OnItemIsSelectedChanged((TItem)this);
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
        }

        public void Select()
        {
            IsSelected = true;
        }

        public void ToggleSelection()
        {
            IsSelected = !IsSelected;
        }
    }
}
