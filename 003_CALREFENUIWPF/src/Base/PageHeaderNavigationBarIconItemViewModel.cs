namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Navigation entry that shows an icon; the key may resolve from global or local resources.
/// </summary>
public class PageHeaderNavigationBarIconItemViewModel : PageHeaderNavigationBarItemViewModel
{
    private string _iconKey;

    /// <summary>
    /// Gets or sets the Key of the Icon from the global or local resources dictionary.
    /// </summary>
    public string IconKey
    {
        get => _iconKey;
        set
        {
            if (value == _iconKey)
            {
                return;
            }

            _iconKey = value;
            OnPropertyChanged(nameof(IconKey));
        }
    }
}
