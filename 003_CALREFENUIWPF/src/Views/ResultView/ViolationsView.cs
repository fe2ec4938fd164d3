/*
 * Draws a LimitViolations model as a 50×10 Pbgra32 bitmap strip, one pixel column per flag index,
 * which the Image stretches to fill its bounds. A DataContext change creates or drops the bitmap
 * and then repaints; a change to any of the three color properties repaints the same bitmap.
 * Invalid and error columns are filled full height, warnings only in rows 3 to 6, and unflagged
 * pixels stay zero, which is fully transparent.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

using Colors = System.Windows.Media.Colors;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CALREFEN.Extensions;
using Toolkit.ResultView;

public class ViolationsView : System.Windows.Controls.Image
{
    public static readonly DependencyProperty InvalidColorProperty =
        DependencyProperty.Register(nameof(InvalidColor),
                                    typeof(Color),
                                    typeof(ViolationsView),
                                    new PropertyMetadata(new Color(), OnColorPropertyChanged));

    public static readonly DependencyProperty WarningColorProperty =
        DependencyProperty.Register(nameof(WarningColor),
                                    typeof(Color),
                                    typeof(ViolationsView),
                                    new PropertyMetadata(new Color(), OnColorPropertyChanged));

    public static readonly DependencyProperty ErrorColorProperty =
        DependencyProperty.Register(nameof(ErrorColor),
                                    typeof(Color),
                                    typeof(ViolationsView),
                                    new PropertyMetadata(new Color(), OnColorPropertyChanged));

    public Color InvalidColor
    {
        get => (Color)GetValue(InvalidColorProperty);
        set => SetValue(InvalidColorProperty, value);
    }
    public Color WarningColor
    {
        get => (Color)GetValue(WarningColorProperty);
        set => SetValue(WarningColorProperty, value);
    }
    public Color ErrorColor
    {
        get => (Color)GetValue(ErrorColorProperty);
        set => SetValue(ErrorColorProperty, value);
    }

    /// <summary>
    /// Set only by OnDataContextChanged; null whenever the DataContext isn't a LimitViolations.
    /// </summary>
    private LimitViolations? _model;

    public ViolationsView()
    {
        DataContextChanged += OnDataContextChanged;

        // Set the image stretch mode:
        Stretch = Stretch.Fill;
    }

    /// <summary>
    /// Also called directly from OnDataContextChanged with empty args, which works because e is
    /// never read; it does nothing while there is no model or bitmap.
    /// </summary>
    private static void OnColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var s = (ViolationsView)d;
        var model = s._model;
        var bitmap = s.Source as WriteableBitmap;
        if (model is null || bitmap is null)
            return;

        // 10 rows by 200 bytes: 50 pixels of 4 bytes each in B, G, R, A order, matching the
        // 200-byte stride given to WritePixels. The array starts zeroed and covers the whole
        // bitmap, so each repaint also clears flags that were set before.
        var pixelComponents = new byte[10, 200];

        var invalidColorA = s.InvalidColor.A;
        var invalidColorB = s.InvalidColor.B;
        var invalidColorG = s.InvalidColor.G;
        var invalidColorR = s.InvalidColor.R;

        var warningColorA = s.WarningColor.A;
        var warningColorB = s.WarningColor.B;
        var warningColorG = s.WarningColor.G;
        var warningColorR = s.WarningColor.R;

        var errorColorA = s.ErrorColor.A;
        var errorColorB = s.ErrorColor.B;
        var errorColorG = s.ErrorColor.G;
        var errorColorR = s.ErrorColor.R;

        // i walks byte offsets in steps of 4, so i >> 2 is the pixel column; for example i = 12
        // reads flag index 3. Each model array must therefore hold at least 50 entries.
        for(int i = 0; i < 200; i += 4)
        {
            if (model.Invalids[i >> 2])
            {
                for (int j = 0; j < 10; j++)
                {
                    pixelComponents[j, i] = invalidColorB;
                    pixelComponents[j, i + 1] = invalidColorG;
                    pixelComponents[j, i + 2] = invalidColorR;
                    pixelComponents[j, i + 3] = invalidColorA;
                }
            }
            // Drawn after invalids, so a warning overwrites rows 3 to 6 of an invalid column.
            if (model.Warnings[i >> 2])
            {
                for (int j = 3; j < 7; j++)
                {
                    pixelComponents[j, i] = warningColorB;
                    pixelComponents[j, i + 1] = warningColorG;
                    pixelComponents[j, i + 2] = warningColorR;
                    pixelComponents[j, i + 3] = warningColorA;
                }
            }
            // Drawn last, so an error column wins over both other colors.
            if (model.Errors[i >> 2])
            {
                for (int j = 0; j < 10; j++)
                {
                    pixelComponents[j, i] = errorColorB;
                    pixelComponents[j, i + 1] = errorColorG;
                    pixelComponents[j, i + 2] = errorColorR;
                    pixelComponents[j, i + 3] = errorColorA;
                }
            }
        }
        bitmap.WritePixels(new Int32Rect(0, 0, 50, 10), pixelComponents, 200, 0);
    }
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Anything other than a LimitViolations clears the model, the image source and the width.
        this._model = e.NewValue as LimitViolations;

        this.Source = _model == null
                          ? null
                          : new WriteableBitmap(50, 10, 96, 96, PixelFormats.Pbgra32, null);

        this.Width = _model is null ? 0 : 50;

        // Paints the new bitmap with the current colors.
        OnColorPropertyChanged(this, new DependencyPropertyChangedEventArgs());
    }
}
