/*
 * A command bar for a selector list whose visibility follows its commands. Update refreshes each
 * item's command and shows the bar only if at least one item has a command whose CanExecute(null)
 * returns true. An empty list, or items without commands, hide it.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public class SelectorListCommandBarViewModel : ListViewModelBase<SelectorListCommandBarViewModel, SelectorListCommandBarItemViewModel>
{
    /// <summary>
    /// The bar stays hidden until Update first finds an executable command.
    /// </summary>
    private bool _isVisible;

    /// <summary>
    /// Gets or sets if the Command bar is visible.
    /// </summary>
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

    /// <summary>
    /// Updates the commands.
    /// </summary>
    public virtual void Update()
    {
        bool isVisible = false;

        foreach (SelectorListCommandBarItemViewModel item in Items)
        {
            item.UpdateCommands(item.Command);

            isVisible |= item.Command is { } && item.Command.CanExecute(null);
        }

        IsVisible = isVisible;
    }
}
