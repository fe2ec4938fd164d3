/*
 * Moves keyboard focus to the next element when Enter is pressed, through the attached IsEnabled
 * bool. Enabling on an unloaded element waits for Loaded and then replays the current value. The
 * target is the element if it is a TextBox, else its first TextBox descendant, else the element,
 * and KeyDown is hooked or unhooked on it. On Enter focus moves from the event source unless that
 * source is a TextBox whose Text binding reports a validation error.
 */
using CALREFEN.UI.WPF.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace CALREFEN.UI.WPF.Behaviors
{
	public class MoveFocusWhenEnterPressedBehavior
	{
		public static bool GetIsEnabled(UIElement uie)
		{
			return (bool)uie.GetValue(IsEnabledProperty);
		}
		public static void SetIsEnabled(UIElement uie, bool value)
		{
			uie.SetValue(IsEnabledProperty, value);
		}
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(MoveFocusWhenEnterPressedBehavior), new PropertyMetadata(false, OnIsEnabledChanged));
		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement uiElement = (UIElement)d;

			if (uiElement is FrameworkElement frameworkElement && !frameworkElement.IsLoaded)
			{
				// Removing first keeps a single pending Loaded handler when the value changes
				// several times before load.
				frameworkElement.Loaded -= OnFrameworkElementLoaded;
				frameworkElement.Loaded += OnFrameworkElementLoaded;
				return;
			}


			var targetUiElement = uiElement as TextBox ?? uiElement.EnumerateVisualDescendantsDepthFirst().OfType<TextBox>().FirstOrDefault() ?? uiElement;
			if ((bool)e.NewValue)
				targetUiElement.KeyDown += OnKeyDown;
			else
				targetUiElement.KeyDown -= OnKeyDown;
		}

		private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
		{
			var frameworkElement = (FrameworkElement)sender;
			frameworkElement.Loaded -= OnFrameworkElementLoaded;
			// The old value is just the negation of the current one, since the callback reads only
			// the new value.
			OnIsEnabledChanged(frameworkElement, new DependencyPropertyChangedEventArgs(IsEnabledProperty, !GetIsEnabled(frameworkElement), GetIsEnabled(frameworkElement)));
		}

		private static void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return;
			// The source, not the sender, is where focus moves from, so a nested element under the
			// hooked target is handled.
			var targetUiElement = e.Source as UIElement;
			if (targetUiElement == null)
				return;
			// A TextBox with an invalid Text binding keeps focus so the user can correct the
			// entry.
			if (targetUiElement is TextBox textBox && textBox.GetBindingExpression(TextBox.TextProperty) is { HasError: true })
				return;
			targetUiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
	}
}
