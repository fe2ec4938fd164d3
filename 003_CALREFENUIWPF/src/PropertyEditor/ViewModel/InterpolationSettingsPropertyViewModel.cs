using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// View model for the <see cref="InterpolationSettings"/> struct.
/// </summary>
public class InterpolationSettingsPropertyViewModel : PropertyListItemViewModel
{
    /// <summary>
    /// Gets the interpolation settings value.
    /// </summary>
    public InterpolationSettings InterpolationSettings
    {
        // This cast assumes Value always holds an InterpolationSettings. A null value throws.
        get => (InterpolationSettings)Value;
        set => Value = value;
    }

    private bool _isEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether the interpolation is enabled or not.
    /// </summary>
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

            UpdateInterpolationSettings();
        }
    }

    private double _start;

    /// <summary>
    /// Gets or sets the start y-axis value.
    /// </summary>
    public double Start
    {
        get => _start;
        set
        {
            if (value == _start)
            {
                return;
            }

            _start = value;
            OnPropertyChanged();
            
            UpdateInterpolationSettings();
        }
    }

    private double _end;

    /// <summary>
    /// Gets or sets the end y-axis value.
    /// </summary>
    public double End
    {
        get => _end;
        set
        {
            if (value == _end)
            {
                return;
            }

            _end = value;
            OnPropertyChanged();
            
            UpdateInterpolationSettings();
        }
    }

    private double _step;

    /// <summary>
    /// Gets or sets the step y-axis value.
    /// </summary>
    public double Step
    {
        get => _step;
        set
        {
            if (value == _step)
            {
                return;
            }

            _step = value;
            OnPropertyChanged();

            UpdateInterpolationSettings();
        }
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="InterpolationSettingsPropertyViewModel"/> class.
    /// </summary>
    /// <param name="model">The property model.</param>
    public InterpolationSettingsPropertyViewModel(CALREFEN.Common.IProperty model) : base(model, true)
    {
    }

    private void UpdateInterpolationSettings()
    {
        // Every field edit writes a complete new settings value built from all four fields. No
        // check is made on start, end or step.
        InterpolationSettings = new InterpolationSettings(_isEnabled, _start, _end, _step);
    }
    
    /// <inheritdoc />
    protected override void OnUpdate()
    {
        // OnUpdate copies the incoming value into the fields without calling the setters. Going
        // through the setters would write Value back.
        if (_isEnabled != InterpolationSettings.IsEnabled)
        {
            _isEnabled = InterpolationSettings.IsEnabled;
            OnPropertyChanged(nameof(IsEnabled));
        }
        if (_start != InterpolationSettings.Start)
        {
            _start = InterpolationSettings.Start;
            OnPropertyChanged(nameof(Start));
        }
        if (_end != InterpolationSettings.End)
        {
            _end = InterpolationSettings.End;
            OnPropertyChanged(nameof(End));
        }
        if (_step != InterpolationSettings.Step)
        {
            _step = InterpolationSettings.Step;
            OnPropertyChanged(nameof(Step));
        }
    }

    /// <inheritdoc />
    protected override void OnValueChanged()
    {
        OnPropertyChanged(nameof(InterpolationSettings));
    }
}
