using System.Windows;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// View model for the <see cref="IGridLengthProperty"/> class.
/// </summary>
public class GridLengthPropertyViewModel : PropertyListItemViewModel
{
    /// <summary>
    /// Gets or sets the default grid length.
    /// </summary>
    public GridLength DefaultGridLength => Model.DefaultValue is GridLength gridLength ? gridLength : default;
    
    /// <summary>
    /// Gets the grid length.
    /// </summary>
    public GridLength GridLength
    {
        // A null value reads as the model default, or as default(GridLength) when that default is
        // not a GridLength.
        get => Value != null ? (GridLength)Value : DefaultGridLength;
        set
        {
            // Setting the default while the property is already default does nothing, so the value
            // stays null and the property stays default.
            if (IsDefault && value == DefaultGridLength)
            {
                return;
            }

            Value = value;
        }
    }

    private bool _isOptional;

    /// <summary>
    /// Gets or sets a value indicating whether to show the default button or not.
    /// </summary>
    public bool IsOptional
    {
        get => _isOptional;
        set
        {
            if (value == _isOptional)
            {
                return;
            }

            _isOptional = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GridLengthPropertyViewModel"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    public GridLengthPropertyViewModel(IProperty model) : base(model, true)
    {
    }

    /// <inheritdoc />
    protected override void OnIsDefaultChanged()
    {
        // Switching to default clears the stored value. Switching off default stores the length
        // currently shown.
        Value = IsDefault ? null : GridLength;
    }

    /// <inheritdoc />
    protected override void OnUpdate()
    {
        IsOptional = Model.IsOptional;
        // Only a null value counts as default here, not a value equal to the model default.
        IsDefault = Value == null;
    }

    /// <inheritdoc />
    protected override void OnValueChanged()
    {
        OnPropertyChanged(nameof(GridLength));
    }
}
