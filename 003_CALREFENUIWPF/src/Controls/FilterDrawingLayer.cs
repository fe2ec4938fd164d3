/*
 * Draws filter elements and spectra as one graph layer. On each render it first settles the
 * logical bounds, taking either the explicitly set LogicalBounds or bounds that FilterHelper
 * computes from the filter elements and spectra. It then draws walls, gates and spectrum elements,
 * and finally the Spectrum collection on top. Every logical point passes through the inherited
 * CreatePoint before it is drawn. The three dependency properties re-render the layer when they
 * get a new value, but changing the contents of the same collection instance does not go through
 * this metadata. Walls and gates get numbered, localized labels whose counters restart on every
 * render.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.Controls
{
    public class FilterDrawingLayer : GraphLayer
    {
        private const HorizontalAlignment LabelHorizontalAlignment = HorizontalAlignment.Right;
        private const VerticalAlignment LabelVerticalAlignment = VerticalAlignment.Top;

        private readonly Brush WallSegmentBrush = Brushes.CornflowerBlue;
        private readonly Brush WallNodeBrush = Brushes.CornflowerBlue;
        private readonly Brush GateNodeBrush = Brushes.CornflowerBlue;
        /// <summary>
        /// Dashed pen shared by every gate line. The dash array is measured in multiples of the pen
        /// thickness.
        /// </summary>
        private readonly Pen GateSegmentPen = new Pen(Brushes.CornflowerBlue, 2) { DashStyle = new DashStyle(new double[] { 0, 3 }, 0) };

        /// <summary>
        /// The last argument is the fallback family, used for characters that the first family
        /// cannot render.
        /// </summary>
        private readonly Typeface LabelTypeface = new Typeface(new FontFamily("Roboto"), FontStyles.Normal, FontWeights.Normal,
            FontStretches.Normal, new FontFamily("Arial"));
        private readonly Brush LabelForegroundBrush = Brushes.White;
        private readonly Brush LabelBackgroundBrush = Brushes.CornflowerBlue;
        /// <summary>
        /// Adds 3 units of padding left and right of the label text and none above or below.
        /// </summary>
        private Thickness LabelPadding = new Thickness(3, 0, 3, 0);
        /// <summary>
        /// Only the Left and Bottom sides of this margin are read, both in DrawLabel.
        /// </summary>
        private Thickness LabelMargin = new Thickness(2);

        /// <summary>
        /// Pen for the Spectrum collection and for spectrum elements whose limit is neither Upper
        /// nor Lower.
        /// </summary>
        private readonly Pen SpectrumPen = new Pen(Brushes.Green, 2D);
        private readonly Pen SpectrumLowerPen = new Pen(Brushes.DarkOrange, 2D);
        private readonly Pen SpectrumUpperPen = new Pen(Brushes.Red, 2D);

        public static readonly DependencyProperty FilterListProperty =
            DependencyProperty.Register("FilterList", typeof(FilterList), typeof(FilterDrawingLayer),
                new FrameworkPropertyMetadata(null) { AffectsRender = true });

        public FilterList FilterList
        {
            get => (FilterList)GetValue(FilterListProperty);
            set => SetValue(FilterListProperty, value);
        }

        public static readonly DependencyProperty FilterElementsProperty =
            DependencyProperty.Register("FilterElements", typeof(FilterElementCollection), typeof(FilterDrawingLayer),
                new FrameworkPropertyMetadata(null) { AffectsRender = true });

        public FilterElementCollection FilterElements
        {
            get => (FilterElementCollection)GetValue(FilterElementsProperty);
            set => SetValue(FilterElementsProperty, value);
        }


        public static readonly DependencyProperty SpectrumProperty =
            DependencyProperty.Register("Spectrum", typeof(SpectrumCollection), typeof(FilterDrawingLayer),
                new FrameworkPropertyMetadata(null) { AffectsRender = true });

        public SpectrumCollection Spectrum
        {
            get => (SpectrumCollection)GetValue(SpectrumProperty);
            set => SetValue(SpectrumProperty, value);
        }

        public FilterDrawingLayer()
        {
            // Stretch makes the layer fill its host, and ClipToBounds cuts off any drawing that
            // falls outside the layer, such as a label near an edge.
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            ClipToBounds = true;
        }

        private void UpdateMetricBounds()
        {
            // An explicit LogicalBounds wins only when both sizes are positive. Zero, negative or
            // NaN sizes fall through to the data, because NaN > 0 is false.
            if ((LogicalBounds.Height > 0) && (LogicalBounds.Width > 0))
            {
                ActualLogicalBounds = LogicalBounds;
                return;
            }

            // FilterHelper accepts null for either argument. When there is no finite data, the
            // computed width and height are NaN.
            ActualLogicalBounds = FilterHelper.GetBounds(FilterElements, Spectrum);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Runs first, so ActualLogicalBounds is current before any point in this pass is
            // converted.
            UpdateMetricBounds();

            // The call order sets the stacking: filter elements are drawn first and the Spectrum
            // collection last, so spectra overlay walls, gates and labels.
            DrawFilterElements(dc, FilterElements);

            DrawSpectrum(dc, Spectrum, SpectrumPen);
        }

        private void DrawFilterElements(DrawingContext dc, FilterElementCollection filterElements)
        {
            // Draw the gates and walls
            if (filterElements == null)
            {
                return;
            }

            // The counters are local to this pass, so numbering follows collection order. For
            // example, wall, gate, wall gives Wall 1, Gate 1, Wall 2.
            var gateCounter = 0;
            var wallCounter = 0;

            foreach (var f in filterElements)
            {
                // Elements of any other type match no case and are not drawn.
                switch (f)
                {
                    case FilterWallElement w:
                        // Draw the wall segments first
                        for (var i = 0; i < w.Points.Count - 1; i++)
                        {
                            var p1 = w.Points[i];
                            var p2 = w.Points[i + 1];
                            // Each pair of neighbouring points yields an upper line along YMax and
                            // a lower line along YMin. For example, 3 points give 2 upper and 2
                            // lower lines.
                            DrawWallSegment(dc, CreatePoint(new Point(p1.X, p1.YMax)), CreatePoint(new Point(p2.X, p2.YMax)));
                            DrawWallSegment(dc, CreatePoint(new Point(p1.X, p1.YMin)), CreatePoint(new Point(p2.X, p2.YMin)));
                        }

                        // Draw the last node segment
                        if (w.Points.Count > 0)
                        {
                            // DrawWallSegment marks only its start point, so the upper and lower
                            // nodes of the final point are added here.
                            var p = w.Points[^1];
                            DrawNode(dc, WallNodeBrush, CreatePoint(new Point(p.X, p.YMax)));
                            DrawNode(dc, WallNodeBrush, CreatePoint(new Point(p.X, p.YMin)));
                        }

                        // Draw the labels last
                        foreach (var p in w.Points)
                        {
                            // Only the first point with a numeric YMax gets the label. The wall
                            // counter advances only when such a point exists, so a wall whose YMax
                            // values are all NaN takes no number.
                            if (!double.IsNaN(p.YMax))
                            {
                                DrawLabel(dc, CreatePoint(new Point(p.X, p.YMax)), "Wall".Localize() + " " + (++wallCounter));
                                break;
                            }
                        }
                        break;
                    case FilterGateElement g:
                        // Draw the gate segment
                        DrawGate(dc, CreatePoint(new Point(g.X, g.YMax)), CreatePoint(new Point(g.X, g.YMin)));
                        // The gate label is anchored at the YMax end of the vertical line drawn at
                        // X.
                        DrawLabel(dc, CreatePoint(new Point(g.X, g.YMax)), "Gate".Localize() + " " + (++gateCounter));
                        break;
                    case FilterSpectrumElement s:
                        // Upper gets the red pen, Lower the dark orange one, and any other limit
                        // the green SpectrumPen.
                        switch (s.Limit)
                        {
                            case FilterSpectrumLimit.Upper:
                                DrawSpectrum(dc, s, SpectrumUpperPen);
                                break;
                            case FilterSpectrumLimit.Lower:
                                DrawSpectrum(dc, s, SpectrumLowerPen);
                                break;
                            default:
                                DrawSpectrum(dc, s, SpectrumPen);
                                break;
                        }
                        break;
                }
            }
        }

        private void DrawWallSegment(DrawingContext dc, Point p1, Point p2)
        {
            // Builds a new 2-unit pen from WallSegmentBrush for every segment. Only p1 gets a node
            // here; the caller adds the last one.
            dc.DrawLine(new Pen(WallSegmentBrush, 2), p1, p2);
            DrawNode(dc, WallNodeBrush, p1);
        }

        private void DrawGate(DrawingContext dc, Point p1, Point p2)
        {
            dc.DrawLine(GateSegmentPen, p1, p2);
            DrawNode(dc, GateNodeBrush, p1);
            DrawNode(dc, GateNodeBrush, p2);
        }

        private void DrawNode(DrawingContext dc, Brush brush, Point p)
        {
            // Draws a 4 by 4 square centred on p, filled and with no outline.
            var r = new Rect(p.X - 2, p.Y - 2, 4, 4);
            dc.DrawRectangle(brush, null, r);
        }

        private void DrawLabel(DrawingContext dc, Point p, string text)
        {
            // This instance only measures the label; the text is drawn from a second, identical
            // instance. Size 12 is in device-independent units and is scaled by the DPI of this
            // visual.
            var t = new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight,
                LabelTypeface, 12, LabelForegroundBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The box is the text size plus padding, so 40 by 16 text gives a 46 by 16 box.
            var r = new Rect(p.X, p.Y, t.Width + LabelPadding.Left + LabelPadding.Right,
                t.Height + LabelPadding.Top + LabelPadding.Bottom);
            // The offsets move the box 2 right and up by its full height plus 2. Its bottom-left
            // corner then sits just above and right of the anchor: anchor (100,50) with a 16-high
            // box gives top-left (102,32).
            r.Offset(LabelMargin.Left, 0);
            r.Offset(0, -r.Height);
            r.Offset(0, -LabelMargin.Bottom);
            // The text origin is inset by the padding, giving (105,32) in that example.
            var ol = new Point(r.X + LabelPadding.Left, r.Y + LabelPadding.Top);

            dc.DrawRectangle(LabelBackgroundBrush, null, r);
            dc.DrawText(new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight,
                LabelTypeface, 12, LabelForegroundBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip), ol);
        }

        private void DrawSpectrum(DrawingContext dc, FilterSpectrumElement spectrum, Pen pen)
        {
            // XValues drives the loop, so YValues must be at least as long.
            if ((spectrum.XValues == null) || (spectrum.YValues == null))
            {
                return;
            }

            var pp = new List<Point>();
            for (var i = 0; i < spectrum.XValues.Length; i++)
            {
                // Only leading invalid Y values are dropped. Once a point is kept, later invalid
                // ones stay in the list so they can break the line further down.
                if ((pp.Count == 0) && (IsNotValid(spectrum.YValues[i])))
                {
                    continue;
                }
                var p = new Point(spectrum.XValues[i], spectrum.YValues[i]);
                pp.Add(CreatePoint(p));
            }

            if (pp.Count == 0)
            {
                return;
            }

            var ps = new List<PathSegment>();
            for (var i = 1; i < pp.Count; i++)
            {
                var isLastPoint = (i == (pp.Count - 1));

                // A segment is stroked only when its end point has a valid Y and, unless it is the
                // last segment, so does the following point. Y is tested after CreatePoint. For
                // validity V V X V V, the segments ending at points 1 and 2 are hidden and those
                // ending at 3 and 4 are drawn. Unstroked segments still move the pen.
                var lineStroke = !IsNotValid(pp[i].Y);
                if (!isLastPoint)
                {
                    if (IsNotValid(pp[i + 1].Y))
                    {
                        lineStroke = false;
                    }
                }

                ps.Add(new LineSegment(pp[i], lineStroke));
            }

            // An open figure drawn with a null brush, so only its outline is stroked. A single
            // kept point gives a figure with no segments.
            var pf = new PathFigure(pp[0], ps, false);
            var pg = new PathGeometry(new [] { pf });
            dc.DrawGeometry(null, pen, pg);
        }

        /// <summary>
        /// Chosen for a SpectrumCollection argument. It runs the same algorithm per spectrum, using
        /// WavelengthArray as X and the first row Data[0] as Y over s.Length points.
        /// </summary>
        private void DrawSpectrum(DrawingContext dc, SpectrumCollection spectra, Pen pen)
        {
            if (spectra == null)
            {
                return;
            }

            foreach (var s in spectra)
            {
                var pp = new List<Point>();
                for (var i = 0; i < s.Length; i++)
                {
                    if ((pp.Count == 0) && (IsNotValid(s.Data[0][i])))
                    {
                        continue;
                    }
                    var p = new Point(s.WavelengthArray[i], s.Data[0][i]);
                    pp.Add(CreatePoint(p));
                }

                if (pp.Count == 0)
                {
                    // A spectrum with no kept points is skipped without stopping the others.
                    continue;
                }

                var ps = new List<PathSegment>();
                for (var i = 1; i < pp.Count; i++)
                {
                    var isLastPoint = (i == (pp.Count - 1));

                    var lineStroke = !IsNotValid(pp[i].Y);
                    if (!isLastPoint)
                    {
                        if (IsNotValid(pp[i + 1].Y))
                        {
                            lineStroke = false;
                        }
                    }

                    ps.Add(new LineSegment(pp[i], lineStroke));
                }

                var pf = new PathFigure(pp[0], ps, false);
                var pg = new PathGeometry(new [] { pf });
                dc.DrawGeometry(null, pen, pg);
            }
        }
    }
}
