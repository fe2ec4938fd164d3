/*
 * Exchanges two int or two double variables in place through ref parameters, using a temporary.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.ResultView
{
  /// <summary>
  /// Provides helpers for swapping numeric values
  /// </summary>
  public static class NumberUtil
  {
    public static void Swap(ref int value1, ref int value2)
    {
      int temp = value2;
      value2 = value1;
      value1 = temp;
    }

    public static void Swap(ref double value1, ref double value2)
    {
      double temp = value2;
      value2 = value1;
      value1 = temp;
    }
  }
}
