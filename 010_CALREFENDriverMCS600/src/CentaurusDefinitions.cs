namespace CALREFEN.Driver.MCS600
{
  /// <summary>
  /// Fixed slot numbers of the MCS600 frame. The internal digital inputs sit on the frame's own
  /// board, whose general slot information the frame also reads from slot 0 (chosen value: the
  /// driver header that defines it is not at hand).
  /// </summary>
  public static class CentaurusDefinitions
  {
    public const uint INTERN_INPUT_SLOT_70PLC = 0;
  }
}
