/*
 * Clipboard view code-behind that turns mouse-wheel input on its scroll viewer into horizontal
 * scrolling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultViewEditorClipboardView : UserControl
{
    public ResultViewEditorClipboardView()
    {
        InitializeComponent();
    }

    private void ScrollViewerOnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        ScrollViewer scrollViewer = (ScrollViewer)sender;

        // Wheel up scrolls left and wheel down scrolls right, by a fixed 90 units whatever the
        // Delta size; marking the event handled stops vertical scrolling.
        if (e.Delta > 0)
        {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 90);
        }
        else
        {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 90);
        }

        e.Handled = true;
    }
}
