namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describes the types of check results returned by IInstanceMaintenance
  /// </summary>
  public enum ModelCheckResultType
  {
    /// <summary>
    /// An error (must be solved)
    /// </summary>
    Error,
    /// <summary>
    /// A warning (might lead to problems, strongly advised to be solved)
    /// </summary>
    Warning,
    /// <summary>
    /// Might be uncritical, but operator should check
    /// </summary>
    Information
  }
}
