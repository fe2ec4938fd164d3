/*
 * Defines a WPF chart view styled by fifteen dependency properties: eleven colors and four
 * thicknesses, covering a trend line, columns, impulses and bands. Apart from the trend line, each
 * element has positive and negative variants, as the names say. Every property is registered with
 * the same change callback, OnSceneStylingPropertyChanged, which it inherits, so any styling
 * change passes through one handler. The constructor binds each property through a
 * ThemeLookupExtension keyed by that property's own name, so values normally follow the theme. The
 * DeepPink and 1 defaults in the metadata are what a property reads when neither its binding nor a
 * local value supplies one.
 */
using System.Windows;
using System.Windows.Media;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.ResultView;

/// <summary>
/// Adds only styling properties and their theme bindings on top of the base class, which is
/// constructed with the string "TrendChart" and receives every property change through the shared
/// callback.
/// </summary>
public class AdtTrendChartView : AdtTrendChartViewBase
{
    #region Dependency properties

    /// <summary>
    /// This pattern repeats for every property below: a static registration naming the CLR wrapper
    /// through nameof, the property type, this class as owner, and metadata holding a default plus
    /// the shared callback. The wrapper only forwards to GetValue and SetValue. Bindings, styles
    /// and XAML go to the dependency property directly, so any logic placed in the wrapper would be
    /// bypassed.
    /// </summary>
    public static readonly DependencyProperty TrendLineColorProperty = DependencyProperty.Register(
        nameof(TrendLineColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    /// <summary>
    /// The unboxing cast works because the property was registered with typeof(Color). Changing
    /// either one without the other would make this getter throw an InvalidCastException on read.
    /// </summary>
    public Color TrendLineColor
    {
        get => (Color)GetValue(TrendLineColorProperty);
        set => SetValue(TrendLineColorProperty, value);
    }

    /// <summary>
    /// The default is written as 1d because WPF requires a metadata default to match the registered
    /// type. A plain int 1 for a double property would make registration throw while this class's
    /// static fields are initialised.
    /// </summary>
    public static readonly DependencyProperty TrendLineThicknessProperty = DependencyProperty.Register(
        nameof(TrendLineThickness), typeof(double), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));
    public double TrendLineThickness
    {
        get => (double)GetValue(TrendLineThicknessProperty);
        set => SetValue(TrendLineThicknessProperty, value);
    }

    /// <summary>
    /// The column stroke thickness is a single value shared by the positive and negative column
    /// variants that follow. Only their colors differ.
    /// </summary>
    public static readonly DependencyProperty TrendColumnStrokeThicknessProperty = DependencyProperty.Register(
        nameof(TrendColumnStrokeThickness), typeof(double), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));
    public double TrendColumnStrokeThickness
    {
        get => (double)GetValue(TrendColumnStrokeThicknessProperty);
        set => SetValue(TrendColumnStrokeThicknessProperty, value);
    }

