using CALREFEN.Babel;
using CALREFEN.UI.Base;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Command bar entry of a page header; its label is either set directly or looked up from LabelKey
/// on each Localize call.
/// </summary>
public class PageHeaderCommandBarItemViewModel : ListItemViewModelBase<PageHeaderCommandBarViewModel, PageHeaderCommandBarItemViewModel>, ILocalizableViewModel
{
    private ICommand _command;
    private string _iconKey;
    private string _label;
    private string _labelKey;

    #region Public Properties

    /// <summary>
    /// Gets or sets the Command for this item.
    /// </summary>
    public ICommand Command
    {
        get => _command;
        set
        {
            if (ReferenceEquals(value, _command))
            {
                return;
            }

            _command = value;
            OnPropertyChanged(nameof(Command));
        }
    }

    /// <summary>
    /// Gets or sets the Key of the Icon (from the global resources dictionary).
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

    /// <summary>
    /// Gets or sets the Label of this item.
    /// </summary>
    public string Label
    {
        get => _label;
        set
        {
            if (value == _label)
            {
                return;
            }

            _label = value;
            OnPropertyChanged(nameof(Label));
        }
    }

    /// <summary>
    /// Gets or sets the key of the Label of this item.
    /// </summary>
    public string LabelKey
    {
        get => _labelKey;
        set
        {
            if (value == _labelKey)
            {
                return;
            }

            _labelKey = value;
            OnPropertyChanged(nameof(LabelKey));

            // Changing the key re-resolves Label at once, so a key set after Label overwrites it.
            Localize();
        }
    }

    /// <summary>
    /// An empty or null LabelKey leaves Label untouched, so a directly set label survives
    /// re-localization.
    /// </summary>
    public void Localize()
    {
        if (!string.IsNullOrEmpty(LabelKey))
        {
            Label = LabelKey.Localize();
        }
    }

    #endregion Public Properties
}
