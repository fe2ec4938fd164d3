using System;
using System.ComponentModel;
namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describing a bit mask for the digital outputs 1-4.
  /// </summary>
  [Flags]
  public enum NibbleBitMask
  {
    /// <summary>
    /// 1000 - Digital out 1
    /// </summary>
    [Description("Bit 0")]
    Bit0 = 1,
    /// <summary>
    /// 0100 - Digital out 2
    /// </summary>
    [Description("Bit 1")]
    Bit1 = 2,
    /// <summary>
    /// 0010 - Digital out 3
    /// </summary>
    [Description("Bit 2")]
    Bit2 = 4,
    /// <summary>
    /// 0001 - Digital out 4
    /// </summary>
    [Description("Bit 3")]
    Bit3 = 8,
  };
}
