/*
 * Base for sidebars with a visibility flag. Subclasses override OnIsVisibleChanged, which runs
 * after the field changes but before PropertyChanged is raised.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public abstract class SidebarViewModelBase : ViewModelBase
{
    private bool _isVisible;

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
            OnIsVisibleChanged();
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    protected virtual void OnIsVisibleChanged()
    {
    }
}
