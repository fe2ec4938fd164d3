using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors
{
	/// <summary>
	/// Exposes a PasswordBox's Password to data binding through BoundPassword, which binds two-way
	/// by default; BindPassword must be true for either direction to sync.
	/// </summary>
	public static class PasswordBoxUtilities
	{
		public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxUtilities), new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged){ BindsTwoWayByDefault = true });

		public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxUtilities), new PropertyMetadata(false, OnBindPasswordChanged));

		private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxUtilities), new PropertyMetadata(false));

		private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not PasswordBox box)
				return;
			// only handle this event when the property is attached to a PasswordBox
			// and when the BindPassword attached property has been set to true
			if (!GetBindPassword(d))
				return;
			// avoid recursive updating by ignoring the box's changed event
			box.PasswordChanged -= HandlePasswordChanged;
			var newPassword = (string)e.NewValue;
			// While HandlePasswordChanged is pushing the box's value out, the echoed change is not
			// written back into the box.
			if (!GetUpdatingPassword(box))
				box.Password = newPassword;
			// Removing before adding leaves exactly one subscription.
			box.PasswordChanged += HandlePasswordChanged;
		}

		private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			// when the BindPassword attached property is set on a PasswordBox,
			// start listening to its PasswordChanged event
			if (dp is not PasswordBox box)
				return;
			// Both values are read, so going from true to false unsubscribes and going from false
			// to true subscribes once.
			bool wasBound = (bool)(e.OldValue);
			bool needToBind = (bool)(e.NewValue);
			if (wasBound)
				box.PasswordChanged -= HandlePasswordChanged;
			if (needToBind)
				box.PasswordChanged += HandlePasswordChanged;
		}

		/// <summary>
		/// The flag brackets the write, because OnBoundPasswordChanged runs synchronously inside
		/// SetBoundPassword and must know the value came from the box.
		/// </summary>
		private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
		{
			var box = sender as PasswordBox;
			// set a flag to indicate that we're updating the password
			SetUpdatingPassword(box, true);
			// push the new password into the BoundPassword property
			SetBoundPassword(box, box.Password);
			SetUpdatingPassword(box, false);
		}

		public static void SetBindPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(BindPassword, value);
		}

		public static bool GetBindPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(BindPassword);
		}

		public static string GetBoundPassword(DependencyObject dp)
		{
			return (string)dp.GetValue(BoundPassword);
		}

		public static void SetBoundPassword(DependencyObject dp, string value)
		{
			dp.SetValue(BoundPassword, value);
		}

		private static bool GetUpdatingPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(UpdatingPassword);
		}

		private static void SetUpdatingPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(UpdatingPassword, value);
		}
	}
}
