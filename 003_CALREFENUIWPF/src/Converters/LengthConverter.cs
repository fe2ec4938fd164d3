/*
 * Shows a Length value as text and parses typed text back into a Length, honoring a unit suffix or
 * falling back to a default unit. Convert records the unit of the shown value in DefaultUnit, so a
 * bare number typed afterwards keeps the unit that was displayed. The instance therefore holds
 * state between calls.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CALREFEN.Math;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.Converters
{
    [ValueConversion(typeof(Length), typeof(string))]
    public class LengthConverter : IValueConverter
    {
        public LengthConverter()
        {
            // Until Convert has run, a bare number is read as millimeters.
            DefaultUnit = LengthUnit.Millimeter;
        }

        public LengthUnit DefaultUnit { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The cast throws InvalidCastException for a non-null value that is not a Length.
            var length = (Length)value;
            // This is a side effect: the next ConvertBack on this instance uses this unit when the
            // text has no suffix.
            DefaultUnit = length.Unit;
            return length.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            var str = value.ToString().Trim();
            var valueSpan = str;
            var unit = DefaultUnit;
            // The two-letter metric suffixes are tested before the plain "m", since they all end
            // in "m". For example, "12 mm" matches here, leaving "12 " and millimeters, and does
            // not match the meter branch.
            if (str.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
            {
                valueSpan = str[..^2];
                unit = LengthUnit.Millimeter;
            }
            else if (str.EndsWith("cm", StringComparison.OrdinalIgnoreCase))
            {
                valueSpan = str[..^2];
                unit = LengthUnit.Centimeter;
            }
            else if (str.EndsWith("µm", StringComparison.OrdinalIgnoreCase))
            {
                valueSpan = str[..^2];
                unit = LengthUnit.Micrometer;
            }
            else if (str.EndsWith("m", StringComparison.OrdinalIgnoreCase))
            {
                valueSpan = str[..^1];
                unit = LengthUnit.Meter;
            }
            else if (str.EndsWith("inch", StringComparison.OrdinalIgnoreCase) || str.EndsWith("in", StringComparison.OrdinalIgnoreCase) || str.EndsWith("\""))
            {
                // The cut length follows the suffix that matched. "3\"" loses 1 character, "3in"
                // loses 2, and "5 inch" loses 4, because "inch" ends in "ch" and not in "in".
                valueSpan = str[..^(str.EndsWith("\"") ? 1 : str.EndsWith("in", StringComparison.OrdinalIgnoreCase) ? 2 : 4)];
                unit = LengthUnit.Inch;
            }
            else if (str.EndsWith("feet", StringComparison.OrdinalIgnoreCase) || str.EndsWith("ft", StringComparison.OrdinalIgnoreCase) || str.EndsWith("'"))
            {
                // As above, "'" loses 1 character, "ft" loses 2 and "feet" loses 4.
                valueSpan = str[..^(str.EndsWith("'") ? 1 : str.EndsWith("ft", StringComparison.OrdinalIgnoreCase) ? 2 : 4)];
                unit = LengthUnit.Foot;
            }
            valueSpan = valueSpan.Trim();
            // A null parse result, as for empty or non-numeric text, falls through and returns
            // null.
            if (valueSpan.ToDoubleAdvanced(parseNumberStyles: NumberStyles.Any) is double amount)
            {
                return new Length(amount, unit);
            }
            else
            {
                return null;
            }
        }
    }
}
