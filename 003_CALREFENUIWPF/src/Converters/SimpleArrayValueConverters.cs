/*
 * Supplies SimpleArrayValueConverter instances: four shared ones with default settings, and
 * CreateConverter, which builds one for an element type known only at run time.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
  public static class SimpleArrayValueConverters
  {
    public static readonly SimpleArrayValueConverter<double> DoubleArrayConverter = new SimpleArrayValueConverter<double>();
    public static readonly SimpleArrayValueConverter<uint> UInt32ArrayConverter = new SimpleArrayValueConverter<uint>();
    public static readonly SimpleArrayValueConverter<int> IntArrayConverter = new SimpleArrayValueConverter<int>();
    public static readonly SimpleArrayValueConverter<string> StringArrayConverter = new SimpleArrayValueConverter<string>();
    
    public static IValueConverter CreateConverter(Type arrayType, bool returnEmptyArrayInsteadNull)
    {
      if (!arrayType.IsArray || arrayType.GetArrayRank() != 1)
      {
        if (!arrayType.IsGenericType)
          return null;
      }
      // One-dimensional arrays use their element type; any other generic type uses its first type
      // argument, so List<int> and Dictionary<string, int> give int and string. Non-generic types
      // and multi-dimensional arrays give null.
      Type elementType = arrayType.IsArray ? arrayType.GetElementType() : arrayType.GetGenericArguments().FirstOrDefault();

      if (elementType == null)
        return null;

      Type converterType = typeof(SimpleArrayValueConverter<>).MakeGenericType(elementType);
      // Reflection is needed because the element type is only known at run time; the converter
      // must keep a public parameterless constructor and these property names.
      IValueConverter instance = (IValueConverter)converterType.GetConstructor(Type.EmptyTypes).Invoke(null);
      converterType.GetProperty("ReturnEmptyArrayInsteadNull").SetValue(instance, returnEmptyArrayInsteadNull);
      // CollectionType is set to the requested type, so ConvertBack returns a List<int> for
      // List<int> but the parsed int[] itself for int[].
      converterType.GetProperty("CollectionType").SetValue(instance, arrayType);
      return instance;
    }
  }
}
