/*
 * Turns the visible graphs of a trend chart into rounded axis bounds X1, X2, Y1 and Y2, and shows
 * the X bounds as localized date or time text. Every setting property reruns OnGraphsChanged. That
 * method reads the Y axis scale, marks which graphs feed the Y range, measures X and then Y,
 * rounds each range to a step sized from its span, and applies fixed Y limits last. Setting X1 or
 * X2 reformats FromDateTime and ToDateTime, which read X as OLE Automation dates in days.
 */
using System;
using System.Linq;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.ViewModels.Result;

using Math = System.Math;

public class TrendChartViewModelExt : TrendChartViewModel
{
    private double _x1;
    public double X1
    {
        get => _x1;
        private set
        {
            if (value == _x1)
                return;
            _x1 = value;
            OnPropertyChangedFrequencyLimited(nameof(X1));
            UpdateDateTimes();
        }
    }

    private double _x2;
    public double X2
    {
        get => _x2;
        private set
        {
            if (value == _x2)
                return;
            _x2 = value;
            OnPropertyChangedFrequencyLimited(nameof(X2));
            UpdateDateTimes();
        }
    }

    private double _y1;
    public double Y1
    {
        get => _y1;
        private set
        {
            if (value == _y1)
                return;
            _y1 = value;
            OnPropertyChangedFrequencyLimited(nameof(Y1));
        }
    }

    private double _y2;
    public double Y2
    {
        get => _y2;
        private set
        {
            if (value == _y2)
                return;
            _y2 = value;
            OnPropertyChangedFrequencyLimited(nameof(Y2));
        }
    }
    
    private string _fromDateTime;

    public string FromDateTime
    {
        get => _fromDateTime;
        private set
        {
            if (value == _fromDateTime)
                return;
            _fromDateTime = value;
            OnPropertyChangedFrequencyLimited(nameof(FromDateTime));
        }
    }
    private string _toDateTime;

    public string ToDateTime
    {
        get => _toDateTime;
        private set
        {
            if (value == _toDateTime)
                return;
            _toDateTime = value;
            OnPropertyChangedFrequencyLimited(nameof(ToDateTime));
        }
    }

