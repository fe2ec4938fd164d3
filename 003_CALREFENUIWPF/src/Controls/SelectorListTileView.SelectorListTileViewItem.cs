/*
 * Button used as the item container of SelectorListTileView, adding six Brush properties for the
 * text background, HotOverlay, selection marker and highlighted colors. All default to null and no
 * code here reads them, so they take effect only through the style or template, which the static
 * constructor points at the theme style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// Deriving from Button gives each tile Button's click and command behavior.
/// </summary>
public class SelectorListTileViewItem : Button
{
    /// <summary>
    /// As dependency properties these can be set by styles, triggers and bindings, with a local
    /// value taking precedence over a style setter.
    /// </summary>
    public static readonly DependencyProperty TextBackgroundProperty = DependencyProperty.Register(@"TextBackground", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    public static readonly DependencyProperty HotOverlayProperty = DependencyProperty.Register(@"HotOverlay", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    public static readonly DependencyProperty SelectionMarkerBackgroundProperty = DependencyProperty.Register(@"SelectionMarkerBackground", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    public static readonly DependencyProperty SelectionMarkerForegroundProperty = DependencyProperty.Register(@"SelectionMarkerForeground", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    public static readonly DependencyProperty HighlightedBackgroundProperty = DependencyProperty.Register(@"HighlightedBackground", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    public static readonly DependencyProperty HighlightedForegroundProperty = DependencyProperty.Register(@"HighlightedForeground", typeof(Brush), typeof(SelectorListTileViewItem), new PropertyMetadata(null));
    
    public Brush TextBackground
    {
        get => (Brush)GetValue(TextBackgroundProperty);
        set => SetValue(TextBackgroundProperty, value);
    }
    public Brush HotOverlay
    {
        get => (Brush)GetValue(HotOverlayProperty);
        set => SetValue(HotOverlayProperty, value);
    }
    public Brush SelectionMarkerBackground
    {
        get => (Brush)GetValue(SelectionMarkerBackgroundProperty);
        set => SetValue(SelectionMarkerBackgroundProperty, value);
    }
    public Brush SelectionMarkerForeground
    {
        get => (Brush)GetValue(SelectionMarkerForegroundProperty);
        set => SetValue(SelectionMarkerForegroundProperty, value);
    }
    public Brush HighlightedBackground
    {
        get => (Brush)GetValue(HighlightedBackgroundProperty);
        set => SetValue(HighlightedBackgroundProperty, value);
    }
    public Brush HighlightedForeground
    {
        get => (Brush)GetValue(HighlightedForegroundProperty);
        set => SetValue(HighlightedForegroundProperty, value);
    }

    /// <summary>
    /// Without this override the theme's Button style would apply instead of the one keyed by
    /// SelectorListTileViewItem.
    /// </summary>
    static SelectorListTileViewItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectorListTileViewItem), new FrameworkPropertyMetadata(typeof(SelectorListTileViewItem)));
    }
}
