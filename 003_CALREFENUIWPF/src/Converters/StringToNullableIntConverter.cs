/*
 * Shows an int as text and parses text back; Convert gives null for anything that is not an int.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
  [ValueConversion(typeof(string), typeof(int?))]
  public class StringToNullableIntConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is string))
      {
        return DependencyProperty.UnsetValue;
      }

      string strValue = (string)value;
      // Blank text clears the value to null. Text that int.TryParse rejects, such as 12a, or a
      // non-string gives UnsetValue, which leaves the source unchanged. TryParse here ignores the
      // culture argument.
      if (string.IsNullOrWhiteSpace(strValue))
      {
        return null;
      }

      if (!int.TryParse(strValue, out int intValue))
        return DependencyProperty.UnsetValue;
      return intValue;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      int intValue;
      if (value is int)
      {
        intValue = (int)value;
      }
      else
      {
        return null;
      }

      return new int?(intValue).ToString();
    }
  }
}