    /// <summary>
    /// Log10 of the smallest X rounding step: 10^-4.94 is 1/86400 day, so short spans still round
    /// to whole seconds.
    /// </summary>
    private double _minXLog = -Math.Log10(24 * 60 * 60);
    public double MinXLog
    {
        get => _minXLog;
        set
        {
            if (value == _minXLog)
                return;
            _minXLog = value;
            OnPropertyChanged(nameof(MinXLog));
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Log10 of the smallest Y rounding step, so Y bounds never round finer than 0.01.
    /// </summary>
    private double _minYLog = -2;
    public double MinYLog
    {
        get => _minYLog;
        set
        {
            if (value == _minYLog)
                return;
            _minYLog = value;
            OnPropertyChanged(nameof(MinYLog));
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Subtracted from log10 of the span before flooring, giving at least fifty steps per span; a
    /// 2-day span gives floor(0.301 - 1.7) = -2, a step of 0.01 days.
    /// </summary>
    private double _xPrecisionCutLog = 1.7;
    public double XPrecisionCutLog
    {
        get => _xPrecisionCutLog;
        set
        {
            if (value == _xPrecisionCutLog)
                return;
            _xPrecisionCutLog = value;
            OnPropertyChanged(nameof(XPrecisionCutLog));
            OnGraphsChanged();
        }
    }

    private double _yPrecisionCutLog = 1.7;
    public double YPrecisionCutLog
    {
        get => _yPrecisionCutLog;
        set
        {
            if (value == _yPrecisionCutLog)
                return;
            _yPrecisionCutLog = value;
            OnPropertyChanged(nameof(YPrecisionCutLog));
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// When false, the lower Y bound is YMin instead of being measured; an assigned YAxisScale
    /// overrides both auto flags.
    /// </summary>
    private bool _yMinAuto = true;
    public bool YMinAuto
    {
        get => _yMinAuto;
        set
        {
            if (value == _yMinAuto)
                return;
            _yMinAuto = value;
            OnPropertyChanged(nameof(YMinAuto));
            OnGraphsChanged();
        }
    }

    private bool _yMaxAuto = true;
    public bool YMaxAuto
    {
        get => _yMaxAuto;
        set
        {
            if (value == _yMaxAuto)
                return;
            _yMaxAuto = value;
            OnPropertyChanged(nameof(YMaxAuto));
            OnGraphsChanged();
        }
    }

    private AxisScale _yAxisScale;
    public AxisScale YAxisScale
    {
        get => _yAxisScale;
        set
        {
            // Reassigning the same instance is ignored, so editing Min, Max or mode on the current
            // object does not by itself recompute.
            if (ReferenceEquals(value, _yAxisScale))
                return;
            _yAxisScale = value;
            OnPropertyChanged(nameof(YAxisScale));
            OnGraphsChanged();
        }
    }
    protected internal override void OnGraphsChanged()
    {
        var yMinAuto = YMinAuto;
        var yMaxAuto = YMaxAuto;
        var yMin = YMin;
        var yMax = YMax;
        if (YAxisScale != null)
        {
            // Fixed mode makes both bounds manual; every other mode measures them.
            yMinAuto = yMaxAuto = YAxisScale.AxisScaleMode != AxisScaleMode.Fixed;
            // Graphs outside Limits.Graphs count toward the Y range in Manual and Auto; limit
            // graphs count in InProcess and Auto, so only Auto uses both.
            var scaleModeComputeAuto = YAxisScale.AxisScaleMode == AxisScaleMode.Manual || YAxisScale.AxisScaleMode == AxisScaleMode.Auto;
            foreach (var g in Graphs.Where(x => Limits.Graphs == null || !Limits.Graphs.Contains(x)))
                g.IncludeInYAutoRangeComputations = scaleModeComputeAuto;
            var limitsGraphsScaleModeComputeAuto = YAxisScale.AxisScaleMode == AxisScaleMode.InProcess || YAxisScale.AxisScaleMode == AxisScaleMode.Auto;
            if (Limits.Graphs != null)
                foreach (var g in Limits.Graphs)
                    g.IncludeInYAutoRangeComputations = limitsGraphsScaleModeComputeAuto;
            // These only matter in Fixed mode, since otherwise the Y seeds start at infinity and
            // the final overrides are skipped.
            yMin = YAxisScale.Min;
            yMax = YAxisScale.Max;
        }
        if ((Graphs != null) && (Graphs.Count > 0))
        {
            var xMin = double.PositiveInfinity;
            var xMax = double.NegativeInfinity;
            var y1 = yMinAuto ? double.PositiveInfinity : yMin;
            var y2 = yMaxAuto ? double.NegativeInfinity : yMax;
            // X is measured first because the Y pass hands each graph the finished xMin and xMax;
            // each pass works on throwaway copies of the other axis so it cannot widen it.
            foreach (var g in Graphs.Where(x => x.IsVisible && x.IncludeInXAutoRangeComputations))
            {
                var graphY1 = y1;
                var graphY2 = y2;
                g.ComputeMinMax(ref xMin, ref xMax, ref graphY1, ref graphY2, xMin, xMax);
            }
            foreach (var g in Graphs.Where(x => x.IsVisible && x.IncludeInYAutoRangeComputations))
            {
                var graphXMin = xMin;
                var graphXMax = xMax;
                g.ComputeMinMax(ref graphXMin, ref graphXMax, ref y1, ref y2, xMin, xMax);
            }
            // xMin stays infinite when no graph took part in the X pass, and the bounds fall back
            // to 0.
            if (!double.IsInfinity(xMin))
            {
                // A zero span gives log10(0) = -infinity, so the step falls back to MinXLog.
                // Example: xMin 45000.123 and xMax 45002.123 give a step of 0.01, X1 45000.12 and
                // X2 45002.13.
                var precision = Math.Max(Math.Floor(Math.Log10(xMax - xMin) - XPrecisionCutLog), MinXLog);
                var precisionDelta = Math.Pow(10, precision);
                X1 = Math.Floor(xMin / precisionDelta) * precisionDelta;
                X2 = Math.Ceiling(xMax / precisionDelta) * precisionDelta;
            }
            else
                X1 = X2 = 0;
            if (!double.IsInfinity(y1) && !double.IsInfinity(y2))
            {
                // Example: y1 2.34 and y2 39.37 span 37.03; floor(1.569 - 1.7) = -1, a step of
                // 0.1, so Y1 is 2.3 and Y2 is 39.4.
                var precision = Math.Max(Math.Floor(Math.Log10(y2 - y1) - YPrecisionCutLog), MinYLog);
                var precisionDelta = Math.Pow(10, precision);
                Y1 = Math.Floor(y1 / precisionDelta) * precisionDelta;
                Y2 = Math.Ceiling(y2 / precisionDelta) * precisionDelta;
            }
            else
                Y1 = Y2 = 0;
        }
        else
            X1 = X2 = Y1 = Y2 = 0;
        // Fixed limits replace the rounded values last, so they hold even with no graphs.
        if (!yMinAuto)
            Y1 = yMin;
        if (!yMaxAuto)
            Y2 = yMax;
    }

    protected override void OnCultureChanged()
    {
        base.OnCultureChanged();
        UpdateDateTimes();
    }

    private void UpdateDateTimes()
    {
        var fromDt = DateTime.FromOADate(_x1);
        var toDt = DateTime.FromOADate(_x2);
        // Spans under one day show only the long time ("T"); longer spans show date and time
        // ("G"), both in the localization culture.
        if ((toDt - fromDt) < TimeSpan.FromDays(1))
        {
            FromDateTime = fromDt.ToString("T", LocalizeDictionary.Instance.Culture);
            ToDateTime = toDt.ToString("T", LocalizeDictionary.Instance.Culture);
        }
        else
        {
            FromDateTime = fromDt.ToString("G", LocalizeDictionary.Instance.Culture);
            ToDateTime = toDt.ToString("G", LocalizeDictionary.Instance.Culture);
        }
    }
}
