/*
 * Identifies a run by its RunId alone: instances with different Id or StartTime still compare
 * equal when their RunId matches, and the hash code comes from RunId as well.
 */
using System;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Base for simulation and test info.
  /// </summary>
  public class RunInfoBase : IEquatable<RunInfoBase>
  {
    public long? Id { get; set; }

    public Guid RunId { get; protected set; }

    /// <summary>
    /// Simulation/test/analysis starting time.
    /// </summary>
    public DateTime StartTime { get; set; }

    public RunInfoBase(Guid runId, DateTime startTime)
    {
      RunId = runId;
      StartTime = startTime;
    }

    #region IEquatable<RunInfoBase> Members
    public bool Equals(RunInfoBase other)
    {
      if (other is null) return false;
      if (ReferenceEquals(this, other)) return true;
      return RunId.Equals(other.RunId);
    }

    public override int GetHashCode()
    {
      return RunId.GetHashCode();
    }

    public static bool operator == (RunInfoBase left, RunInfoBase right)
    {
      return object.Equals(left, right);
    }

    public static bool operator != (RunInfoBase left, RunInfoBase right)
    {
      return !object.Equals(left, right);
    }

    /// <summary>
    /// Unlike Equals(RunInfoBase), this requires the exact same runtime type. The == and !=
    /// operators reach this method through object.Equals, and two nulls compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RunInfoBase)obj);
    }
    #endregion
  }
}
