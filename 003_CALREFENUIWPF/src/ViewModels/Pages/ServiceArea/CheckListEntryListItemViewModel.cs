/*
 * Wraps one CheckListEntry for display. The header and message are wrapped as
 * LazyLocalizationString and the Ok flag is copied. All three are taken once, in the constructor,
 * and nothing here reads the model again afterwards.
 */
using CALREFEN.Babel;
using CALREFEN.Interface;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class CheckListEntryListItemViewModel : ListItemViewModelBase<CheckListEntryListViewModel, CheckListEntryListItemViewModel>
{
    private LazyLocalizationString _header;
    private bool? _ok;
    private LazyLocalizationString _message;

    public CheckListEntry Model { get; set; }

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
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Nullable, so an entry can show three states: passed, failed, or no result (null).
    /// </summary>
    public bool? Ok
    {
        get => _ok;
        set
        {
            if (value == _ok)
            {
                return;
            }

            _ok = value;
            OnPropertyChanged();
        }
    }

    public LazyLocalizationString Message
    {
        get => _message;
        set
        {
            if (value == _message)
            {
                return;
            }

            _message = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The model must not be null, because its members are read straight away.
    /// </summary>
    public CheckListEntryListItemViewModel(CheckListEntry model)
    {
        Model = model;
        Header = new LazyLocalizationString(model.Header);
        Ok = model.Ok;
        Message = new LazyLocalizationString(model.Message);
    }
}
