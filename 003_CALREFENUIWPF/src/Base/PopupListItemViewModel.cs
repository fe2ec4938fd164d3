/*
 * A popup list entry that wraps one model object with localizable header and subheader texts. Its
 * select command selects the item through the base class and then has the owning list raise
 * ItemLeftClicked. Its double-click command has the list raise ItemLeftDoubleClicked. When the
 * item is in no list, no event is raised.
 */
using CALREFEN.UI.Base;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base;

public class PopupListItemViewModel<TItemModel> : ListItemViewModelBase<PopupListViewModel<TItemModel>, PopupListItemViewModel<TItemModel>>
    where TItemModel : class
{
    private LazyLocalizationString _header;
    private LazyLocalizationString _subHeader;

    /// <summary>
    /// PopupListViewModel.Update passes x =&gt; x.Model to ListUpdateHelper, so this model
    /// identifies the item there.
    /// </summary>
    public TItemModel Model { get; }

    public LazyLocalizationString Header
    {
        get => _header;
        set
        {
            if (value == _header)
            {
                return;
            }

            _header = value;
            OnPropertyChanged(nameof(Header));
        }
    }

    public LazyLocalizationString SubHeader
    {
        get => _subHeader;
        set
        {
            if (value == _subHeader)
            {
                return;
            }

            _subHeader = value;
            OnPropertyChanged(nameof(SubHeader));
        }
    }

    public PopupListItemViewModel(TItemModel model)
    {
        Model = model;

        SelectCommand = new RelayCommand(Select);
        LeftDoubleClickCommand = new RelayCommand(LeftDoubleClick);
    }

    public RelayCommand SelectCommand { get; set; }

    /// <summary>
    /// This private Select is the one the command uses; base.Select does the actual selection
    /// before the click event is raised.
    /// </summary>
    private void Select()
    {
        base.Select();

        List?.InvokeItemLeftClicked(this);
    }

    private void LeftDoubleClick()
    {
        List?.InvokeItemLeftDoubleClicked(this);
    }
}
