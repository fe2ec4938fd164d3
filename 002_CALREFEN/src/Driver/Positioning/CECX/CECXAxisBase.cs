/*
 * Adapts the shared axis base to a device reached through one Ethernet link. Setting the pattern,
 * executing and stopping are forwarded to the link. The link's finish and measurement events come
 * back out as this axis's own events, but only when they belong to the pattern now set on it. The
 * handlers are attached after base initialisation and removed before base de-initialisation.
 * SetConfiguration copies length and motion limits from a configuration record.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Positioning.CECX.Structure;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Math;

namespace CALREFEN.Driver.Positioning.CECX
{
  public abstract class CECXAxisBase : AxisBase
  {
    public abstract AxisType AxisType { get; }

    [ComposableLink(ComposableKind.CECXEthernetLink, 1, 1, 1)]
    public IComposableCollection<CECXEthernetLink> EthernetLinks { get; set; }

    /// <summary>
    /// Every access reads the first linked entry; if the collection is empty, LINQ First throws
    /// InvalidOperationException.
    /// </summary>
    protected CECXEthernetLink Link => EthernetLinks.First();

    public override bool PostSubcomponentsInit()
    {
      var result = base.PostSubcomponentsInit();
      Link.MeasurementPositionReached += MeasurementPositionReachedInternal;
      Link.PositioningTaskFinished += PositioningTaskFinishedInternal;
      Link.PatternFinished += PatternFinishedInternal;
      return result;
    }

    private void PatternFinishedInternal(object sender, Pattern argument)
    {
      // A finish for any other pattern, such as one set before a later SetPattern, is ignored.
      if (argument == Pattern)
      {
        OnPatternFinished(new PatternFinishedEventArgs(argument, true));
      }
    }

    private void PositioningTaskFinishedInternal(object sender, PositioningTask argument)
    {
      if (Pattern == null)
      {
        return;
      }

      // AxisIndex picks this axis's task in each move. With three moves the argument is compared
      // with three tasks, so a task meant for another axis raises nothing here.
      if (Pattern.Moves.Any(move => move.PositioningTasks[AxisIndex] == argument))
      {
        // The simulated axis passes false for a normal finish and true only after a timeout.
        OnPositioningTaskFinished(new PositioningTaskFinishedEventArgs(CurrentPosition, argument.EndPosition, false));
      }
    }

    private void MeasurementPositionReachedInternal(object sender, MeasurementPosition argument)
    {
      if (Pattern == null)
      {
        return;
      }

      if (Pattern.Moves
                 .SelectMany(move => move.MeasurementPoints)
                 .Any(point => argument == point.MeasurementPositions[AxisIndex]))
      {
        OnMeasurementPositionReached(new MeasurementPositionReachEventArgs(argument));
      }
    }

    public override void PreSubcomponentsDeInit()
    {
      Link.MeasurementPositionReached -= MeasurementPositionReachedInternal;
      Link.PositioningTaskFinished -= PositioningTaskFinishedInternal;
      Link.PatternFinished -= PatternFinishedInternal;
      base.PreSubcomponentsDeInit();
    }

    public override bool SetPattern(Pattern pattern)
    {
      if (!base.SetPattern(pattern))
      {
        return false;
      }

      // The link gets the pattern only after the base accepts it, so a rejected pattern never
      // reaches the device.
      Link.SetPattern(pattern);
      return true;
    }

    internal override void ExecuteInternal()
    {
      Link.Execute();
    }

    internal override void StopInternal()
    {
      Link.Stop();
    }

    public void SetConfiguration(AxisConfiguration configuration)
    {
      Length = configuration.Length;
      DefaultVelocity = configuration.DefaultVelocity;
      MaximumVelocity = configuration.MaximumVelocity;
      MinimumVelocity = configuration.MinimumVelocity;
      DefaultAcceleration = configuration.DefaultAcceleration;
      MaximumAcceleration = configuration.MaximumAcceleration;
      MinimumAcceleration = configuration.MinimumAcceleration;
      DefaultDeceleration = configuration.DefaultDeceleration;
      MaximumDeceleration = configuration.MaximumDeceleration;
      MinimumDeceleration = configuration.MinimumDeceleration;
    }
  }
}
