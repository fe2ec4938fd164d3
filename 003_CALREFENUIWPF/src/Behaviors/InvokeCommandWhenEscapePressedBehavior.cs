/*
 * Runs an ICommand when Escape is pressed, through the attached Command property, with the same
 * deferral and target choice as the Enter behaviour. Until the element is loaded, setting the
 * property only subscribes to Loaded, which replays the change with the current command. The
 * target is the element if it is a TextBox, else its first TextBox descendant, else the element,
 * and its KeyDown gets the handler. On Escape the command is looked up from the sender upward
 * through the visual tree and executed with a null parameter if CanExecute allows.
 */
using CALREFEN.UI.WPF.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace CALREFEN.UI.WPF.Behaviors
{
	public class InvokeCommandWhenEscapePressedBehavior
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(InvokeCommandWhenEscapePressedBehavior), new PropertyMetadata(null, OnCommandChanged));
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
			// Unconditional removal first keeps a single KeyDown subscription however often the
			// command is reassigned.
			targetUiElement.KeyDown -= OnKeyDown;
			if (e.NewValue != null)
				targetUiElement.KeyDown += OnKeyDown;
			else
				targetUiElement.KeyDown -= OnKeyDown;
		}

		private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
		{
			var frameworkElement = (FrameworkElement)sender;
			frameworkElement.Loaded -= OnFrameworkElementLoaded;
			OnCommandChanged(frameworkElement, new DependencyPropertyChangedEventArgs(CommandProperty, null, GetCommand(frameworkElement)));
		}

		private static void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Escape)
				return;
			// The command may be set on an ancestor of the element that owns the handler.
			var targetUiElement = sender as DependencyObject;
			if (targetUiElement == null)
				return;
			ICommand command = null;
			// Checks the sender itself before each parent; the loop ends with a null command when
			// the visual root is passed without finding one.
			while (targetUiElement != null)
			{
				command = targetUiElement.GetValue(CommandProperty) as ICommand;
				if (command != null)
					break;
				targetUiElement = VisualTreeHelper.GetParent(targetUiElement);
			}
			if (command != null && command.CanExecute(null))
				command.Execute(null);
		}
	}
}
