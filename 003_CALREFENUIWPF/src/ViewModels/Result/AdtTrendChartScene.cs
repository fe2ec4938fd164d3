/*
 * Builds the list of 2D drawing commands for a trend chart of result series. Trends are split into
 * vertically stacked groups, each with its own Y scale and tick labels, and X positions come from
 * either a fixed number of sample slots or a time span. Each frame draws grid lines, axes, limit
 * lines, the trends in one of four graph styles, invalid/unsafe marker lines and points coloured
 * by state. Tick labels, the data X range, group bounds and mouse mapping functions are written
 * back to the chart view model, all under the chart's update lock. Per-group scratch lists are
 * kept between frames and cleared at the start of each one.
 */
using Callania.Rendering.Wpf.Base;
using Callania.Rendering.Wpf.Base.Path;
using Callania.Rendering.Wpf.Renderables;
using Callania.Rendering.Wpf.Util;
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using CALREFEN.Collections;
using CALREFEN.Common.Extensions;
using Brush = Callania.Rendering.Wpf.Base.Brush;
using Path = Callania.Rendering.Wpf.Base.Path.Path;
using PathFigure = Callania.Rendering.Wpf.Base.Path.PathFigure;
using PathSegment = Callania.Rendering.Wpf.Base.Path.PathSegment;
using Pen = Callania.Rendering.Wpf.Base.Pen;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using PolylineSegment = Callania.Rendering.Wpf.Base.Path.PolylineSegment;
using Size = System.Windows.Size;

namespace CALREFEN.UI.WPF.ViewModels.Result;

using Babel = CALREFEN.Babel.Babel;
using Math = System.Math;

/// <summary>
/// Scene whose Collect builds the whole chart in one pass. Apart from the scratch lists it holds,
/// its only state between calls is the last width and option flags, which decide whether trends
/// must be resampled.
/// </summary>
public class AdtTrendChartScene : AdtChartSceneBase
{
    /// <summary>
    /// Supplies data and display settings, and also receives the results of each Collect call. Its
    /// UpdateLock guards the whole build.
    /// </summary>
    private readonly AdtTrendChartViewModel _chart;
    /// <summary>
    /// Width used by the previous frame. Collect compares it with the current width to decide
    /// whether to recompute resampling. Because it starts at 0, the first frame with a real width
    /// always resamples.
    /// </summary>
    private double _lastDataGraphsWidth;
    /// <summary>
    /// Gap option from the previous frame. A change in it forces resampling.
    /// </summary>
    private bool _lastShowGapsBetweenLoads;
    /// <summary>
    /// Marker option from the previous frame. A change in it forces resampling.
    /// </summary>
    private bool _lastShowInvalidOrUnsafeMarkers;
    /// <summary>
    /// Holds one entry per stacking group, in group order. Collect grows or shrinks the list to
    /// match the current group count, and reuses the entries so their lists keep their capacity
    /// between frames.
    /// </summary>
    private readonly List<PerGroupRenderData> _perGroupRenderData = new();

    /// <summary>
    /// Scratch state for one stacked group. It is filled while computing the axes and drawing the
    /// trends, read back when emitting renderables, and reset by Clear at the start of each frame.
    /// </summary>
    private class PerGroupRenderData
    {
        /// <summary>
        /// Value range shown on this group's Y axis, as returned by ComputeYRange.
        /// </summary>
        public DoubleRange                                             DataYRange            { get; set; }
        /// <summary>
        /// Trends actually drawn in this group. When a legend is shown this holds only the trends
        /// marked visible; otherwise it is the whole group.
        /// </summary>
        public List<AdtTrendData>                                      VisibleTrends         { get; set; }
        /// <summary>
        /// True only when limits are enabled and every visible trend in the group has the same
        /// limits.
        /// </summary>
        public bool                                                    WithLimits            { get; set; }
        /// <summary>
        /// Pixel Y of the top of the group's data area, with the top margin already included.
        /// </summary>
        public double                                                  Y0                    { get; set; }
        /// <summary>
        /// Maps a value to pixel Y. DataYRange.Min lands on the bottom of the data area and Max on
        /// the top, so larger values are drawn higher.
        /// </summary>
        public Func<double, float>                                     YMappingFunc          { get; set; }
        /// <summary>
        /// Collects the points of the polyline or band segment currently being built. It is shared
        /// by all trends in the group and emptied by FinishTrendLine or FinishBandSegments.
        /// </summary>
        public List<PointF>                                            TempLinePoints        { get; } = new();
        /// <summary>
        /// Five point buckets indexed by (int)Tolerance + 2, in the same order as the point
        /// brushes: Unknown, Invalid, Normal, Warning, Error. A tolerance of -2 therefore lands in
        /// bucket 0.
        /// </summary>
        public List<PointF>[]                                          Points                { get; } = new List<PointF>[5] { new(), new(), new(), new(), new(), };
        /// <summary>
        /// Pairs of end points for horizontal limit segments. CreateLimitLinesRenderable fills
        /// these lists and passes them straight to a LinesRenderable2DF.
        /// </summary>
        public List<PointF>                                            UpperErrorLines       { get; } = new();
        public List<PointF>                                            LowerErrorLines       { get; } = new();
        public List<PointF>                                            UpperWarningLines     { get; } = new();
        public List<PointF>                                            LowerWarningLines     { get; } = new();
        public List<PointF>                                            NominalLines          { get; } = new();
        /// <summary>
        /// One marker level per pixel column, counted from the data area's left edge x0. Each entry
        /// holds the highest level seen in that column during the frame.
        /// </summary>
        public List<AdtTrendData.ResampledElementInvalidOrUnsafeLevel> InvalidOrUnsafePixels { get; } = new();
        /// <summary>
        /// Pixel X positions of the columns that get an invalid marker line.
        /// </summary>
        public List<float>                                             InvalidLines          { get; } = new();
        /// <summary>
        /// Pixel X positions of the columns that get an unsafe marker line.
        /// </summary>
        public List<float>                                             UnsafeLines           { get; } = new();
        /// <summary>
        /// Pixel Y positions of the horizontal grid lines for this group.
        /// </summary>
        public List<float>                                             YAxisTicks            { get; } = new();

        /// <summary>
        /// Must run before a group is rebuilt, because every list here survives from the previous
        /// frame. VisibleTrends, the ranges and the mapping function are assigned fresh each frame
        /// instead of being cleared.
        /// </summary>
        public void Clear()
        {
            TempLinePoints.Clear();
            Points.ForEach(x => x.Clear());
            NominalLines.Clear();
            UpperWarningLines.Clear();
            LowerWarningLines.Clear();
            UpperErrorLines.Clear();
            LowerErrorLines.Clear();
            InvalidOrUnsafePixels.Clear();
            InvalidLines.Clear();
            UnsafeLines.Clear();
            YAxisTicks.Clear();
        }

        /// <summary>
        /// Records a marker level for one pixel column. A negative index, for a point left of the
        /// data area, is ignored. The list is padded with Ok up to the index, and an entry only
        /// ever rises. For example, index 3 on an empty list adds four Ok entries and then stores
        /// the value at position 3 if it ranks above Ok.
        /// </summary>
        public void UpdateInvalidOrUnsafePixel(int pixelIndex, AdtTrendData.ResampledElementInvalidOrUnsafeLevel value)
        {
            if (pixelIndex < 0)
                return;
            while (InvalidOrUnsafePixels.Count <= pixelIndex)
                InvalidOrUnsafePixels.Add(AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Ok);
            // Keeps the most severe level per column; this relies on the order of the enum values.
            if (InvalidOrUnsafePixels[pixelIndex] < value)
                InvalidOrUnsafePixels[pixelIndex] = value;
        }
    };

    /// <summary>
    /// The transparent clear colour leaves everything beneath the scene visible.
    /// </summary>
    public AdtTrendChartScene(AdtTrendChartViewModel chart)
    {
        _chart     = chart;
        ClearColor = Colors.Transparent;
    }

