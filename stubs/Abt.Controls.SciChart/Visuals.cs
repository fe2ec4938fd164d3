// Stand-in for the SciChart WPF chart library (not served here): the surface, axes, renderable
// series and modifiers are plain WPF controls that keep their settings and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Numerics;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals
{
    public interface IUpdateSuspender : IDisposable
    {
        bool IsSuspended { get; }
        bool ResumeTargetOnDispose { get; set; }
        object Tag { get; }
    }

    public interface ISurface
    {
    }

    public interface ISciChartSurface : ISurface, ISuspendable
    {
        IAxis XAxis { get; set; }
        IAxis YAxis { get; set; }
        AxisCollection YAxes { get; }
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
        IChartModifier ChartModifier { get; set; }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    /// <summary>
    /// Chart surface: holds axes, series and modifiers. Updates may be suspended (nested); it
    /// draws nothing.
    /// </summary>
    public abstract class SciChartSurfaceBase : Control
    {
    }

    public class SciChartSurface : SciChartSurfaceBase, ISciChartSurface
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(nameof(XAxis), typeof(IAxis), typeof(SciChartSurface));
        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(nameof(YAxis), typeof(IAxis), typeof(SciChartSurface));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(nameof(ChartModifier), typeof(IChartModifier), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is ChartModifierBase m) m.ParentSurface = (ISciChartSurface)d; }));

        private int _suspendCount;

        /// <summary>The runtime licence text the application hands in; the stand-in keeps it and checks nothing.</summary>
        public static string RuntimeLicenseKey { get; private set; }

        public static void SetRuntimeLicenseKey(string licenseKey)
        {
            RuntimeLicenseKey = licenseKey;
        }

        public IAxis XAxis
        {
            get => (IAxis)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        public IAxis YAxis
        {
            get => (IAxis)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        public IChartModifier ChartModifier
        {
            get => (IChartModifier)GetValue(ChartModifierProperty);
            set => SetValue(ChartModifierProperty, value);
        }

        public AxisCollection YAxes { get; } = new AxisCollection();
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public AnnotationCollection Annotations { get; } = new AnnotationCollection();

        /// <summary>The layer that holds annotation elements above the chart; nothing lays it out here.</summary>
        public Canvas AnnotationOverlaySurface { get; } = new Canvas();
        public bool IsSuspended => _suspendCount > 0;

        public IUpdateSuspender SuspendUpdates()
        {
            _suspendCount++;
            return new UpdateSuspender(this);
        }

        /// <summary>
        /// Does nothing here; in SciChart this sets each axis to the full extent of the data in its
        /// series.
        /// </summary>
        public void ZoomExtents()
        {
        }

        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private SciChartSurface _surface;

            public UpdateSuspender(SciChartSurface surface)
            {
                _surface = surface;
            }

            public bool IsSuspended => _surface != null;
            public bool ResumeTargetOnDispose { get; set; } = true;
            public object Tag => null;

            /// <summary>
            /// Lowers the count even when ResumeTargetOnDispose is false, and the surface never
            /// redraws; in SciChart, false leaves the target suspended, and releasing the last
            /// suspender triggers a redraw.
            /// </summary>
            public void Dispose()
            {
                if (_surface != null)
                    _surface._suspendCount--;
                _surface = null;
            }
        }
    }
}

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public interface IAxis
    {
        string Id { get; set; }
        IRange VisibleRange { get; set; }
        bool FlipCoordinates { get; set; }
        bool IsCategoryAxis { get; }
        AutoRange AutoRange { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        void AnimateVisibleRangeTo(IRange range, TimeSpan duration);
        bool IsValidRange(IRange range);
    }

    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase));

        public string Id { get; set; } = "DefaultAxisId";

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        /// <summary>
        /// Kept but never applied; in SciChart the axis clips VisibleRange to this limit.
        /// </summary>
        public IRange VisibleRangeLimit { get; set; }
        public bool FlipCoordinates { get; set; }
        public virtual bool IsCategoryAxis => false;
        public AutoRange AutoRange { get; set; }
        public string TextFormatting { get; set; }

        /// <summary>
        /// A range is valid when it is set and its Min is not above its Max.
        /// </summary>
        public bool IsValidRange(IRange range) => range != null && range.IsDefined;

        /// <summary>
        /// Sets VisibleRange at once; there is no animation.
        /// </summary>
        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration)
        {
            VisibleRange = range;
        }
    }

    public class NumericAxis : AxisBase
    {
    }

    public class DateTimeAxis : AxisBase
    {
    }

    public class NumericLabelProvider
    {
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString();
        public virtual string FormatCursorLabel(IComparable dataValue) => dataValue?.ToString();
    }
}

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
        Color SeriesColor { get; set; }
        string YAxisId { get; set; }
    }

    /// <summary>
    /// Series that would draw DataSeries; InternalDraw is called only by a renderer, which this
    /// stand-in does not have.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty SeriesColorProperty = DependencyProperty.Register(nameof(SeriesColor), typeof(Color), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(int), typeof(BaseRenderableSeries), new PropertyMetadata(1));
        public static readonly DependencyProperty ResamplingModeProperty = DependencyProperty.Register(nameof(ResamplingMode), typeof(ResamplingMode), typeof(BaseRenderableSeries), new PropertyMetadata(ResamplingMode.Auto));
        public static readonly DependencyProperty AntiAliasingProperty = DependencyProperty.Register(nameof(AntiAliasing), typeof(bool), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register(nameof(StrokeDashArray), typeof(double[]), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        /// <summary>Shows or hides the series (through the control's Visibility).</summary>
        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public Color SeriesColor
        {
            get => (Color)GetValue(SeriesColorProperty);
            set => SetValue(SeriesColorProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public ResamplingMode ResamplingMode
        {
            get => (ResamplingMode)GetValue(ResamplingModeProperty);
            set => SetValue(ResamplingModeProperty, value);
        }

        public bool AntiAliasing
        {
            get => (bool)GetValue(AntiAliasingProperty);
            set => SetValue(AntiAliasingProperty, value);
        }

        public double[] StrokeDashArray
        {
            get => (double[])GetValue(StrokeDashArrayProperty);
            set => SetValue(StrokeDashArrayProperty, value);
        }

        public string YAxisId { get; set; } = "DefaultAxisId";
        public IPaletteProvider PaletteProvider { get; set; }

        protected abstract void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData);
    }

    public interface IPaletteProvider
    {
        Color? OverrideColor(IRenderableSeries series, double xValue, double yValue);
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class FastImpulseRenderableSeries : BaseRenderableSeries
    {
        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public abstract class CustomRenderableSeries : BaseRenderableSeries
    {
        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            Draw(renderContext, renderPassData);
        }

        protected abstract void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData);
    }
}

namespace Abt.Controls.SciChart.Numerics
{
    public enum ResamplingMode
    {
        None,
        Auto,
        Max,
        Min,
        MinMax
    }
}

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public enum HorizontalAnchorPoint
    {
        Left,
        Center,
        Right
    }
}

