/*
 * Shows a Velocity as text and parses text such as 12.5 mm/s back into one. Convert remembers the
 * unit of the last value shown in DefaultUnit. ConvertBack falls back to that unit when the typed
 * text names none, so one instance keeps state between calls.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CALREFEN.Math;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.Converters
{
  [ValueConversion(typeof(Velocity), typeof(string))]
  public class VelocityConverter : IValueConverter
  {
    public VelocityUnit DefaultUnit { get; set; }

    public VelocityConverter()
    {
      DefaultUnit = VelocityUnit.mPerMin;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;

      Velocity velocity = (Velocity)value;
      // If one instance serves several bindings, the unit of whichever value was converted last
      // wins.
      DefaultUnit = velocity.Unit;
      return velocity.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;

      string stringValue = value.ToString().Trim();

      string[] stringParts = stringValue.Split('/');
      stringValue = stringParts[0].Trim();

      string suffix = stringValue;
      // Only a part after a single slash starting with s, such as /s or /sec, selects per second;
      // no slash or any other text means per minute.
      bool velocity = stringParts.Length == 2 && stringParts[1].Trim().StartsWith("s", StringComparison.OrdinalIgnoreCase);

      VelocityUnit unit = DefaultUnit;

      // mm, cm and µm are tested before m because they also end in m.
      if (stringValue.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
      {
        suffix = stringValue.Substring(0, stringValue.Length - 2);
        unit = velocity ? VelocityUnit.mmPerSec : VelocityUnit.mmPerMin;
      }
      else if (stringValue.EndsWith("cm", StringComparison.OrdinalIgnoreCase))
      {
        suffix = stringValue.Substring(0, stringValue.Length - 2);
        unit = velocity ? VelocityUnit.cmPerSec : VelocityUnit.cmPerMin;
      }
      else if (stringValue.EndsWith("µm", StringComparison.OrdinalIgnoreCase))
      {
        suffix = stringValue.Substring(0, stringValue.Length - 2);
        unit = velocity ? VelocityUnit.umPerSec : VelocityUnit.umPerMin;
      }
      else if (stringValue.EndsWith("m", StringComparison.OrdinalIgnoreCase))
      {
        suffix = stringValue.Substring(0, stringValue.Length - 1);
        unit = velocity ? VelocityUnit.mPerSec : VelocityUnit.mPerMin;
      }
      else if (stringValue.EndsWith("inch", StringComparison.OrdinalIgnoreCase) ||
          stringValue.EndsWith("in", StringComparison.OrdinalIgnoreCase) ||
          stringValue.EndsWith("\""))
      {
        // The cut length follows the matched spelling: 1 for ", 2 for in, otherwise 4 for inch.
        suffix = stringValue.Substring(0, stringValue.Length - (stringValue.EndsWith("\"") ? 1 : (stringValue.EndsWith("in", StringComparison.OrdinalIgnoreCase) ? 2 : 4)));
        unit = velocity ? VelocityUnit.inPerSec : VelocityUnit.inPerMin;
      }
      else if (stringValue.EndsWith("feet", StringComparison.OrdinalIgnoreCase) ||
          stringValue.EndsWith("ft", StringComparison.OrdinalIgnoreCase) ||
          stringValue.EndsWith("'"))
      {
        suffix = stringValue.Substring(0, stringValue.Length - (stringValue.EndsWith("'") ? 1 : (stringValue.EndsWith("ft", StringComparison.OrdinalIgnoreCase) ? 2 : 4)));
        unit = velocity ? VelocityUnit.ftPerSec : VelocityUnit.ftPerMin;
      }

      suffix = suffix.Trim();
      var doubleValue = suffix.ToDoubleAdvanced();
      if (doubleValue.HasValue)
      {
        return new Velocity(doubleValue.Value, unit);
      }

      return null;
    }
  }
}
