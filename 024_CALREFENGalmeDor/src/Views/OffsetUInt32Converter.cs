/*
 * Binding converter that shows a uint as text shifted by Offset and parses edited text back by
 * removing the offset. A source value that is not a uint displays as null, and null text converts
 * back to null. Text that does not parse, or that would fall below zero once the offset is
 * removed, returns UnsetValue so the source keeps its value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.GalmeDor.Views
{
    [ValueConversion(typeof(uint), typeof(string))]
    class OffsetUInt32Converter : IValueConverter
    {
        public int Offset { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is uint))
            {
                return null;
            }

            // Adding uint and int gives a long, so the sum cannot wrap. For example, value 0 with
            // Offset 1 shows "1", and with Offset -1 it shows "-1".
            return ((uint)value + this.Offset).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;
            if (stringValue == null) 
            {
                return null;
            }
            uint parsedValue;
            // When parsing fails, the input is rejected.
            if (!uint.TryParse(stringValue, NumberStyles.Any, culture, out parsedValue))
            {
                return DependencyProperty.UnsetValue;
            }
            // The subtraction is done as long so that results below zero can be rejected. For
            // example, with Offset 1, "5" gives 4, while "0" gives -1 and is rejected.
            long difference = (long)parsedValue - this.Offset;
            if (difference < 0)
            {
                return DependencyProperty.UnsetValue;
            }
            return (uint)difference;
        }
    }
}
