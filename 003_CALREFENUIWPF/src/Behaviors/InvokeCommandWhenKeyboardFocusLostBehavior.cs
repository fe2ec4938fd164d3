/*
 * Runs an ICommand when the target loses keyboard focus, through the attached Command property.
 * Setting it on an unloaded element waits for Loaded, then picks the element if it is a TextBox,
 * else its first TextBox descendant, else the element, and hooks LostKeyboardFocus. When focus
 * leaves, a TextBox source first pushes its Text binding to the source. The command is then taken
 * from the nearest element at or above the source that has one.
 */
using CALREFEN.UI.WPF.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace CALREFEN.UI.WPF.Behaviors
{
	public class InvokeCommandWhenKeyboardFocusLostBehavior
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(InvokeCommandWhenKeyboardFocusLostBehavior), new PropertyMetadata(null, OnCommandChanged));
		public static ICommand GetCommand(UIElement uie)
		{
			return (ICommand)uie.GetValue(CommandProperty);
		}
		public static void SetCommand(UIElement uie, ICommand value)
		{
			uie.SetValue(CommandProperty, value);
		}

		private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement uiElement = (UIElement)d;

			if (uiElement is FrameworkElement frameworkElement && !frameworkElement.IsLoaded)
			{
				frameworkElement.Loaded += OnFrameworkElementLoaded;
				return;
			}


			var targetUiElement = uiElement as TextBox ?? uiElement.EnumerateVisualDescendantsDepthFirst().OfType<TextBox>().FirstOrDefault() ?? uiElement;
			// Always unhooks first, so reassigning a command leaves one subscription and a null
			// command leaves none.
			targetUiElement.LostKeyboardFocus -= OnLostKeyboardFocus;
			if (e.NewValue != null)
				targetUiElement.LostKeyboardFocus += OnLostKeyboardFocus;
		}

		private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
		{
			var frameworkElement = (FrameworkElement)sender;
			frameworkElement.Loaded -= OnFrameworkElementLoaded;
			OnCommandChanged(frameworkElement, new DependencyPropertyChangedEventArgs(CommandProperty, null, GetCommand(frameworkElement)));
		}
		private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// The event source is used rather than the sender, so the lookup starts from the
			// element that actually lost focus.
			var targetUiElement = e.Source as UIElement;
			if (targetUiElement == null)
				return;
			if (targetUiElement is TextBox textBox)
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			var commandOwner = targetUiElement;
			while (commandOwner != null && GetCommand(commandOwner) == null)
				commandOwner = VisualTreeHelper.GetParent(commandOwner) as UIElement;
			var command = commandOwner == null ? null : GetCommand(commandOwner);
			if (command != null && command.CanExecute(null))
				command.Execute(null);
		}
	}
}
