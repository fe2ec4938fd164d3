using System;
using System.Globalization;

namespace CALREFEN.UI.WPF.ResultView
{
  /// <summary>
  /// Provides extensions for <see cref="IComparable"/> types, primarily for converting them to double
  /// </summary>
  internal static class IComparableExtensions
  {
    /// <summary>
    /// Converts an IComparable to a double
    /// </summary>
    /// <param name="c">The IComparable</param>
    internal static double ToDouble(this IComparable c)
    {
      // Fast path: a boxed double needs no conversion.
      if (c is double dbl)
      {
        return dbl;
      }
      return ComparableUtil_ToDouble(c);
    }

    internal static double ComparableUtil_ToDouble(System.IComparable comparable)
    {
      // DateTime and TimeSpan map to their tick counts, so times are ordered on a linear axis. Any
      // other type goes through Convert with the invariant culture and throws if it is not
      // convertible.
      if (comparable is DateTime time1)
      {
        return time1.Ticks;
      }
      if (comparable is TimeSpan time2)
      {
        return time2.Ticks;
      }
      return System.Convert.ToDouble(comparable, CultureInfo.InvariantCulture);
    }
  }
}
