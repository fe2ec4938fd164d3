/*
 * Holds one category entry of the add-device popup: a localization key, the header text produced
 * from it, and a selection flag. The owning category list flips IsSelected when its SelectedItem
 * changes, and setting HeaderKey refreshes Header at once through Localize.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class AddDevicePopupCategoryListItemViewModel : ViewModelBase
    {
        string _header;
        string _headerKey;
        bool _isSelected;
        
        public string Header
        {
            get { return _header; }
            set
            {
                if (value == _header)
                {
                    return;
                }
                _header = value;
                OnPropertyChanged("Header");
            }
        }
        
        public string HeaderKey
        {
            get { return _headerKey; }
            set
            {
                if (value == _headerKey)
                {
                    return;
                }
                _headerKey = value;
                OnPropertyChanged("HeaderKey");
                // Recomputes Header right away, so a new key never leaves the previous translated
                // text showing.
                Localize();
            }
        }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            // Internal setter: outside code selects through the list's SelectedItem, which clears
            // the previous item's flag first.
            internal set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        
        public void Localize()
        {
            if (!string.IsNullOrEmpty(HeaderKey))
            {
                Header = HeaderKey.Localize();
            }
        }
    }
}
