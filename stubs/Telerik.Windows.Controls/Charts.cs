// Stand-in for the Telerik WPF charts (not served here): only the members the project calls.
// The charts keep their series, axes and mappings but draw nothing.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Charting
{
    public enum NumericalAxisRangeExtendDirection
    {
        None,
        Positive,
        Negative,
        Both
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class CartesianAxis : Control
    {
    }

    public class LinearAxis : CartesianAxis
    {
        public Telerik.Charting.NumericalAxisRangeExtendDirection RangeExtendDirection { get; set; }
    }

    public abstract class DataPointBinding
    {
        public abstract object GetValue(object instance);
    }

    /// <summary>
    /// Reads a data point's value from an item through ValueSelector.
    /// </summary>
    public class GenericDataPointBinding<TElement, TResult> : DataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }

        public override object GetValue(object instance)
        {
            return ValueSelector((TElement)instance);
        }
    }

    /// <summary>
    /// These are plain CLR properties, unlike the ItemsSource and Stroke dependency properties of
    /// Telerik's ScatterLineSeries, so a XAML data binding cannot target them, and setting them
    /// draws no line.
    /// </summary>
    public class ScatterLineSeries : Control
    {
        public DataPointBinding XValueBinding { get; set; }
        public DataPointBinding YValueBinding { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class RadCartesianChart : Control
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
        /// <summary>
        /// Any Control can be added and is only stored, while Telerik's RadCartesianChart.Series
        /// takes cartesian series and draws them on the chart's axes.
        /// </summary>
        public ObservableCollection<Control> Series { get; } = new ObservableCollection<Control>();
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Charting;

    /// <summary>
    /// Chart over ItemsSource, one series per entry of SeriesMappings.
    /// </summary>
    public class RadChart : Control
    {
        /// <summary>
        /// Setting ItemsSource makes no data points here, whereas Telerik's RadChart builds its
        /// series from the items.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(RadChart));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public SeriesMappingCollection SeriesMappings { get; } = new SeriesMappingCollection();
        public ChartDefaultView DefaultView { get; } = new ChartDefaultView();
        public SamplingSettings SamplingSettings { get; } = new SamplingSettings();
    }
}

namespace Telerik.Windows.Controls.Charting
{
    public class ChartArea : Control
    {
    }

    public class ChartDefaultView
    {
        public ChartArea ChartArea { get; } = new ChartArea();
    }

    public class SamplingSettings
    {
        public int SamplingThreshold { get; set; }
    }

    public enum DataPointMember
    {
        XValue,
        YValue
    }

    public enum ChartSamplingFunction
    {
        Average,
        KeepExtremes
    }

    public enum SeriesVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public enum MarkerShape
    {
        Circle,
        Square,
        Triangle,
        Diamond
    }

    public class ItemMapping
    {
        public string FieldName { get; set; }
        public DataPointMember DataPointMember { get; set; }
        public ChartSamplingFunction SamplingFunction { get; set; }
    }

    public class SeriesMapping
    {
        public ChartArea ChartArea { get; set; }
        public string LegendLabel { get; set; }
        public int CollectionIndex { get; set; }
        public SeriesDefinition SeriesDefinition { get; set; }
        public Collection<ItemMapping> ItemMappings { get; } = new Collection<ItemMapping>();
    }

    public class SeriesMappingCollection : ObservableCollection<SeriesMapping>
    {
    }

    public class AppearanceSettings : DependencyObject
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(AppearanceSettings));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(AppearanceSettings));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(AppearanceSettings), new PropertyMetadata(1.0));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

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

    public class PointMarkAppearanceSettings : AppearanceSettings
    {
        public MarkerShape Shape { get; set; }
    }

    public class SeriesAppearanceSettings : AppearanceSettings
    {
        public PointMarkAppearanceSettings PointMark { get; } = new PointMarkAppearanceSettings();
    }

    public abstract class SeriesDefinition
    {
        public bool ShowItemLabels { get; set; }
        public bool ShowItemToolTips { get; set; }
        public string ItemToolTipFormat { get; set; }
        public string SeriesName { get; set; }
        public SeriesAppearanceSettings Appearance { get; set; }
        public SeriesVisibility Visibility { get; set; }
        public Style PointMarkItemStyle { get; set; }
        public Style SeriesStyle { get; set; }
    }

    public class LineSeriesDefinition : SeriesDefinition
    {
        public bool ShowPointMarks { get; set; }
    }

    public class ScatterSeriesDefinition : SeriesDefinition
    {
    }

    public class SelfDrawingSeries : Control
    {
        public static readonly DependencyProperty BorderLineStyleProperty =
            DependencyProperty.Register("BorderLineStyle", typeof(Style), typeof(SelfDrawingSeries));
    }

    public class LineSeries : SelfDrawingSeries
    {
    }
}
