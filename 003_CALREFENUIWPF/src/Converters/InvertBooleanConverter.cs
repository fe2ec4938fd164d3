using System;
using System.Globalization;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    /// <summary>
    /// Negates a bool both ways; anything that is not true counts as false.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter {
        public static readonly InvertBooleanConverter Instance = new InvertBooleanConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return !(value is bool b && b);
        }
    }
}
