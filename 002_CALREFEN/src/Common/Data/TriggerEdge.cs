namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Defines the level of a digital input that should trigger the device.
  /// </summary>
  public enum TriggerEdge
  {
    /// <summary>
    /// A raising edge.
    /// </summary>
    Raising,

    /// <summary>
    /// A falling edge.
    /// </summary>
    Falling,

    /// <summary>
    /// Both edges.
    /// </summary>
    Both,

    /// <summary>
    /// Current level of input is high.
    /// </summary>
    High,

    /// <summary>
    /// Current level of input is low.
    /// </summary>
    Low
  }
}
