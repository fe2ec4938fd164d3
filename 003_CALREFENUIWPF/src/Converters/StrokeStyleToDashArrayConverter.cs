/*
 * Turns a StrokeStyle into a dash pattern for a WPF stroke. Dotted, Slashed and SlashDotted return
 * one of three shared arrays. Solid, unknown values and non-StrokeStyle input return null, meaning
 * no dashes. It is one-way; ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.Converters
{
  [ValueConversion(typeof(StrokeStyle), typeof(double[]))]
  public class StrokeStyleToDashArrayConverter : IValueConverter
  {
    /// <summary>
    /// Lengths are multiples of stroke thickness in WPF; 2, 1 draws dashes twice as long as their
    /// gaps.
    /// </summary>
    public static readonly double[] DottedDashArray = new double[] { 2d, 1d };
    public static readonly double[] SlashedDashArray = new double[] { 4d, 1d };
    public static readonly double[] SlashDottedDashArray = new double[] { 4d, 1d, 2d, 1d };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is StrokeStyle))
      {
        return null;
      }

      switch ((StrokeStyle)value)
      {
        case StrokeStyle.Solid:
          return null;
        case StrokeStyle.Dotted:
          return DottedDashArray;
        case StrokeStyle.Slashed:
          return SlashedDashArray;
        case StrokeStyle.SlashDotted:
          return SlashDottedDashArray;
        default:
          return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
