/*
 * Turns a Color into a frozen Pen that is Thickness wide. ConvertBack turns a pen back into a
 * color by reading its solid brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Converters {
    [ValueConversion(typeof(Color), typeof(Pen))]
    public class ColorToPenConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if ((value is Color) == false) { return null; }

            var brush = new SolidColorBrush((Color)value);
            brush.Freeze();

            var pen = new Pen(brush, Thickness);
            // Thickness is read on each call, so a change to it affects only pens made afterwards.
            pen.Freeze();

            return pen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Anything other than a Pen with a SolidColorBrush gives null.
            return (value as Pen)?.Brush is SolidColorBrush brush ? brush.Color : (object)null;
        }

        public double Thickness { get; set; } = 1.0;
    }
}
