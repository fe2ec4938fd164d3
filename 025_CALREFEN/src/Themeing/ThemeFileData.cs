/*
 * Holds what XmlSerializer stores in a theme file: the key of the base theme, and the local values
 * as serialized XAML.
 */
using System;

namespace CALREFEN.Themeing
{
  [Serializable]
  public class ThemeFileData
  {
    // ================================================================================
    // BasedOn

    public string BasedOn { get; set; }

    // ================================================================================
    // LocalValuesDictionary

    public string LocalValuesDictionary { get; set; }
  }
}
