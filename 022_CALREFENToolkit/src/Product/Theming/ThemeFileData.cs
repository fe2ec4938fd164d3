/*
 * Serializable pair of strings, BasedOn and LocalValuesDictionary, with an empty constructor for
 * serializers.
 */
using System;

namespace CALREFEN.Toolkit.Product.Theming
{
  [Serializable]
  public class ThemeFileData
  {
    public ThemeFileData()
    {
    }

    public string BasedOn { get; set; }
    public string LocalValuesDictionary { get; set; }
  }
}
