/*
 * Holds the display settings of a mountain graph: line color and thickness, fill color and
 * opacity. Every setter returns early when the value is unchanged, and otherwise stores it and
 * raises a change notification through the inherited OnPropertyChanged, so bindings refresh only
 * on real changes.
 */
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class MountainGraphViewModel : GraphViewModel, ISciChartMountainGraph
{
    private Color _strokeColor = Colors.Black;

    public Color StrokeColor
    {
        get => _strokeColor;
        set
        {
            if (value == _strokeColor)
            {
                return;
            }

            _strokeColor = value;
            OnPropertyChanged(nameof(StrokeColor));
        }
    }

    private double _strokeThickness = ChartDefaults.StrokeThickness;

    public double StrokeThickness
    {
        get => _strokeThickness;
        set
        {
            if (value == _strokeThickness)
            {
                return;
            }

            _strokeThickness = value;
            OnPropertyChanged(nameof(StrokeThickness));
        }
    }

    /// <summary>
    /// Black at alpha 64 of 255 is about 25 percent opaque, so the filled area stays lighter than
    /// the full-black stroke.
    /// </summary>
    private Color _areaColor = Color.FromArgb(64,0,0,0);

    public Color AreaColor
    {
        get => _areaColor;
        set
        {
            if (value == _areaColor)
            {
                return;
            }

            _areaColor = value;
            OnPropertyChanged(nameof(AreaColor));
        }
    }

    private double _opacity = 1.0;

    /// <summary>
    /// The new modifier hides any inherited member of the same name, so code that holds this object
    /// through a base-class reference does not reach this property or its notification.
    /// </summary>
    public new double Opacity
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
}
