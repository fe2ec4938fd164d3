/*
 * Converts a bound Color into a SolidColorBrush and back again.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CALREFEN.UI.WPF {
    /// <summary>
    /// Turns a colour into a frozen solid brush; anything else gives null.
    /// </summary>
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class ColorToBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if ((value is Color) == false) { return null; }

            var brush = new SolidColorBrush((Color)value);
            // Freezing makes the brush read-only, so WPF can skip change tracking and other
            // threads can use it.
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Converting back yields the brush's colour, or null for null or a brush that is not
            // solid.
            return (value as SolidColorBrush)?.Color;
        }
    }
}
