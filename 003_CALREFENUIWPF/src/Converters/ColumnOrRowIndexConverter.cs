/*
 * Shifts an index so that First maps to zero, and doubles the result when AccountForSpacers is
 * set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    [ValueConversion(typeof(int), typeof(int))]
    public class ColumnOrRowIndexConverter : IValueConverter {
        public bool AccountForSpacers { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is not int ivalue) { return (int?)null; }
            // Example: with First at 1, the value 3 gives 2, or 4 with spacers. Input that is not
            // an int gives null.
            return AccountForSpacers ? (ivalue - First) * 2 : ivalue - First;
        }

        public int First { get; set; } = 1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
