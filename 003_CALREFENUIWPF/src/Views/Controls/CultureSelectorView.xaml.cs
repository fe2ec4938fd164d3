/*
 * Code-behind for a user control that contains a canvas and a popup control, and lets callers
 * choose whether the popup opens above or below. Setting VerticalPopupAlignment runs a static
 * callback that moves the canvas and re-anchors the popup inside it. The callback also flips the
 * popup's arrow side, the arrow margin and the opening offset. The callback uses the named
 * elements _canvas and _popupControl, so the property must not change before InitializeComponent
 * has created them.
 */
using CALREFEN.UI.WPF.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CALREFEN.UI.WPF.Views.Controls
{
  /// <summary>
  /// Interaction logic for CultureSelectorView.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class CultureSelectorView : UserControl
  {

    /// <summary>
    /// Defaults to Bottom, and WPF runs the callback only when the value changes, so the Bottom
    /// branch below runs only after the property has been Top.
    /// </summary>
    public static readonly DependencyProperty VerticalPopupAlignmentProperty
      = DependencyProperty.Register(nameof(VerticalPopupAlignment),
                                    typeof(VerticalAlignment),
                                    typeof(CultureSelectorView),
                                    new PropertyMetadata(VerticalAlignment.Bottom,
                                                         VerticalPopupAlignmentPropertyChangedCallback));

    private static void VerticalPopupAlignmentPropertyChangedCallback(DependencyObject s,
                                                                      DependencyPropertyChangedEventArgs e)
    {
      var c = (CultureSelectorView) s;

      // Top anchors the popup to the canvas's bottom-right corner, so it extends upward, and puts
      // the arrow on its bottom edge.
      if ((VerticalAlignment) e.NewValue == VerticalAlignment.Top) //pos view is in lower part of screen
      {
        c._canvas.VerticalAlignment = VerticalAlignment.Top;
        c._canvas.HorizontalAlignment = HorizontalAlignment.Right;
        c._popupControl.OpenTransitionStartOffset = new Point(0, -20);
        c._popupControl.ArrowDock = Dock.Bottom;
        c._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Right;
        c._popupControl.ArrowMargin = new Thickness(0, 0, 21, 0);
        // Canvas uses Left over Right when both are set, so the -100 Left from the Bottom branch
        // must be cleared or the Right anchor would be ignored.
        c._popupControl.ClearValue(Canvas.LeftProperty);
        c._popupControl.SetValue(Canvas.BottomProperty, 0d);
        c._popupControl.SetValue(Canvas.RightProperty, 0d);
      }
      else //popup control should be shown below the language selector
      {
        // Bottom anchors the popup by its left edge at -100 and puts the arrow on top, offset 100
        // from the left to match that shift.
        c._canvas.VerticalAlignment = VerticalAlignment.Bottom;
        c._canvas.HorizontalAlignment = HorizontalAlignment.Left;
        c._popupControl.OpenTransitionStartOffset = new Point(0, 20);
        c._popupControl.ArrowDock = Dock.Top;
        c._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Center;
        c._popupControl.ArrowMargin = new Thickness(100, 0, 0, 0);
        // Clears the Bottom and Right anchors that a previous Top value left behind, so only the
        // Left anchor positions the popup.
        c._popupControl.ClearValue(Canvas.BottomProperty);
        c._popupControl.ClearValue(Canvas.RightProperty);
        c._popupControl.SetValue(Canvas.LeftProperty, -100d);
      }
    }


    public VerticalAlignment VerticalPopupAlignment
    {
      get => (VerticalAlignment)GetValue(VerticalPopupAlignmentProperty);
      set => SetValue(VerticalPopupAlignmentProperty, value);
    }


    public CultureSelectorView()
    {
      InitializeComponent();
    }
  }
}
