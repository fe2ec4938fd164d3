/*
 * Combines a bound font size and color into a Style for SciChart DefaultTickLabel elements,
 * setting the font size and a frozen foreground brush. Unlike the axis title style, it leaves font
 * weight alone. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Abt.Controls.SciChart.Visuals.Axes;

namespace CALREFEN.UI.WPF.Converters {
    using Toolkit;

    public class FontSizeAndColorToDefaultTickLineStyleConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // A double must come first and a Color second, with exactly two values; otherwise the
            // result is null.
            if ((values.Length != 2) || ! (values[0] is double) || ! (values[1] is Color)) { return null; }
            var fontSize = (double)values[0];

            var color    = new SolidColorBrush((Color)values[1]);
            color.Freeze();

            var style = new Style(typeof(DefaultTickLabel));
            style.Setters.Add(new Setter(Control.FontSizeProperty, fontSize));
            style.Setters.Add(new Setter(Control.ForegroundProperty, color));

            return style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
