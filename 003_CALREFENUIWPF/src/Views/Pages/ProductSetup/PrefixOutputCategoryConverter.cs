/*
 * Formats a bound value as a localized "Outputs : {value}" label, passing the format through
 * Localize before inserting the value's ToString text. Null stays null, and converting back always
 * yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup {
	public class PrefixOutputCategoryConverter : IValueConverter {
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
			if(value == null) {
				return null;
			}

			var stringValue = value.ToString();

			return string.Format("Outputs : {0}".Localize(), stringValue);
		}

		public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
			return null;
		}
	}
}
