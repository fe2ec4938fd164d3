/*
 * Combines a bound font size and color into a Style for SciChart axis titles. The style sets the
 * font size, a frozen foreground brush and normal font weight. The converter works one way only,
 * because ConvertBack throws.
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

    public class FontSizeAndColorToAxisTitleStyleConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // Exactly two values are expected, a double first and a Color second. Any other shape
            // or type of input, including DependencyProperty.UnsetValue, gives null.
            if ((values.Length != 2) || ! (values[0] is double) || ! (values[1] is Color)) { return null; }
            var fontSize = (double)values[0];
            var color    = new SolidColorBrush((Color)values[1]);
            color.Freeze();

            var style = new Style(typeof(AxisTitle));
            style.Setters.Add(new Setter(Control.FontSizeProperty, fontSize));
            style.Setters.Add(new Setter(Control.ForegroundProperty, color));
            style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Normal));
            return style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
