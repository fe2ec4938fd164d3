namespace CALREFEN.Driver.MCS600
{
  /// <summary>
  /// Category names under which the MCS600 hardware objects list their properties; they are the
  /// same texts the other drivers write in their Property attributes.
  /// </summary>
  public static class PropertyCategoryType
  {
    public const string HardwareReference = "Hardware Reference";
  }
}
