using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
  public class SimpleArrayValueConverter<T> : IValueConverter
  {
    public bool ReturnEmptyArrayInsteadNull { get; set; }

    /// <summary>
    /// The bound collection type, e.g. List&lt;T&gt;; ConvertBack builds one from the parsed
    /// elements when a T[] is not one. Null gives a T[].
    /// </summary>
    public Type CollectionType { get; set; }

    /// <summary>
    /// Text is the element strings joined by the culture's list separator, for a T[] or any other
    /// collection of T such as a List&lt;T&gt;; a null value or any other runtime type gives null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is IEnumerable<T> items))
      {
        return null;
      }

      TypeConverter elementConverter = TypeDescriptor.GetConverter(typeof(T));
      if (elementConverter == null)
      {
        return DependencyProperty.UnsetValue;
      }

      try
      {
        CultureInfo cultureToUse = culture ?? CultureInfo.CurrentCulture;
        if (typeof(T) == typeof(double))
        {
          // Doubles bypass the TypeConverter and format with the culture directly, so 1.5 in a
          // German culture shows as "1,5".
          return string.Join(cultureToUse.TextInfo.ListSeparator, items.Cast<double>().Select(x => x.ToString(cultureToUse)).ToArray());
        }
        return string.Join(cultureToUse.TextInfo.ListSeparator, items.Cast<object>().Select(x => elementConverter.ConvertToString(null, cultureToUse, x)).ToArray());
      }
      catch (Exception)
      {
        return DependencyProperty.UnsetValue;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        // An empty or whitespace-only entry gives an empty array when ReturnEmptyArrayInsteadNull
        // is set, otherwise null.
        return ReturnEmptyArrayInsteadNull ? new T[0] : null;
      }

      CultureInfo cultureToUse = culture ?? CultureInfo.CurrentCulture;

      // Spaces, tabs, line breaks and the list separator all split, so "1; 2\n3" with ";" gives
      // three entries; a string element can never hold a space.
      string[] strings =
          value.ToString().Split(new[] { " ", "\t", "\n", "\r", cultureToUse.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);

      if (strings.Length == 0)
      {
        return ReturnEmptyArrayInsteadNull ? new T[0] : null;
      }

      TypeConverter elementConverter = TypeDescriptor.GetConverter(typeof(T));
      if (elementConverter == null)
      {
        return DependencyProperty.UnsetValue;
      }

      try
      {
        var array = strings.Select(x => elementConverter.ConvertFromString(null, cultureToUse, x)).Cast<T>().ToArray();
        return CollectionType == null || CollectionType.IsInstanceOfType(array) ? array : Activator.CreateInstance(CollectionType, new object[] { array });
      }
      catch (Exception)
      {
        // Any unparsable entry rejects the whole text; UnsetValue leaves the bound source
        // unchanged.
        return DependencyProperty.UnsetValue;
      }
    }
  }
}
