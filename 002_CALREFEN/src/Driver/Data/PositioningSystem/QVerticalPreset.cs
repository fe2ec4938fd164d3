/*
 * Vertical preset whose point counts are split into border and center counts, with traverse speed
 * and measure and move area margins; conveyor speed is always zero.
 */
using System;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {

  [Serializable]
  public class QVerticalPreset : Preset {

    public int NumberOfMeasurementPointsFromBorder;
    public int NumberOfMeasurementPointsFromCenter;
    public bool Flip { get; set; }
    public Velocity TraverseSpeed { get; set; }
    public Length MeasureAreaBottomMargin { get; set; }
    public Length MeasureAreaTopMargin { get; set; }
    public Length MoveAreaBottomMargin { get; set; }
    public Length MoveAreaTopMargin { get; set; }

    public override Velocity GetConveyorSpeed() => new Velocity(0, VelocityUnit.MeterPerSecond);

    /// <summary>
    /// Flip maps to start side 1, otherwise -1, as in the sample-holder preset.
    /// </summary>
    public override int GetStartSide() => Flip ? 1 : -1;
  }
}
