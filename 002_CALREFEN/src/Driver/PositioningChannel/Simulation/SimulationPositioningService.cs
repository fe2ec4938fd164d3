/*
 * Simulates a positioning controller so runs can be executed without hardware. Run starts one
 * background thread that replays either the current Pattern or, when no pattern is set, the legacy
 * Path. The thread raises the run, action-position and axis-position events in order. Replay is
 * timed against move and measurement times for a pattern, and against the Sleep delay for a legacy
 * path. Both replays repeat according to the legacy path's RepeatCount. They update the shared
 * current-position list that CurrentPositions returns. Abort signals the shared reset event, which
 * every waiting step polls. A simulated emergency stop makes the service report itself as not
 * initialized until it is toggled again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.Positioning.Constants;
using CALREFEN.Driver.Data.PositioningSystem;
using MeasurementPoint = CALREFEN.Driver.Data.PositioningSystem.MeasurementPoint;
using MeasurementPosition = CALREFEN.Driver.Data.PositioningSystem.MeasurementPosition;
using CALREFEN.FrameworkTypes;
using CALREFEN.Math;

namespace CALREFEN.Driver.PositioningChannel.Simulation
{
  [ComposableType(ComposableKind.TraversingService, "Simulation")]
  public class SimulationPositioningService : ParameterizableBase, IPositioningService
  {
    /// <summary>
    /// Set by Abort and reset by Run; the worker threads poll it between steps and return as soon
    /// as it is signalled.
    /// </summary>
    private readonly ManualResetEvent _aborting = new ManualResetEvent(false);
    /// <summary>
    /// Cleared by the worker itself in its finally block, so Run can start a new run once the
    /// previous thread has ended.
    /// </summary>
    private Thread _positioningThread;
    private Path _path;
    /// <summary>
    /// Starts as three zero axis values; worker threads either replace the whole list or overwrite
    /// entries in place, and CurrentPositions hands out whichever list is current.
    /// </summary>
    private List<int> _currentPositionValues = new List<int> { 0, 0, 0 };
    /// <summary>
    /// While true, IsInitialized and IsReadyToMove report false, so Run refuses to start.
    /// </summary>
    bool _emergencystopPressed = false;
    private bool _simulateAir;
    private int _glassBeginCount;
    private int _glassEndCount;
    private DigitalArgument _digitalOutputData = new DigitalArgument(8);

    #region Constructors
    public SimulationPositioningService()
    {
      _path = new Path();

      Parameters = new PropertyCollection();
    }
    #endregion

    #region Public members

    [Property("Sleep", "Sleep (ms)", "Simulation", "time to wait from one event to the next one",
               50u, 10u, 30000u)]
    public uint Sleep { get; set; }

    [Property("PercentageAirMeasurementBeginAndEnd", "PercentageAirMeasurementBeginAndEnd", "Simulation", 
      "PercentageAirMeasurementBeginAndEnd_Description", 0.0, 0.0, 100.0)]
    public double PercentageAirMeasurementBeginAndEnd { get; set; }

    /// <summary>
    /// Toggle the EMERGENCY STOP: If STOP is pressed: Error with errocode 105.
    /// </summary>
    public void ToggleSimulatedEmergencyStop()
    {
      if (Error != null)
      {
        if (_emergencystopPressed == false)
        {
          // The stop is raised only when an Error handler is attached; with no subscriber, the
          // toggle changes nothing.
          Error(this, new ErrorEventArgs(105, "Not aus Junge!", new AxisPosition()));

          _emergencystopPressed = true;
        }
        else
        {
          _emergencystopPressed = false;
        }
      }
    }

    public PropertyCollection Parameters { get; set; }

    public Path LegacyPath
    {
      get { return _path; }
    }

    public Pattern CurrentPattern { get; private set; }

    private static void ValidatePath(Path Value)
    {
      PathValidatorResult pathValidatorResult = PathValidator.ValidatePath(Value);
      if (pathValidatorResult != null)
      {
        throw new PositioningException(pathValidatorResult.ErrorText);
      }
    }

    public void WriteDigitalOut(int deviceIndex, DigitalArgument data)
    {
      // Only the last written value is kept; the device index is ignored.
      _digitalOutputData = data;
    }

    public DigitalChannelData ReadDigitalOuts(int deviceIndex)
    {
      return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, _digitalOutputData);
    }

    public bool IsReadyToMove
    {
      get { return (IsInitialized == true) && (_emergencystopPressed == false); }
    }

    public event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;
    public event EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;
    public event EventHandler<PositioningRunAbortedEventArguments> RunAborted;
    public event EventHandler<PositioningRunFinishedEventArguments> RunFinished;
    public event EventHandler<PositioningRunStartedEventArguments> RunStarted;
    public event EventHandler<ErrorEventArgs> Error;

    /// <summary>
    /// Sets the pattern. For airsimulation lines with over 10 pattern lines will be used
    /// </summary>
    /// <param name="pattern">The pattern.</param>
    public void SetPattern(Pattern pattern)
    {
      CurrentPattern = pattern;
      // Air simulation needs more than ten measurement points. For example, with 20 points and
      // PercentageAirMeasurementBeginAndEnd at 10, the begin count is (int)(20*10/100)=2 and the
      // end count is 18. Measurement indices 0, 1, 18 and 19 then read as air.
      var numberOfMeasurementPoints = pattern.GetNumberOfMeasurementPoints();
      if (numberOfMeasurementPoints > 10)
      {
        _simulateAir = true;
        _glassBeginCount = (int)(numberOfMeasurementPoints * PercentageAirMeasurementBeginAndEnd / 100);
        _glassEndCount = numberOfMeasurementPoints - _glassBeginCount;
      }
      else
        _simulateAir = false;

      // The pattern is also kept as a legacy path because the pattern replay reads the repeat
      // count from LegacyPath.
      _path = pattern.ConvertToLegacyPath();
      ValidatePath(pattern.ConvertToLegacyPath());
    }

    public void SetLegacyPath(Path path)
    {
      // Clearing the pattern makes the next Run replay this legacy path instead.
      CurrentPattern = null;
      _path = path;
      ValidatePath(path);
    }

    public bool IsInitialized
    {
      // Hides the base flag so that a pressed emergency stop reports the service as uninitialized,
      // which blocks Run.
      get { return _emergencystopPressed == false && base.IsInitialized; }
    }
    #endregion

    #region Private members

    private void PositioningPatternThreadProc()
    {
      bool aborted = false;

      try
      {
        // Maps each measurement unit of the compartment to its index; the index later becomes a
        // bit position in the measurement unit mask. With no compartment, the map stays empty and
        // no measurement events are raised.
        var allMeasurementUnitReferences = new Dictionary<MeasurementUnitReference, int>();
        Vector compartmentOffset = new Vector(0.0, 0.0);
        if (CurrentPattern.Compartment != null)
        {
          for (var index = 0; index < CurrentPattern.Compartment.MeasurementUnits.Count; index++)
          {
            allMeasurementUnitReferences.Add(CurrentPattern.Compartment.MeasurementUnits[index],
              CurrentPattern.Compartment.MeasurementUnits[index].Index);
          }

          {
            var qcompartment = CurrentPattern.Compartment as QCompartmentReference;
            if (qcompartment != null)
            {
              double glassOffset;
              // Sample-holder and overrun presets take the offset from the sample holder; every
              // other preset uses the conveyor offset plus the pattern's load offset in
              // millimetres. Only the Y component is set, and it is added to axis 0.
              if (CurrentPattern.Preset is QSampleHolderPreset || CurrentPattern.Preset is QOverrunPreset)
              {
                glassOffset = qcompartment.SampleHolderOffset + qcompartment.SampleHolderHoleBottomOffset;
              }
              else
              {
                glassOffset = qcompartment.ConveyorOffsetMm + CurrentPattern.LoadOffset.ConvertTo(LengthUnit.Millimeter).Value;
              }
              compartmentOffset = new Vector(0, glassOffset);
            }
          }
        }

        // A single stopwatch measures all move and measurement times from the start of the run.
        Stopwatch watch = Stopwatch.StartNew();
        if (RunStarted != null)
          RunStarted(this, new PositioningRunStartedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        int patternRepeatCount = 0;
        do
        {
          // Position interpolation runs only when no move has a measurement point; otherwise
          // positions change only through the axis events further down.
          if (!CurrentPattern.Moves.Any(m => m.MeasurementPoints.Any()))
          {
            foreach (var move in CurrentPattern.Moves)
            {
              var movestopwatch = Stopwatch.StartNew();
              var startPositions = CurrentPositions.ToList();

              // The duration in milliseconds equals the largest travel of any axis, so a move
              // whose largest travel is 500 takes about 500 ms. Tasks are matched to current
              // positions by index.
              var maxDuration = move.PositioningTasks.Select((x, i) => System.Math.Abs(x.EndPosition - startPositions[i])).Max();
              var movestopwatchElapsedMilliseconds = movestopwatch.ElapsedMilliseconds;
              while (movestopwatchElapsedMilliseconds < maxDuration)
              {
                var percent = movestopwatchElapsedMilliseconds / maxDuration;
                var nextPos = startPositions.ToList();

                for (int i = 0; i < move.PositioningTasks.Count; i++)
                {
                  var task = move.PositioningTasks[i];
                  // Each axis moves in proportion to the elapsed fraction, so every axis reaches
                  // its end value at the same time.
                  nextPos[i] = startPositions[i] + (int)System.Math.Round((task.EndPosition - startPositions[i]) * percent);
                }
                
                // Empfang der Positionen simulieren.
                _currentPositionValues = nextPos;
                Thread.Sleep(1); 
                movestopwatchElapsedMilliseconds = movestopwatch.ElapsedMilliseconds;
              }
            }
          }

          // Messungen simulieren.
          foreach (var move in CurrentPattern.Moves)
          {
            // Returning inside the try still runs the finally block, which sees the signalled
            // event and raises RunAborted.
            if (_aborting.WaitOne(0, true)) return;

            while (watch.ElapsedMilliseconds < move.StartTimeMs)
            {
              Thread.Sleep(1);
            }

            // Positions from every measurement point of the move are merged and replayed in order
            // of their nominal time.
            IOrderedEnumerable<MeasurementPosition> orderedMeasurementPositions = move.MeasurementPoints.
              SelectMany(mp => mp.MeasurementPositions).
              OrderBy(mpos => mpos.NominalTimeMs);

            // Reverse lookup from a position to the point that owns it, used for the point index
            // in the event.
            var measurementPointsDictionary = new Dictionary<MeasurementPosition,MeasurementPoint>();
            foreach (MeasurementPoint measurementPoint in move.MeasurementPoints)
            {
              foreach (MeasurementPosition measurementPosition in measurementPoint.MeasurementPositions)
              {
                measurementPointsDictionary[measurementPosition] = measurementPoint;
              }
            }

            if (orderedMeasurementPositions.Any() && allMeasurementUnitReferences.Any())
            {
              foreach (MeasurementPosition measurementPosition in orderedMeasurementPositions)
              {
                {
                  if (_aborting.WaitOne(0, true)) return;

                  while (watch.ElapsedMilliseconds < measurementPosition.NominalTimeMs)
                  {
                    Thread.Sleep(1);
                  }

                  var argsActionPosition = new ActionPosition
                  {
                    MeasPointIndex = measurementPointsDictionary[measurementPosition].Index,
                    MeasurementUnitMask = 1UL << allMeasurementUnitReferences[measurementPosition.MeasurementUnit],
                    PositionValues = measurementPosition.NominalPosition.ToArray(),
                    PositionValuesActual = measurementPosition.NominalPosition.ToArray(),
                    ActionId = 0x01,
                    IsHandled = true,
                    TimeStamp = CalrefenDateTime.UtcNow,
                  };
                  if (_simulateAir)
                  {
                    // simulates transmission of air
                    var measurementIndex = argsActionPosition.MeasPointIndex;
                    // Points inside the glass range read all bits set on both inputs, while points
                    // before the begin count or at or after the end count read 0 as air.
                    argsActionPosition.DigInT1 = (uint) ((measurementIndex < _glassBeginCount || measurementIndex >= _glassEndCount) ? 0 : -1);
                    argsActionPosition.DigInT2 = (uint) ((measurementIndex < _glassBeginCount || measurementIndex >= _glassEndCount) ? 0 : -1);
                  }
                  // The compartment's Y offset goes to axis 0 and its X offset to axis 1, for both
                  // nominal and actual values.
                  argsActionPosition.PositionValues[0] = argsActionPosition.PositionValues[0] + compartmentOffset.Y;
                  argsActionPosition.PositionValues[1] = argsActionPosition.PositionValues[1] + compartmentOffset.X;
                  argsActionPosition.PositionValuesActual[0] = argsActionPosition.PositionValuesActual[0] + compartmentOffset.Y;
                  argsActionPosition.PositionValuesActual[1] = argsActionPosition.PositionValuesActual[1] + compartmentOffset.X;

                  if (ActionPositionReached != null)
                    ActionPositionReached(this, new ActionPositionReachedEventArguments(argsActionPosition));
                }
              }
            }

            int axisIndex = 0;
            foreach (PositioningTask axisPosition in move.PositioningTasks)
            {
              if (_aborting.WaitOne(0, true)) return;
              
              var axisPos =
                new AxisPosition(axisPosition.Acceleration, axisPosition.Deceleration, axisIndex, axisPosition.EndPosition, axisPosition.Velocity)
                { TimeStamp = CalrefenDateTime.UtcNow, 
                };
              if (axisIndex == 0)
              {
                // y
                axisPos.PositionValue = axisPos.PositionValue + compartmentOffset.Y;
              }
              if (axisIndex == 1)
              {
                // x
                axisPos.PositionValue = axisPos.PositionValue + compartmentOffset.X;
              }
              // Only axes that have a slot in the current position list are updated; extra tasks
              // still raise their event.
              if (_currentPositionValues.Count >= axisIndex + 1)
                _currentPositionValues[axisIndex] = (int)axisPos.PositionValue;

              if (AxisPositionReached != null)
                AxisPositionReached(this, new AxisPositionReachedEventArguments(axisPos));
              ++axisIndex;
            }

            // The next move does not start before this move's end time, even when every event has
            // already fired.
            while (watch.ElapsedMilliseconds < move.EndTimeMs)
            {
              Thread.Sleep(1);
            }
            
            if (_aborting.WaitOne(0, true)) return;
          }
          // The loop runs RepeatCount+1 times, so 0 gives one pass and 2 gives three; -1 repeats
          // until aborted.
          ++patternRepeatCount;
        } while ((patternRepeatCount <= LegacyPath.RepeatCount) || (LegacyPath.RepeatCount == -1));
      }
      catch (ThreadAbortException)
      {
        aborted = true;
      }
      catch (Exception ex)
      {
        // Any other failure is reported through Error with code -42 and the full exception text;
        // the run then counts as finished, not aborted, unless abort was also signalled.
        if (Error != null)
          Error(this, new ErrorEventArgs(-42, ex.ToString(), new AxisPosition()));
      }
      finally
      {
        // An abort that returned early from the loop is detected here, so exactly one of
        // RunAborted or RunFinished is raised.
        aborted = aborted || _aborting.WaitOne(0, true);
        _positioningThread = null;
        if (RunAborted != null && aborted)
        {
          RunAborted(this, new PositioningRunAbortedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        }
        if (RunFinished != null && !aborted)
        {
          RunFinished(this, new PositioningRunFinishedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        }
      }
    }

    /// <summary>
    /// Legacy positioning
    /// </summary>
    private void PositioningThreadProc()
    {
      var aborted = false;

      try
      {
        
        if (RunStarted != null)
        {
          RunStarted(this, new PositioningRunStartedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        }
        int patternRepeatCount = 0;
        do
        {
          // When no target has action positions, each pass first waits 1.5 s, so the pass does not
          // finish at once.
          if (!LegacyPath.PositioningTargets.Any(m => m.ActionPositions.Any()))
          {
            Thread.Sleep(1500);
          }
          foreach (var target in LegacyPath.PositioningTargets)
          {
            // Each target waits Sleep ms first, and the wait doubles as the abort check.
            if (_aborting.WaitOne((int)Sleep, true))
            {
              return;
            }
            foreach (ActionPosition action in target.ActionPositions)
            {
              if (_aborting.WaitOne((int)Sleep, true))
              {
                return;
              }

              // Actions with bit 4 set in their ActionId wait ActionParameter ms instead of a
              // second Sleep. With Sleep 50 and a parameter of 200, the action fires after 250 ms.
              if ((action.ActionId & 4) == 4)
              {
                if (_aborting.WaitOne(Convert.ToInt32(action.ActionParameter), true))
                {
                  return;
                }
              }
              else
              {
                if (_aborting.WaitOne((int)Sleep, true))
                {
                  return;
                }
              }
              // The event receives a copy, so truncating its values to whole numbers leaves the
              // path's action untouched.
              var argsActionPosition = (ActionPosition)action.Clone();
              argsActionPosition.TimeStamp = CalrefenDateTime.UtcNow;
              var positions = new List<int>();
              foreach (double actionPositionValue in argsActionPosition.PositionValues)
              {
                positions.Add((int)actionPositionValue);
              }
              _currentPositionValues = positions;
              argsActionPosition.PositionValues =positions.Select(System.Convert.ToDouble).ToArray();
              argsActionPosition.PositionValuesActual =positions.Select(System.Convert.ToDouble).ToArray();
              if (ActionPositionReached != null)
                ActionPositionReached(this, new ActionPositionReachedEventArguments(argsActionPosition));
            }

            {
              List<int> tmp = new List<int>();
              int axisIndex = 0;
              foreach (AxisPosition axisPosition in target.AxisPositions)
              {
                // Unlike action positions, axis positions are passed on uncopied, and their
                // timestamps are set on the path's own objects.
                axisPosition.TimeStamp = CalrefenDateTime.UtcNow;
                tmp.Add((int) axisPosition.PositionValue);
                if (_currentPositionValues.Count >= axisIndex + 1)
                  _currentPositionValues[axisIndex] = (int) axisPosition.PositionValue;

                if (AxisPositionReached != null)
                  AxisPositionReached(this, new AxisPositionReachedEventArguments(axisPosition));
                ++axisIndex;
              }
              if (_aborting.WaitOne((int)Sleep, true))
              {
                return;
              }
              // After the axis events, the current positions become exactly the axis values of
              // this target, truncated to whole numbers.
              _currentPositionValues = tmp;
            }
          }
          ++patternRepeatCount;
        } while ((patternRepeatCount <= LegacyPath.RepeatCount) || (LegacyPath.RepeatCount == -1));
      }
      catch (ThreadAbortException)
      {
        aborted = true;
      }
      catch (Exception ex)
      {
        if (Error != null)
          Error(this, new ErrorEventArgs(-42, ex.ToString(), new AxisPosition()));
      }
      finally
      {
        aborted = aborted || _aborting.WaitOne(0, true);
        _positioningThread = null;
        if (RunAborted != null && aborted)
        {
          RunAborted(this, new PositioningRunAbortedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        }
        if (RunFinished != null && !aborted)
        {
          RunFinished(this, new PositioningRunFinishedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
        }
      }
    }

    #endregion

    #region IInitializable members

    public void Init(PropertyCollection parameters)
    {
      // Parameters are appended to those already present, so calling Init repeatedly keeps earlier
      // entries.
      Parameters.AddRange(parameters);
      base.IsInitialized = true;
    }
    #endregion

    public override void PreSubcomponentsInit()
    {
      base.IsInitialized = true;
    }

    public override bool PostSubcomponentsInit()
    {
      // Reports false while the emergency stop is pressed.
      return IsInitialized;
    }

    public override void PreSubcomponentsDeInit()
    {
      // not needed
    }

    public List<int> CurrentPositions
    {
      get { return _currentPositionValues; }
    }

    public void Run()
    {
      Logger.Information(TraceSources.PosServiceMock, "Run()...");
      if (!IsInitialized)
      {
        // Checked before anything else, so a pressed emergency stop also blocks a new run.
        throw new PositioningException("Service Mock not initialized yet.".Localize());
      }

      // A second Run while a run is active is ignored, not queued.
      if ((_positioningThread != null) && _positioningThread.IsAlive)
      {
        return;
      }

      // The event must be reset before the thread starts, or a previous Abort would end the new
      // run immediately.
      _aborting.Reset();
      _positioningThread = new Thread(GetPositioningThreadProc)
      {
        Name = "PositioningServiceThread",
        IsBackground = true
      };
      _positioningThread.Start();
    }

    private void GetPositioningThreadProc()
    {
      // if pattern is set, this overwrites legacy path
      if (CurrentPattern != null)
      {
        PositioningPatternThreadProc();
      }
      else
      {
        PositioningThreadProc();
      }
    }

    public void Abort()
    {
      Logger.Information(TraceSources.PosServiceMock, "Abort()...");
      // Setting the event first lets the worker leave its current wait before Join blocks the
      // caller.
      _aborting.Set();
      try
      {
        if (_positioningThread != null)
        {
          // Join waits until the worker has raised RunAborted or RunFinished.
          _positioningThread.Join();
        }
      }
      catch (Exception ex)
      {
        Logger.Error(Name, "Error joining position thread: " + ex.Message);
      }
    }

    public DigitalChannelData ReadDigitalIns(int deviceIndex)
    {
      return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, _digitalOutputData);
    }

    /// <summary>
    /// Cleans up the Mockup controller.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing == false)
        return;

      // An uninitialized service, including one with the emergency stop pressed, returns here
      // without aborting a running thread.
      if (IsInitialized == false)
        return;

      Abort();
      if (_positioningThread != null)
      {
        //safe-app domain-unload exception: this is deliberately blocking 'till de thread has terminated.
        Thread.Sleep(2000);
      }
    }

    public NumericalChannelData ReadLinespeed()
    {
      // Always reports a fixed line speed of 12.
      return new NumericalChannelData(UniqueID, Name, NumericalMeasurementType.Linespeed, CalrefenDateTime.Now, 12);
    }

    public void WriteLineSpeed(double value)
    {
    }

    /// <summary>
    /// Use local time
    /// </summary>
    public bool UseLocalTime { get; set; }

    /// <summary>
    /// Synchronizes the time
    /// </summary>
    /// <returns>time sincronized</returns>
    public bool SynchronizeTime()
    {
      return true;
    }
  }
}
