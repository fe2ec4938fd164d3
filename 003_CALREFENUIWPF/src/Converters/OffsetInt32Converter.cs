/*
 * Shows an integer shifted by Offset and removes the shift again when text is typed back. For
 * example, with Offset 1 a stored 0 shows as "1", and typing "5" stores 4.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
    [ValueConversion(typeof(int), typeof(string))]
    public class OffsetInt32Converter : IValueConverter
    {
        public int Offset { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-integer values, including null and boxed long, produce null text.
            if (value is not int valueInt)
            {
                return null;
            }
            return (valueInt + Offset).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            if (str == null)
            {
                return null;
            }
            // Text that does not parse is rejected, leaving the source unchanged.
            if (!int.TryParse(str, NumberStyles.Any, culture, out int valueInt))
            {
                return DependencyProperty.UnsetValue;
            }
            return valueInt - Offset;
        }
    }
}
