/*
 * Code-behind for a user menu control with two dependency properties: ShowCompact, and
 * VerticalPopupAlignment, which decides whether the popup opens above or below. A change to the
 * alignment runs a callback that resets _canvas and _popupControl from the XAML: alignment, the
 * arrow's side, and the open-animation offset. In Top mode the popup is pinned to the canvas's
 * bottom and right edges. In Bottom mode both anchors are cleared, so any Left or Top set in the
 * markup positions it. The callback runs only when the effective value changes, so the default
 * Bottom leaves the markup layout untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for UserMenuView.xaml
    /// </summary>
    public partial class UserMenuView : UserControl
    {
        /// <summary>
        /// Defaults to false. Nothing in this class reads it, so its effect comes only through the
        /// markup.
        /// </summary>
        public static readonly DependencyProperty ShowCompactProperty = DependencyProperty.Register(
            "ShowCompact", typeof(bool), typeof(UserMenuView), new PropertyMetadata(false));

        public bool ShowCompact
        {
            get => (bool)GetValue(ShowCompactProperty);
            set => SetValue(ShowCompactProperty, value);
        }

        public static readonly DependencyProperty VerticalPopupAlignmentProperty = DependencyProperty.Register(
            "VerticalPopupAlignment", typeof(VerticalAlignment), typeof(UserMenuView), new PropertyMetadata(VerticalAlignment.Bottom, VerticalPopupAlignmentPropertyChangedCallback));

        private static void VerticalPopupAlignmentPropertyChangedCallback(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var target = (UserMenuView)s;
            // Any value other than Top, such as Center or Stretch, falls to the Bottom branch.
            if ((VerticalAlignment?)e.NewValue == VerticalAlignment.Top)
            {
                target._canvas.VerticalAlignment = VerticalAlignment.Top;
                target._canvas.HorizontalAlignment = HorizontalAlignment.Right;
                target._popupControl.OpenTransitionStartOffset = new Point(0, -20);
                target._popupControl.ArrowDock = Dock.Bottom;
                target._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Right;
                // Pins the popup to the bottom-right corner of a canvas aligned to the top right,
                // with the arrow pointing down.
                target._popupControl.SetValue(Canvas.BottomProperty, 0.0);
                target._popupControl.SetValue(Canvas.RightProperty, 0.0);
            }
            else
            {
                target._canvas.VerticalAlignment = VerticalAlignment.Bottom;
                target._canvas.HorizontalAlignment = HorizontalAlignment.Left;
                target._popupControl.OpenTransitionStartOffset = new Point(0, 20);
                target._popupControl.ArrowDock = Dock.Top;
                target._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Left;
                // Clearing both edges undoes the Top-mode anchors. Without this, the popup would
                // stay pinned to the bottom right after switching back.
                target._popupControl.ClearValue(Canvas.BottomProperty);
                target._popupControl.ClearValue(Canvas.RightProperty);
            }
        }

        /// <summary>
        /// CLR wrapper. Setting it from code runs the same callback as a binding.
        /// </summary>
        public VerticalAlignment VerticalPopupAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalPopupAlignmentProperty);
            set => SetValue(VerticalPopupAlignmentProperty, value);
        }

        public UserMenuView()
        {
            InitializeComponent();
        }
    }
}
