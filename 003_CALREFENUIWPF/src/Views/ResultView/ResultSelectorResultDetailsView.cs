/*
 * Draws a 14-pixel-tall strip of per-column result markers into a WriteableBitmap that this Image
 * displays. Setting Details creates a new bitmap whose width equals Details.Resolution and then
 * redraws it; changing the cursor position or any of the six colors redraws into the existing
 * bitmap. Each redraw builds a fresh BGRA byte buffer, paints the cursor first and then the run,
 * invalid, warning and error markers in that order, and writes the whole buffer in one WritePixels
 * call. Later layers overwrite earlier ones wherever they share pixels.
 */
using System;
using CALREFEN.Toolkit.ResultView;
using ResultViewItemViewModel = CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewItemViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALREFEN.UI.WPF.Views.ResultView;

using Math = System.Math;

public class ResultSelectorResultDetailsView : Image
{
    /// <summary>
    /// Replacing Details goes through OnDetailsChanged, which rebuilds the bitmap; the other
    /// properties only repaint.
    /// </summary>
    public static readonly DependencyProperty DetailsProperty =
        DependencyProperty.Register("Details", typeof(ResultSelectorViewItemResultDetailsData),
            typeof(ResultSelectorResultDetailsView), new PropertyMetadata(null, OnDetailsChanged));

    public ResultSelectorViewItemResultDetailsData Details
    {
        get => (ResultSelectorViewItemResultDetailsData)GetValue(DetailsProperty);
        set => SetValue(DetailsProperty, value);
    }

    /// <summary>
    /// Fraction of the strip width from 0 to 1; null or a value outside that range draws no cursor.
    /// </summary>
    public static readonly DependencyProperty CursorPositionProperty =
        DependencyProperty.Register("CursorPosition", typeof(double?), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(null, OnDependencyPropertyChanged));

    public double? CursorPosition
    {
        get => (double?)GetValue(CursorPositionProperty);
        set => SetValue(CursorPositionProperty, value);
    }

