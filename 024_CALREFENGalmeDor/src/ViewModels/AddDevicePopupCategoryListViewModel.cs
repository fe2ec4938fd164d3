/*
 * Holds the category items of the add-device popup and tracks which one is selected. Changing
 * SelectedItem clears the old item's IsSelected, stores the new one, raises the property change
 * and SelectedItemChanged, and only then flags the new item, so listeners run while neither item
 * is marked. Setting null just deselects the old item.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class AddDevicePopupCategoryListViewModel : ViewModelBase
    {
        AddDevicePopupCategoryListItemViewModel[] _items;
        AddDevicePopupCategoryListItemViewModel _selectedItem;
        
        public AddDevicePopupCategoryListItemViewModel[] Items
        {
            get { return _items; }
            set
            {
                if (value == _items)
                {
                    return;
                }
                _items = value;
                OnPropertyChanged("Items");
            }
        }
        
        public AddDevicePopupCategoryListItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
                InvokeSelectedItemChanged();
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Raised with EventArgs.Empty after each real change of SelectedItem; assigning the
        /// current item again raises nothing.
        /// </summary>
        public event EventHandler SelectedItemChanged;
        
        void InvokeSelectedItemChanged()
        {
            EventHandler handler = SelectedItemChanged;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }
    }
}
