/*
 * ConvertBack always returns null, so a two-way binding through this converter writes null back to
 * its source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
  [ValueConversion(typeof(System.Windows.Documents.FlowDocument), typeof(string))]
  public partial class StringToFlowDocumentConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
