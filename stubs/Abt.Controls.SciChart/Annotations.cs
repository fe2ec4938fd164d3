// Stand-in for the SciChart WPF chart library (not served here): annotations and tick labels are
// plain WPF controls that keep their settings; the surface that would draw them draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        Relative,
        RelativeX,
        RelativeY
    }

    public enum AnnotationCanvas
    {
        AboveChart,
        BelowChart
    }

    public enum VerticalAnchorPoint
    {
        Top,
        Center,
        Bottom
    }

    public enum LabelPlacement
    {
        BottomLeft,
        BottomRight
    }

    public class AnnotationCollection : ObservableCollection<AnnotationBase>
    {
    }

    /// <summary>
    /// An annotation placed by X1/X2 and Y1/Y2 in data or relative coordinates.
    /// </summary>
    public abstract class AnnotationBase : ContentControl
    {
        /// <summary>
        /// X1 to Y2, and the other settings here, are plain properties rather than dependency
        /// properties, so a XAML binding cannot target them; in SciChart they are dependency
        /// properties and take bindings.
        /// </summary>
        public IComparable X1 { get; set; }
        public IComparable X2 { get; set; }
        public IComparable Y1 { get; set; }
        public IComparable Y2 { get; set; }
        public string YAxisId { get; set; } = "DefaultAxisId";
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        public AnnotationCanvas AnnotationCanvas { get; set; }
        public HorizontalAnchorPoint HorizontalAnchorPoint { get; set; }
        public VerticalAnchorPoint VerticalAnchorPoint { get; set; }
    }

    public class BoxAnnotation : AnnotationBase
    {
    }

    public class CustomAnnotation : AnnotationBase
    {
    }

    public abstract class LineAnnotationBase : AnnotationBase
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(LineAnnotationBase));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(LineAnnotationBase), new PropertyMetadata(1d));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }

    public abstract class LineAnnotationWithLabelsBase : LineAnnotationBase
    {
        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();
    }

    public class VerticalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }

    public class HorizontalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }

    public class AnnotationLabel : Control
    {
        public string Text { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
    }
}

namespace Abt.Controls.SciChart.Visuals.Axes
{
    using Abt.Controls.SciChart.Visuals.Annotations;

    public class DefaultTickLabel : ContentControl
    {
        public static readonly DependencyProperty HorizontalAnchorPointProperty = DependencyProperty.Register(nameof(HorizontalAnchorPoint), typeof(HorizontalAnchorPoint), typeof(DefaultTickLabel));

        public HorizontalAnchorPoint HorizontalAnchorPoint
        {
            get => (HorizontalAnchorPoint)GetValue(HorizontalAnchorPointProperty);
            set => SetValue(HorizontalAnchorPointProperty, value);
        }
    }

    public class NumericTickLabel : DefaultTickLabel
    {
    }

    public class AxisTitle : ContentControl
    {
    }
}
