/*
 * Describes a trigger by name, start trigger type, trigger bits, whether the bits apply, and edge,
 * and compares instances by all five of these values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Properties;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Trigger info.
  /// </summary>
  [Serializable]
  public sealed class TriggerInfo : IEquatable<TriggerInfo>
  {
    public string Name { get; set; }
    public ProcessControllerStartTriggerType StartTriggerType { get; set; }
    public WordBitMask TriggerBits { get; set; }
    public bool HasTriggerBits { get; set; }
    public TriggerEdge TriggerOnChange { get; set; }

    public TriggerInfo()
    {
    }

    /// <summary>
    /// TriggerOnChange is not set here and keeps its enum default, 0, until assigned.
    /// </summary>
    public TriggerInfo(string name, ProcessControllerStartTriggerType startTriggerType, bool hasTriggerBits, WordBitMask triggerBits)
    {
      Name = name;
      StartTriggerType = startTriggerType;
      HasTriggerBits = hasTriggerBits;
      TriggerBits = triggerBits;
    }

    /// <summary>
    /// Compares to another trigger info.
    /// </summary>
    /// <param name="r">The right value.</param>
    /// <returns>True if equals.</returns>
    public bool Equals(TriggerInfo r)
    {
      // A null argument gives false; Name uses ordinal string equality, so case matters, and
      // TriggerBits is compared with the == operator.
      return r != null
             && Name == r.Name
             && StartTriggerType == r.StartTriggerType
             && TriggerBits == r.TriggerBits
             && HasTriggerBits == r.HasTriggerBits
             && TriggerOnChange == r.TriggerOnChange;
    }
  }
}
