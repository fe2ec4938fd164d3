/*
 * Builds a Style for Line shapes whose stroke is a brush made from the bound Color. Input that is
 * not a Color gives null. Conversion runs one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CALREFEN.UI.WPF.Converters {
    using System.Diagnostics.CodeAnalysis;

    [ValueConversion(typeof(Color), typeof(Style))]
    public class ColorToLineStyleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if ((value is Color) == false) { return null; }

            var brush = new SolidColorBrush((Color)value);
            // Freezing makes the brush immutable, so it can be shared across threads and WPF skips
            // change tracking for it.
            brush.Freeze();

            // A new style object is built on each call.
            var style = new Style(typeof(Line));
            style.Setters.Add(new Setter(Shape.StrokeProperty, brush));

            return style;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        [SuppressMessage("ReSharper", "ConstantNullCoalescingCondition")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
