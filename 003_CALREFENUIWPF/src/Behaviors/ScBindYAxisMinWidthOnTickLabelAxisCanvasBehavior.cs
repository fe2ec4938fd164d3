/*
 * Once the enabled element loads, gives every SciChart TickLabelAxisCanvas in its visual tree a
 * MinWidth taken from the theme value "YAxisMinWidth". Enabling subscribes to Loaded; the handler
 * unsubscribes itself, so the work runs once per enable.
 */
using Abt.Controls.SciChart.Themes;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Theming;
using System.Linq;
using System.Windows;

namespace CALREFEN.UI.WPF.Behaviors
{
	public static class ScBindYAxisMinWidthOnTickLabelAxisCanvasBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ScBindYAxisMinWidthOnTickLabelAxisCanvasBehavior), new UIPropertyMetadata(false, OnIsEnabledPropertyChanged));
		public static bool GetIsEnabled(FrameworkElement obj)
		{
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(FrameworkElement obj, bool value)
		{
			obj.SetValue(IsEnabledProperty, value);
		}
		private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var del = (FrameworkElement)d;
			if ((bool)e.NewValue)
				del.Loaded += Fwe_Loaded;
			else
				del.Loaded -= Fwe_Loaded;
		}

		private static void Fwe_Loaded(object sender, RoutedEventArgs e)
		{
			var fwe = (FrameworkElement)sender;
			fwe.Loaded -= Fwe_Loaded;
			// Canvases whose MinWidth is already bound keep that binding; the rest are collected
			// with ToList first, then each gets a ThemeLookupExtension binding.
			fwe.EnumerateVisualDescendantsDepthFirst().OfType<TickLabelAxisCanvas>().ToList().Where(x => x.GetBindingExpression(FrameworkElement.MinWidthProperty) == null)
						  .ForEach(x => x.SetBinding(FrameworkElement.MinWidthProperty, new ThemeLookupExtension("YAxisMinWidth")));
		}
	}
}
