namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Definition of the priority corresponding to situations whether a measurement can/could/should be delayed or not.
  /// </summary>
  public enum MeasurementPointPriority
  {
    /// <summary>
    /// A measurement on demand that can be delayed without negative impact.
    /// </summary>
    Low,

    /// <summary>
    /// A regular measurement without special characteristics.
    /// </summary>
    Normal,

    /// <summary>
    /// A measurement that should not be delayed since there might be negative impact.
    /// </summary>
    High
  }
}
