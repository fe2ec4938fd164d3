/*
 * Start-trigger descriptions compared by value: a base trigger identified by its TriggerInfo, and
 * a ring variant that also compares its TriggerRing.
 */
using System;
using CALREFEN.Math;
using CALREFEN.Common;
using CALREFEN.FrameworkTypes;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem {
  [Serializable]
  [System.Runtime.Serialization.KnownType(typeof(RingStartTrigger))]
  [System.Xml.Serialization.XmlInclude(typeof(RingStartTrigger))]
  public class StartTrigger : IEquatable<StartTrigger> {

    public TriggerInfo Info { get; set; }

    /// <summary>
    /// Hashes only the info's Name, giving 0 when Info or Name is null.
    /// </summary>
    public override int GetHashCode() => this.Info == null || this.Info.Name == null ? 0 : this.Info.Name.GetHashCode();

    public override bool Equals(object obj) {
      if (obj == this) { return true; }
      if (obj == null) { return false; }
      return Equals(obj as StartTrigger);
    }

    /// <summary>
    /// Runtime types must match exactly, so a plain StartTrigger never equals a RingStartTrigger;
    /// Info matches when both references are the same, including both null, or when Info.Equals
    /// agrees.
    /// </summary>
    public virtual bool Equals(StartTrigger r) =>
      r != null
      && this.GetType() == r.GetType()
      && (this.Info == r.Info || this.Info != null && this.Info.Equals(r.Info));

  }

  [Serializable]
  public class RingStartTrigger : StartTrigger {

    public TriggerRing Ring { get; set; }

    public override bool Equals(StartTrigger r) =>
      r is RingStartTrigger rt
      && base.Equals(r)
      && (this.Ring == rt.Ring || this.Ring != null && this.Ring.Equals(rt.Ring));
  }
}
