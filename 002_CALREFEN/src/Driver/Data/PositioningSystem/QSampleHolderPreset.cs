/*
 * Sample-holder preset with a point count, traverse speed and measure and move area margins;
 * conveyor speed is always zero.
 */
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {

  [System.Serializable]
  public class QSampleHolderPreset : Preset {

    public int NumberOfMeasurementPoints;
    public bool Flip { get; set; }
    public Velocity TraverseSpeed { get; set; }
    public Length MeasureAreaBottomMargin { get; set; }
    public Length MeasureAreaTopMargin { get; set; }
    public Length MoveAreaBottomMargin { get; set; }
    public Length MoveAreaTopMargin { get; set; }

    public override Velocity GetConveyorSpeed() => new Velocity(0, VelocityUnit.MeterPerSecond);

    /// <summary>
    /// Flip picks the start side: true gives 1, false gives -1.
    /// </summary>
    public override int GetStartSide() => Flip ? 1 : -1;
  }
}
