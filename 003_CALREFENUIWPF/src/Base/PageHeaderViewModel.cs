/*
 * Holds the state of a page header: a navigation bar tied to the owning page, a command bar, a
 * visibility flag, a localizable info text and two optional popups. Both bars are created once in
 * the constructor and have private setters, so they last as long as the header. Each property
 * setter skips an unchanged value and raises PropertyChanged otherwise.
 */
using CALREFEN.UI.Base;
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderViewModel : ViewModelBase
{
    private LazyLocalizationString _info;
    private PopupViewModelBase _infoPopup;
    private PopupViewModelBase _commandsPopup;

    /// <summary>
    /// Headers start out visible.
    /// </summary>
    private bool _isVisible = true;

    public PageHeaderViewModel(PageViewModelBase page)
    {
        // The page goes to the navigation bar so its items can reach the page's frame through
        // List.Page.Frame.
        NavigationBar = new PageHeaderNavigationBarViewModel(page);
        CommandBar = new PageHeaderCommandBarViewModel();
    }

    public PageHeaderNavigationBarViewModel NavigationBar { get; private set; }
    public PageHeaderCommandBarViewModel CommandBar { get; private set; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
            {
                return;
            }

            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public LazyLocalizationString Info
    {
        get => _info;
        set
        {
            // Info is compared with Equals, but the popups are compared by reference, so a
            // different popup instance always counts as a change.
            if (Equals(value, _info))
            {
                return;
            }

            _info = value;
            OnPropertyChanged(nameof(Info));
        }
    }

    public PopupViewModelBase InfoPopup
    {
        get => _infoPopup;
        set
        {
            if (ReferenceEquals(_infoPopup, value))
            {
                return;
            }

            _infoPopup = value;
            OnPropertyChanged(nameof(InfoPopup));
        }
    }

    public PopupViewModelBase CommandsPopup
    {
        get => _commandsPopup;
        set
        {
            if (ReferenceEquals(_commandsPopup, value))
            {
                return;
            }

            _commandsPopup = value;
            OnPropertyChanged(nameof(CommandsPopup));
        }
    }
}
