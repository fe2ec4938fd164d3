/*
 * Attached property that names a dependency property whose binding pushes its value to the source
 * when the element is about to lose keyboard focus. Setting the attached value subscribes a
 * PreviewLostKeyboardFocus handler and clearing it unsubscribes. The handler looks up the named
 * property's binding expression and calls UpdateSource on it, if one exists.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class UpdatePropertySourceWhenKeyboardFocusLostBehavior
    {
		public static readonly DependencyProperty PropertyProperty = DependencyProperty.RegisterAttached(
			"Property", typeof (DependencyProperty), typeof (UpdatePropertySourceWhenKeyboardFocusLostBehavior),
			new PropertyMetadata(null, OnPropertyChanged));

		public static void SetProperty(UIElement uie, DependencyProperty value)
		{
			uie.SetValue(PropertyProperty, value);
		}

		public static DependencyProperty GetProperty(UIElement uie)
		{
			return (DependencyProperty) uie.GetValue(PropertyProperty);
		}

		private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var uie = (UIElement) d;
			if (uie == null) return;

			// Removing the old handler first means that changing the attached value never leaves
			// two subscriptions on the element.
			if (e.OldValue != null)
                uie.PreviewLostKeyboardFocus -= HandlePreviewLostKeyboardFocus;

			if (e.NewValue != null)
                uie.PreviewLostKeyboardFocus += HandlePreviewLostKeyboardFocus;
		}

		private static void HandlePreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
            // Source is the element that is losing focus; if that element lacks the attached
            // property, no binding is updated.
            var uie = e.Source as UIElement;

			if (uie == null)
				return;

			var property = GetProperty(uie);

			if (property == null)
				return;

			var binding = BindingOperations.GetBindingExpression(uie, property);

			binding?.UpdateSource();
		}
	}
}
