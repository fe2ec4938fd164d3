/*
 * Adds a sub-header text to a popup menu item. Assigning a value equal under == to the current one
 * raises no change notification.
 */
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ExtendedPopupMenuItemViewModel : PopupMenuItemViewModel
    {
        private LazyLocalizationString _subHeader;

        public LazyLocalizationString SubHeader
        {
            get { return _subHeader; }
            set
            {
                if (value == _subHeader)
                    return;
                _subHeader = value;
                OnPropertyChanged("SubHeader");
            }
        }
    }
}
