/*
 * Lets an element opt into fading driven by its own IsEnabled state: setting the attached bool to
 * true passes UIElement.IsEnabledProperty to FadeBehavior as its trigger, and setting it to false
 * clears that trigger.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Behaviors
{
	public static class IsEnabledFadeBehavior
	{
		/// <summary>
		/// The false default means the callback only runs on elements that set the property.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(IsEnabledFadeBehavior), new PropertyMetadata(false, OnIsEnabledPropertyChanged));
		public static bool GetIsEnabled(FrameworkElement obj)
		{
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(FrameworkElement obj, bool value)
		{
			obj.SetValue(IsEnabledProperty, value);
		}

		private static void OnIsEnabledPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			var fe = (FrameworkElement)s;
			// True gives FadeBehavior the element's own IsEnabledProperty as its trigger; false
			// clears the local value of FadeBehavior.TriggerProperty.
			if (e.NewValue is bool v && v)
			{
				FadeBehavior.SetTrigger(fe, UIElement.IsEnabledProperty);
			}
			else
			{
				fe.ClearValue(FadeBehavior.TriggerProperty);
			}
		}
	}
}
