/*
 * Code-behind for a theme selector view. Setting VerticalPopupAlignment to Top anchors the popup
 * at the canvas's bottom-right with its arrow docked below. Any other value anchors it at the left
 * with the arrow on top. The tool button grid docks to match in both cases.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.Theming
{
  /// <summary>
  /// Interaction logic for ThemeSelectorView.xaml
  /// </summary>
  public partial class ThemeSelectorView
  {
    /// <summary>
    /// The default is Bottom. WPF runs the callback only when the value changes, so until the
    /// property is set, the layout stays as the XAML defines it.
    /// </summary>
    public static readonly DependencyProperty VerticalPopupAlignmentProperty = DependencyProperty.Register("VerticalPopupAlignment", typeof(VerticalAlignment), typeof(ThemeSelectorView), new PropertyMetadata(VerticalAlignment.Bottom, VerticalPopupAlignmentPropertyChangedCallback));

    private static void VerticalPopupAlignmentPropertyChangedCallback(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
      var o = (ThemeSelectorView)s;

      if ((VerticalAlignment)e.NewValue == VerticalAlignment.Top)
      {
        o._canvas.VerticalAlignment = VerticalAlignment.Top;
        o._canvas.HorizontalAlignment = HorizontalAlignment.Right;
        o._popupControl.OpenTransitionStartOffset = new Point(0, -20.0);
        o._popupControl.ArrowDock = Dock.Bottom;
        o._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Right;
        o._popupControl.ArrowMargin = new Thickness(0, 0, 21, 0);
        // The other branch's Canvas offsets are cleared, so switching alignment leaves no stale
        // Left, Bottom or Right value on the popup.
        o._popupControl.ClearValue(Canvas.LeftProperty);
        o._popupControl.SetValue(Canvas.BottomProperty, 0.0);
        o._popupControl.SetValue(Canvas.RightProperty, (double)0);
        o._toolButtonGrid.SetValue(DockPanel.DockProperty, Dock.Top);
      }
      else
      {
        o._canvas.VerticalAlignment = VerticalAlignment.Bottom;
        o._canvas.HorizontalAlignment = HorizontalAlignment.Left;
        o._popupControl.OpenTransitionStartOffset = new Point(0, 20.0);
        o._popupControl.ArrowDock = Dock.Top;
        o._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Center;
        o._popupControl.ArrowMargin = new Thickness(100, 0, 0, 0);
        o._popupControl.ClearValue(Canvas.BottomProperty);
        o._popupControl.ClearValue(Canvas.RightProperty);
        // The popup's left edge sits 100 units left of the canvas, and the arrow is given a
        // 100-unit left margin.
        o._popupControl.SetValue(Canvas.LeftProperty, -100.0);
        o._toolButtonGrid.SetValue(DockPanel.DockProperty, Dock.Bottom);
      }
    }

    public VerticalAlignment VerticalPopupAlignment
    {
      get => (VerticalAlignment)GetValue(VerticalPopupAlignmentProperty);
      set => SetValue(VerticalPopupAlignmentProperty, value);
    }

    public ThemeSelectorView()
    {
      InitializeComponent();
    }
  }
}
