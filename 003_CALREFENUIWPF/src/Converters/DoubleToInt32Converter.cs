using System;
using System.Globalization;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    /// <summary>
    /// Rounds a double to the nearest int; anything else passes through unchanged.
    /// </summary>
    [ValueConversion(typeof(double), typeof(int))]
    public class DoubleToInt32Converter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is double d ? (int)System.Math.Round(d) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is int i ? (double)i : value;
        }
    }
}
