/*
 * Renders a chart's graphs directly in OnRender. It takes the graphs from a ChartViewModelBase
 * DataContext and maps data coordinates to pixels through a four-value window that a subclass
 * supplies from GetWindow. Line graphs are drawn as polylines split at gaps, and scatter graphs as
 * ellipses. Line graphs are thinned to at most MaxNumberOfSamples or the control width in points.
 * One transform, built on each render, is shared by the line drawing in DrawPath and the scatter
 * drawing. Any AffectsRender property change, including the Graphs binding and the DummyUpdate
 * properties, makes WPF call OnRender again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ResultView
{
    using Math = System.Math;

    public abstract partial class ChartViewGraphsDisplayBase : Control
    {
        /// <summary>
        /// Upper bound on points drawn per line graph; the limit actually used is the lower of this
        /// and the control width in pixels. Values below 1 skip rendering entirely.
        /// </summary>
        public static readonly DependencyProperty MaxNumberOfSamplesProperty = DependencyProperty.Register(
            "MaxNumberOfSamples",
            typeof(int),
            typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(200, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Bound to the DataContext's Graphs in the constructor so that replacing the collection
        /// re-renders; OnRender reads the graphs from the view model itself rather than from this
        /// property.
        /// </summary>
        private static readonly DependencyProperty GraphsProperty = DependencyProperty.Register(
            "Graphs",
            typeof(ObservableCollection<GraphViewModel>),
            typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Subclasses can set or bind these five properties to anything; their values are never
        /// read here, but a change forces a re-render through AffectsRender.
        /// </summary>
        protected static readonly DependencyProperty DummyUpdate1Property = DependencyProperty.Register("DummyUpdate1", typeof(object), typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        protected static readonly DependencyProperty DummyUpdate2Property = DependencyProperty.Register("DummyUpdate2", typeof(object), typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        protected static readonly DependencyProperty DummyUpdate3Property = DependencyProperty.Register("DummyUpdate3", typeof(object), typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        protected static readonly DependencyProperty DummyUpdate4Property = DependencyProperty.Register("DummyUpdate4", typeof(object), typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        protected static readonly DependencyProperty DummyUpdate5Property = DependencyProperty.Register("DummyUpdate5", typeof(object), typeof(ChartViewGraphsDisplayBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        protected ChartViewGraphsDisplayBase()
        {
            // Binds to the Graphs path of whatever the DataContext is, giving the re-render
            // trigger described above.
            SetBinding(GraphsProperty, "Graphs");
            ClipToBounds = true;
            // The rendered output is cached as a bitmap, and nearest-neighbor scaling keeps that
            // bitmap sharp when it is scaled.
            CacheMode = new BitmapCache();
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        }
        
        public int MaxNumberOfSamples
        {
            get => (int) GetValue(MaxNumberOfSamplesProperty);
            set => SetValue(MaxNumberOfSamplesProperty, value);
        }
        
        /// <summary>
        /// Returns the visible data range as xMin, xMax, yMin, yMax at indices 0 to 3; null skips
        /// the render, and a zero or negative width or height is rejected below.
        /// </summary>
        protected abstract double[] GetWindow();

        protected override void OnRender(DrawingContext drawingContext)
        {
            var vmBase = DataContext as ChartViewModelBase;
            if (vmBase == null)
            {
                return;
            }

            var window = GetWindow();

            if (window == null)
            {
                return;
            }
            if (ActualWidth == 0 || ActualHeight == 0 || vmBase.Graphs == null || vmBase.Graphs.Count == 0 || MaxNumberOfSamples < 1)
            {
                return;
            }

            var windowXMin = window[0];
            var windowXMax = window[1];
            var windowYMin = window[2];
            var windowYMax = window[3];

            var windowWidth = windowXMax - windowXMin;
            var windowHeight = windowYMax - windowYMin;
            if (windowWidth <= 0 || windowHeight <= 0)
            {
                return;
            }

            var windowElementWidthRatio = ActualWidth / windowWidth;
            var windowElementHeigthRatio = ActualHeight / windowHeight;

            // Maps data to pixels with y flipped. E.g. a window of x 0..10 and y 0..5 in a 200 by
            // 100 control gives ratios of 20 and 20, so (5, 2.5) becomes (0+5, 0+2.5), then (100,
            // -50), then (100, 50), the center of the control.
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(-windowXMin, -windowYMin)); // Move to window's coordinate system
            transform.Children.Add(new ScaleTransform(windowElementWidthRatio, -windowElementHeigthRatio)); // Scale to pixels
            transform.Children.Add(new TranslateTransform(0, ActualHeight)); // Move to this element's coordinate system
            transform.Freeze();
            // The window rectangle mapped to pixels, which covers the whole control; DrawPath
            // receives it together with the transform.
            var windowBounds = transform.TransformBounds(new Rect(windowXMin, windowYMin, windowWidth, windowHeight)); // In this element's coordinate system

            // Clips all drawing to the control's area; popped after the loop over graphs.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)));

            foreach (var graph in vmBase.Graphs)
            {
                switch (graph)
                {
                    case LineGraphViewModel line:
                        if (graph.Points == null)
                        {
                            continue;
                        }
                        // A point whose Y is null becomes null, marking a gap that splits the
                        // line.
                        Point?[] points = graph.Points.Select(p => p.Y.HasValue ? (Point?) p.Position : null).ToArray();
                        if (points.Length == 0)
                        {
                            continue;
                        }
                        // Over the limit (samples or pixels), every n-th point is drawn so no more
                        // than the limit remain, e.g. 1000 points at a limit of 200 draw every 5th;
                        // gaps are all kept.
                        Point?[] points2 = (Math.Min(MaxNumberOfSamples, ActualWidth) >= points.Length ? points : points.Where((p, i) => !IsValidPoint(p) || i % (int) Math.Ceiling(points.Length / Math.Min(MaxNumberOfSamples, ActualWidth)) == 0)).ToArray();
                        // Valid points accumulate here as one run, and an invalid point hands the
                        // run to DrawPath. firstPoint and lastPoint track the first and last valid
                        // points after thinning, for the extensions drawn below.
                        var thisPolyPoints = new List<Point>();
                        Point? firstPoint = null;
                        Point lastPoint = new Point();
                        foreach (var point in points2)
                        {
                            if (IsValidPoint(point))
                            {
                                thisPolyPoints.Add(point.Value);
                                if (!firstPoint.HasValue)
                                {
                                    firstPoint = point;
                                }
                                lastPoint = point.Value;
                            }
                            else if (thisPolyPoints.Any())
                            {
                                DrawPath(drawingContext, thisPolyPoints, transform, line, windowBounds);
                            }
                        }
                        // Draws the run that remains after the last point.
                        DrawPath(drawingContext, thisPolyPoints, transform, line, windowBounds);
                        if (firstPoint.HasValue)
                        {
                            if (line.ExtendsToNegativeInfinity)
                            {
                                // Draws from the window's left edge at the first point's height to
                                // the first point, so the line appears to continue from negative
                                // infinity.
                                thisPolyPoints.Insert(0, new Point(windowXMin, firstPoint.Value.Y));
                                thisPolyPoints.Add(firstPoint.Value);
                                DrawPath(drawingContext, thisPolyPoints, transform, line, windowBounds);
                            }
                            if (line.ExtendsToPositiveInfinity)
                            {
                                // Draws from the last point to the window's right edge at the last
                                // point's height.
                                thisPolyPoints.Add(lastPoint);
                                thisPolyPoints.Add(new Point(windowXMax, lastPoint.Y));
                                DrawPath(drawingContext, thisPolyPoints, transform, line, windowBounds);
                            }
                        }
                        break;
                    case ScatterGraphViewModel scatter:
                        if (graph.Points == null)
                        {
                            continue;
                        }
                        // Every scatter point is drawn without thinning; points3 is only used to
                        // skip graphs with no points.
                        var allPoints = graph.Points.ToArray();
                        Point?[] points3 = graph.Points.Select(p => p.Y.HasValue ? (Point?) p.Position : null).ToArray();
                        if (points3.Length == 0)
                        {
                            continue;
                        }
                        int nToDo = allPoints.Length;
                        for (int i = 0; i < nToDo; i++)
                        {
                            // Scatter graphs need ScatterPointViewModel items for the per-point
                            // color, opacity and size.
                            var v = (ScatterPointViewModel) allPoints[i];
                            if (v.Y.HasValue)
                            {
                                Point? point = v.Position;
                                if (IsValidPoint(point))
                                {
                                    // One frozen brush per point, since each point carries its own
                                    // color and opacity.
                                    var brush = new SolidColorBrush(v.Color.GetValueOrDefault()) {Opacity = v.Opacity};
                                    brush.Freeze();
                                    // The center is transformed to pixels but the radius is not,
                                    // so Size is a diameter in pixels, e.g. Size 6 gives radius 3.
                                    drawingContext.DrawEllipse(brush, null, transform.Transform(point.Value), v.Size * 0.5, v.Size * 0.5);
                                }
                            }
                        }
                        break;
                }
            }

            drawingContext.Pop();
        }

        /// <summary>
        /// True only for a non-null point whose coordinates are finite numbers; NaN or infinity in
        /// X or Y is treated as a gap.
        /// </summary>
        private static bool IsValidPoint(Point? p)
        {
            return p.HasValue && !double.IsInfinity(p.Value.X) && !double.IsNaN(p.Value.X) && !double.IsInfinity(p.Value.Y) && !double.IsNaN(p.Value.Y);
        }
    }
}
