/*
 * Maps text to a nullable bool and back. "true" or "false" in any letter case gives true or false,
 * and any other text or null gives null. ConvertBack returns the value's ToString, so true becomes
 * "True".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
  [ValueConversion(typeof(string), typeof(bool))]
  public class StringToNullableBooleanConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;
      return value.ToString();
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value != null ? value.ToString().Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase) ? true : value.ToString().Equals(false.ToString(), StringComparison.InvariantCultureIgnoreCase) ? false : (bool?)null : null;
    }
  }
}
