/*
 * A chart point that adds display state (color, size, opacity, outline, tooltip, highlight, index
 * and a click command) and raises its own PropertyChanged for these. Each setter returns early on
 * an equal value. X and Y come from PointViewModel and change without notification, so only the
 * display properties here update bindings.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class ScatterPointViewModel : PointViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Null until a color is assigned.
    /// </summary>
    private Color? _color;
    /// <summary>
    /// Points start at the shared default size and fully opaque.
    /// </summary>
    private double _size = ChartDefaults.PointSize;
    private double _opacity = 1;
    private bool _isOutline;
    private string _toolTip;
    private bool _isHighlighted;
    private int _index;
    private ICommand _clickCommand;

    public Color? Color
    {
        get => _color;
        set
        {
            if (value == _color)
            {
                return;
            }

            _color = value;
            OnPropertyChanged(nameof(Color));
        }
    }

    public double Size
    {
        get => _size;
        set
        {
            if (value == _size)
            {
                return;
            }

            _size = value;
            OnPropertyChanged(nameof(Size));
        }
    }

    public double Opacity
    {
        get => _opacity;
        set
        {
            if (value == _opacity)
            {
                return;
            }

            _opacity = value;
            OnPropertyChanged(nameof(Opacity));
        }
    }

    public bool IsOutline
    {
        get => _isOutline;
        set
        {
            if (value == _isOutline)
            {
                return;
            }

            _isOutline = value;
            OnPropertyChanged(nameof(IsOutline));
        }
    }

    public string? ToolTip
    {
        get => _toolTip;
        set
        {
            if (value == _toolTip)
            {
                return;
            }

            _toolTip = value;
            OnPropertyChanged(nameof(ToolTip));
        }
    }

    public bool IsHighlighted
    {
        get => _isHighlighted;
        set
        {
            if (value == _isHighlighted)
            {
                return;
            }

            _isHighlighted = value;
            OnPropertyChanged(nameof(IsHighlighted));
        }
    }

    /// <summary>
    /// Index is not checked against any collection here; callers set it, for example to the point's
    /// enumeration position.
    /// </summary>
    public int Index
    {
        get => _index;
        set
        {
            if (value == _index)
            {
                return;
            }

            _index = value;
            OnPropertyChanged(nameof(Index));
        }
    }

    public ICommand? ClickCommand
    {
        get => _clickCommand;
        set
        {
            if (value == _clickCommand)
            {
                return;
            }

            _clickCommand = value;
            OnPropertyChanged(nameof(ClickCommand));
        }
    }

    /// <summary>
    /// Each constructor passes its arguments to PointViewModel, which copies them into X and Y; the
    /// parameterless one leaves X at 0 and Y at null.
    /// </summary>
    public ScatterPointViewModel() : base()
    {
    }

    public ScatterPointViewModel(double x, double? y) : base(x, y)
    {
    }

    public ScatterPointViewModel(System.Windows.Point p) : base(p)
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the event for the given name; when no handler is attached, the null-conditional call
    /// does nothing.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