    public static readonly DependencyProperty TrendColumnPositiveStrokeColorProperty = DependencyProperty.Register(
        nameof(TrendColumnPositiveStrokeColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendColumnPositiveStrokeColor
    {
        get => (Color)GetValue(TrendColumnPositiveStrokeColorProperty);
        set => SetValue(TrendColumnPositiveStrokeColorProperty, value);
    }

    public static readonly DependencyProperty TrendColumnPositiveFillColorProperty = DependencyProperty.Register(
        nameof(TrendColumnPositiveFillColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendColumnPositiveFillColor
    {
        get => (Color)GetValue(TrendColumnPositiveFillColorProperty);
        set => SetValue(TrendColumnPositiveFillColorProperty, value);
    }

    public static readonly DependencyProperty TrendColumnNegativeStrokeColorProperty = DependencyProperty.Register(
        nameof(TrendColumnNegativeStrokeColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendColumnNegativeStrokeColor
    {
        get => (Color)GetValue(TrendColumnNegativeStrokeColorProperty);
        set => SetValue(TrendColumnNegativeStrokeColorProperty, value);
    }


    public static readonly DependencyProperty TrendColumnNegativeFillColorProperty = DependencyProperty.Register(
        nameof(TrendColumnNegativeFillColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendColumnNegativeFillColor
    {
        get => (Color)GetValue(TrendColumnNegativeFillColorProperty);
        set => SetValue(TrendColumnNegativeFillColorProperty, value);
    }

    /// <summary>
    /// Unlike columns and bands, impulses have one thickness and a single color per sign, with no
    /// separate stroke and fill.
    /// </summary>
    public static readonly DependencyProperty TrendImpulseLineThicknessProperty = DependencyProperty.Register(
        nameof(TrendImpulseLineThickness), typeof(double), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));
    public double TrendImpulseLineThickness
    {
        get => (double)GetValue(TrendImpulseLineThicknessProperty);
        set => SetValue(TrendImpulseLineThicknessProperty, value);
    }

    public static readonly DependencyProperty TrendImpulsePositiveColorProperty = DependencyProperty.Register(
        nameof(TrendImpulsePositiveColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendImpulsePositiveColor
    {
        get => (Color)GetValue(TrendImpulsePositiveColorProperty);
        set => SetValue(TrendImpulsePositiveColorProperty, value);
    }

    public static readonly DependencyProperty TrendImpulseNegativeColorProperty = DependencyProperty.Register(
        nameof(TrendImpulseNegativeColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendImpulseNegativeColor
    {
        get => (Color)GetValue(TrendImpulseNegativeColorProperty);
        set => SetValue(TrendImpulseNegativeColorProperty, value);
    }

    /// <summary>
    /// The band properties mirror the column set: a shared stroke thickness, then stroke and fill
    /// colors for the positive and negative variants.
    /// </summary>
    public static readonly DependencyProperty TrendBandStrokeThicknessProperty = DependencyProperty.Register(
        nameof(TrendBandStrokeThickness), typeof(double), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));
    public double TrendBandStrokeThickness
    {
        get => (double)GetValue(TrendBandStrokeThicknessProperty);
        set => SetValue(TrendBandStrokeThicknessProperty, value);
    }

    public static readonly DependencyProperty TrendBandPositiveStrokeColorProperty = DependencyProperty.Register(
        nameof(TrendBandPositiveStrokeColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendBandPositiveStrokeColor
    {
        get => (Color)GetValue(TrendBandPositiveStrokeColorProperty);
        set => SetValue(TrendBandPositiveStrokeColorProperty, value);
    }

    public static readonly DependencyProperty TrendBandPositiveFillColorProperty = DependencyProperty.Register(
        nameof(TrendBandPositiveFillColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendBandPositiveFillColor
    {
        get => (Color)GetValue(TrendBandPositiveFillColorProperty);
        set => SetValue(TrendBandPositiveFillColorProperty, value);
    }

    public static readonly DependencyProperty TrendBandNegativeStrokeColorProperty = DependencyProperty.Register(
        nameof(TrendBandNegativeStrokeColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendBandNegativeStrokeColor
    {
        get => (Color)GetValue(TrendBandNegativeStrokeColorProperty);
        set => SetValue(TrendBandNegativeStrokeColorProperty, value);
    }

    public static readonly DependencyProperty TrendBandNegativeFillColorProperty = DependencyProperty.Register(
        nameof(TrendBandNegativeFillColor), typeof(Color), typeof(AdtTrendChartView),
        new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));
    public Color TrendBandNegativeFillColor
    {
        get => (Color)GetValue(TrendBandNegativeFillColorProperty);
        set => SetValue(TrendBandNegativeFillColorProperty, value);
    }

    #endregion

    /// <summary>
    /// The bindings are set only after the base constructor has finished. The base is therefore
    /// fully built before the first theme value can reach OnSceneStylingPropertyChanged.
    /// </summary>
    public AdtTrendChartView() : base("TrendChart")
    {
        // Each binding uses the property's nameof string as its lookup key, so renaming a property
        // also renames the theme key it reads, and the theme entries would need to match. Because
        // these are bindings applied here, a value set later, such as through the setter or as a
        // XAML attribute, is applied over the theme value.
        SetBinding(TrendLineColorProperty, new ThemeLookupExtension(nameof(TrendLineColor)));
        SetBinding(TrendLineThicknessProperty, new ThemeLookupExtension(nameof(TrendLineThickness)));
        SetBinding(TrendColumnStrokeThicknessProperty, new ThemeLookupExtension(nameof(TrendColumnStrokeThickness)));
        SetBinding(TrendColumnPositiveStrokeColorProperty, new ThemeLookupExtension(nameof(TrendColumnPositiveStrokeColor)));
        SetBinding(TrendColumnPositiveFillColorProperty, new ThemeLookupExtension(nameof(TrendColumnPositiveFillColor)));
        SetBinding(TrendColumnNegativeStrokeColorProperty, new ThemeLookupExtension(nameof(TrendColumnNegativeStrokeColor)));
        SetBinding(TrendColumnNegativeFillColorProperty, new ThemeLookupExtension(nameof(TrendColumnNegativeFillColor)));
        SetBinding(TrendImpulseLineThicknessProperty, new ThemeLookupExtension(nameof(TrendImpulseLineThickness)));
        SetBinding(TrendImpulsePositiveColorProperty, new ThemeLookupExtension(nameof(TrendImpulsePositiveColor)));
        SetBinding(TrendImpulseNegativeColorProperty, new ThemeLookupExtension(nameof(TrendImpulseNegativeColor)));
        SetBinding(TrendBandStrokeThicknessProperty, new ThemeLookupExtension(nameof(TrendBandStrokeThickness)));
        SetBinding(TrendBandPositiveStrokeColorProperty, new ThemeLookupExtension(nameof(TrendBandPositiveStrokeColor)));
        SetBinding(TrendBandPositiveFillColorProperty, new ThemeLookupExtension(nameof(TrendBandPositiveFillColor)));
        SetBinding(TrendBandNegativeStrokeColorProperty, new ThemeLookupExtension(nameof(TrendBandNegativeStrokeColor)));
        // All fifteen registered properties are bound in this constructor. A property added above
        // without a matching line here would not be bound to the theme.
        SetBinding(TrendBandNegativeFillColorProperty, new ThemeLookupExtension(nameof(TrendBandNegativeFillColor)));
    }
}
