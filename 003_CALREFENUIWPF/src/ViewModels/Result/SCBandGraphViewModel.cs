/*
 * Holds the styling of a band graph drawn with two lines. Each line has its own color and style,
 * the lines share one thickness, and the band has separate positive and negative fill colors. Each
 * styled property notifies only when its value actually changes. Beside each one sits a string key
 * property that is a plain auto-property: setting it raises no notification, and nothing in this
 * class reads it.
 */
using System.Windows.Media;
using CALREFEN.Toolkit;
using Product = CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class SCBandGraphViewModel : SCGraphViewModelBase
{
    /// <summary>
    /// Both line colors start as DeepPink, so the two lines look the same until one is set.
    /// </summary>
    private Color _strokeColor = Colors.DeepPink;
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
    /// <summary>
    /// This value is only stored; changing it notifies no binding.
    /// </summary>
    public string StrokeColorThemeEntryKey { get; set; }

    /// <summary>
    /// Both styles start at the enum's default value, because no initializer is given.
    /// </summary>
    private Product.StrokeStyle _strokeStyle;
    public Product.StrokeStyle StrokeStyle
    {
        get => _strokeStyle;
        set
        {
            if (value == _strokeStyle)
            {
                return;
            }

            _strokeStyle = value;
            OnPropertyChanged(nameof(StrokeStyle));
        }
    }
    public string StrokeStyleThemeEntryKey { get; set; }

    private Color _stroke2Color = Colors.DeepPink;
    public Color Stroke2Color
    {
        get => _stroke2Color;
        set
        {
            if (value == _stroke2Color)
            {
                return;
            }

            _stroke2Color = value;
            OnPropertyChanged(nameof(Stroke2Color));
        }
    }
    public string StrokeColor2ThemeEntryKey { get; set; }

    private Product.StrokeStyle _stroke2Style;
    public Product.StrokeStyle Stroke2Style
    {
        get => _stroke2Style;
        set
        {
            if (value == _stroke2Style)
            {
                return;
            }

            _stroke2Style = value;
            OnPropertyChanged(nameof(Stroke2Style));
        }
    }
    public string StrokeStyle2ThemeEntryKey { get; set; }

    /// <summary>
    /// Defaults to 1 here, not to a shared chart default.
    /// </summary>
    private double _strokeThickness = 1;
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
    public string StrokeThicknessThemeEntryKey { get; set; }

    /// <summary>
    /// Both fills start as WhiteSmoke, so the positive and negative sides of the band look alike
    /// until one is changed.
    /// </summary>
    private Color _positiveFillColor = Colors.WhiteSmoke;
    public Color PositiveFillColor
    {
        get => _positiveFillColor;
        set
        {
            if (value == _positiveFillColor)
            {
                return;
            }

            _positiveFillColor = value;
            OnPropertyChanged(nameof(PositiveFillColor));
        }
    }
    public string PositiveFillColorThemeEntryKey { get; set; }

    private Color _negativeFillColor = Colors.WhiteSmoke;
    public Color NegativeFillColor
    {
        get => _negativeFillColor;
        set
        {
            if (value == _negativeFillColor)
            {
                return;
            }

            _negativeFillColor = value;
            OnPropertyChanged(nameof(NegativeFillColor));
        }
    }
    public string NegativeFillColorThemeEntryKey { get; set; }
}
