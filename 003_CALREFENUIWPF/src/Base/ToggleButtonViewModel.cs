/*
 * Button view model whose checked state can mirror a boolean property of another object, found by
 * reflection. The target-based constructors read that property into IsChecked, and each later
 * change of IsChecked is written back to it.
 */
using System.Reflection;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base;

public class ToggleButtonViewModel : ButtonViewModel
{
    private bool _isChecked;
    private readonly object? _target;
    private readonly PropertyInfo? _property;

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
            OnPropertyChanged(nameof(IsChecked));

            if (_target != null)
            {
                // During construction this writes the value just read back to the target when it
                // is true, because IsChecked starts out false.
                _property!.SetValue(_target, value);
            }
        }
    }

    public ToggleButtonViewModel(string name, bool isChecked = false) : base(name)
    {
        IsChecked = isChecked;
    }

    public ToggleButtonViewModel(string name, LazyLocalizationString header, bool isChecked = false) : base(name, header)
    {
        IsChecked = isChecked;
    }

    public ToggleButtonViewModel(string name, object target, string propertyName) : base(name)
    {
        _target = target;
        // The property must be public and hold a non-null bool; otherwise construction throws.
        _property = target.GetType().GetProperty(propertyName)!;
        IsChecked = (bool)_property.GetValue(_target)!;
    }

    public ToggleButtonViewModel(string name, LazyLocalizationString header, object target, string propertyName) : base(name, header)
    {
        _target = target;
        _property = target.GetType().GetProperty(propertyName)!;
        IsChecked = (bool)_property.GetValue(_target)!;
    }
}
