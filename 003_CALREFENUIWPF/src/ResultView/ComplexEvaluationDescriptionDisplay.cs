/*
 * Draws limit markers over a SciChart polar chart: a small cross at the nominal complex value,
 * plus closed outlines for the warning and error regions. The owning SCPolarChartView creates this
 * canvas and inserts it into the chart's annotation overlay. It binds the evaluation description,
 * the axes' visible ranges and sizes, and theme-provided pen settings. Every dependency property
 * is registered with AffectsRender, so any change invalidates the canvas and reruns OnRender.
 * OnRender maps complex values to pixels through Map and builds each region with
 * CreateLimitGeometry, using pens created for the current color, thickness and line style.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Converters;
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ResultView;

/// <summary>
/// VisibleXRange and VisibleYRange are bound from the parent's axes, so once both are non-null the
/// parent's axis fields are set as well.
/// </summary>
public class ComplexEvaluationDescriptionDisplay : Canvas
{
    /// <summary>
    /// Source of the axis pixel extents read in OnRender.
    /// </summary>
    private readonly SCPolarChartView _parent;

    public static readonly DependencyProperty EvaluationDescriptionProperty =
        DependencyProperty.Register("EvaluationDescription", typeof(ComplexEvaluationDescription), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty VisibleXRangeProperty =
        DependencyProperty.Register("VisibleXRange", typeof(IRange), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty VisibleYRangeProperty =
        DependencyProperty.Register("VisibleYRange", typeof(IRange), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    /// <summary>
    /// OnRender reads the axes' ActualWidth and ActualHeight directly; because of AffectsRender,
    /// these bound values cause a re-render whenever the axes resize.
    /// </summary>
    public static readonly DependencyProperty XAxisWidthProperty =
        DependencyProperty.Register("XAxisWidth", typeof(double), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty YAxisHeightProperty =
        DependencyProperty.Register("YAxisHeight", typeof(double), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty LineThicknessProperty =
        DependencyProperty.Register("LineThickness", typeof(double), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
    /// <summary>
    /// Turned into a dash array by StrokeStyleConverter in CreatePen.
    /// </summary>
    public static readonly DependencyProperty LineStyleProperty =
        DependencyProperty.Register("LineStyle", typeof(StrokeStyle), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(StrokeStyle.ContinuousLine, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty NominalColorProperty =
        DependencyProperty.Register("NominalColor", typeof(Color), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(Colors.Green, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty WarningColorProperty =
        DependencyProperty.Register("WarningColor", typeof(Color), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(Colors.Yellow, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty ErrorColorProperty =
        DependencyProperty.Register("ErrorColor", typeof(Color), typeof(ComplexEvaluationDescriptionDisplay),
            new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Shared across all instances and used only in CreatePen to turn LineStyle into a double[]
    /// dash pattern.
    /// </summary>
    private static readonly StrokeStyleToDashArrayConverter StrokeStyleConverter = new StrokeStyleToDashArrayConverter();

    public ComplexEvaluationDescription EvaluationDescription
    {
        get { return (ComplexEvaluationDescription)GetValue(EvaluationDescriptionProperty); }
        set { SetValue(EvaluationDescriptionProperty, value); }
    }
    public IRange VisibleXRange
    {
        get { return (IRange)GetValue(VisibleXRangeProperty); }
        set { SetValue(VisibleXRangeProperty, value); }
    }
    public IRange VisibleYRange
    {
        get { return (IRange)GetValue(VisibleYRangeProperty); }
        set { SetValue(VisibleYRangeProperty, value); }
    }
    public double XAxisWidth
    {
        get { return (double)GetValue(XAxisWidthProperty); }
        set { SetValue(XAxisWidthProperty, value); }
    }
    public double YAxisHeight
    {
        get { return (double)GetValue(YAxisHeightProperty); }
        set { SetValue(YAxisHeightProperty, value); }
    }
    public double LineThickness
    {
        get { return (double)GetValue(LineThicknessProperty); }
        set { SetValue(LineThicknessProperty, value); }
    }
    public StrokeStyle LineStyle
    {
        get { return (StrokeStyle)GetValue(LineStyleProperty); }
        set { SetValue(LineStyleProperty, value); }
    }
    public Color NominalColor
    {
        get { return (Color)GetValue(NominalColorProperty); }
        set { SetValue(NominalColorProperty, value); }
    }
    public Color WarningColor
    {
        get { return (Color)GetValue(WarningColorProperty); }
        set { SetValue(WarningColorProperty, value); }
    }
    public Color ErrorColor
    {
        get { return (Color)GetValue(ErrorColorProperty); }
        set { SetValue(ErrorColorProperty, value); }
    }

    public ComplexEvaluationDescriptionDisplay(SCPolarChartView parent)
    {
        _parent = parent;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        var nom = EvaluationDescription;
        // Nothing is drawn until the description and both visible ranges are bound, since without
        // ranges there is no data-to-pixel mapping.
        if (nom == null || VisibleXRange == null || VisibleYRange == null)
        {
            return;
        }
        // Pixel extents used by Map and for the arc radii.
        var width = _parent._xAxis.ActualWidth;
        var height = _parent._yAxis.ActualHeight;
        var xRange = VisibleXRange.AsDoubleRange();
        var yRange = VisibleYRange.AsDoubleRange();
        // Each marker is optional: a NaN in any of its magnitude or phase values skips only that
        // marker.
        if (!double.IsNaN(nom.NominalMagnitudeValue) &&
            !double.IsNaN(nom.NominalPhaseValue))
        {
            var point = Map(EvaluationDescription.NominalAsComplex, width, height, xRange, yRange);
            var pen = CreatePen(NominalColor);
            // Draws a 10-pixel plus sign centred on the nominal point, with each stroke reaching 5
            // pixels either side.
            drawingContext.DrawLine(pen, new Point() { X = point.X - 5.0, Y = point.Y }, new Point() { X = point.X + 5.0, Y = point.Y });
            drawingContext.DrawLine(pen, new Point() { X = point.X, Y = point.Y - 5.0 }, new Point() { X = point.X, Y = point.Y + 5.0 });
        }
        if (!double.IsNaN(nom.MinWarningMagnitudeValue) &&
            !double.IsNaN(nom.MinWarningPhaseValue) &&
            !double.IsNaN(nom.MaxWarningMagnitudeValue) &&
            !double.IsNaN(nom.MaxWarningPhaseValue))
        {
            // The min and max limits each carry a magnitude and a phase in degrees. The phases are
            // passed separately because two corners of the region pair one limit's magnitude with
            // the other limit's phase.
            var warningArea = CreateLimitGeometry(nom.MinWarningAsComplex,
                nom.MaxWarningAsComplex, nom.MinWarningPhaseValue,
                nom.MaxWarningPhaseValue, width, height, xRange, yRange);
            var pen = CreatePen(WarningColor);
            drawingContext.DrawGeometry(null, pen, warningArea);
        }
        if (!double.IsNaN(nom.MinErrorMagnitudeValue) &&
            !double.IsNaN(nom.MinErrorPhaseValue) &&
            !double.IsNaN(nom.MaxErrorMagnitudeValue) &&
            !double.IsNaN(nom.MaxErrorPhaseValue))
        {
            // The error region is built the same way and drawn after the warning outline, so it
            // lies on top where they overlap.
            var warningArea = CreateLimitGeometry(nom.MinErrorAsComplex,
                nom.MaxErrorAsComplex, nom.MinErrorPhaseValue,
                nom.MaxErrorPhaseValue, width, height, xRange, yRange);
            var pen = CreatePen(ErrorColor);
            drawingContext.DrawGeometry(null, pen, warningArea);
        }
    }
    /// <summary>
    /// Builds the outline of an annular sector between two magnitudes and two phases. v1 is the
    /// inner corner at phase1, v3 the outer corner at phase3, and the other two corners swap those
    /// radii and phases. The path runs outward along phase1, along the outer arc to phase3, inward
    /// along phase3, and along the inner arc back to the start.
    /// </summary>
    private static PathGeometry CreateLimitGeometry(Complex v1,
            Complex v3, double phase1, double phase3, double w, double h,
                DoubleRange xRange, DoubleRange yRange)
    {
        // Outer corner at the start phase; degrees are converted to radians for
        // FromPolarCoordinates.
        var v2 = Complex.FromPolarCoordinates(v3.Magnitude,
            phase1 * System.Math.PI / 180.0);
        var v4 = Complex.FromPolarCoordinates(v1.Magnitude,
            phase3 * System.Math.PI / 180.0);
        var p1 = Map(v1, w, h, xRange, yRange);
        var p2 = Map(v2, w, h, xRange, yRange);
        var p3 = Map(v3, w, h, xRange, yRange);
        var p4 = Map(v4, w, h, xRange, yRange);
        // Arc radii in pixels per axis, so unequal axis scales give elliptical arcs. Example:
        // magnitude 2, x span 10 and width 500 give a horizontal radius of 100 pixels.
        var sz = new Size(v3.Magnitude / xRange.Diff * w,
            v3.Magnitude / yRange.Diff * h);
        var sz2 = new Size(v1.Magnitude / xRange.Diff * w,
            v1.Magnitude / yRange.Diff * h);
        var sp1 = phase1;
        var sp2 = phase3;
        // The sector runs from phase1 to phase3 in increasing phase, wrapping through 0 when
        // phase1 is larger. Example: 350 to 20 spans 30 degrees, a small arc; 10 to 250 spans 240
        // degrees, a large arc. Both arcs share this flag because they cover the same angle.
        var isLargeArc = sp1 > sp2
            ? (360 - sp1 + sp2 > 180)
            : (sp2 - sp1 > 180);
        // Map flips the y axis, so counterclockwise on screen is the direction of increasing
        // phase. The inner arc runs clockwise to travel back to the start, and the final true
        // closes the figure.
        var geometry = new PathGeometry(new[]
        {
            new PathFigure(p1, new PathSegment[]
            {
                new LineSegment(p2, true), new ArcSegment(p3, sz, 0,
                    isLargeArc, SweepDirection.Counterclockwise, true),
                new LineSegment(p4, true), new ArcSegment(p1, sz2, 0,
                    isLargeArc, SweepDirection.Clockwise, true)
                }, true),
        });
        // A frozen geometry can no longer be modified, which lets WPF render it without change
        // tracking.
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// A new pen is built on each render, so theme changes to color, thickness or style take effect
    /// on the next OnRender.
    /// </summary>
    private Pen CreatePen(Color color)
    {
        // Flat caps keep dashes and the cross strokes at their exact lengths, and a dash offset of
        // 0 starts the pattern at each path's start.
        var pen = new Pen(new SolidColorBrush(color),
            LineThickness)
        {
            DashCap = PenLineCap.Flat,
            DashStyle = new DashStyle((double[])StrokeStyleConverter.Convert(
                LineStyle, typeof(double[]), null, null), 0),
            StartLineCap = PenLineCap.Flat,
            EndLineCap = PenLineCap.Flat,
            LineJoin = PenLineJoin.Miter,
        };
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Linearly maps a complex value to canvas pixels, with the real part on x and the imaginary
    /// part on y. Because y is measured from the top, it is computed from yRange.Max downward.
    /// Example: x range -5..5, width 500 and real part 0 give x = 250; y range -5..5, height 400
    /// and imaginary part 2 give y = (5 - 2) / 10 * 400 = 120.
    /// </summary>
    private static Point Map(Complex v, double w, double h,
        DoubleRange xRange, DoubleRange yRange)
    {
        var x = (v.Real - xRange.Min) / xRange.Diff * w;
        var y = (yRange.Max - v.Imaginary) / yRange.Diff * h;
        return new Point(x, y);
    }
}