    /// <summary>
    /// Colors default to transparent black, so an unset color writes zero bytes, which also erases
    /// whatever an earlier layer drew at those pixels.
    /// </summary>
    public static readonly DependencyProperty InvalidColorProperty =
        DependencyProperty.Register("InvalidColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color InvalidColor
    {
        get => (Color)GetValue(InvalidColorProperty);
        set => SetValue(InvalidColorProperty, value);
    }

    public static readonly DependencyProperty WarningColorProperty =
        DependencyProperty.Register("WarningColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color WarningColor
    {
        get => (Color)GetValue(WarningColorProperty);
        set => SetValue(WarningColorProperty, value);
    }

    public static readonly DependencyProperty ErrorColorProperty =
        DependencyProperty.Register("ErrorColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color ErrorColor
    {
        get => (Color)GetValue(ErrorColorProperty);
        set => SetValue(ErrorColorProperty, value);
    }

    public static readonly DependencyProperty EvenRunsColorProperty =
        DependencyProperty.Register("EvenRunsColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color EvenRunsColor
    {
        get => (Color)GetValue(EvenRunsColorProperty);
        set => SetValue(EvenRunsColorProperty, value);
    }

    public static readonly DependencyProperty UnevenRunsColorProperty =
        DependencyProperty.Register("UnevenRunsColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color UnevenRunsColor
    {
        get => (Color)GetValue(UnevenRunsColorProperty);
        set => SetValue(UnevenRunsColorProperty, value);
    }

    public static readonly DependencyProperty CursorColorProperty =
        DependencyProperty.Register("CursorColor", typeof(Color), typeof(ResultSelectorResultDetailsView),
            new PropertyMetadata(default(Color), OnDependencyPropertyChanged));

    public Color CursorColor
    {
        get => (Color)GetValue(CursorColorProperty);
        set => SetValue(CursorColorProperty, value);
    }

    /// <summary>
    /// Repaints the strip from the current property values. It returns without drawing until both
    /// Details and a WriteableBitmap Source exist, so colors set before Details take effect on the
    /// redraw that OnDetailsChanged triggers.
    /// </summary>
    private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ResultSelectorResultDetailsView view = (ResultSelectorResultDetailsView)d;
        ResultSelectorViewItemResultDetailsData details = view.Details;
        WriteableBitmap writeableBitmap = view.Source as WriteableBitmap;

        if (details == null || writeableBitmap == null) return;

        // Four bytes per pixel in B, G, R, A order, so a Resolution of 200 gives a stride of 800
        // bytes per row.
        int stride = details.Resolution << 2;
        // A new zeroed buffer on every call: pixels no layer touches become transparent, and
        // nothing from the previous drawing survives.
        byte[,] newPixels = new byte[14, stride];

        double? cursorPosition = view.CursorPosition;
        if (cursorPosition.HasValue && cursorPosition.Value >= 0 && cursorPosition.Value <= 1)
        {
            byte A = view.CursorColor.A;
            byte B = view.CursorColor.B;
            byte G = view.CursorColor.G;
            byte R = view.CursorColor.R;

            // Maps the fraction to a column and clamps it: with Resolution 200, 0.5 gives column
            // 100 and byte 400, while 1.0 gives 200, which is clamped to column 199 and byte 796.
            int index = Math.Max(0,
                Math.Min(details.Resolution - 1, (int)Math.Floor(details.Resolution * cursorPosition.Value))) << 2;
            // The cursor spans all 14 rows, but later layers in the same column replace it in the
            // rows they cover.
            for (int y = 0; y < 14; ++y)
            {
                newPixels[y, index] = B;
                newPixels[y, index + 1] = G;
                newPixels[y, index + 2] = R;
                newPixels[y, index + 3] = A;
            }
        }

        byte invalidA = view.InvalidColor.A;
        byte invalidB = view.InvalidColor.B;
        byte invalidG = view.InvalidColor.G;
        byte invalidR = view.InvalidColor.R;

        byte warningA = view.WarningColor.A;
        byte warningB = view.WarningColor.B;
        byte warningG = view.WarningColor.G;
        byte warningR = view.WarningColor.R;

        byte errorA = view.ErrorColor.A;
        byte errorB = view.ErrorColor.B;
        byte errorG = view.ErrorColor.G;
        byte errorR = view.ErrorColor.R;

        byte evenA = view.EvenRunsColor.A;
        byte evenB = view.EvenRunsColor.B;
        byte evenG = view.EvenRunsColor.G;
        byte evenR = view.EvenRunsColor.R;

        byte unevenA = view.UnevenRunsColor.A;
        byte unevenB = view.UnevenRunsColor.B;
        byte unevenG = view.UnevenRunsColor.G;
        byte unevenR = view.UnevenRunsColor.R;

        // Steps one pixel (four bytes) at a time; col indexes the Details flag arrays from 0 to
        // Resolution - 1, so each non-null array needs at least Resolution entries or indexing
        // throws.
        for (int x = 0; x < stride; x += 4)
        {
            int col = x >> 2;

            // Even and uneven run ends share rows 6 and 7, so where both are set the uneven color
            // wins.
            if (details.EvenRunsLoadEnds != null && details.EvenRunsLoadEnds[col])
                for (int y = 6; y < 8; ++y)
                {
                    newPixels[y, x] = evenB;
                    newPixels[y, x + 1] = evenG;
                    newPixels[y, x + 2] = evenR;
                    newPixels[y, x + 3] = evenA;
                }

            if (details.UnevenRunsLoadEnds != null && details.UnevenRunsLoadEnds[col])
                for (int y = 6; y < 8; ++y)
                {
                    newPixels[y, x] = unevenB;
                    newPixels[y, x + 1] = unevenG;
                    newPixels[y, x + 2] = unevenR;
                    newPixels[y, x + 3] = unevenA;
                }

            // Invalid and error markers cover rows 3 to 10 and overwrite run-end pixels; errors,
            // painted last, also replace invalid and warning pixels in the same column.
            if (details.Invalids != null && details.Invalids[col])
                for (int y = 3; y < 11; ++y)
                {
                    newPixels[y, x] = invalidB;
                    newPixels[y, x + 1] = invalidG;
                    newPixels[y, x + 2] = invalidR;
                    newPixels[y, x + 3] = invalidA;
                }

            // Warnings cover only rows 5 to 8, so an invalid marker in the same column stays
            // visible above and below them.
            if (details.Warnings != null && details.Warnings[col])
                for (int y = 5; y < 9; ++y)
                {
                    newPixels[y, x] = warningB;
                    newPixels[y, x + 1] = warningG;
                    newPixels[y, x + 2] = warningR;
                    newPixels[y, x + 3] = warningA;
                }

            if (details.Errors != null && details.Errors[col])
                for (int y = 3; y < 11; ++y)
                {
                    newPixels[y, x] = errorB;
                    newPixels[y, x + 1] = errorG;
                    newPixels[y, x + 2] = errorR;
                    newPixels[y, x + 3] = errorA;
                }
        }

        // Writes the whole Resolution by 14 area at once; the rectangular array is stored row by
        // row, matching the stride.
        writeableBitmap.WritePixels(new Int32Rect(0, 0, details.Resolution, 14), newPixels, stride, 0);
    }

    /// <summary>
    /// Runs when Details is replaced: it creates a blank 96 DPI Pbgra32 bitmap, whose byte layout
    /// matches the B, G, R, A order used above, or clears Source when Details is null.
    /// </summary>
    private static void OnDetailsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        ResultSelectorResultDetailsView view = (ResultSelectorResultDetailsView)sender;

        view.Source = view.Details != null ? new WriteableBitmap(view.Details.Resolution, 14, 96, 96, PixelFormats.Pbgra32, null) : null;
        // Width in device-independent units equals Resolution; null Details gives width 0.
        view.Width = view.Details != null ? view.Details.Resolution : 0;

        // Paints into the new bitmap; default event args suffice because the repaint reads only
        // the view's properties.
        OnDependencyPropertyChanged(sender, default);
    }

    public ResultSelectorResultDetailsView()
    {
        // Fill stretches the bitmap to the element's size without keeping the aspect ratio.
        Stretch = Stretch.Fill;
    }
}
