/*
 * Extends Button with a header slot whose look is held in dependency properties: the header
 * object, its template, horizontal and vertical alignment, padding, font size and weight, and
 * background. A style or template can bind to these properties. The CLR properties below only
 * forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Controls;

public class TileButton : Button
{
    /// <summary>
    /// Header accepts any object and defaults to null.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(object), typeof(TileButton), new PropertyMetadata(null));

    /// <summary>
    /// Registered without metadata, so HeaderTemplate defaults to null and the two alignment
    /// properties default to their enums' first values, Left and Top.
    /// </summary>
    public static readonly DependencyProperty HeaderTemplateProperty =
        DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(TileButton));

    public static readonly DependencyProperty HorizontalHeaderAlignmentProperty =
        DependencyProperty.Register(nameof(HorizontalHeaderAlignment), typeof(HorizontalAlignment), typeof(TileButton));

    public static readonly DependencyProperty HeaderPaddingProperty =
        DependencyProperty.Register(nameof(HeaderPadding), typeof(Thickness), typeof(TileButton), new PropertyMetadata(new Thickness()));

    /// <summary>
    /// The default must be a double literal, because registration checks it against typeof(double).
    /// A default of another type, such as the int 18, would throw while the type is first
    /// initialized.
    /// </summary>
    public static readonly DependencyProperty HeaderFontSizeProperty =
        DependencyProperty.Register(nameof(HeaderFontSize), typeof(double), typeof(TileButton), new PropertyMetadata(18.0));

    public static readonly DependencyProperty HeaderFontWeightProperty =
        DependencyProperty.Register(nameof(HeaderFontWeight), typeof(FontWeight), typeof(TileButton), new PropertyMetadata(FontWeights.Light));

    public static readonly DependencyProperty HeaderBackgroundProperty =
        DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(TileButton), new PropertyMetadata(Brushes.Transparent));

    public static readonly DependencyProperty VerticalHeaderAlignmentProperty =
        DependencyProperty.Register(nameof(VerticalHeaderAlignment), typeof(VerticalAlignment), typeof(TileButton));

    /// <summary>
    /// XAML and bindings set these values through the dependency property system rather than
    /// through the wrapper, so logic added to a setter here would not run for them.
    /// </summary>
    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public DataTemplate HeaderTemplate
    {
        get => (DataTemplate)GetValue(HeaderTemplateProperty);
        set => SetValue(HeaderTemplateProperty, value);
    }


    public HorizontalAlignment HorizontalHeaderAlignment
    {
        get => (HorizontalAlignment)GetValue(HorizontalHeaderAlignmentProperty);
        set => SetValue(HorizontalHeaderAlignmentProperty, value);
    }

    public Thickness HeaderPadding
    {
        get => (Thickness)GetValue(HeaderPaddingProperty);
        set => SetValue(HeaderPaddingProperty, value);
    }

    public double HeaderFontSize
    {
        get => (double)GetValue(HeaderFontSizeProperty);
        set => SetValue(HeaderFontSizeProperty, value);
    }

    public FontWeight HeaderFontWeight
    {
        get => (FontWeight)GetValue(HeaderFontWeightProperty);
        set => SetValue(HeaderFontWeightProperty, value);
    }

    public Brush HeaderBackground
    {
        get => (Brush)GetValue(HeaderBackgroundProperty);
        set => SetValue(HeaderBackgroundProperty, value);
    }

    public VerticalAlignment VerticalHeaderAlignment
    {
        get => (VerticalAlignment)GetValue(VerticalHeaderAlignmentProperty);
        set => SetValue(VerticalHeaderAlignmentProperty, value);
    }
}
