/*
 * Runs an ICommand when Enter is pressed, through the attached Command property. Setting the
 * property on an element that is not yet loaded defers the work to its Loaded event. After that it
 * hooks KeyDown on a single target: the element itself if it is a TextBox, else its first TextBox
 * descendant in depth-first visual order, else the element. On Enter the handler finds the command
 * on the sender or its nearest visual ancestor and executes it with a null parameter if CanExecute
 * allows.
 */
using CALREFEN.UI.WPF.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace CALREFEN.UI.WPF.Behaviors
{
	public class InvokeCommandWhenEnterPressedBehavior
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(InvokeCommandWhenEnterPressedBehavior), new PropertyMetadata(null, OnCommandChanged));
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
			if (e.NewValue != null)
			{
				// Removing before adding leaves one subscription when one non-null command
				// replaces another.
				targetUiElement.KeyDown -= OnKeyDown;
				targetUiElement.KeyDown += OnKeyDown;
			}
			else
				targetUiElement.KeyDown -= OnKeyDown;
		}

		private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
		{
			var frameworkElement = (FrameworkElement)sender;
			frameworkElement.Loaded -= OnFrameworkElementLoaded;
			// Replays the change with a null old value and the current command, so a command
			// cleared before load ends with the handler removed.
			OnCommandChanged(frameworkElement, new DependencyPropertyChangedEventArgs(CommandProperty, null, GetCommand(frameworkElement)));
		}

		private static void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return;
			var targetUiElement = sender as UIElement;
			if (targetUiElement == null)
				return;
			var command = GetCommand(targetUiElement);
			// The handler may sit on a descendant TextBox that has no command of its own, so
			// visual parents are walked until one carries a non-null command or the root is
			// passed.
			for (DependencyObject current = targetUiElement; command == null && (current = VisualTreeHelper.GetParent(current)) != null;)
				command = (ICommand)current.GetValue(CommandProperty);
			if (command != null && command.CanExecute(null))
				command.Execute(null);
		}
	}
}
