using CALREFEN.UI.Base;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Command bar entry of a selector list; Dock chooses which side of the bar it sits on.
/// </summary>
public class SelectorListCommandBarItemViewModel : ListItemViewModelBase<SelectorListCommandBarViewModel, SelectorListCommandBarItemViewModel>, ILocalizableViewModel
{
    private ICommand _command;
    private object _icon;
    private string _label;
    private string _labelKey;
    private Dock _dock;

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
    /// Gets or sets the Icon for this item.
    /// </summary>
    public object Icon
    {
        get => _icon;
        set
        {
            // Icon is compared by reference, so an equal but new object still raises a change.
            if (value == _icon)
            {
                return;
            }

            _icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    /// <summary>
    /// Gets or sets the Label for this item.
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
    /// Gets or sets the key of the Label for this item.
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

            // A new key overwrites Label immediately.
            Localize();
        }
    }

    /// <summary>
    /// Gets or set the Dock for this item.
    /// </summary>
    public Dock Dock
    {
        get => _dock;
        set
        {
            if (value == _dock)
            {
                return;
            }

            _dock = value;
            OnPropertyChanged(nameof(Dock));
        }
    }

    public void Localize()
    {
        // An empty key keeps a directly set Label.
        if (!string.IsNullOrEmpty(LabelKey))
        {
            Label = LabelKey.Localize();
        }
    }

    #endregion Public Properties
}
