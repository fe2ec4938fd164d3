/*
 * A control that draws a list of RenderText items in list order, with later items drawn over
 * earlier ones, and draws nothing when the list is null. AffectsRender makes assigning a different
 * list trigger a redraw; adding items to the current list does not.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class RenderTextPaintingPanel : Control
{
    public static readonly DependencyProperty RenderTextProperty = DependencyProperty.Register(
    nameof(RenderText), typeof(List<RenderText>), typeof(RenderTextPaintingPanel),
    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public List<RenderText> RenderText
    {
        get => (List<RenderText>)GetValue(RenderTextProperty);
        set => SetValue(RenderTextProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var renderText = RenderText;
        if (renderText == null)
        {
            return;
        }
        
        foreach (var text in renderText)
        {
            text.Render(dc);
        }
    }
}
