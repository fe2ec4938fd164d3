/*
 * Value converter that breaks into the debugger on each conversion in either direction, then
 * passes the value through unchanged.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using System.Globalization;

namespace CALREFEN.UI.WPF
{
	public class WPFBindingDebugger : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}
	}
}
