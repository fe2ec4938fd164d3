/*
 * Base content control for message dialogs: it exposes an Orientation that MessageDialogShadow
 * reads, marks itself as popup-related, and moves keyboard focus when loaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Views
{
    public class MessageDialogView : ContentControl
    {
        /// <summary>
        /// Defaults to Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(MessageDialogView), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public MessageDialogView()
        {
            DefaultStyleKey = typeof(MessageDialogView);

            // Mark the dialog as popup-related
            PopupControl.SetIsPopupRelated(this, true);

            Loaded += OnLoaded;
        }

        /// <summary>
        /// The search is breadth-first, so the shallowest TextBox that is visible along with all
        /// its ancestors gets focus. Otherwise the first button with IsDefault gets focus, and if
        /// none exists, focus is left unchanged.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If there is a text editor, focus to the text editor.
            var rtb = this.EnumerateVisualDescendantsBreadthFirst().OfType<TextBox>().FirstOrDefault(x => x.EnumerateAncestorsAndSelf().OfType<UIElement>().All(y => y.IsVisible));

            if (rtb != null)
            {
                rtb.Focus();
            }
            else
            {
                // If not, focus to a default button (ok).
                var firstButton = this.EnumerateVisualDescendantsBreadthFirst().OfType<Button>().FirstOrDefault(btn => btn.IsDefault);

                firstButton?.Focus();
            }
        }
    }
}
