using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Converters {
    /// <summary>
    /// Combines a colour (first value) and an opacity (second value) into a colour whose alpha is
    /// scaled by the opacity.
    /// </summary>
    public class ColorAndOpacityToColorConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values.Length < 2 || (values[0] is Color) == false) { return DependencyProperty.UnsetValue; }

            var color = (Color)values[0];
            var opacity = values[1] is double d ? d : 1.0;
            color.A = (byte)System.Math.Round(color.A * System.Math.Max(0.0, System.Math.Min(1.0, opacity)));
            return color;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