    /// <summary>
    /// Returns null and clears the chart's TickLabels when nothing can be drawn. That happens when
    /// there is no render data, no group has a drawable trend, or the data area would be narrower
    /// or shorter than 20 px. Otherwise it returns renderables in drawing order.
    /// </summary>
    public override IList<IRenderable2D> Collect(SceneRenderContext2D renderContext)
    {
        // The lock is held for the whole build, so data, settings and the values written back to
        // the chart all belong to one consistent state.
        lock (_chart.UpdateLock)
        {
            // Zoomed data takes priority over the full data set.
            var renderData = _chart.ZoomedRenderData ?? _chart.RenderData;
            if (renderData == null)
            {
                _chart.TickLabels = null;
                return null;
            }

            // With a visible legend, each trend's IsVisible flag decides what is drawn. Without a
            // legend, every trend is drawn.
            bool withLegend = _chart.Legend?.IsVisible ?? false;
            // Without explicit stacking groups, all trends form one group. Their order comes from
            // ResultInfos if present, otherwise from the order of the trends.
            var stackingGroupIds =
                renderData.StackingGroups ??
                new List<List<Guid>> { _chart.ResultInfos?.Select(x => x.ResultID).ToList() ?? renderData.Trends.Select(x => x.ResultId).ToList(), };
            // Turns ids into trends and silently drops ids with no matching trend. A group
            // survives only if at least one of its trends can be drawn.
            var stackingGroups =
                stackingGroupIds
                   .Select(sg => sg.Select(id => renderData.Trends.FirstOrDefault(trend => trend.ResultId == id)).Where(trend => trend != null).ToList())
                   .Where(tg => tg.Any(x => x.IsVisible || !withLegend))
                   .ToList();
            if (!stackingGroups.Any())
            {
                _chart.TickLabels = null;
                return null;
            }

            // Later formatting that uses DateTimeFormatInfo.CurrentInfo or ToString without a
            // culture depends on the thread culture set here.
            Thread.CurrentThread.CurrentCulture = Babel.CurrentCulture;

            var duration                       = renderData.Duration;
            bool    trendStylesAreSetIndividually = _chart.IndividualResultStyles;
            // Limits are always shown when there is no legend. With a legend they are shown only
            // if the LimitsId entry exists and is selected.
            bool    showLimits                    = !withLegend ? true : _chart.Legend.Entries.Items.FirstOrDefault(x => x.ResultId == AdtTrendChartViewModel.LimitsId)?.IsSelected ?? false;
            var     forcedTimeRange               = renderData.ForcedTimeRange;
            var     visibleXRange                 = _chart.VisibleXRange;
            var     labelMode                     = _chart.EffectiveXAxisLabelMode;
            string  xAxisPositionNumberFormat     = _chart.XAxisPositionNumberFormat;
            bool    showPoints                    = _chart.ShowPoints;
            bool    showGapsBetweenLoads          = _chart.ShowGapsBetweenLoads;
            bool    showInvalidOrUnsafeMarkers    = _chart.ShowInvalidOrUnsafeMarkers;
            var     yAxisScale                    = _chart.YAxisScale;
            string  yAxisTickFormat               = _chart.YAxisNumberFormat;
            var     graphStyle                    = _chart.GraphStyle;
            bool    sharpEdges                    = _chart.SharpEdges;
            bool    colorizeResults               = _chart.ColorizeResults;

            var    viewportSize     = (Size)renderContext.ViewportSize;
            var    dataGraphsMargin = GetThickness("GraphsMargin");
            // Width of the plot area before the Y axis is subtracted. The first X mapping pass and
            // the resampling check both use this value.
            double dataGraphsWidth  = viewportSize.Width - (dataGraphsMargin.Left + dataGraphsMargin.Right);
            if (dataGraphsWidth < 20)
            {
                _chart.TickLabels = null;
                return null;
            }

            var    labelFontFamily     = (System.Windows.Media.FontFamily)Get("FontFamily");
            var    labelFlow           = (FlowDirection)Get("FlowDirection");
            double labelFontSize       = GetDouble("LabelFontSize");
            var    labelTypeface       = new Typeface(labelFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var    labelFormattedLabel = new RenderText(labelTypeface, labelFlow, "0", labelFontSize, 0, 0, default(Thickness), default(Thickness), Brushes.Transparent, null, TextAlignment.Left, VerticalAlignment.Center, double.MaxValue);
            // Height of a sample "0" label. It reserves space at the bottom for the X axis labels.
            double labelHeight         = labelFormattedLabel.DrawRect.Height;
            
            viewportSize =  renderContext.ViewportSize;
            
            double viewportHeight  = viewportSize.Height;
            // Splits the remaining height evenly among the groups, leaving a 10 px gap between
            // groups. For example, a 400 px viewport with a 16 px label height and 2 groups gives
            // (400 - 16 - 4 - 10) / 2 = 183 px per group.
            double groupHeight     = (viewportHeight - labelHeight - 4 - (stackingGroups.Count - 1) * 10) / stackingGroups.Count;
            // Data height per group, after the top and bottom margins are removed.
            double dataGraphsHeight = groupHeight - (dataGraphsMargin.Top + dataGraphsMargin.Bottom);
            if (dataGraphsHeight < 20)
            {
                _chart.TickLabels = null;
                return null;
            }

            // Minimum pixel spacing between Y ticks: 100 px, or a third of the data height if that
            // is smaller.
            double         minYAxisTickYDistance = Math.Min(100, dataGraphsHeight / 3);
            var            yAxisTickMargin       = new Thickness(0, 10, 10, 10);
            var            yAxisLabelPadding     = new Thickness(0);
            // Resampling depends on pixel width and the two marker/gap options. The comparison
            // must come before the stored values are overwritten.
            bool           recomputeResampling   = dataGraphsWidth != _lastDataGraphsWidth || showGapsBetweenLoads != _lastShowGapsBetweenLoads || showInvalidOrUnsafeMarkers != _lastShowInvalidOrUnsafeMarkers;
            _lastDataGraphsWidth              = dataGraphsWidth;
            _lastShowGapsBetweenLoads         = showGapsBetweenLoads;
            _lastShowInvalidOrUnsafeMarkers   = showInvalidOrUnsafeMarkers;
            var    renderables                = new List<IRenderable2D>();
            // Freezing makes the WPF label brush immutable while every label shares it.
            var    labelPen                   = GetBrush("LabelColor").ToWpf(); labelPen.Freeze();
            var    gridLinePen                = GetPen("GridLineColor");
            var    axisPen                    = GetPen("AxisColor");
            double yAxisMinWidth              = GetDouble("YAxisMinWidth");
            // Limit pens are only loaded when limits are shown. They stay null otherwise and are
            // only read under the same condition.
            var    limitErrorPen              = showLimits ? GetPen("LimitErrorColor", "LimitLineThickness", "LimitLineStyle") : null;
            var    limitWarningPen            = showLimits ? GetPen("LimitWarningColor", "LimitLineThickness", "LimitLineStyle") : null;
            var    limitNominalPen            = showLimits ? GetPen("LimitNominalColor", "LimitLineThickness", "LimitLineStyle") : null;
            // Marker pens are only loaded when invalid/unsafe markers are shown.
            var    invalidMarkerPen           = showInvalidOrUnsafeMarkers ? GetPen("InvalidMarkerLineColor", "InvalidMarkerLineThickness", "InvalidMarkerLineStyle") : null;
            var    unsafeMarkerPen            = showInvalidOrUnsafeMarkers ? GetPen("UnsafeMarkerLineColor", "UnsafeMarkerLineThickness", "UnsafeMarkerLineStyle") : null;
            // Brush order must match the Points bucket order (tolerance + 2).
            var    pointStateBrushes = showPoints
                                           ? new[]
                                             {
                                                 GetBrush("UnknownPointColor"),
                                                 GetBrush("InvalidPointColor"),
                                                 GetBrush("NormalPointColor"),
                                                 GetBrush("WarningPointColor"),
                                                 GetBrush("ErrorPointColor"),
                                             }
                                           : null;
            // Sizes follow the same bucket order as the brushes.
            var pointStateSizes = showPoints
                                      ? new[]
                                        {
                                            GetDouble("UnknownPointSize"),
                                            GetDouble("InvalidPointSize"),
                                            GetDouble("NormalPointSize"),
                                            GetDouble("WarningPointSize"),
                                            GetDouble("ErrorPointSize"),
                                        }
                                      : null;
            // Only the pens and brushes of the active graph style are loaded below. The others
            // stay null, and the drawing switch later uses the same style kind.
            var trendLinePens            = default(List<Pen>);
            var trendImpulsePositivePen  = default(Pen);
            var trendImpulseNegativePen  = default(Pen);
            var trendColumnPositivePen   = default(Pen);
            var trendColumnPositiveFill  = default(Brush);
            var trendColumnNegativePen   = default(Pen);
            var trendColumnNegativeFill  = default(Brush);
            var trendBandPositivePen     = default(Pen);
            var trendBandPositiveFill    = default(Brush);
            var trendBandNegativePen     = default(Pen);
            var trendBandNegativeFill    = default(Brush);
            var resultStateTrendPointPen = default(Pen[]);
            var resultStateTrendPointBrush = default(Brush[]);
            switch (graphStyle.TrendGraphStyleKind)
            {
                case TrendGraphStyleKind.Line:
                    trendLinePens = new List<Pen>();
                    // Loads at most 20 line pens, one per result id across all stacking groups,
                    // hidden ones included. They come either from per-result keys such as
                    // Result00Color or from one shared trend style. Pen lookup later takes the
                    // index modulo this count, so results beyond 20 reuse pens.
                    for (int i = 0, count = Math.Min(20, stackingGroupIds.SelectMany(x => x).Count()); i < count; i++)
                        trendLinePens.Add(trendStylesAreSetIndividually ? GetPen($"Result{i:D2}Color", $"Result{i:D2}LineThickness") : GetPen("TrendLineColor", "TrendLineThickness"));
                    break;
                case TrendGraphStyleKind.Column:
                    // When colorized, columns are filled by tolerance state using the same five
                    // keys as the points.
                    if (colorizeResults)
                        resultStateTrendPointBrush = new[] { GetBrush("UnknownPointColor"), GetBrush("InvalidPointColor"), GetBrush("NormalPointColor"), GetBrush("WarningPointColor"), GetBrush("ErrorPointColor"), };
                    else
                    {
                        trendColumnPositivePen  = GetPen("TrendColumnPositiveStrokeColor", "TrendColumnStrokeThickness");
                        trendColumnPositiveFill = GetBrush("TrendColumnPositiveFillColor");
                        trendColumnNegativePen  = GetPen("TrendColumnNegativeStrokeColor", "TrendColumnStrokeThickness");
                        trendColumnNegativeFill = GetBrush("TrendColumnNegativeFillColor");
                    }

                    break;
                case TrendGraphStyleKind.Stem:
                    // When colorized, stems are drawn with state-coloured pens of impulse
                    // thickness.
                    if (colorizeResults)
                        resultStateTrendPointPen = new[]
                                                   {
                                                       GetPen("UnknownPointColor", "TrendImpulseLineThickness"),
                                                       GetPen("InvalidPointColor", "TrendImpulseLineThickness"),
                                                       GetPen("NormalPointColor", "TrendImpulseLineThickness"),
                                                       GetPen("WarningPointColor", "TrendImpulseLineThickness"),
                                                       GetPen("ErrorPointColor", "TrendImpulseLineThickness"),
                                                   };
                    else
                    {
                        trendImpulsePositivePen = GetPen("TrendImpulsePositiveColor", "TrendImpulseLineThickness");
                        trendImpulseNegativePen = GetPen("TrendImpulseNegativeColor", "TrendImpulseLineThickness");
                    }

                    break;
                // Band style has no colorized variant and always uses the positive and negative
                // pens and fills.
                case TrendGraphStyleKind.Band:
                    trendBandPositivePen  = GetPen("TrendBandPositiveStrokeColor", "TrendBandStrokeThickness");
                    trendBandPositiveFill = GetBrush("TrendBandPositiveFillColor");
                    trendBandNegativePen  = GetPen("TrendBandNegativeStrokeColor", "TrendBandStrokeThickness");
                    trendBandNegativeFill = GetBrush("TrendBandNegativeFillColor");
                    break;
                default:
                    // Any other style kind is rejected.
                    throw new ArgumentOutOfRangeException(nameof(TrendGraphStyleKind));
            }

            // Keeps exactly one scratch entry per current stacking group.
            while (_perGroupRenderData.Count < stackingGroups.Count)
                _perGroupRenderData.Add(new());
            while (_perGroupRenderData.Count > stackingGroups.Count)
                _perGroupRenderData.RemoveAt(_perGroupRenderData.Count - 1);

            // Left edge of the data area. It moves right once the Y axis width is known.
            double x0 = dataGraphsMargin.Left;
            var    marginedTimeToXFunc = default(Func<DateTime, float>);
            // Holds a DoubleRange of sample slots in fixed-length mode and a TimeRange otherwise.
            // Later code casts it according to the same mode test.
            var    dataXRange          = default(object);
            var    visibleDataXRange   = default(object);
            var    dataXToModelXFunc   = default(Func<AdtTrendData, AdtTrendData.Element, int, double>);
            var    dataXMappingFunc    = default(Func<AdtTrendData, AdtTrendData.Element, int, float>);
            var    limitXMappingFunc   = default(Func<AdtTrendData, AdtTrendData.Element, float>);
            // First-pass X mapping, built before the Y axis width is known. Resampling and the
            // limit part of the Y range use it. A second pass later rebuilds it for the narrower
            // final plot area.
            if (duration.TrendDurationMode == TrendDurationMode.FixedLength)
            {
                // Fixed length means a fixed number of sample slots, numbered 0 to count - 1.
                double maxX = duration.ToCount() - 1;
                dataXRange        = new DoubleRange(0, maxX);
                visibleDataXRange = visibleXRange ?? dataXRange;

                // Right-aligns every trend so its newest element is in the last slot. With a count
                // of 100 and a trend of 30 elements, index 0 maps to slot 70 and index 29 to slot
                // 99.
                dataXToModelXFunc = (trend, element, index) => maxX - (trend.Elements.Count - 1) + index;
                var    vr     = (DoubleRange)visibleDataXRange;
                double d1     = vr.Min;
                // An empty visible range gives a scale of 0, which puts every point at x0 instead
                // of dividing by zero.
                double xScale = vr.Length > 0 ? dataGraphsWidth / vr.Length : 0;
                // Copies x0 because the lambda would otherwise capture the variable and see the
                // later y-axis shift.
                double theX0  = x0;
                dataXMappingFunc = (trend, element, index) => (float)((dataXToModelXFunc(trend, element, index) - d1) * xScale + theX0);
                // Captures the current delegate, since dataXMappingFunc is reassigned in the
                // second pass.
                var theDataXMappingFunc = dataXMappingFunc;
                // Limit positions map through the element's index within its trend.
                limitXMappingFunc = (trend, element) => theDataXMappingFunc(trend, element, trend.IndexOf(element));
            }
            else
            {
                // Time mode: the time span comes from the visible trends' first and last element
                // timestamps.
                var trendsInGroups    = stackingGroups.SelectMany(x => x).Where(x => x.IsVisible || !withLegend).Distinct().ToList();
                var maxTimestamp      = forcedTimeRange != null ? forcedTimeRange.Value.Max : trendsInGroups.Max(x => x.Elements.Last().Timestamp);
                // The minimum is the forced range start if there is one. Otherwise, non-automatic
                // modes use the maximum minus the configured duration (or the default length), and
                // automatic mode uses the earliest first timestamp.
                var minTimestamp      = forcedTimeRange != null ? forcedTimeRange.Value.Min : duration.TrendDurationMode != TrendDurationMode.AutomaticLength ? maxTimestamp - (duration.ToTimeSpan() ?? TrendDuration.DefaultTrendLength) : trendsInGroups.Min(x => x.Elements.First().Timestamp);
                dataXRange        = new TimeRange(minTimestamp, maxTimestamp);
                visibleDataXRange = visibleXRange ?? dataXRange;

                // Model X is milliseconds since the start of the data range.
                dataXToModelXFunc = (trend, element, _) => (element.Timestamp - minTimestamp).TotalMilliseconds;
                var    vr     = (TimeRange)visibleDataXRange;
                double d1     = (vr.Min - minTimestamp).TotalMilliseconds;
                double xScale = vr.Length.TotalMilliseconds > 0 ? dataGraphsWidth / vr.Length.TotalMilliseconds : 0;
                double theX0  = x0;
                dataXMappingFunc    = (trend, element, index) => (float)((dataXToModelXFunc(trend, element, index) - d1) * xScale + theX0);
                marginedTimeToXFunc = (timestamp => (float)((((timestamp - minTimestamp).TotalMilliseconds) - d1) * xScale + theX0));
                var theDataXMappingFunc = dataXMappingFunc;
                // In time mode, limit positions depend only on the element timestamp, so the index
                // passed is 0.
                limitXMappingFunc = (trend, element) => theDataXMappingFunc(trend, element, 0);
            }

            // Calculate Y axis ticks and widths
            var yAxisTicksTexts = new List<RenderText>();
            // Each group's Y mapping is offset by half a pixel up from the top margin.
            double groupY       = -0.5 + dataGraphsMargin.Top;
            for (int i = 0; i < stackingGroups.Count; i++)
            {
                var trendsInGroup = stackingGroups[i];
                var groupData     = _perGroupRenderData[i];

                groupData.Clear();

                groupData.VisibleTrends = withLegend ? trendsInGroup.Where(x => x.IsVisible).ToList() : trendsInGroup;
                foreach (var visibleTrend in groupData.VisibleTrends)
                {
                    // Resamples with the first-pass mapping. The work is only redone when
                    // recomputeResampling is set.
                    visibleTrend.UpdateResampledPoints(recomputeResampling, 1, dataXMappingFunc, showGapsBetweenLoads, showInvalidOrUnsafeMarkers);
                    visibleTrend.UpdateMinMaxAndResampledIndexRange(((Size)renderContext.ViewportSize).Width);
                }

                // Limits are drawn and used for scaling only when every visible trend in the group
                // shares them.
                groupData.WithLimits = showLimits && HasAnyAndSameLimits(groupData.VisibleTrends);
                groupData.DataYRange = ComputeYRange(groupData.VisibleTrends, yAxisScale, groupData.WithLimits, limitXMappingFunc, ((Size)renderContext.ViewportSize).Width);

                // ComputeYRange widens flat or empty ranges, so outside custom scaling the length
                // is not zero.
                double yScale = dataGraphsHeight / groupData.DataYRange.Length;
                double y00    = groupY + dataGraphsHeight;
                // Example: with a range of 0 to 10, a data height of 200 and groupY of 9.5, the
                // value 5 maps to 209.5 - 5 * 20 = 109.5.
                groupData.YMappingFunc = value => (float)(y00 - (value - groupData.DataYRange.Min) * yScale);

                groupData.Y0 = groupY;
                // The tick step starts as the largest power of ten not above the range length. A
                // length of 37 gives 10.
                double tickYDistance = Math.Pow(10, Math.Floor(Math.Log10(groupData.DataYRange.Length)));
                // Pixel spacing of one step, held at least 1 so the loops below always make
                // progress.
                var    yRect2        = Math.Max(1, groupData.YMappingFunc(groupData.DataYRange.Min) - groupData.YMappingFunc(groupData.DataYRange.Min + tickYDistance));
                // Grows the step by 2, 5 or 10 until ticks are at least the minimum spacing apart.
                // For example, with a minimum of 100 and a spacing of 30, doubling gives 60, which
                // is too small, but times five gives 150, so the step is multiplied by 5.
                while (yRect2 < minYAxisTickYDistance)
                {
                    if (yRect2 * 2 > minYAxisTickYDistance)
                    {
                        yRect2        *= 2;
                        tickYDistance *= 2;
                    }
                    else if (yRect2 * 5 > minYAxisTickYDistance)
                    {
                        yRect2        *= 5;
                        tickYDistance *= 5;
                    }
                    else
                    {
                        yRect2        *= 10;
                        tickYDistance *= 10;
                    }
                }

                // Shrinks the step while half the spacing would still meet the minimum. It tries
                // /2, then /5, otherwise /10 and repeats. With a spacing of 450 and a minimum of
                // 100, 450/5 = 90 is too small, so the step is halved, giving 225 px.
                while (yRect2 / 2 > minYAxisTickYDistance)
                {
                    if (yRect2 / 5 < minYAxisTickYDistance)
                    {
                        tickYDistance /= 2;
                        break;
                    }

                    if (yRect2 / 10 < minYAxisTickYDistance)
                    {
                        tickYDistance /= 5;
                        break;
                    }

                    yRect2        /= 10;
                    tickYDistance /= 10;
                }

                // Labels must lie within the group's band, except that the first group may reach
                // the viewport top and the last group the viewport bottom.
                double clippingTop    = i == 0 ? 0 : groupY;
                double clippingBottom = i == stackingGroups.Count - 1 ? viewportSize.Height : groupY + groupHeight;
                // The first candidate is Min rounded toward zero to a step multiple, because C# %
                // keeps the sign of the dividend. For a Min of 7 and a step of 5 this gives 5,
                // which the Contains test rejects. For a Min of -7 it gives -5.
                for (double yTick = groupData.DataYRange.Min - (groupData.DataYRange.Min % tickYDistance); yTick <= groupData.DataYRange.Max; yTick += tickYDistance)
                {
                    if (groupData.DataYRange.Contains(yTick))
                    {
                        float    tickYPos = groupData.YMappingFunc(yTick);
                        groupData.YAxisTicks.Add(tickYPos);
                        // Labels are placed at the right tick margin for now and moved right once
                        // the axis width is known.
                        var formattedLabel = new RenderText(labelTypeface, labelFlow, yTick.ToString(yAxisTickFormat ?? "N", Babel.CurrentCulture), labelFontSize, yAxisTickMargin.Right, tickYPos, yAxisTickMargin, yAxisLabelPadding, labelPen, null, TextAlignment.Right, VerticalAlignment.Center, double.MaxValue);
                        var renderRect     = formattedLabel.DrawRect;
                        if (renderRect.Top < clippingTop || renderRect.Bottom > clippingBottom)
                            continue;
                        yAxisTicksTexts.Add(formattedLabel);
                    }
                }

                // The next group starts below this one plus the same 10 px gap assumed in the
                // height split.
                groupY += groupHeight + 10;
            }

            var drawRects     = new List<Rect>();
            // Two one-pixel strips just outside the top and bottom edges of the viewport are
            // passed to WillRender along with the label rects.
            var spacingRects = new List<Rect>
                               {
                                   new(0, -1.001, ((Size)renderContext.ViewportSize).Width, 1),
                                   new(0, ((Size)renderContext.ViewportSize).Height + 0.001, ((Size)renderContext.ViewportSize).Width, 1),
                               };
            // Drops Y labels that fail WillRender before their width is used to size the axis.
            yAxisTicksTexts           = yAxisTicksTexts.Where(x => x.WillRender(drawRects, spacingRects)).ToList();
            double yAxisMaxTextWidth  = yAxisTicksTexts.Any() ? yAxisTicksTexts.Max(x => x.DrawRect.Width) : 0;
            // Axis width is the widest label plus 4, at least YAxisMinWidth, rounded up. With a
            // widest label of 31.2 and a minimum of 30 this gives 36.
            double yAxisPadding       = Math.Ceiling(Math.Max(yAxisMinWidth, yAxisMaxTextWidth + 4));
            // Right-aligns the labels against the axis, 4 px from it.
            yAxisTicksTexts.ForEach(x => x.MoveTo(x.X + yAxisPadding - 4, x.Y));
            double dataGraphsWidthNoYAxis = dataGraphsWidth - yAxisPadding;
            if (dataGraphsWidthNoYAxis < 20)
            {
                _chart.TickLabels = null;
                return null;
            }

            // From here on x0 is the left edge of the data area, to the right of the Y axis.
            x0 += yAxisPadding;

            // Column width in pixels. Only the column style uses it.
            double xPixelSize = 1;
            if (graphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Column)
            {
                // The expected minimum point distance is the width of one sample slot in
                // fixed-length mode and 15 px in time mode.
                var xAxisTickMinPixelDistanceColumn = duration.TrendDurationMode == TrendDurationMode.FixedLength ? (float)(dataGraphsWidthNoYAxis / Math.Max(1, duration.ToCount())) : 15;
                // Columns take 66% of the smallest gap between resampled points of the first
                // visible trend.
                float minXDistanceOfResampled = _perGroupRenderData[0].VisibleTrends[0].GetMinimumXDistanceOfResampled(xAxisTickMinPixelDistanceColumn);
                xPixelSize = minXDistanceOfResampled * 0.66f;
                // When zoomed, the data area shifts right by half a column and narrows by a whole
                // column, and the margins widen to match.
                if (visibleXRange != null)
                {
                    x0 += xPixelSize / 2;
                    dataGraphsWidthNoYAxis -= xPixelSize;
                    dataGraphsMargin.Left  += xPixelSize / 2;
                    dataGraphsMargin.Right += xPixelSize / 2;
                }
            }

            // Second-pass X mapping, using the final x0 and width. These lambdas capture x0
            // directly, which no longer changes after this point.
            if (duration.TrendDurationMode == TrendDurationMode.FixedLength)
            {
                var    vr     = (DoubleRange)visibleDataXRange;
                double d1     = vr.Min;
                double xScale = vr.Length > 0 ? dataGraphsWidthNoYAxis / vr.Length : 0;
                dataXMappingFunc  = (trend, element, index) => (float)((dataXToModelXFunc(trend, element, index) - d1) * xScale + x0);
                limitXMappingFunc = (trend, element) => dataXMappingFunc(trend, element, trend.IndexOf(element));
            }
            else
            {
                var    vr     = (TimeRange)visibleDataXRange;
                var    tr     = (TimeRange)dataXRange;
                // The data range minimum is the same origin that dataXToModelXFunc measures from.
                double d1     = (vr.Min - tr.Min).TotalMilliseconds;
                double xScale = vr.Length.TotalMilliseconds > 0 ? dataGraphsWidthNoYAxis / vr.Length.TotalMilliseconds : 0;
                dataXMappingFunc    = (trend, element, index) => (float)((dataXToModelXFunc(trend, element, index) - d1) * xScale + x0);
                marginedTimeToXFunc = timestamp => (float)((((timestamp - tr.Min).TotalMilliseconds) - d1) * xScale + x0);
                limitXMappingFunc   = (trend, element) => dataXMappingFunc(trend, element, 0);
            }

            // Figure out data X-axis width limitations
            double xAxisTickMinXDistance = Math.Min(120, dataGraphsWidthNoYAxis / 3);

            // Generate X-axis ticks
            var xAxisTicks       = new List<float>();
            var xAxisTicksTexts  = new List<RenderText>();
            var xAxisTickMargin  = new Thickness(10);
            var xAxisLabelMargin = new Thickness(0);
            // All X labels come from the first visible trend of the first group.
            var firstTrend = _perGroupRenderData[0].VisibleTrends[0];
            drawRects.Clear();
            // For X labels, the spacing strips sit just left and right of the viewport.
            spacingRects = new() { new(-1.001, 0, 1, ((Size)renderContext.ViewportSize).Height), new(((Size)renderContext.ViewportSize).Width + 0.001, 0, 1, ((Size)renderContext.ViewportSize).Height) };
            if (duration.TrendDurationMode == TrendDurationMode.FixedLength)
            {
                // Fixed mode places a tick every d0 samples, and only when the first trend has
                // visible resampled elements.
                if (!firstTrend.ResampledIndexRange.IsEmpty)
                {
                    // d0 is the number of samples that spans the minimum tick spacing. A visible
                    // length of 99 over 600 px with a 120 px minimum gives ceil(19.8) = 20.
                    int                   d0          = (int)Math.Ceiling(((DoubleRange)visibleDataXRange).Length * xAxisTickMinXDistance / dataGraphsWidthNoYAxis);
                    // Element indices of the first and last visible resampled elements.
                    int                   fi          = firstTrend.ResampledElements[firstTrend.ResampledIndexRange.FromIndex].ElementIndex;
                    int                   li          = firstTrend.ResampledElements[firstTrend.ResampledIndexRange.ToIndex - 1].ElementIndex;
                    double                maxXPosition                         = x0 + dataGraphsWidthNoYAxis;
                    // Labels show the long time pattern when the visible span is under a day, and
                    // full date and time otherwise.
                    string                xAxisTimestampFormat                 = firstTrend.Elements[li].Timestamp - firstTrend.Elements[fi].Timestamp < TimeSpan.FromDays(1) ? DateTimeFormatInfo.CurrentInfo.LongTimePattern : DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
                    // Snaps both ends to multiples of d0 minus RemoveCount % d0, so a tick falls
                    // where index + RemoveCount is a multiple of d0. The end is pushed one step
                    // further so the last tick is not lost.
                    fi = fi / d0 * d0 - (int)(firstTrend.RemoveCount % d0);
                    li = li / d0 * d0 + d0 - (int)(firstTrend.RemoveCount % d0);
                    string previousXAxisTextLabel             = null;
                    for (int ei = fi; ei <= li; ei += d0)
                    {
                        // Snapping can reach past either end of the element list.
                        if (ei < 0 || ei >= firstTrend.Elements.Count)
                            continue;
                        var  element            = firstTrend.Elements[ei];
                        float offsetAdjustedXPos = dataXMappingFunc(firstTrend, element, ei);
                        // Ticks outside the plot area are skipped.
                        if (offsetAdjustedXPos < x0 || offsetAdjustedXPos > maxXPosition)
                            continue;
                        // The grid line is added even if the label is later skipped.
                        xAxisTicks.Add(offsetAdjustedXPos);
                        // Any other label mode keeps the element's own label.
                        string xAxisTextLabel = element.Label;
                        switch (labelMode)
                        {
                            case TrendXAxisLabelMode.Time:
                                xAxisTextLabel = element.Timestamp.ToLocalTime().ToString(xAxisTimestampFormat);
                                break;
                            case TrendXAxisLabelMode.Position:
                                xAxisTextLabel = (element.PositionMm / 1000.0).ToString(xAxisPositionNumberFormat);
                                break;
                        }

                        // Null labels and labels equal to the last one drawn are skipped.
                        if (xAxisTextLabel is null || xAxisTextLabel == previousXAxisTextLabel)
                            continue;
                        var formattedLabel = new RenderText(labelTypeface, labelFlow, xAxisTextLabel, labelFontSize, offsetAdjustedXPos, viewportSize.Height - labelHeight - xAxisTickMargin.Top, xAxisTickMargin, xAxisLabelMargin, labelPen, null, TextAlignment.Center, VerticalAlignment.Top, double.MaxValue);
                        if (!formattedLabel.WillRender(drawRects, spacingRects))
                            continue;
                        xAxisTicksTexts.Add(formattedLabel);
                        previousXAxisTextLabel = xAxisTextLabel;
                    }
                }
            }
            else
            {
                var tr = (TimeRange)visibleDataXRange;
                // In time mode no X ticks are made when no step fits.
                if (ComputeTickDistanceAndFromTime(tr, xAxisTickMinXDistance, dataGraphsWidthNoYAxis, out var tickDistance, out var fromTime))
                {
                    // The format is chosen by the visible time span: long time under a day, full
                    // date and time otherwise.
                    string xAxisTimestampFormat   = tr.Length < TimeSpan.FromDays(1) ? DateTimeFormatInfo.CurrentInfo.LongTimePattern : DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
                    // The loop runs one step past the visible end.
                    var    toTime                 = tr.Max + tickDistance;
                    double maxXPosition           = x0 + dataGraphsWidthNoYAxis;
                    string previousXAxisTextLabel = null;
                    for (var t = fromTime; t < toTime; t += tickDistance)
                    {
                        float offsetAdjustedXPos = marginedTimeToXFunc(t);
                        if (offsetAdjustedXPos < x0 || offsetAdjustedXPos > maxXPosition)
                            continue;
                        xAxisTicks.Add(offsetAdjustedXPos);
                        string xAxisTextLabel;
                        if (labelMode == TrendXAxisLabelMode.Sample || labelMode == TrendXAxisLabelMode.Position)
                        {
                            // In sample and position modes, a tick whose whole interval ends at or
                            // before the first element has no element to name, so its label is
                            // skipped.
                            if (firstTrend.Elements.Any() && marginedTimeToXFunc(t + tickDistance) - marginedTimeToXFunc(firstTrend.Elements[0].Timestamp) < 1e-10)
                                continue;
                        }

                        switch (labelMode)
                        {
                            case TrendXAxisLabelMode.Time:
                                xAxisTextLabel = t.ToLocalTime().ToString(xAxisTimestampFormat);
                                break;
                            case TrendXAxisLabelMode.Position:
                                // Labels with PositionMm / 1000 of the first element at or after
                                // the tick time, or null if there is none.
                                xAxisTextLabel = (firstTrend.GreaterOrEqual(t)?.PositionMm / 1000.0)?.ToString(xAxisPositionNumberFormat);
                                break;
                            default:
                                xAxisTextLabel = firstTrend.GreaterOrEqual(t)?.Label;
                                break;
                        }

                        if (xAxisTextLabel is null || xAxisTextLabel == previousXAxisTextLabel)
                            continue;
                        var formattedLabel = new RenderText(labelTypeface, labelFlow, xAxisTextLabel, labelFontSize, offsetAdjustedXPos, viewportSize.Height - labelHeight - xAxisTickMargin.Top, xAxisTickMargin, xAxisLabelMargin, labelPen, null, TextAlignment.Center, VerticalAlignment.Top, double.MaxValue);
                        if (!formattedLabel.WillRender(drawRects, spacingRects))
                            continue;
                        xAxisTicksTexts.Add(formattedLabel);
                        previousXAxisTextLabel = xAxisTextLabel;
                    }
                }
            }

            // Clip covers the data area with its margins at full viewport height.
            var dataGraphsRect = new Rect(x0 - dataGraphsMargin.Left, 0, dataGraphsWidthNoYAxis + dataGraphsMargin.Left + dataGraphsMargin.Right, viewportHeight);
            renderables.Add(new SetClipRectRenderable2D(dataGraphsRect));
            var graphBoundingRects = new List<Rect>();
            // Drawing order per group: grid and axes, then limits without antialiasing, then
            // trends, with marker lines inserted before the trends and points appended last.
            for (int i = 0; i < stackingGroups.Count; i++)
            {
                var trendsInGroup = stackingGroups[i];
                var groupData     = _perGroupRenderData[i];

                double xLeft   = x0 - dataGraphsMargin.Left;
                double xRight  = x0 + dataGraphsWidthNoYAxis + dataGraphsMargin.Right;
                // Top of the group including its top margin, so the group's rect spans
                // groupHeight.
                double yTop    = groupData.Y0 - dataGraphsMargin.Top;
                double yBottom = yTop + groupHeight;
                graphBoundingRects.Add(new(xLeft, yTop, xRight - xLeft, yBottom - yTop));

                renderables.Add(new SetAntialiasingEnabledRenderable2D(false));

                // Add ticks back behind points
                renderables.AddRange(groupData.YAxisTicks.Select(y => new LineRenderable2DF(gridLinePen, new((float)xLeft, y), new((float)xRight, y))));
                renderables.AddRange(xAxisTicks.Select(x => new LineRenderable2DF(gridLinePen, new(x, (float)yTop), new(x, (float)yBottom))));

                // Add axis lines
                renderables.Add(new LineRenderable2DF(axisPen, new((float)xLeft, (float)yTop), new((float)xLeft, (float)yBottom)));
                renderables.Add(new LineRenderable2DF(axisPen, new((float)xLeft, (float)yBottom), new((float)xRight, (float)yBottom)));

                // WithLimits guarantees all visible trends share their limits, so the first one
                // supplies them.
                var leadingTrend = groupData.VisibleTrends[0];

                if (groupData.WithLimits)
                {
                    CreateLimitLinesRenderable(renderables, leadingTrend, leadingTrend.NominalRanges, groupData.NominalLines, limitNominalPen, xLeft, xRight, limitXMappingFunc, groupData.YMappingFunc);
                    CreateLimitLinesRenderable(renderables, leadingTrend, leadingTrend.UpperWarningRanges, groupData.UpperWarningLines, limitWarningPen, xLeft, xRight, limitXMappingFunc, groupData.YMappingFunc);
                    CreateLimitLinesRenderable(renderables, leadingTrend, leadingTrend.LowerWarningRanges, groupData.LowerWarningLines, limitWarningPen, xLeft, xRight, limitXMappingFunc, groupData.YMappingFunc);
                    CreateLimitLinesRenderable(renderables, leadingTrend, leadingTrend.UpperErrorRanges, groupData.UpperErrorLines, limitErrorPen, xLeft, xRight, limitXMappingFunc, groupData.YMappingFunc);
                    CreateLimitLinesRenderable(renderables, leadingTrend, leadingTrend.LowerErrorRanges, groupData.LowerErrorLines, limitErrorPen, xLeft, xRight, limitXMappingFunc, groupData.YMappingFunc);
                }

                renderables.Add(new SetAntialiasingEnabledRenderable2D(true));

                // Remembers where this group's trend renderables begin so the marker lines can be
                // inserted beneath them later.
                int ri = renderables.Count;
                foreach (var trend in trendsInGroup)
                {
                    // Trends hidden by the legend are skipped.
                    if (!groupData.VisibleTrends.Contains(trend))
                        continue;
                    if (trend.ResampledIndexRange.IsEmpty)
                        continue;
                    // Recomputes re.X with the final mapping. All drawing methods read X from the
                    // resampled elements.
                    for (int j = trend.ResampledIndexRange.FromIndex, to = trend.ResampledIndexRange.ToIndex; j < to; j++)
                    {
                        var re = trend.ResampledElements[j];
                        re.X = dataXMappingFunc(trend, re.Element, re.ElementIndex);
                    }

                    // Draw data
                    switch (graphStyle.TrendGraphStyleKind)
                    {
                        case TrendGraphStyleKind.Line:
                            var trend1   = trend;
                            // Pen index is the trend's position among all stacking group ids, so a
                            // result keeps its pen whichever trends are visible.
                            int penIndex = stackingGroupIds.SelectMany(x => x).TakeWhile(x => x != trend1.ResultId).Count();
                            CreateLineStyledRenderables(trendLinePens[penIndex % trendLinePens.Count], trend, showInvalidOrUnsafeMarkers, x0, groupData, renderables, groupData.YMappingFunc, showPoints);
                            break;
                        case TrendGraphStyleKind.Column:
                            CreateColumnStyledRenderables(trendColumnPositivePen, trendColumnNegativePen, trendColumnPositiveFill, trendColumnNegativeFill, resultStateTrendPointBrush, sharpEdges, colorizeResults, graphStyle.FromNominal, graphStyle.ZeroLineY, trend, showInvalidOrUnsafeMarkers, (float)xPixelSize, x0, groupData, renderables, groupData.YMappingFunc, showPoints);
                            break;
                        case TrendGraphStyleKind.Stem:
                            CreateStemStyledRenderables(trendImpulsePositivePen, trendImpulseNegativePen, resultStateTrendPointPen, sharpEdges, colorizeResults, graphStyle.FromNominal, graphStyle.ZeroLineY, trend, showInvalidOrUnsafeMarkers, x0, groupData, renderables, groupData.YMappingFunc, showPoints);
                            break;
                        case TrendGraphStyleKind.Band:
                            CreateBandStyledRenderables(trendBandPositivePen, trendBandNegativePen, trendBandPositiveFill, trendBandNegativeFill, graphStyle.FromNominal, graphStyle.ZeroLineY, trend, showInvalidOrUnsafeMarkers, x0, groupData, renderables, dataGraphsRect, groupData.YMappingFunc, showPoints);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // The drawing methods above filled these levels.
                if (groupData.InvalidOrUnsafePixels.Any())
                {
                    // Add invalid and unsafe lines
                    for (int j = 0; j < groupData.InvalidOrUnsafePixels.Count; j++)
                    {
                        var lvl = groupData.InvalidOrUnsafePixels[j];
                        switch (lvl)
                        {
                            case AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Unsafe:
                                // Pixel column j sits at x0 + j.
                                groupData.UnsafeLines.Add((float)(x0 + j));

                                break;
                            case AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Invalid:
                                groupData.InvalidLines.Add((float)(x0 + j));

                                break;
                        }
                    }

                    float lineYTop    = (float)(groupData.Y0 - dataGraphsMargin.Top);
                    float lineYBottom = (float)(groupData.Y0 - dataGraphsMargin.Top + groupHeight);
                    // Each insert advances ri so the entries keep their order: antialiasing off,
                    // unsafe lines, invalid lines, antialiasing on.
                    renderables.Insert(ri++, new SetAntialiasingEnabledRenderable2D(false));
                    if (groupData.UnsafeLines.Any())
                        renderables.Insert(ri++, new VerticalLinesRenderable2DF(unsafeMarkerPen, groupData.UnsafeLines, lineYTop, lineYBottom));

                    if (groupData.InvalidLines.Any())
                        renderables.Insert(ri++, new VerticalLinesRenderable2DF(invalidMarkerPen, groupData.InvalidLines, lineYTop, lineYBottom));

                    renderables.Insert(ri, new SetAntialiasingEnabledRenderable2D(true));
                }

                // Draw points back on top
                if (showPoints)
                {
                    // Points are appended after all trends, bucket by bucket, so Error points are
                    // drawn over lower states.
                    for (int j = 0; j < 5; j++)
                        if (groupData.Points[j].Any())
                            renderables.Add(new PointsRenderable2DF(pointStateBrushes[j], (float)pointStateSizes[j], groupData.Points[j]));
                }
            }

            // Ends the data-area clipping started before the group loop.
            renderables.Add(new ResetClipRenderable2D());

            drawRects.Clear();
            spacingRects.Clear();
            // Runs WillRender again over Y and X labels together, starting from emptied rect
            // lists.
            _chart.TickLabels = yAxisTicksTexts.Concat(xAxisTicksTexts)
                                               .Where(x => x.WillRender(drawRects, spacingRects))
                                               .ToList();

            // Publishes the full data range, which is not necessarily the visible range.
            _chart.DataXRange = dataXRange;
            _chart.GraphBoundingRects = graphBoundingRects;
            double screenDataX0    = x0;
            double screenDataX1    = x0 + dataGraphsWidthNoYAxis;
            double screenDataWidth = screenDataX1 - screenDataX0;
            if (duration.TrendDurationMode == TrendDurationMode.FixedLength)
            {
                var dexr = (DoubleRange)visibleDataXRange;
                // Inverse of the final fixed-mode mapping. With x0 = 50, a width of 500 and a
                // range of 0 to 99, mouse X 300 maps to 250 / 500 * 99 = 49.5.
                _chart.MouseMappingFunc = mousePos => dexr.Min + ((mousePos.X - screenDataX0) / (screenDataWidth)) * dexr.Length;
                // Maps a model slot back to screen X. modelPos must be a double.
                _chart.XToMouseXMappingFunc = modelPos => screenDataX0 + ((double)modelPos - dexr.Min) / dexr.Length * (screenDataWidth);
            }
            else
            {
                var texr = (TimeRange)visibleDataXRange;
                // Time-mode inverse: mouse X becomes a timestamp within the visible range.
                _chart.MouseMappingFunc = mousePos => texr.Min + TimeSpan.FromMilliseconds((mousePos.X - screenDataX0) / (screenDataWidth) * texr.Length.TotalMilliseconds);
                // modelPos must be a DateTime here.
                _chart.XToMouseXMappingFunc = modelPos => screenDataX0 + ((DateTime)modelPos - texr.Min).TotalMilliseconds / texr.Length.TotalMilliseconds * (screenDataWidth);
            }

            return renderables;
        }
    }

    /// <summary>
    /// Chooses an X tick step and an aligned first tick time so ticks are at least
    /// axisTickMinXDistance pixels apart. dataGraphsWidth / range is pixels per day. Returns false
    /// only when no multi-day step up to about a million days fits.
    /// </summary>
    private static bool ComputeTickDistanceAndFromTime(TimeRange dr, double axisTickMinXDistance, double dataGraphsWidth, out TimeSpan tickDistance, out DateTime fromTime)
    {
        tickDistance = default;
        fromTime     = default;
        var range = dr.Length.TotalDays;
        // Fewer pixels per day than the minimum calls for a step of several days.
        if (dataGraphsWidth / range < axisTickMinXDistance)
        {
            // The step d2 runs through 2, 5, 10, 20, 50, 100 and so on, while d1 bounds the loop.
            int d1 = 1;
            int d2 = 2;
            while (d1 <= 1e6)
            {
                if (dataGraphsWidth / range * d2 >= axisTickMinXDistance)
                {
                    tickDistance = TimeSpan.FromDays(d2);
                    // The first tick is the start day rounded down to a multiple of d2 days
                    // counted from DateTime.MinValue.
                    fromTime     = DateTime.MinValue.AddDays((dr.Min.Date - DateTime.MinValue).Days / d2 * d2);
                    return true;
                }

                d1 *= 2;
                d2 /= 2;
                d2 *= 5;
                if (dataGraphsWidth / range * d2 >= axisTickMinXDistance)
                {
                    tickDistance = TimeSpan.FromDays(d2);
                    fromTime     = DateTime.MinValue.AddDays((dr.Min.Date - DateTime.MinValue).Days / d2 * d2);
                    return true;
                }

                d1 /= 2;
                d1 *= 5;
                d2 *= 2;
                if (dataGraphsWidth / range * d2 >= axisTickMinXDistance)
                {
                    tickDistance = TimeSpan.FromDays(d2);
                    fromTime     = DateTime.MinValue.AddDays((dr.Min.Date - DateTime.MinValue).Days / d2 * d2);
                    return true;
                }

                d1 *= 2;
                d2 *= 2;
            }

            return false;
        }

        // Each test below asks whether the next finer step would be too dense, and if so keeps the
        // current one. Here, if half a day has fewer pixels than the minimum, the step is one day.
        // Example: 600 px over 0.25 day with a 120 px minimum gives 2400 px per day. The first
        // test to succeed is the one dividing by 24, at 100, so the step is 2 hours, or 200 px.
        if (dataGraphsWidth / range / 2 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromDays(1);
            // Day steps start at midnight of the first visible day.
            fromTime     = dr.Min.Date;
            return true;
        }

        if (dataGraphsWidth / range / 3 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(12);
            // The first tick is the range start rounded down to a multiple of the step within its
            // day.
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour / 12 * 12);
            return true;
        }

        if (dataGraphsWidth / range / 4 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(8);
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour / 8 * 8);
            return true;
        }

        if (dataGraphsWidth / range / 6 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(6);
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour / 6 * 6);
            return true;
        }

        if (dataGraphsWidth / range / 12 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(4);
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour / 4 * 4);
            return true;
        }

