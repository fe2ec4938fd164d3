using System;
using System.Globalization;
using System.Windows.Data;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Converters {
    using Toolkit;

    [ValueConversion(typeof(string), typeof(double))]
    public class AdvancedStringToDoubleConverter : IValueConverter {
        /// <summary>
        /// Displays with the localization culture, not the binding's culture argument; non-double
        /// input yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is double d ? d.ToString(LocalizeDictionary.Instance.Culture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            var s = value as string;
            if (string.IsNullOrEmpty(s)) { return null; }

            // When IsGarmerio is set, invariant format is tried first, so "1.5" parses as one and
            // a half even where comma is the decimal separator.
            if (UserInterface.IsGarmerio && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue)) { return doubleValue; }
            // Falls back to the localized culture with any number style; unparsable text yields
            // null rather than throwing.
            if (double.TryParse(s, NumberStyles.Any, LocalizeDictionary.Instance.Culture, out doubleValue)) { return doubleValue; }
            return null;
        }
    }
}