namespace Abt.Controls.SciChart.Rendering.Common
{
    public interface IPen2D : IDisposable
    {
        Color Color { get; }
        float StrokeThickness { get; }
    }

    public interface IBrush2D : IDisposable
    {
        Color Color { get; }
    }

    public interface ICoordinateCalculator
    {
        double GetCoordinate(double dataValue);
        double GetDataValue(double pixelCoordinate);
    }

    public interface IRenderPassData
    {
        IPointSeries PointSeries { get; }
        ICoordinateCalculator XCoordinateCalculator { get; }
        ICoordinateCalculator YCoordinateCalculator { get; }
        bool IsVerticalChart { get; }
    }

    public interface IRenderContext2D : IDisposable
    {
        Size ViewportSize { get; }
        IPen2D CreatePen(Color color, bool antiAliasing, float strokeThickness, double opacity = 1.0, double[] strokeDashArray = null);
        IBrush2D CreateBrush(Color color, double opacity = 1.0);
        void DrawLine(IPen2D pen, Point pt1, Point pt2);
        void FillRectangle(IBrush2D brush, Point pt1, Point pt2);
        void DrawQuad(IPen2D pen, Point pt1, Point pt2);
    }
}

namespace Abt.Controls.SciChart.ChartModifiers
{
    /// <summary>
    /// Zooms the axes to the dragged rectangle.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public bool IsXAxisOnly { get; set; }

        protected virtual IRange PerformZoomOnAxis(IAxis axis, Rect zoomRect)
        {
            return axis.FlipCoordinates
                       ? PerformZoomOnAxis(axis, zoomRect.Top, zoomRect.Bottom)
                       : PerformZoomOnAxis(axis, zoomRect.Left, zoomRect.Right);
        }

        protected virtual IRange PerformZoomOnAxis(IAxis axis, double fromCoord, double toCoord)
        {
            // The new range is made from the pixel coordinates of the dragged rectangle as they
            // are; SciChart first converts them to data values on the axis.
            var range = new DoubleRange(Math.Min(fromCoord, toCoord), Math.Max(fromCoord, toCoord));
            axis.VisibleRange = range;
            return range;
        }
    }
}

namespace Abt.Controls.SciChart.ChartModifiers
{
    public interface IChartModifier
    {
        ISciChartSurface ParentSurface { get; set; }
    }

    public class ModifierMouseArgs : EventArgs
    {
        public Point MousePoint { get; set; }
        public MouseButtons MouseButtons { get; set; }
        public bool Handled { get; set; }
    }

    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4
    }

    public abstract class ChartModifierBase : Control, IChartModifier
    {
        public ISciChartSurface ParentSurface { get; set; }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }
    }

    /// <summary>
    /// Modifiers that act together; each child gets the group's surface.
    /// </summary>
    [System.Windows.Markup.ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            // Children take the group's ParentSurface only when the collection changes, so
            // children added before the group is given a surface keep null. In SciChart the group
            // passes its surface on to its children when it is attached.
            ChildModifiers.CollectionChanged += (s, e) =>
            {
                foreach (var modifier in ChildModifiers)
                    modifier.ParentSurface = ParentSurface;
            };
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }

    /// <summary>
    /// Moves the visible X range by the dragged distance.
    /// </summary>
    public class ZoomPanModifier : ChartModifierBase
    {
        public virtual void Pan(Point currentPoint, Point lastPoint, Point startPoint)
        {
            var range = ParentSurface?.XAxis?.VisibleRange?.AsDoubleRange();
            if (range == null)
                return;
            // The distance in pixels is added to the data range unconverted. For example, a range
            // of 0 to 100 dragged from 50 px to 60 px becomes -10 to 90. SciChart converts the
            // drag to data units first.
            var dx = lastPoint.X - currentPoint.X;
            ParentSurface.XAxis.VisibleRange = new DoubleRange(range.Min + dx, range.Max + dx);
        }
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
        protected virtual void PerformZoom()
        {
            (ParentSurface as SciChartSurface)?.ZoomExtents();
        }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        /// <summary>
        /// Does nothing here; in SciChart this zooms the axes in or out around the mouse point.
        /// </summary>
        protected virtual void PerformZoom(Point mousePoint, double xValue, double yValue)
        {
        }
    }
}