        if (dataGraphsWidth / range / 24 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(2);
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour / 2 * 2);
            return true;
        }

        if (dataGraphsWidth / range / 48 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromHours(1);
            fromTime     = dr.Min.Date + TimeSpan.FromHours(dr.Min.Hour);
            return true;
        }

        if (dataGraphsWidth / range / 96 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(30);
            // Minute steps round down the minute of the day.
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes((dr.Min.Hour * 60 + dr.Min.Minute) / 30 * 30);
            return true;
        }

        if (dataGraphsWidth / range / 144 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(15);
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes((dr.Min.Hour * 60 + dr.Min.Minute) / 15 * 15);
            return true;
        }

        if (dataGraphsWidth / range / 288 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(10);
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes((dr.Min.Hour * 60 + dr.Min.Minute) / 10 * 10);
            return true;
        }

        if (dataGraphsWidth / range / 720 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(5);
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes((dr.Min.Hour * 60 + dr.Min.Minute) / 5 * 5);
            return true;
        }

        if (dataGraphsWidth / range / 1440 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(2);
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes((dr.Min.Hour * 60 + dr.Min.Minute) / 2 * 2);
            return true;
        }

        if (dataGraphsWidth / range / 2880 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromMinutes(1);
            fromTime     = dr.Min.Date + TimeSpan.FromMinutes(dr.Min.Hour * 60 + dr.Min.Minute);
            return true;
        }

        if (dataGraphsWidth / range / 5760 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromSeconds(30);
            // Second steps round down the second of the day.
            fromTime     = dr.Min.Date + TimeSpan.FromSeconds((dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second) / 30 * 30);
            return true;
        }

        if (dataGraphsWidth / range / 8640 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromSeconds(15);
            fromTime     = dr.Min.Date + TimeSpan.FromSeconds((dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second) / 15 * 15);
            return true;
        }

        if (dataGraphsWidth / range / 17280 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromSeconds(10);
            fromTime     = dr.Min.Date + TimeSpan.FromSeconds((dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second) / 10 * 10);
            return true;
        }

        if (dataGraphsWidth / range / 43200 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromSeconds(5);
            fromTime     = dr.Min.Date + TimeSpan.FromSeconds((dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second) / 5 * 5);
            return true;
        }

        if (dataGraphsWidth / range / 86400 < axisTickMinXDistance)
        {
            tickDistance = TimeSpan.FromSeconds(2);
            fromTime     = dr.Min.Date + TimeSpan.FromSeconds((dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second) / 2 * 2);
            return true;
        }

        // Anything denser falls back to one-second ticks.
        tickDistance = TimeSpan.FromSeconds(1);
        fromTime     = dr.Min.Date + TimeSpan.FromSeconds(dr.Min.Hour * 3600 + dr.Min.Minute * 60 + dr.Min.Second);
        return true;
    }

    /// <summary>
    /// Draws a trend as polylines. Points build up in the group's TempLinePoints and are flushed at
    /// load gaps, at NaN values and at the end. Marker levels are recorded before the value checks,
    /// so elements without a drawable value can still mark their pixel column.
    /// </summary>
    private static void CreateLineStyledRenderables(Pen trendPen, AdtTrendData trend, bool showInvalidOrUnsafeMarkers, double x0, PerGroupRenderData grd, List<IRenderable2D> renderables, Func<double, float> yMappingFunc, bool showPoints)
    {
        var tempTrend = grd.TempLinePoints;
        var elements  = trend.ResampledElements;
        for (int i = trend.ResampledIndexRange.FromIndex, to = trend.ResampledIndexRange.ToIndex; i < to; i++)
        {
            var  re = elements[i];
            var  el = re.Element;
            var  vl = el.Value;
            if(showInvalidOrUnsafeMarkers && re.InvalidOrUnsafeLevel != AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Undefined)
            {
                int xPixelIndex = (int)Math.Floor(re.X - x0);
                grd.UpdateInvalidOrUnsafePixel(xPixelIndex, re.InvalidOrUnsafeLevel);
            }
            // Infinite values are skipped without breaking the line, so it continues across them.
            if (double.IsInfinity(vl))
                continue;
            // A load gap ends the current line and this point starts the next one. A NaN value
            // ends the line and adds no point.
            if (re.LoadGapBefore)
                FinishTrendLine(renderables, tempTrend, trendPen);
            else if (double.IsNaN(vl))
            {
                FinishTrendLine(renderables, tempTrend, trendPen);
                continue;
            }

            var wpfPoint = new PointF(x: re.X, y: yMappingFunc(el.Value));
            tempTrend.Add(wpfPoint);
            if (showPoints)
                grd.Points[(int)el.Tolerance + 2].Add(wpfPoint);
        }

        // Flushes the last run of points.
        FinishTrendLine(renderables, tempTrend, trendPen);
    }

    /// <summary>
    /// Emits a polyline only for two or more points, and always empties the list. A single isolated
    /// point draws no line and shows only as a point.
    /// </summary>
    private static void FinishTrendLine(List<IRenderable2D> renderables, List<PointF> tempPoints, Pen pen)
    {
        if (tempPoints.Count >= 2)
            renderables.Add(new PolylineRenderable2DF(pen, tempPoints.ToArray()));
        tempPoints.Clear();
    }

    /// <summary>
    /// Draws each valid element as a rectangle of columnWidth centred on re.X. It spans from the
    /// reference level to the value. The reference is the element's nominal when fromNominal is set
    /// and the nominal is not NaN, otherwise zeroLineY.
    /// </summary>
    private static void CreateColumnStyledRenderables(Pen positivePen, Pen negativePen, Brush positiveBrush, Brush negativeBrush, Brush[] colorizeBrushes, bool sharpEdges, bool colorizeResults, bool fromNominal, double zeroLineY, AdtTrendData trend, bool showInvalidOrUnsafeMarkers, float columnWidth, double x0, PerGroupRenderData grd, List<IRenderable2D> renderables, Func<double, float> yMappingFunc, bool showPoints)
    {
        // Sharp edges turns antialiasing off around the columns, and it is restored at the end.
        if (sharpEdges)
            renderables.Add(new SetAntialiasingEnabledRenderable2D(false));
        float halfColumnWidth = columnWidth / 2;
        // Colorized columns are gathered per tolerance bucket and appended bucket by bucket, so
        // higher states are drawn over lower ones.
        var columnByTolerance = colorizeResults
                                    ? new List<IRenderable2D>[]
                                      {
                                          new(trend.ResampledElements.Count),
                                          new(trend.ResampledElements.Count),
                                          new(trend.ResampledElements.Count),
                                          new(trend.ResampledElements.Count),
                                          new(trend.ResampledElements.Count),
                                      }
                                    : null;
        for (int i = trend.ResampledIndexRange.FromIndex, to = trend.ResampledIndexRange.ToIndex; i < to; i++)
        {
            var  re             = trend.ResampledElements[i];
            var  el             = re.Element;
            var  vl             = el.Value;
            var  xPos           = re.X;
            if (showInvalidOrUnsafeMarkers && re.InvalidOrUnsafeLevel != AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Undefined)
            {
                int xPixelIndex = (int)Math.Floor(xPos - x0);
                grd.UpdateInvalidOrUnsafePixel(xPixelIndex, re.InvalidOrUnsafeLevel);
            }
            // NaN and infinite values draw no column and no point.
            if (double.IsNaN(vl) || double.IsInfinity(vl))
                continue;
            float y    = yMappingFunc(vl);
            double refY = fromNominal && !double.IsNaN(el.Nominal) ? el.Nominal : zeroLineY;
            float zeroRefY = yMappingFunc(refY);
            float x    = xPos - halfColumnWidth;
            if (colorizeResults)
            {
                int toleranceStage = (int)el.Tolerance + 2;
                // Pixel Y falls as values rise. A value at or above the reference therefore spans
                // from y down to zeroRefY. For example, a reference at pixel 200 and a value at
                // pixel 150 give a rectangle at 150 with height 50.
                columnByTolerance[toleranceStage].Add(vl >= refY ? new RectRenderable2DF(colorizeBrushes[toleranceStage], new(x, y, columnWidth, zeroRefY - y)) : new RectRenderable2DF(colorizeBrushes[toleranceStage], new(x, zeroRefY, columnWidth, y - zeroRefY)));
            }
            else
                renderables.Add(vl >= refY ? new RectRenderable2DF(positivePen, positiveBrush, new(x, y, columnWidth, zeroRefY - y)) : new RectRenderable2DF(negativePen, negativeBrush, new(x, zeroRefY, columnWidth, y - zeroRefY)));

            // The point sits at the column top for positive columns or its bottom for negative
            // ones.
            if (showPoints)
                grd.Points[(int)el.Tolerance + 2].Add(new(xPos, y));
        }

        if (colorizeResults)
        {
            foreach (var rect in columnByTolerance)
                renderables.AddRange(rect);
        }

        if (sharpEdges)
            renderables.Add(new SetAntialiasingEnabledRenderable2D(true));
    }

    /// <summary>
    /// Draws each valid element as a vertical stem from the reference level to the value. The
    /// reference follows the same nominal/zeroLineY rule as columns. Stems are stored as point
    /// pairs, so one LinesRenderable2DF draws many of them.
    /// </summary>
    private static void CreateStemStyledRenderables(Pen positivePen, Pen negativePen, Pen[] colorizePens, bool sharpEdges, bool colorizeResults, bool fromNominal, double zeroLineY, AdtTrendData trend, bool showInvalidOrUnsafeMarkers, double x0, PerGroupRenderData grd, List<IRenderable2D> renderables, Func<double, float> yMappingFunc, bool showPoints)
    {
        if (sharpEdges)
            renderables.Add(new SetAntialiasingEnabledRenderable2D(false));
        var    colorizedResultToleranceDict   = colorizeResults ? new List<PointF>[] { new(trend.ResampledElements.Count), new(trend.ResampledElements.Count), new(trend.ResampledElements.Count), new(trend.ResampledElements.Count), new(trend.ResampledElements.Count) } : null;
        var    simpleLinesInPositiveDomain   = !colorizeResults ? new List<PointF>(trend.ResampledElements.Count) : null;
        var    simpleLinesInNegativeDomain   = !colorizeResults ? new List<PointF>(trend.ResampledElements.Count) : null;
        for (int i = trend.ResampledIndexRange.FromIndex, to = trend.ResampledIndexRange.ToIndex; i < to; i++)
        {
            var re = trend.ResampledElements[i];
            var el = re.Element;
            var vl = el.Value;
            if (showInvalidOrUnsafeMarkers && re.InvalidOrUnsafeLevel != AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Undefined)
            {
                int xPixelIndex = (int)Math.Floor(re.X - x0);
                grd.UpdateInvalidOrUnsafePixel(xPixelIndex, re.InvalidOrUnsafeLevel);
            }
            if (double.IsNaN(vl) || double.IsInfinity(vl))
                continue;
            float  xPos       = re.X;
            var    valuePoint = new PointF(x: xPos, y: yMappingFunc(vl));
            double refY       = fromNominal && !double.IsNaN(el.Nominal) ? el.Nominal : zeroLineY;
            var    basePoint  = new PointF(x: xPos, y: yMappingFunc(refY));
            // Colorized stems go to their tolerance bucket. Otherwise the side of the reference
            // decides the pen.
            var    dest = colorizeResults ? colorizedResultToleranceDict[(int)el.Tolerance + 2] : vl >= refY ? simpleLinesInPositiveDomain: simpleLinesInNegativeDomain;
            dest.Add(basePoint);
            dest.Add(valuePoint);
            if (showPoints)
                grd.Points[(int)el.Tolerance + 2].Add(valuePoint);
        }

        // Only non-empty colour buckets are emitted, in bucket order.
        if (colorizeResults)
        {
            for (int i = 0; i < 5; i++)
                if(colorizedResultToleranceDict[i].Any())
                    renderables.Add(new LinesRenderable2DF(colorizePens[i], colorizedResultToleranceDict[i]));
        }
        else
        {
            // Negative stems are emitted first, then positive ones over them.
            renderables.Add(new LinesRenderable2DF(negativePen, simpleLinesInNegativeDomain));
            renderables.Add(new LinesRenderable2DF(positivePen, simpleLinesInPositiveDomain));
        }

        if (sharpEdges)
            renderables.Add(new SetAntialiasingEnabledRenderable2D(true));
    }

    /// <summary>
    /// Fills the area between the trend and its reference level, in positive colours above it and
    /// negative colours below it. Segments break when the reference changes, at load gaps and at
    /// NaN values. The clip is left on the graphs rect afterwards.
    /// </summary>
    private static void CreateBandStyledRenderables(Pen positivePen, Pen negativePen, Brush positiveBrush, Brush negativeBrush, bool fromNominal, double zeroLineY, AdtTrendData trend, bool showInvalidOrUnsafeMarkers, double x0, PerGroupRenderData grd, List<IRenderable2D> renderables, Rect graphsClipRect, Func<double, float> yMappingFunc, bool showPoints)
    {
        var   lineSegment = grd.TempLinePoints;
        // Starts at negative infinity so the first element always counts as a reference change.
        // That flushes an empty list, which does nothing, and sets the real reference.
        var   prevZeroRef     = double.NegativeInfinity;
        for (int i = trend.ResampledIndexRange.FromIndex, to = trend.ResampledIndexRange.ToIndex; i < to; i++)
        {
            var re = trend.ResampledElements[i];
            var el = re.Element;
            var vl = el.Value;
            if (showInvalidOrUnsafeMarkers && re.InvalidOrUnsafeLevel != AdtTrendData.ResampledElementInvalidOrUnsafeLevel.Undefined)
            {
                int xPixelIndex = (int)Math.Floor(re.X - x0);
                grd.UpdateInvalidOrUnsafePixel(xPixelIndex, re.InvalidOrUnsafeLevel);
            }
            if (double.IsInfinity(vl))
                continue;
            float xPos   = re.X;
            double refY = fromNominal && !double.IsNaN(el.Nominal) ? el.Nominal : zeroLineY;

            // A new reference flushes the band so far against the old reference before the new
            // band starts.
            if (prevZeroRef != refY)
            {
                // Colorize segment
                FinishBandSegments(renderables, graphsClipRect, lineSegment, prevZeroRef, yMappingFunc, positivePen, negativePen, positiveBrush, negativeBrush);
                prevZeroRef = refY;
            }
            else if (re.LoadGapBefore)
                FinishBandSegments(renderables, graphsClipRect, lineSegment, prevZeroRef, yMappingFunc, positivePen, negativePen, positiveBrush, negativeBrush);
            else if (double.IsNaN(vl))
            {
                FinishBandSegments(renderables, graphsClipRect, lineSegment, prevZeroRef, yMappingFunc, positivePen, negativePen, positiveBrush, negativeBrush);
                continue;
            }

            var wpfPoint = new PointF(x: xPos, y: yMappingFunc(vl));
            lineSegment.Add(wpfPoint);
            if (showPoints)
                grd.Points[(int)el.Tolerance + 2].Add(wpfPoint);
        }

        FinishBandSegments(renderables, graphsClipRect, lineSegment, prevZeroRef, yMappingFunc, positivePen, negativePen, positiveBrush, negativeBrush);
        // FinishBandSegments leaves a half-plane clip in place, so the graphs clip must be
        // restored.
        renderables.Add(new SetClipRectRenderable2D(graphsClipRect));
    }

    /// <summary>
    /// Builds one closed figure from the points down to the reference level at the last X and back
    /// along it to the first X. The figure is drawn twice: clipped to below the reference with the
    /// negative pen and brush, then above it with the positive ones. The list is always emptied,
    /// and fewer than two points draw nothing.
    /// </summary>
    private static void FinishBandSegments(List<IRenderable2D> renderables, Rect graphsClipRect, List<PointF> tempPoints, double zeroRef, Func<double, float> yMappingFunc, Pen positivePen, Pen negativePen, Brush positiveBrush, Brush negativeBrush)
    {
        if(tempPoints.Count >= 2)
        {
            var wpfLine1  = tempPoints.Select(x => new Point((double)x.X, x.Y)).ToList();
            var poly      = new PolylineSegment(wpfLine1, true);
            float  zeroRefPosY = yMappingFunc(zeroRef);
            var wpfPoint1 = new Point(wpfLine1.Last().X, (double)zeroRefPosY);
            var wpfPoint2 = new Point(wpfLine1.First().X, (double)zeroRefPosY);
            var poly2     = new PolylineSegment(false, new[] { wpfPoint1, wpfPoint2 });
            var pf        = new PathFigure(wpfLine1.First(), true, new PathSegment[] { poly, poly2 });
            // Clip rect covering the area above the reference line.
            var rect      = new Rect(graphsClipRect.Left, 0, graphsClipRect.Width, zeroRefPosY);
            // Clip rect covering the area below the reference line, extended 100000 px downward to
            // cover everything beneath it.
            var rect2     = new Rect(graphsClipRect.Left, zeroRefPosY, graphsClipRect.Width, 100000);
            renderables.Add(new SetClipRectRenderable2D(rect2));
            renderables.Add(new PathRenderable2D(negativePen, negativeBrush, new Path(new[] { pf })));
            renderables.Add(new SetClipRectRenderable2D(rect));
            renderables.Add(new PathRenderable2D(positivePen, positiveBrush, new Path(new[] { pf })));
        }

        tempPoints.Clear();
    }

    /// <summary>
    /// Custom scaling returns the configured bounds unchanged. The other modes take trend data
    /// unless the mode is AutomaticFromLimits with limits on. Limits are added for
    /// AutomaticFromLimits and AutomaticWidthOnly, or when no data was found. The result is then
    /// widened if it is empty or flat.
    /// </summary>
    private static DoubleRange ComputeYRange(List<AdtTrendData> trendGroup, AxisScale yAxisScale, bool withLimits, Func<AdtTrendData, AdtTrendData.Element, float> limitXMappingFunc, double xEnd)
    {
        if (yAxisScale.AxisScaleMode == AxisScaleMode.Custom)
            return new(yAxisScale.Min, yAxisScale.Max);
        double minY = double.NaN;
        double maxY = double.NaN;
        if (yAxisScale.AxisScaleMode == AxisScaleMode.AlwaysAutomatic || !withLimits || yAxisScale.AxisScaleMode == AxisScaleMode.AutomaticWidthOnly)
        {
            foreach (var visibleTrend in trendGroup.Where(x => x.IsVisible))
            {
                // The negated comparisons are true while the bound is still NaN, so the first
                // trend seeds the range.
                if (!(visibleTrend.MinMax.Min > minY)) minY = visibleTrend.MinMax.Min;

                if (!(visibleTrend.MinMax.Max < maxY)) maxY = visibleTrend.MinMax.Max;
            }
        }

        if (withLimits)
        {
            // With AlwaysAutomatic, limits only set the range when the trends gave no data.
            if (yAxisScale.AxisScaleMode == AxisScaleMode.AutomaticFromLimits || yAxisScale.AxisScaleMode == AxisScaleMode.AutomaticWidthOnly || double.IsNaN(minY))
            {
                foreach (var visibleTrend in trendGroup)
                {
                    AddLimitMinMax(visibleTrend.NominalRanges, ref minY, ref maxY, limitXMappingFunc, xEnd, visibleTrend);
                    AddLimitMinMax(visibleTrend.UpperErrorRanges, ref minY, ref maxY, limitXMappingFunc, xEnd, visibleTrend);
                    AddLimitMinMax(visibleTrend.LowerErrorRanges, ref minY, ref maxY, limitXMappingFunc, xEnd, visibleTrend);
                    AddLimitMinMax(visibleTrend.UpperWarningRanges, ref minY, ref maxY, limitXMappingFunc, xEnd, visibleTrend);
                    AddLimitMinMax(visibleTrend.LowerWarningRanges, ref minY, ref maxY, limitXMappingFunc, xEnd, visibleTrend);
                }
            }
        }

        // With no data the range becomes -1 to 1. A flat trend at 5 becomes 4 to 6.
        if (double.IsNaN(minY))
        {
            minY = -1;
            maxY = 1;
        }
        else if (maxY - minY < 1e-9)
        {
            minY--;
            maxY++;
        }

        return new(minY, maxY);
    }

    /// <summary>
    /// limitRanges holds pairs of entries: the start and end elements of a span, with its value in
    /// the first entry's Item2. Spans whose first-pass X extent meets 0 to xEnd extend minY and
    /// maxY. NaN values are ignored.
    /// </summary>
    private static void AddLimitMinMax(Deque<Tuple<AdtTrendData.Element, double>> limitRanges, ref double minY, ref double maxY, Func<AdtTrendData, AdtTrendData.Element, float> limitXMappingFunc, double xEnd, AdtTrendData trend)
    {
        var gr = new DoubleRange(0, xEnd);
        for (int i = 0; i < limitRanges.Count; i += 2)
        {
            // Uses the first-pass mapping, so xEnd is compared against the full viewport width.
            var lr = new DoubleRange(limitXMappingFunc(trend, limitRanges[i].Item1), limitXMappingFunc(trend, limitRanges[i + 1].Item1));
            if (!lr.Intersects(gr))
                continue;
            double value = limitRanges[i].Item2;
            // The negated comparison also replaces a still-NaN bound.
            if (!double.IsNaN(value) && !(value >= minY)) minY = value;

            if (!double.IsNaN(value) && !(value <= maxY)) maxY = value;
        }
    }


    /// <summary>
    /// Adds one horizontal segment per non-NaN span pair. The first pair reaches back to xLeft and
    /// the last pair to xRight. Inner pairs whose start and end are the same element are skipped.
    /// If every value is NaN, no renderable is added.
    /// </summary>
    private static void CreateLimitLinesRenderable(List<IRenderable2D> renderables, AdtTrendData trend, Deque<Tuple<AdtTrendData.Element, double>> limitRanges, List<PointF> lines, Pen limitsPen, double xLeft, double xRight, Func<AdtTrendData, AdtTrendData.Element, float> xMappingFunc, Func<double, float> yMappingFunc)
    {
        if (limitRanges.All(x => double.IsNaN(x.Item2)))
            return;
        for (int i = 0; i < limitRanges.Count; i += 2)
        {
            var element1 = limitRanges[i];
            var element2 = limitRanges[i + 1];
            double y = element1.Item2;
            if (double.IsNaN(y))
                continue;

            if (ReferenceEquals(element1.Item1, element2.Item1) && i != 0 && i != limitRanges.Count - 2)
                continue;
            double left  = i == 0 ? xLeft : xMappingFunc(trend, element1.Item1);
            double right = i == limitRanges.Count - 2 ? xRight : xMappingFunc(trend, element2.Item1);
            float  yPos  = yMappingFunc(y);
            lines.Add(new((float)left, yPos));
            lines.Add(new((float)right, yPos));
        }

        // lines is the group's scratch list, which Clear empties next frame.
        renderables.Add(new LinesRenderable2DF(limitsPen, lines));
    }

    /// <summary>
    /// Expects a non-empty group. A single trend only needs HasLimits. With several trends, the
    /// first may have at most one pair per limit kind. Every other trend must have limits with the
    /// same count per kind and the same first value per kind, compared with
    /// AdtTrendData.DoubleEqualsWithNaN.
    /// </summary>
    private static bool HasAnyAndSameLimits(List<AdtTrendData> trendGroup)
    {
        var t1 = trendGroup[0];
        if (!t1.HasLimits || (trendGroup.Count > 1 && (t1.NominalRanges.Count > 2 || t1.UpperErrorRanges.Count > 2 || t1.LowerErrorRanges.Count > 2 || t1.UpperWarningRanges.Count > 2 || t1.LowerWarningRanges.Count > 2)))
            return false;
        foreach (var t2 in trendGroup.Skip(1))
        {
            if (!t2.HasLimits || t2.NominalRanges.Count != t1.NominalRanges.Count || !AdtTrendData.DoubleEqualsWithNaN(t2.NominalRanges[0].Item2, t1.NominalRanges[0].Item2)
             || t2.UpperErrorRanges.Count != t1.UpperErrorRanges.Count || !AdtTrendData.DoubleEqualsWithNaN(t2.UpperErrorRanges[0].Item2, t1.UpperErrorRanges[0].Item2)
             || t2.LowerErrorRanges.Count != t1.LowerErrorRanges.Count || !AdtTrendData.DoubleEqualsWithNaN(t2.LowerErrorRanges[0].Item2, t1.LowerErrorRanges[0].Item2)
             || t2.UpperWarningRanges.Count != t1.UpperWarningRanges.Count || !AdtTrendData.DoubleEqualsWithNaN(t2.UpperWarningRanges[0].Item2, t1.UpperWarningRanges[0].Item2)
             || t2.LowerWarningRanges.Count != t1.LowerWarningRanges.Count || !AdtTrendData.DoubleEqualsWithNaN(t2.LowerWarningRanges[0].Item2, t1.LowerWarningRanges[0].Item2))
                return false;
        }

        return true;
    }
}
