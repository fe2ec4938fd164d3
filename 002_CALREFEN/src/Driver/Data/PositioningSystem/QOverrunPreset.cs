/*
 * Preset holding overrun segment geometry in millimetres, lateral positions and traverse speed,
 * with conveyor speed fixed at zero.
 */
using System;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {
  [Serializable]
  public class QOverrunPreset : Preset {

    public override Velocity GetConveyorSpeed() => new Velocity(0, VelocityUnit.MeterPerSecond);

    /// <summary>
    /// Start side is always 1, whatever the other settings.
    /// </summary>
    public override int GetStartSide() => 1;

    public double SegmentOffsetMm { get; set; }
    public double SegmentLengthMm { get; set; }
    public double[] LateralPositionsMm { get; set; }
    public Velocity TraverseSpeed { get; set; }
  }
}
