/*
 * One toggle in a flags-enum list box. It holds an enum value, that value's localized description
 * as the header, and checked and enabled states. Changing IsChecked notifies the owning list box
 * view model, which recomputes the property value.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Describe an item off an <see cref="FlagsEnumPropertyInListBoxViewModel"/>
/// </summary>
public class FlagsEnumPropertyInListBoxEnumValueItemViewModel : ViewModelBase
{
    #region Private Fields
    private bool _isChecked;
    private bool _isEnabled;

    public FlagsEnumPropertyInListBoxViewModel Parent { get; set; }

    public LazyLocalizationString Header { get; private set; }

    public object Value { get; private set; }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (value == _isChecked)
            {
                return;
            }

            _isChecked = value;
            OnPropertyChanged();

            // Parent must be set here. The owner ignores this call while it is writing check
            // states itself, which prevents feedback loops.
            Parent.OnItemIsCheckedChanged(this);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (value == _isEnabled)
            {
                return;
            }

            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Contructor

    /// <summary> initializing class members </summary>
    public FlagsEnumPropertyInListBoxEnumValueItemViewModel(FlagsEnumPropertyInListBoxViewModel parent, object value)
    {
        Parent = parent;
        Value = value;
        
        if (value != null)
        {
            // The description is converted to localizable text. For a null value, Header stays
            // null.
            Header = (LazyLocalizationString)EnumDescriptionReflector.GetDescription(value, true).ToLocalizableText();
        }
    }

    #endregion
}
