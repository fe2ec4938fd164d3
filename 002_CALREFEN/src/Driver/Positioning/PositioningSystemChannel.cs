using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Driver.Positioning
{
  /// <summary>
  /// Runs every axis of one positioning system together, hands each the same pattern and blocks
  /// Execute until every axis has reported a finished task for each move, or its pattern finished.
  /// </summary>
  public class PositioningSystemChannel : InitializableComposableBase, IPositioningSystemChannel
  {
    /// <summary>
    /// Stays unset until the finish count equals the axis count. Execute resets it before starting
    /// the axes.
    /// </summary>
    private ManualResetEvent _allAxesFinished = new ManualResetEvent(false);
    private int _axesFinishedCount;

    [ComposableLink(ComposableKind.Axis, 1, 1, 10)]
    public IComposableCollection<IAxis> Axes { get; set; }

    public bool IsReady { get; private set; }

    public Pattern Pattern { get; private set; }

    public override void PreSubcomponentsInit()
    {
      AttachEventHandlers();
      // Each axis gets its slot in Axes as AxisIndex, and axes use it to pick their own
      // positioning task and trigger position in a pattern. Reordering Axes changes which task
      // each axis runs.
      for (var i = 0; i < Axes.Count; i++)
      {
        if (Axes[i] is AxisBase axisBase)
        {
          axisBase.AxisIndex = i;
        }
      }
    }

    public override bool PostSubcomponentsInit()
    {
      foreach (var axis in Axes)
      {
        axis.Reference();
      }

      return true;
    }
    public override void PreSubcomponentsDeInit()
    {
      DetachEventHandlers();
    }

    public bool SetPattern(Pattern pattern)
    {
      // Cleared first, so a failed validation leaves no pattern and Execute throws instead of
      // running the previous one.
      Pattern = null;
      if (!PatternValidator.Validate(pattern, this))
      {
        return false;
      }

      Pattern = pattern;

      // All stops at the first axis that rejects the pattern. Later axes keep their old pattern
      // while Pattern already holds the new one.
      return Axes.All(axis => axis.SetPattern(Pattern));
    }

    public void Execute()
    {
      if (Pattern == null)
      {
        throw new ArgumentException(StringExtensions.Localize("Pattern is null"));
      }

      _allAxesFinished.Reset();
      foreach (var axis in Axes)
      {
        // Each axis runs on its own task, so the axes move in parallel and this loop never waits
        // on any of them; an axis failing after its finish report stays with its task.
        Task.Run(() => axis.Execute());
      }

      _allAxesFinished.WaitOne();
    }


    public void ExecuteAsync()
    {
      // Runs the blocking Execute on a task so the caller returns before the axes finish.
      Task.Run(() => Execute());
    }

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region PatternFinished
    public event PositioningSystemChannelPatternFinishedEventHandler PatternFinished;
    /// <summary>
    /// Each axis reports one finished task per move, so the pattern is done once every axis has
    /// finished every move. A pattern finish counts as one finished axis on the same counter, so an
    /// axis raising both miscounts it. The counter is incremented without a lock, while axes may
    /// raise this from several threads.
    /// </summary>
    private void OnPositioningTaskFinished(IAxis axis, PositioningTaskFinishedEventArgs args)
    {
      _axesFinishedCount++;
      // With three axes and two moves, the sixth report sets the event and resets the count to 0
      // for the next run; with no pattern set, one task per axis is counted.
      if (_axesFinishedCount == Axes.Count * (Pattern?.Moves.Count ?? 1))
      {
        _axesFinishedCount = 0;
        _allAxesFinished.Set();
      }
    }
    private void OnPatternFinished(IAxis axis, PatternFinishedEventArgs args)
    {
      _axesFinishedCount++;
      if (_axesFinishedCount == Axes.Count)
      {
        _axesFinishedCount = 0;
        _allAxesFinished.Set();
      }
    }
    #endregion
    #region TriggerReceived
    public event PositioningSystemChannelTriggerReceivedEventHandler TriggerReceived;
    #endregion
    #region Warning
    public event PositioningSystemChannelWarningEventHandler Warning;
    private void OnWarning(IAxis axis, AxisWarningEventArgs args)
    {
      PositioningSystemChannelWarningEventHandler handler = Warning;
      if (handler != null)
      {
        handler(this, new PositioningSystemChannelWarningEventArgs(args, axis));
      }
    }
    #endregion

    #region Error
    public event PositioningSystemChannelErrorEventHandler Error;
    #endregion

    private bool DetermineReadyState()
    {
      return Axes.All(axis => axis.State == AxisState.Ready);
    }

    private static void OnMeasurementPositionReached(IAxis sender, MeasurementPositionReachEventArgs args)
    {
    }

    private void OnReferencingFinished(IAxis axis, ReferencingEventArgs args)
    {
      // Checked again after every referencing report, so IsReady becomes true only once the last
      // axis has become Ready.
      SetIsReady(DetermineReadyState());
    }

    private static void OnError(IAxis axis, AxisErrorEventArgs args)
    {
    }

    private void SetIsReady(bool value, bool signalPropertyChangedEvent = true)
    {
      IsReady = value;
      if (signalPropertyChangedEvent)
      {
        OnPropertyChanged(nameof(IsReady));
      }
    }

    private void DetachEventHandlers()
    {
      foreach (var axis in Axes)
      {
        axis.Warning -= OnWarning;
        axis.Error -= OnError;
        axis.ReferencingFinished -= OnReferencingFinished;
        axis.MeasurementPositionReached -= OnMeasurementPositionReached;
        axis.PositioningTaskFinished -= OnPositioningTaskFinished;
        axis.PatternFinished -= OnPatternFinished;
      }
    }

    private void AttachEventHandlers()
    {
      foreach (var axis in Axes)
      {
        axis.Warning += OnWarning;
        axis.Error += OnError;
        axis.ReferencingFinished += OnReferencingFinished;
        axis.MeasurementPositionReached += OnMeasurementPositionReached;
        axis.PositioningTaskFinished += OnPositioningTaskFinished;
        axis.PatternFinished += OnPatternFinished;
      }
    }
  }
}
