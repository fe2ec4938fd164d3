/*
 * Zig-zag preset that, unlike the other Q presets here, reports a settable conveyor speed instead
 * of zero, and adds zig-zag count options and a traverse start position.
 */
using System;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {

  [Serializable]
  public class QZigZagPreset : Preset {

    public int NumberOfMeasurementPointsFromBorder;
    public int NumberOfMeasurementPointsFromCenter;
    public bool Flip { get; set; }
    public bool IsNumberOfZigZagsDynamic { get; set; }
    public int NumberOfZigZags { get; set; }
    public bool ExtraZig { get; set; }
    public Velocity ConveyorSpeed { get; set; }
    public Length TraverseStartPosition { get; set; }
    public Length MeasureAreaBottomMargin { get; set; }
    public Length MeasureAreaTopMargin { get; set; }
    public Length MoveAreaBottomMargin { get; set; }
    public Length MoveAreaTopMargin { get; set; }

    public override Velocity GetConveyorSpeed() => ConveyorSpeed;

    /// <summary>
    /// Flip true gives start side 1, false gives -1.
    /// </summary>
    public override int GetStartSide() => Flip ? 1 : -1;
  }
}
