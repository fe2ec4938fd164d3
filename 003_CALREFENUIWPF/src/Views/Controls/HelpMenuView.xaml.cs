/*
 * Code-behind for a help-menu control whose popup can open above or below it, chosen by the
 * VerticalPopupAlignment dependency property. Changing that property runs a static callback that
 * rearranges two elements from the XAML, _canvas and _popupControl: their alignment, the arrow's
 * side and margin, the slide-in offset, and which Canvas edges pin the popup. WPF calls the
 * callback only when the effective value changes, so the default Bottom leaves the XAML's own
 * layout in place until the property is first set to Top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for HelpMenuView.xaml
    /// </summary>
    public partial class HelpMenuView : UserControl
    {
        /// <summary>
        /// Registered with the default Bottom and the callback below, which does all the
        /// repositioning.
        /// </summary>
        public static readonly DependencyProperty VerticalPopupAlignmentProperty = DependencyProperty.Register(
            "VerticalPopupAlignment", typeof(VerticalAlignment), typeof(HelpMenuView), new PropertyMetadata(VerticalAlignment.Bottom, VerticalPopupAlignmentPropertyChangedCallback));

        private static void VerticalPopupAlignmentPropertyChangedCallback(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var target = (HelpMenuView)s;
            // Casting to a nullable lets the comparison run. Any value other than Top, including
            // Center or Stretch, takes the Bottom branch.
            if ((VerticalAlignment?)e.NewValue == VerticalAlignment.Top)
            {
                target._canvas.VerticalAlignment = VerticalAlignment.Top;
                target._canvas.HorizontalAlignment = HorizontalAlignment.Right;
                // A negative Y offset starts the open animation 20 units above its resting place,
                // the reverse of the Bottom branch.
                target._popupControl.OpenTransitionStartOffset = new Point(0, -20);
                target._popupControl.ArrowDock = Dock.Bottom;
                target._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Right;
                target._popupControl.ArrowMargin = new Thickness(0, 0, 21, 0);
                // Canvas uses Left ahead of Right, so the Left value from Bottom mode must be
                // removed for the Right anchor below to work.
                target._popupControl.ClearValue(Canvas.LeftProperty);
                target._popupControl.SetValue(Canvas.BottomProperty, 0.0);
                target._popupControl.SetValue(Canvas.RightProperty, 0.0);
            }
            else
            {
                target._canvas.VerticalAlignment = VerticalAlignment.Bottom;
                target._canvas.HorizontalAlignment = HorizontalAlignment.Left;
                target._popupControl.OpenTransitionStartOffset = new Point(0, 20);
                target._popupControl.ArrowDock = Dock.Top;
                target._popupControl.ArrowHorizontalAlignment = HorizontalAlignment.Center;
                target._popupControl.ArrowMargin = new Thickness(150, 0, 0, 0);
                // Canvas uses Top ahead of Bottom but Left ahead of Right. Bottom is cleared so
                // Top mode's bottom anchor stops holding the popup. Right is cleared so only Left
                // places it horizontally.
                target._popupControl.ClearValue(Canvas.BottomProperty);
                target._popupControl.ClearValue(Canvas.RightProperty);
                // Places the popup's left edge 250 units left of the canvas, which is now aligned
                // to the left.
                target._popupControl.SetValue(Canvas.LeftProperty, -250.0);
            }
        }

        /// <summary>
        /// CLR wrapper over the dependency property. Setting it from code runs the same callback as
        /// a binding or a XAML setter.
        /// </summary>
        public VerticalAlignment VerticalPopupAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalPopupAlignmentProperty);
            set => SetValue(VerticalPopupAlignmentProperty, value);
        }

        public HelpMenuView()
        {
            InitializeComponent();
        }
    }
}
