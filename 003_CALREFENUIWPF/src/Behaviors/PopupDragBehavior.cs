/*
 * Lets the user drag a Popup with the left mouse button through the attached IsEnabled bool.
 * Enabling hooks MouseDown, which records the pointer position relative to the popup, and
 * MouseMove, which shifts the popup's offsets by how far the pointer moved since the last recorded
 * point. Disabling unhooks both and clears the stored position.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Behaviors
{
	public static class PopupDragBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(PopupDragBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
		/// <summary>
		/// The last pointer position from GetPosition(popup), stored per popup so several popups
		/// drag independently.
		/// </summary>
		private static readonly DependencyProperty LastMousePosProperty = DependencyProperty.RegisterAttached("LastMousePos", typeof(Point), typeof(PopupDragBehavior));
		public static bool GetIsEnabled(Popup obj)
		{
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(Popup obj, bool value)
		{
			obj.SetValue(IsEnabledProperty, value);
		}
		private static void OnIsEnabledChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is not Popup popup)
				return;
			if ((bool)e.NewValue)
			{
				popup.MouseDown += PopupMouseDown;
				popup.MouseMove += PopupMouseMove;
			}
			else
			{
				popup.MouseDown -= PopupMouseDown;
				popup.MouseMove -= PopupMouseMove;
				// Clearing the stored position means a later drag starts from a fresh MouseDown
				// point, not from the last drag.
				popup.ClearValue(LastMousePosProperty);
			}
		}
		private static void PopupMouseDown(object sender, MouseButtonEventArgs e)
		{
			SetLastMousePos((Popup)sender, e.GetPosition((Popup)sender));
		}

		private static void PopupMouseMove(object sender, MouseEventArgs e)
		{
			// Moves without the left button held are ignored, so hovering does not shift the
			// popup.
			if (e.LeftButton != MouseButtonState.Pressed)
				return;
			var popup = (Popup)sender;
			var last = GetLastMousePos(popup);
			var current = e.GetPosition(popup);
			// The handler is detached while both offsets are written and reattached after, so it
			// does not run again inside that update.
			popup.MouseMove -= PopupMouseMove;
			// For example, last (10, 20) and current (15, 18) add 5 to HorizontalOffset and -2 to
			// VerticalOffset.
			popup.HorizontalOffset += current.X - last.X;
			popup.VerticalOffset += current.Y - last.Y;
			popup.MouseMove += PopupMouseMove;
			// Storing the current point makes the next move measure its delta from here, not from
			// the original press.
			SetLastMousePos(popup, current);
		}
		private static Point GetLastMousePos(Popup obj)
		{
			return (Point)obj.GetValue(LastMousePosProperty);
		}

		private static void SetLastMousePos(Popup obj, Point value)
		{
			obj.SetValue(LastMousePosProperty, value);
		}
	}
}
