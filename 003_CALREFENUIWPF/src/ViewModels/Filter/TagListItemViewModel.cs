/*
 * Represents one tag in a filter list, with its localized header and a count. A command toggles
 * selection, and changes to either Count or selection refresh whether that command is enabled.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.ViewModels.Filter
{
    public class TagListItemViewModel : ListItemViewModelBase<TagListViewModel, TagListItemViewModel>
    {
        private int _count;

        public TagListItemViewModel(string tag, LazyLocalizationString header, int count)
        {
            Tag = tag;
            Header = header;
            _count = count;

            // The toggle is enabled while the count is above zero or the item is already selected.
            // So with count 0, a selected entry can still be deselected, but an unselected one
            // cannot be selected.
            ToggleSelectionCommand = new RelayCommand(() => IsSelected = !IsSelected, () => Count > 0 || IsSelected);
        }

        public string Tag { get; }
        public LazyLocalizationString Header { get; }

        public int Count
        {
            get { return _count; }
            set { if (value == _count) return; _count = value; OnPropertyChanged(nameof(Count)); UpdateCommands(ToggleSelectionCommand); }
        }

        public RelayCommand ToggleSelectionCommand { get; }

        protected override void OnIsSelectedChanged()
        {
            UpdateCommands(ToggleSelectionCommand);
        }
    }
}
