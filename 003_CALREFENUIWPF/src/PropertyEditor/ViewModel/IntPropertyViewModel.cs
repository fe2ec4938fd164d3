using System;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

using Math = System.Math;

/// <summary>
/// View model for the <see cref="IIntProperty"/> class.
/// </summary>
public class IntPropertyViewModel : PropertyListItemViewModel
{
    /// <summary>
    /// Gets or sets the int value.
    /// </summary>
    public int IntValue
    {
        // This cast throws when Value is null.
        get => (int)Value;
        set
        {
            // Clamping applies only where the model defines a bound. The bounds are cast to int.
            // If min is greater than max, max wins because it is applied last.
            var v = value;
            if (Model.MinValue.HasValue)
            {
                v = Math.Max((int)Model.MinValue.Value, v);
            }
            if (Model.MaxValue.HasValue)
            {
                v = Math.Min((int)Model.MaxValue.Value, v);
            }
            
            Value = v;
        }
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="IntPropertyViewModel"/> class.
    /// </summary>
    /// <param name="model">The property model.</param>
    public IntPropertyViewModel(IProperty model) : base(model, true)
    {
    }

    /// <inheritdoc />
    protected override void OnValueChanged()
    {
        OnPropertyChanged(nameof(IntValue));
    }
}
