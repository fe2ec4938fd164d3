/*
 * Simulates a linear axis with two background threads that poll shared fields. Drive records the
 * task, marks the axis Moving and blocks. One thread then steps CurrentPosition each poll until
 * the end position is passed or Stop is requested, and either outcome releases Drive. The second
 * thread wakes on each position change during a pattern move. It reports every measurement
 * position whose trigger lies within PositionReachedWindow, once per task. Both threads loop until
 * the state returns to NotInitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Math;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using Move = CALREFEN.Driver.Data.PositioningSystem.Move;
using MeasurementPosition = CALREFEN.Driver.Data.PositioningSystem.MeasurementPosition;

namespace CALREFEN.Driver.Positioning.Simulation
{
  [ComposableType(ComposableKind.Axis, "Simulated Linear Axis")]
  public class SimulatedLinearAxis : AxisBase
  {
    private enum MovementType
    {
      None,
      Manual,
      Automatic
    }
    /// <summary>
    /// The step formula uses this same delay, so changing it changes both the poll rate and the
    /// step size while leaving the speed per second about the same.
    /// </summary>
    private const int ExecutionThreadPollingDelay = 2;

    private Thread _positioningTaskThread;
    private Thread _positionChangedThread;

    private Move _currentMove;
    private PositioningTask _currentTask;

    private MovementDirection _direction;
    private MovementType _movementType;

    /// <summary>
    /// StopInternal sets this flag. The polling thread reads it to end a move, and ExecuteInternal
    /// reads it to skip the remaining moves. Each Drive clears it.
    /// </summary>
    private bool _abort;

    private readonly object _threadStopLock = new object();
    private readonly object _threadStartLock = new object();

    /// <summary>
    /// Set by a normal finish or by a stop, which releases the WaitOne in Drive. Auto-reset means
    /// one signal releases one wait.
    /// </summary>
    private readonly AutoResetEvent _positioningTaskFinished = new AutoResetEvent(false);
    private readonly AutoResetEvent _positionChanged = new AutoResetEvent(false);

    private readonly object _positionsListLock = new object();
    /// <summary>
    /// Positions already reported during the current task. It is cleared on every task finish.
    /// </summary>
    private readonly List<MeasurementPosition> _measurementPositions = new List<MeasurementPosition>(50);

    public SimulatedLinearAxis()
    {
      DefaultAcceleration = 1000;
      MinimumAcceleration = 50;
      MaximumAcceleration = 5000;

      DefaultDeceleration = 1000;
      MinimumDeceleration = 50;
      MaximumDeceleration = 5000;

      DefaultVelocity = 1000;
      MinimumVelocity = 2000f / 1000f;
      MaximumVelocity = 2000;
    }

    #region IDriver implementation

    public override bool IsControllable
    {
      get { return true; }
    }

    #endregion

    #region IAxis implementation
    
    [Property("Length", "Length", "General", "The axis length", 3850, double.MinValue, double.MaxValue)]
    public override double Length { get; set; }

    [Property("LengthUnit", "Length Unit", "General", "The length unit", LengthUnit.Millimeter)]
    public override LengthUnit Unit
    {
      get
      {
        return base.Unit;
      }
      set
      {
        // The throw happens before the base stores the value, so Unit keeps its previous setting.
        if (value == LengthUnit.Degree)
        {
          throw new ArgumentException(StringExtensions.Localize("Degree as length unit is not supported by this axis."));
        }

        base.Unit = value;
      }
    }

    [Property("Offset", "Offset", "General", "The axis offset", 0.0, 0.0, double.MaxValue)]
    public override double Offset { get; set; }
    #endregion

    internal override bool InitInternal()
    {
      return StartThreads();
    }

    internal override bool DeInitInternal()
    {
      return KillThreads();
    }

    internal override bool ReferenceInternal()
    {
      try
      {
        CurrentPosition = 0;
        SetState(AxisState.Ready);
      }
      catch (Exception exception)
      {
        OnError(new AxisErrorEventArgs(PositioningSystemError.ReferencingError, PositioningSystemErrors.GetMessageFromErrorCode(PositioningSystemError.ReferencingError), exception));
      }

      return IsReferenced;
    }

    internal override void MoveToPositionInternal(PositioningTask positioningTask)
    {
      Drive(null, positioningTask);
    }

    internal override void ExecuteInternal()
    {
      foreach (var move in Pattern.Moves)
      {
        // AxisIndex picks this axis's own task out of each move. Moves run one after another, each
        // blocking until it finishes or times out; a stop ends the pattern.
        Drive(Pattern.Moves[move.Index], Pattern.Moves[move.Index].PositioningTasks[AxisIndex]);
        if (_abort)
        {
          break;
        }
      }
    }

    private void Drive(Move move, PositioningTask task)
    {
      _currentMove = move;
      _currentTask = task;
      // A null move comes only from MoveToPositionInternal. The position thread ignores Manual
      // moves, so no measurement positions are reported for them.
      _movementType = _currentMove == null ? MovementType.Manual : MovementType.Automatic;

      _direction = DetermineMovementDirection(CurrentPosition, _currentTask.EndPosition);

      _abort = false;
      // The task, type and direction are set before the state becomes Moving, because Moving is
      // what the polling thread checks before it reads _currentTask.
      SetState(AxisState.Moving);
      var timedOut = !_positioningTaskFinished.WaitOne(PositioningTimeout);
      SetState(timedOut ? AxisState.Faulted : AxisState.Ready);
      if (timedOut)
      {
        OnPositioningTaskFinished(new PositioningTaskFinishedEventArgs(CurrentPosition, _currentTask.EndPosition, true));
        // The timeout path raises the finish itself, and that sets the event again. Resetting it
        // keeps the next Drive from returning at once.
        _positioningTaskFinished.Reset();
      }

      _currentMove = null;
      _currentTask = null;
      _movementType = MovementType.None;
    }

    internal override void StopInternal()
    {
      // The polling thread sees this, sets the state to Ready and stops moving. It raises no task
      // finish event, but releases the waiting Drive.
      _abort = true;
    }

    private bool StartThreads()
    {
      lock (_threadStartLock)
      {
        KillThreads();

        _positioningTaskThread = new Thread(PositioningTaskThread)
        {
          IsBackground = true
        };
        _positioningTaskThread.Start();

        _positionChangedThread = new Thread(PositionChangedThread)
        {
          IsBackground = true
        };
        _positionChangedThread.Start();

        return true;
      }
    }

    private bool KillThreads()
    {
      lock (_threadStopLock)
      {
        KillThread(_positionChangedThread);
        _positionChangedThread = null;

        KillThread(_positioningTaskThread);
        _positioningTaskThread = null;

        return true;
      }
    }

    private static void KillThread(Thread thread)
    {
      if (thread == null)
      {
        return;
      }

      if (!thread.IsAlive)
      {
        return;
      }

      // Waits up to one second for the thread to leave its loop before aborting it.
      if (!thread.Join(1000))
      {
        thread.Abort();
      }
    }

    private void PositioningTaskThread()
    {
      while (State != AxisState.NotInitialized)
      {
        Thread.Sleep(ExecutionThreadPollingDelay);
        // Without a movement type there is no task to read, so a Moving state alone does nothing.
        if (State == AxisState.Moving && _movementType != MovementType.None)
        {
          if (_abort)
          {
            SetState(AxisState.Ready);
            _positioningTaskFinished.Set();
          }
          else
          {
            // The check runs before each step. Going from 0 to 5 at 2 per poll, the position
            // passes 2, 4 and 6, and the finish fires at 6, one unit past the end.
            if (EndPositionReached(_direction, CurrentPosition, _currentTask.EndPosition))
            {
              SetState(AxisState.Ready);
              OnPositioningTaskFinished(new PositioningTaskFinishedEventArgs(CurrentPosition, _currentTask.EndPosition, false));
            }
            else
            {
              //move velocity per second / 1000 = move velocity per millisecond * poll in ms = move amount in the timeframe of one poll
              //move direction (factor 1 or -1)
              var positionChange = _currentTask.Velocity * ExecutionThreadPollingDelay / 1000 * (int)_direction;
              // At velocity 1000 one poll moves 2 units, or −2 when decreasing.
              CurrentPosition += positionChange;
              OnCurrentPositionChanged(CurrentPosition);
            }
          }
        }
      }
    }

    private void PositionChangedThread()
    {
      while (State != AxisState.NotInitialized)
      {
        Thread.Sleep(10);
        switch (_movementType)
        {
          case MovementType.Manual:
            break;
          case MovementType.Automatic:
            // Blocks until the polling thread reports a position change, so this thread checks at
            // most once per step.
            _positionChanged.WaitOne();

            // The local copy keeps the move usable if Drive sets _currentMove to null while this
            // loop runs.
            var currentMove = _currentMove;
            if (currentMove == null)
            {
              break;
            }

            var measurementPositions = currentMove.MeasurementPoints.SelectMany(measurementPoint => measurementPoint.MeasurementPositions);

            foreach (var measurementPosition in measurementPositions)
            {
              lock (_positionsListLock)
              {
                // With a window of 0.5 and a trigger at 10, a position of 9.6 is reported. The
                // list check stops 9.8 from reporting the same position again in this task.
                if (!_measurementPositions.Contains(measurementPosition)
                    && System.Math.Abs(CurrentPosition - measurementPosition.TriggerPosition[AxisIndex]) <= PositionReachedWindow)
                {
                  _measurementPositions.Add(measurementPosition);
                  OnMeasurementPositionReached(new MeasurementPositionReachEventArgs(measurementPosition, CurrentPosition, DateTime.Now));
                }
              }
            }
            break;
        }
      }
    }

    private void OnCurrentPositionChanged(double position)
    {
      _positionChanged.Set();
      base.OnCurrentPositionChanged(position);
    }

    /// <summary>
    /// Clearing the list lets the same measurement positions be reported again in a later task.
    /// </summary>
    private void OnPositioningTaskFinished(PositioningTaskFinishedEventArgs args)
    {
      _positioningTaskFinished.Set();
      lock (_positionsListLock)
      {
        _measurementPositions.Clear();
      }
      base.OnPositioningTaskFinished(args);
    }

    private static bool EndPositionReached(MovementDirection direction, double currentPosition, double endPosition)
    {
      switch (direction)
      {
        case MovementDirection.None:
          // With no direction, only exact equality finishes the task. A step of zero never changes
          // the position, so a task that starts at its end finishes on the first poll.
          return currentPosition.Equals(endPosition);

        case MovementDirection.Increasing:
          return currentPosition >= endPosition;

        case MovementDirection.Decreasing:
          return currentPosition <= endPosition;
      }

      return false;
    }
  }
}
