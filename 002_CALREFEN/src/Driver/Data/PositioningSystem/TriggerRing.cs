/*
 * Detector ring layout compared field by field, with the hash taken only from the measurement unit
 * name.
 */
using System;
using CALREFEN.Math;
using CALREFEN.Common;
using System.Linq;
using CALREFEN.FrameworkTypes;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem {
  [Serializable]
  public class TriggerRing : IEquatable<TriggerRing> {
    public string MeasurementUnitName { get; set; }
    public Length DetectorSpotDiameter { get; set; }
    public Point[] DetectorPositionsMm { get; set; }

    public override int GetHashCode() => MeasurementUnitName == null ? 0 : MeasurementUnitName.GetHashCode();

    public override bool Equals(object obj) {
      if (obj == this) { return true; }
      if (obj == null) { return false; }
      return Equals(obj as TriggerRing);
    }

    /// <summary>
    /// Names use object.Equals, so two nulls match; detector positions match when both arrays are
    /// the same reference or both null, or when both are non-null and hold equal points in the same
    /// order.
    /// </summary>
    public bool Equals(TriggerRing r) =>
      r != null
      && object.Equals(this.MeasurementUnitName, r.MeasurementUnitName)
      && this.DetectorSpotDiameter == r.DetectorSpotDiameter
      && (this.DetectorPositionsMm == r.DetectorPositionsMm
          || this.DetectorPositionsMm != null && r.DetectorPositionsMm != null && this.DetectorPositionsMm.SequenceEqual(r.DetectorPositionsMm));
  }
}
