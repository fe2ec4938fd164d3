/*
 * Extends the spectrum chart view model with axis-range computation. The setters of the scale
 * modes, auto flags, log tuning values and axis scales call OnGraphsChanged. It decides per graph
 * whether the graph takes part in X and Y auto-ranging, then accumulates extremes over the visible
 * graphs and rounds the range outward to a power-of-ten step. It then publishes raw and rounded
 * bounds, the HomeBounds rectangles and the axis label steps. Delta graphs get their own Y range.
 * Setters skip unchanged values, and the computed bounds notify through
 * OnPropertyChangedFrequencyLimited.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Abt.Controls.SciChart;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Product;

#endregion

namespace CALREFEN.UI.WPF.ViewModels.Result;

using Math = System.Math;

public class SpectrumChartViewModelExt : SpectrumChartViewModel {
    #region Properties

    #region HomeBounds

    /// <summary>
    /// Rounded lower X bound. It has a private setter, so only OnGraphsChanged writes it.
    /// </summary>
    private double _x1;
    public double X1 {
        get {
            return _x1;
        }
        private set {
            if (value == _x1) {
                return;
            }
            _x1 = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _x2;
    public double X2 {
        get {
            return _x2;
        }
        private set {
            if (value == _x2) {
                return;
            }
            _x2 = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _y1;
    public double Y1 {
        get {
            return _y1;
        }
        private set {
            if (value == _y1) {
                return;
            }
            _y1 = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _y2;
    public double Y2 {
        get {
            return _y2;
        }
        private set {
            if (value == _y2) {
                return;
            }
            _y2 = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    /// <summary>
    /// OnGraphsChanged overwrites HomeBounds on every run, so an external assignment lasts only
    /// until the next recompute.
    /// </summary>
    private Rect _homeBounds;
    public Rect HomeBounds {
        get { return _homeBounds; }
        set {
            if (value == _homeBounds) {
                return;
            }
            _homeBounds = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private Rect _deltaHomeBounds;
    public Rect DeltaHomeBounds {
        get { return _deltaHomeBounds; }
        set {
            if (value == _deltaHomeBounds) {
                return;
            }
            _deltaHomeBounds = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    /// <summary>
    /// The three axis scale setters reset this flag to false before recomputing. Nothing in this
    /// class sets it to true.
    /// </summary>
    private bool _ignoreHomeBoundsChange;
    public bool IgnoreHomeBoundsChange {
        get { return _ignoreHomeBoundsChange; }
        set {
            if (value == _ignoreHomeBoundsChange) {
                return;
            }
            _ignoreHomeBoundsChange = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Unrounded lower X extreme. HomeBounds is built from the raw values, not from the rounded X1
    /// and X2.
    /// </summary>
    private double _x1Raw;
    public double X1Raw {
        get {
            return _x1Raw;
        }
        private set {
            if (value == _x1Raw) {
                return;
            }
            _x1Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _x2Raw;
    public double X2Raw {
        get {
            return _x2Raw;
        }
        private set {
            if (value == _x2Raw) {
                return;
            }
            _x2Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _y1Raw;
    public double Y1Raw {
        get {
            return _y1Raw;
        }
        private set {
            if (value == _y1Raw) {
                return;
            }
            _y1Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _y2Raw;
    public double Y2Raw {
        get {
            return _y2Raw;
        }
        private set {
            if (value == _y2Raw) {
                return;
            }
            _y2Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    /// <summary>
    /// Lower delta Y bound, including the one-unit padding added when the delta range is flat.
    /// </summary>
    private double _deltaY1Raw;
    public double DeltaY1Raw {
        get {
            return _deltaY1Raw;
        }
        private set {
            if (value == _deltaY1Raw) {
                return;
            }
            _deltaY1Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    private double _deltaY2Raw;
    public double DeltaY2Raw {
        get {
            return _deltaY2Raw;
        }
        private set {
            if (value == _deltaY2Raw) {
                return;
            }
            _deltaY2Raw = value;
            OnPropertyChangedFrequencyLimited();
        }
    }

    /// <summary>
    /// Lower limit on the rounding exponent for X. With the default of 1 the X rounding step is
    /// never finer than 10.
    /// </summary>
    private double _minXLog = 1;
    public double MinXLog {
        get {
            return _minXLog;
        }
        set {
            if (value == _minXLog) {
                return;
            }
            _minXLog = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// With the default of -2 the Y rounding step is never finer than 0.01.
    /// </summary>
    private double _minYLog = -2;
    public double MinYLog {
        get {
            return _minYLog;
        }
        set {
            if (value == _minYLog) {
                return;
            }
            _minYLog = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Subtracted from log10 of the X span before flooring; a larger value gives a finer rounding
    /// step. The worked example is in OnGraphsChanged.
    /// </summary>
    private double _xPrecisionCutLog = 1.7;
    public double XPrecisionCutLog {
        get {
            return _xPrecisionCutLog;
        }
        set {
            if (value == _xPrecisionCutLog) {
                return;
            }
            _xPrecisionCutLog = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    private double _yPrecisionCutLog = 1.7;
    public double YPrecisionCutLog {
        get {
            return _yPrecisionCutLog;
        }
        set {
            if (value == _yPrecisionCutLog) {
                return;
            }
            _yPrecisionCutLog = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// OnGraphsChanged may override this flag through a local copy when a scale mode or axis scale
    /// is set. The override never writes back to the property.
    /// </summary>
    private bool _xMinAuto = true;
    public bool XMinAuto {
        get {
            return _xMinAuto;
        }
        set {
            if (value.Equals(_xMinAuto)) {
                return;
            }
            _xMinAuto = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    private bool _xMaxAuto = true;
    public bool XMaxAuto {
        get {
            return _xMaxAuto;
        }
        set {
            if (value.Equals(_xMaxAuto)) {
                return;
            }
            _xMaxAuto = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    private bool _yMinAuto = true;
    public bool YMinAuto {
        get {
            return _yMinAuto;
        }
        set {
            if (value.Equals(_yMinAuto)) {
                return;
            }
            _yMinAuto = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    private bool _yMaxAuto = true;
    public bool YMaxAuto {
        get {
            return _yMaxAuto;
        }
        set {
            if (value.Equals(_yMaxAuto)) {
                return;
            }
            _yMaxAuto = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Null leaves the auto flags and per-graph inclusion as they are. A value makes
    /// OnGraphsChanged derive them from the mode.
    /// </summary>
    private XAxisScaleMode? _xAxisScaleMode;
    public XAxisScaleMode? XAxisScaleMode {
        get {
            return _xAxisScaleMode;
        }
        set {
            if (value == _xAxisScaleMode) {
                return;
            }
            _xAxisScaleMode = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    private YAxisScaleMode? _yAxisScaleMode;
    public YAxisScaleMode? YAxisScaleMode {
        get {
            return _yAxisScaleMode;
        }
        set {
            if (value == _yAxisScaleMode) {
                return;
            }
            _yAxisScaleMode = value;
            OnPropertyChanged();
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Written at the end of OnGraphsChanged from the rounded X span.
    /// </summary>
    private double _xAxisLabelStep;
    public double XAxisLabelStep {
        get {
            return _xAxisLabelStep;
        }
        set {
            if (value == _xAxisLabelStep) {
                return;
            }
            _xAxisLabelStep = value;
            OnPropertyChanged();
        }
    }

    private double _yAxisLabelStep;
    public double YAxisLabelStep {
        get {
            return _yAxisLabelStep;
        }
        set {
            if (value == _yAxisLabelStep) {
                return;
            }
            _yAxisLabelStep = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The bounds are recomputed before this property's own change is announced.
    /// </summary>
    private AxisScale _xAxisScale;
    public AxisScale XAxisScale {
        get {
            return _xAxisScale;
        }
        set {
            if (Equals(value, _xAxisScale)) {
                return;
            }
            _xAxisScale = value;
            IgnoreHomeBoundsChange = false;
            OnGraphsChanged();
            OnPropertyChanged();
        }
    }

    private AxisScale _yAxisScale;
    public AxisScale YAxisScale {
        get {
            return _yAxisScale;
        }
        set {
            if (Equals(value, _yAxisScale)) {
                return;
            }
            _yAxisScale = value;
            IgnoreHomeBoundsChange = false;
            OnGraphsChanged();
            OnPropertyChanged();
        }
    }

    private AxisScale _deltaYAxisScale;
    public AxisScale DeltaYAxisScale {
        get {
            return _deltaYAxisScale;
        }
        set {
            if (Equals(value, _deltaYAxisScale)) {
                return;
            }
            _deltaYAxisScale = value;
            IgnoreHomeBoundsChange = false;
            OnGraphsChanged();
            OnPropertyChanged();
        }
    }

    private DoubleRange _absoluteRegionOfInterest;
    public DoubleRange AbsoluteRegionOfInterest {
        get { return _absoluteRegionOfInterest; }
        set {
            if (Equals(value, _absoluteRegionOfInterest)) {
                return;
            }
            _absoluteRegionOfInterest = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only a different list instance counts as a change. Adding to or removing from the current
    /// list raises nothing, so assign a new list to refresh bindings.
    /// </summary>
    private List<ChartAnnotationBase> _annotations;
    public List<ChartAnnotationBase> Annotations {
        get { return _annotations; }
        set {
            if (ReferenceEquals(value, _annotations)) {
                return;
            }
            _annotations = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// .NET custom format: up to five decimals, with trailing zeros dropped.
    /// </summary>
    public const String DefaultYAxisNumberFormat = "0.#####";

    private String _yAxisNumberFormat = DefaultYAxisNumberFormat;
    public String YAxisNumberFormat {
        get {
            return _yAxisNumberFormat;
        }
        set {
            if (String.Equals(value, _yAxisNumberFormat)) {
                return;
            }
            _yAxisNumberFormat = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts null, unlike the Y format, which starts at the default.
    /// </summary>
    private String _deltaYAxisNumberFormat;
    public String DeltaYAxisNumberFormat {
        get {
            return _deltaYAxisNumberFormat;
        }
        set {
            if (String.Equals(value, _deltaYAxisNumberFormat)) {
                return;
            }
            _deltaYAxisNumberFormat = value;
            OnPropertyChanged();
        }
    }

    private IRange _visibleXRange;

    /// <summary>
    /// The setter does not compare values and raises no property change. Every assignment calls the
    /// OnVisibleXRangeChanged hook.
    /// </summary>
    public IRange VisibleXRange {
        get => _visibleXRange;
        set {
            _visibleXRange = value;
            OnVisibleXRangeChanged();
        }
    }

    /// <summary>
    /// Empty hook for derived classes to react to VisibleXRange assignments.
    /// </summary>
    protected virtual void OnVisibleXRangeChanged() {
        return;
    }

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Recomputes every axis bound from the current graphs, modes and scales. The axis scales are
    /// applied after the scale modes, so they win when both are set. Fixed sides are applied last
    /// and replace the rounded values.
    /// </summary>
    protected internal override void OnGraphsChanged() {
        // Local copies, so the mode and scale overrides below affect only this computation.
        var xMinAuto = XMinAuto;
        var xMaxAuto = XMaxAuto;
        var yMinAuto = YMinAuto;
        var yMaxAuto = YMaxAuto;

        // Fallback fixed limits, used when no axis scale supplies Min and Max.
        double xMin = XMin;
        double xMax = XMax;
        double yMin = YMin;
        double yMax = YMax;
        // Fixed turns auto off on both X sides. FixedRange includes the spectrum, snapshot and
        // additional-point graphs, and Unlimited includes the limit graphs. Every other mode
        // excludes both groups.
        if (XAxisScaleMode != null) {
            xMinAuto = xMaxAuto = XAxisScaleMode != CALREFEN.Common.Data.XAxisScaleMode.Fixed;
            bool xOnlyVisibleIfFixed = _xAxisScaleMode == CALREFEN.Common.Data.XAxisScaleMode.FixedRange;
            foreach (LineGraphViewModel graph in CurrentSpectrumToGraph.Values) {
                graph.IncludeInXAutoRangeComputations = xOnlyVisibleIfFixed;
            }
            foreach (LineGraphViewModel graph in SnapshotSpectrumToGraph.Values) {
                graph.IncludeInXAutoRangeComputations = xOnlyVisibleIfFixed;
            }
            foreach (GraphViewModel graph in ResultsFromAdditionalPointsGraphs) {
                graph.IncludeInXAutoRangeComputations = xOnlyVisibleIfFixed;
            }
            bool xOnlyVisible = _xAxisScaleMode == CALREFEN.Common.Data.XAxisScaleMode.Unlimited;
            if (Limits.Graphs != null) {
                foreach (GraphViewModel lgraph in Limits.Graphs) {
                    lgraph.IncludeInXAutoRangeComputations = xOnlyVisible;
                }
            }
        }
        // Y: FixedRange and FixedSingle include the data graphs, and FixedSingle and Unlimited
        // include the limit graphs.
        if (YAxisScaleMode != null) {
            yMinAuto = yMaxAuto = YAxisScaleMode != CALREFEN.Common.Data.YAxisScaleMode.Fixed;
            bool yOnlyVisibleIfFixed = _yAxisScaleMode == CALREFEN.Common.Data.YAxisScaleMode.FixedRange || _yAxisScaleMode == CALREFEN.Common.Data.YAxisScaleMode.FixedSingle;
            foreach (LineGraphViewModel graph in CurrentSpectrumToGraph.Values) {
                graph.IncludeInYAutoRangeComputations = yOnlyVisibleIfFixed;
            }

            foreach (LineGraphViewModel graph in SnapshotSpectrumToGraph.Values) {
                graph.IncludeInYAutoRangeComputations = yOnlyVisibleIfFixed;
            }

            foreach (GraphViewModel graph in ResultsFromAdditionalPointsGraphs) {
                graph.IncludeInYAutoRangeComputations = yOnlyVisibleIfFixed;
            }
            bool yOnlyVisible = _yAxisScaleMode == CALREFEN.Common.Data.YAxisScaleMode.FixedSingle || _yAxisScaleMode == CALREFEN.Common.Data.YAxisScaleMode.Unlimited;
            if (Limits.Graphs != null) {
                foreach (GraphViewModel lgraph in Limits.Graphs) {
                    lgraph.IncludeInYAutoRangeComputations = yOnlyVisible;
                }
            }
        }
        // A limit graph counts only if it is visible and has at least one point.
        bool hasVisibleLimitGraphs = Limits.Graphs != null && Limits.Graphs.Any(x => x.Points != null && x.Points.Any() && x.IsVisible);

        // Overwrites the auto flags and inclusion set by XAxisScaleMode above. Min and Max are
        // ordered, so a scale with Min 100 and Max 20 still gives xMin 20 and xMax 100.
        if (XAxisScale != null) {
            xMinAuto = xMaxAuto = XAxisScale.AxisScaleMode != AxisScaleMode.Fixed;
            // Data graphs take part under Unlimited and FixedRange, and under FixedSingle only
            // while no limit graph is visible. Fixed excludes them.
            var xModeNotFixed = XAxisScale.AxisScaleMode == AxisScaleMode.Unlimited || XAxisScale.AxisScaleMode == AxisScaleMode.FixedRange || (XAxisScale.AxisScaleMode == AxisScaleMode.FixedSingle && !hasVisibleLimitGraphs);
            foreach (LineGraphViewModel graph in CurrentSpectrumToGraph.Values) {
                graph.IncludeInXAutoRangeComputations = xModeNotFixed;
            }

            foreach (LineGraphViewModel graph in SnapshotSpectrumToGraph.Values) {
                graph.IncludeInXAutoRangeComputations = xModeNotFixed;
            }

            foreach (GraphViewModel graph in ResultsFromAdditionalPointsGraphs) {
                graph.IncludeInXAutoRangeComputations = xModeNotFixed;
            }

            var xLimitUnlimited = XAxisScale.AxisScaleMode == AxisScaleMode.FixedSingle || XAxisScale.AxisScaleMode == AxisScaleMode.Unlimited;

            // With no visible limit graph, the limit graphs' flags keep whatever the mode block
            // set.
            if (hasVisibleLimitGraphs) {
                foreach (GraphViewModel lgraph in Limits.Graphs) {
                    lgraph.IncludeInXAutoRangeComputations = xLimitUnlimited;
                }
            }

            xMin = Math.Min(XAxisScale.Min, XAxisScale.Max);
            xMax = Math.Max(XAxisScale.Max, XAxisScale.Min);
        }


        if (YAxisScale != null) {

            // Mirrors the X block for the Y axis, with the same ordering of Min and Max.
            yMinAuto = yMaxAuto = YAxisScale.AxisScaleMode != AxisScaleMode.Fixed;
            var yModeNotFixed = YAxisScale.AxisScaleMode == AxisScaleMode.Unlimited || YAxisScale.AxisScaleMode == AxisScaleMode.FixedRange || (YAxisScale.AxisScaleMode == AxisScaleMode.FixedSingle && !hasVisibleLimitGraphs);

            foreach (LineGraphViewModel graph in CurrentSpectrumToGraph.Values) {
                graph.IncludeInYAutoRangeComputations = yModeNotFixed;
            }

            foreach (LineGraphViewModel graph in SnapshotSpectrumToGraph.Values) {
                graph.IncludeInYAutoRangeComputations = yModeNotFixed;
            }

            foreach (GraphViewModel graph in ResultsFromAdditionalPointsGraphs) {
                graph.IncludeInYAutoRangeComputations = yModeNotFixed;
            }
            var yLimitUnlimited = YAxisScale.AxisScaleMode == AxisScaleMode.FixedSingle || YAxisScale.AxisScaleMode == AxisScaleMode.Unlimited;

            if (hasVisibleLimitGraphs) {
                foreach (GraphViewModel lgraph in Limits.Graphs) {
                    lgraph.IncludeInYAutoRangeComputations = yLimitUnlimited;
                }
            }

            yMin = Math.Min(YAxisScale.Min, YAxisScale.Max);
            yMax = Math.Max(YAxisScale.Max, YAxisScale.Min);
        }

        if (Graphs != null && Graphs.Count > 0) {
            // The accumulators start at the opposite infinities so the first graph sets them. A
            // side marked not-auto starts at its fixed value, which the graphs can then only
            // widen. Each side seeds from its own flag.
            var xMinResult = xMinAuto ? double.PositiveInfinity : xMin;
            var xMaxResult = xMaxAuto ? double.NegativeInfinity : xMax;
            var yMinResult = yMinAuto ? double.PositiveInfinity : yMin;
            var yMaxResult = yMaxAuto ? double.NegativeInfinity : yMax;

            // X pass: only the X accumulators are kept, and the Y values go into throwaway copies.
            // An auto side passes an infinite window bound, and a fixed side passes its fixed
            // value.
            foreach (var graph in Graphs.Where(x => x.IsVisible && x.IncludeInXAutoRangeComputations)) {
                var yMinIgnored = yMinResult;
                var yMaxIgnored = yMaxResult;
                graph.ComputeMinMax(ref xMinResult, ref xMaxResult, ref yMinIgnored, ref yMaxIgnored, xMinAuto ? double.NegativeInfinity : xMin, xMaxAuto ? double.PositiveInfinity : xMax);
            }
            // This must run after the X pass, because it uses the finished X extremes as the
            // window for collecting Y values.
            foreach (var graph in Graphs.Where(x => x.IsVisible && x.IncludeInYAutoRangeComputations)) {
                var xMinIgnored = xMinResult;
                var xMaxIgnored = xMaxResult;
                graph.ComputeMinMax(ref xMinIgnored, ref xMaxIgnored, ref yMinResult, ref yMaxResult, xMinResult, xMaxResult);
            }

            // +infinity here means no graph contributed. Worked example with the default cut 1.7:
            // extremes 20 and 19950 give log10(19930) ≈ 4.30, minus 1.7 floors to 2. Max(2,
            // MinXLog 1) is 2, so the step is 100. X1 = floor(0.2)·100 = 0 and X2 =
            // ceil(199.5)·100 = 20000.
            if (!double.IsInfinity(xMinResult)) {
                var xLog = Math.Floor(Math.Log10(xMaxResult - xMinResult) - XPrecisionCutLog);
                var xcut = Math.Max(xLog, MinXLog);
                var xh = Math.Pow(10, xcut);
                X1Raw = xMinResult;
                X2Raw = xMaxResult;
                var x1 = Math.Floor(xMinResult / xh) * xh;
                var x2 = Math.Ceiling(xMaxResult / xh) * xh;
                X1 = x1;
                X2 = x2;
            } else {
                // The chained assignment zeroes all four X values.
                X2 = X1 = X1Raw = X2Raw = 0;
            }

            if (!double.IsInfinity(yMinResult)) {
                // Enforces a minimum Y span taken from the source type, or 2 without source info.
                // For data spanning 10 to 10.5 with d = 2, the midpoint 10.25 gives 9.25 to 11.25.
                var d = CurrentSpectraSourceInfo?.TypeNew.GetMinimumDisplayAutoRange() ?? 2;
                if (yMaxResult - yMinResult < d) {
                    var m = (yMaxResult + yMinResult) / 2;
                    yMaxResult = m + d / 2;
                    yMinResult = m - d / 2;
                }
                // Continuing the example: floor(log10(2) − 1.7) = −2 and Max(−2, MinYLog) = −2, so
                // the step is 0.01. The rounded bounds stay at about 9.25 and 11.25.
                var yLog = Math.Floor(Math.Log10(yMaxResult - yMinResult) - YPrecisionCutLog);
                var ycut = Math.Max(yLog, MinYLog);
                var yh = Math.Pow(10, ycut);
                Y1Raw = yMinResult;
                Y2Raw = yMaxResult;
                var y1 = Math.Floor(yMinResult / yh) * yh;
                var y2 = Math.Ceiling(yMaxResult / yh) * yh;
                Y1 = y1;
                Y2 = y2;
            } else {
                Y2 = Y1 = Y1Raw = Y2Raw = 0;
            }
        } else {
            // With no graphs, every main bound is zero.
            Y2 = Y1 = X2 = X1 = X1Raw = X2Raw = Y1Raw = Y2Raw = 0;
        }

        // The delta Y accumulators start at 0, not at infinities, so an auto delta range always
        // includes zero.
        if (DeltaGraphs != null && DeltaGraphs.Count > 0) {
            var deltaYMinAuto = true;
            var deltaYMaxAuto = true;
            var xMinResult = xMaxAuto ? double.PositiveInfinity : xMin;
            var xMaxResult = xMinAuto ? double.NegativeInfinity : xMax;
            var deltaYMinResult = 0.0;
            var deltaYMaxResult = 0.0;
            // A Fixed delta scale makes the delta graphs leave Y auto-ranging and seeds the range
            // with the scale's ordered Min and Max.
            if (DeltaYAxisScale != null) {
                deltaYMinAuto = deltaYMaxAuto = DeltaYAxisScale.AxisScaleMode != AxisScaleMode.Fixed;
                foreach (var deltaGraph in DeltaGraphs) {
                    deltaGraph.IncludeInYAutoRangeComputations = deltaYMinAuto;
                }
                deltaYMinResult = Math.Min(DeltaYAxisScale.Min, DeltaYAxisScale.Max);
                deltaYMaxResult = Math.Max(DeltaYAxisScale.Max, DeltaYAxisScale.Min);
            }
            var deltaYMin = deltaYMinAuto ? 0 : deltaYMinResult;
            var deltaYMax = deltaYMaxAuto ? 0 : deltaYMaxResult;
            // The filter tests the shared auto flag, so with a Fixed delta scale no graph is
            // scanned and the scale's values stand.
            foreach (var deltaGraph in DeltaGraphs.Where(x => x.IsVisible && deltaYMinAuto)) {
                var deltaXMin = xMinResult;
                var deltaXMax = xMaxResult;
                deltaGraph.ComputeMinMax(ref deltaXMin, ref deltaXMax, ref deltaYMin, ref deltaYMax);
            }
            // A flat range is widened by 1 on each side. For example, all-zero deltas give -1 to
            // 1.
            if (!double.IsInfinity(deltaYMin)) {
                var offset = deltaYMax == deltaYMin ? 1 : 0;
                DeltaY1Raw = deltaYMin - offset;
                DeltaY2Raw = deltaYMax + offset;
            } else {
                DeltaY1Raw = DeltaY2Raw = 0;
            }
            // Once the delta range is known, every delta graph leaves both auto-range
            // computations, overriding the flag set above.
            foreach (var graph in DeltaGraphs) {
                graph.IncludeInXAutoRangeComputations = false;
                graph.IncludeInYAutoRangeComputations = false;
            }
        } else {
            DeltaY2Raw = DeltaY1Raw = 0;
        }
        // Fixed sides replace both the rounded and the raw value with the fixed limit, which
        // undoes the outward rounding on that side.
        if (!xMinAuto) {
            X1 = X1Raw = xMin;
        }
        if (!xMaxAuto) {
            X2 = X2Raw = xMax;
        }
        if (!yMinAuto) {
            Y1 = Y1Raw = yMin;
        }
        if (!yMaxAuto) {
            Y2 = Y2Raw = yMax;
        }

        // Uses the raw extremes. For example, X 20 to 19950 and Y 9.25 to 11.25 give Rect(20,
        // 9.25, 19930, 2). A negative span on either axis yields Rect.Empty.
        HomeBounds = X2Raw - X1Raw >= 0 && Y2Raw - Y1Raw >= 0 ?
            new Rect(X1Raw, Y1Raw, X2Raw - X1Raw, Y2Raw - Y1Raw) :
            Rect.Empty;

        // The delta rectangle shares the main X span and uses the delta Y bounds.
        DeltaHomeBounds = X2Raw - X1Raw >= 0 && DeltaY2Raw - DeltaY1Raw >= 0 ?
            new Rect(X1Raw, DeltaY1Raw, X2Raw - X1Raw, DeltaY2Raw - DeltaY1Raw) :
            Rect.Empty;

        // The label step comes from the rounded span's log: integer part k and fraction f. Above
        // log10(5) the step is 2·10^k, above log10(2.5) it is 10^k, and otherwise 5·10^(k−1). A
        // span of 20000 gives f ≈ 0.30 and a step of 5000; a span of 60 gives f ≈ 0.78 and a step
        // of 20.
        var rsXAcross = Math.Log10(Math.Max(X2 - X1, double.MinValue));

        var rsXModulo = Math.Floor(rsXAcross);
        var rsXDecimals = rsXAcross - rsXModulo;
        XAxisLabelStep = rsXDecimals > Math.Log10(5) ? 2 * Math.Pow(10, rsXModulo) : rsXDecimals > Math.Log10(2.5) ? 1 * Math.Pow(10, rsXModulo) : 5 * Math.Pow(10, rsXModulo - 1);

        // Same rule for Y. A span of 2 gives f ≈ 0.30 and a step of 0.5; a span of 30 gives f ≈
        // 0.48 and a step of 10.
        var rsYAcross = Math.Log10(Math.Max(Y2 - Y1, double.MinValue));
        var rsYModulo = Math.Floor(rsYAcross);
        var rsYDecimals = rsYAcross - rsYModulo;
        YAxisLabelStep = rsYDecimals > Math.Log10(5) ? 2 * Math.Pow(10, rsYModulo) : rsYDecimals > Math.Log10(2.5) ? 1 * Math.Pow(10, rsYModulo) : 5 * Math.Pow(10, rsYModulo - 1);
    }

    #endregion
}
