/*
 * Describes one entry of a composable context menu: a localizable header and subheader, a
 * separator flag, a command with its parameter, and child entries for submenus. Header, subheader
 * and separator raise change notifications. Command and CommandParameter can only be set within
 * the assembly and raise none.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableContextMenuItemViewModel : ViewModelBase
    {
        LazyLocalizationString _header;
        LazyLocalizationString _subHeader;
        bool _isSeparator;
        
        public LazyLocalizationString Header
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
        
        public LazyLocalizationString SubHeader
        {
            get { return _subHeader; }
            set
            {
                if (value == _subHeader)
                {
                    return;
                }
                _subHeader = value;
                OnPropertyChanged("SubHeader");
            }
        }
        
        public bool IsSeparator
        {
            get { return _isSeparator; }
            set
            {
                if (value == _isSeparator)
                {
                    return;
                }
                _isSeparator = value;
                OnPropertyChanged("IsSeparator");
            }
        }
        
        public ICommand Command { get; internal set; }
        
        public object CommandParameter { get; internal set; }
        
        /// <summary>
        /// Created in the constructor and never reassigned, so it is never null; submenus are built
        /// by adding items to it.
        /// </summary>
        public ObservableCollection<ComposableContextMenuItemViewModel> Items { get; private set; }

        public ComposableContextMenuItemViewModel()
        {
            Items = new ObservableCollection<ComposableContextMenuItemViewModel>();
        }
    }
}
