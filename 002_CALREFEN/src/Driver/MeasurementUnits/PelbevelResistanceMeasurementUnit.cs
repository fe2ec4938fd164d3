/*
 * Base class for resistance measurement units that read channel scans in one of two ways: once,
 * synchronously, under a lock, or repeatedly on a BackgroundWorker. Each read goes through
 * ReadInternal to the subclass's AddResults. Trigger mode, cycle count and cycle interval live in
 * the inherited MeasurementParameter bag. PostSubcomponentsInit fills that bag after asking the
 * subclass for its supported trigger modes and measurement duration, and the property wrappers
 * fall back to defaults while a key is absent. In software trigger mode, OnMessageInternal queues
 * subscription messages, and a read blocks until a RecipeTriggered message supplies a position.
 * StopReading wakes any blocked wait, cancels the worker and waits for the completion handler to
 * signal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Nagy;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Properties;
using Property = CALREFEN.Common.Data.Property;

namespace CALREFEN.Driver.MeasurementUnits
{
  public abstract class PelbevelResistanceMeasurementUnit :
    ParameterizableBase,
    IResistanceMeasurementUnit,
    ITimeStampSynchronize,
    IExternalReferenceVerificationSettings,
    IGarmerioResistanceMeasurementUnit
  {
    /// <summary>
    /// Static, so every instance of every derived unit shares this one dictionary.
    /// </summary>
    protected static readonly Dictionary<int, NagyResistanceRange> MeasurementRanges =
      new Dictionary<int, NagyResistanceRange>();
    private BackgroundWorker _readBw;
    /// <summary>
    /// Reset when BwThreadProc starts, set by OnBackgroundWorkerCompleted, and waited on by
    /// StopReading so stopping returns only after the worker has wound down or 5000 ms have passed.
    /// </summary>
    private readonly ManualResetEvent _backGroundWorkerFinished = new ManualResetEvent(false);
    /// <summary>
    /// Serializes Read, StartReading and StopReading, so checking IsReading and changing it cannot
    /// interleave between threads.
    /// </summary>
    private readonly object _startStopReadLock = new object();
    private readonly object _referenceCheckLock = new object();
    /// <summary>
    /// Restarted in ReadInternal just before AddResults and stopped afterwards, so
    /// ProcessChannelScan can subtract the acquisition time from the stream interval.
    /// </summary>
    private readonly Stopwatch _lastReadStopwatch = new Stopwatch();
    private string _deviceName;

    /// <summary>
    /// Filled by OnMessageInternal and drained by WaitForTriggerPosition; the event below wakes the
    /// waiting reader after each enqueue.
    /// </summary>
    protected readonly ConcurrentQueue<SubscriptionMessage> SubscriptionMessageQueue =
      new ConcurrentQueue<SubscriptionMessage>();

    protected readonly AutoResetEvent SubscriptionMessageReceivedEvent = new AutoResetEvent(initialState: false);

    public abstract IComposableCollection<INumericalInputChannel> NumericalChannels { get; set; }

    public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

    /// <summary>
    /// The first numerical channel, or null when the collection is empty.
    /// </summary>
    public INumericalInputChannel MeasurementChannel => NumericalChannels.FirstOrDefault();

    public virtual bool IsSimulated => false;

    /// <summary>
    /// Before initialization the parameter bag has not been built, so Finite is returned instead of
    /// reading a missing key.
    /// </summary>
    public ResistanceOperationBehavior OperationBehavior
    {
      get
      {
        if (!IsInitialized)
          return ResistanceOperationBehavior.Finite;
        return (ResistanceOperationBehavior) MeasurementParameter["OperationBehaviourEnum"].Value;
      }
      set => MeasurementParameter["OperationBehaviourEnum"].Value = value;
    }

    public virtual bool IsDistanceCompensationEnabled
    {
      get => false;
      set { }
    }

    /// <summary>
    /// The TriggerMode key exists only when the first channel is an IResistanceInputChannel;
    /// otherwise this reads None and writes are ignored.
    /// </summary>
    public TriggerMode TriggerMode
    {
      get
      {
        if (!MeasurementParameter.Contains("TriggerMode"))
          return TriggerMode.None;
        return (TriggerMode) MeasurementParameter["TriggerMode"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("TriggerMode"))
          return;
        MeasurementParameter["TriggerMode"].Value = value;
      }
    }

    public bool UseLocalTime { get; set; }

    public ReadMode ReadMode { get; set; }

    public TriggerModeCollection AvailableTriggerModes { get; protected set; }

    public bool IsReading { get; private set; }

    public int StopReadingTimeout { get; set; }

    /// <summary>
    /// Zero means unbounded: BwThreadProc keeps reading until it is cancelled.
    /// </summary>
    public uint StreamCycleCount
    {
      get
      {
        if (!MeasurementParameter.Contains("CycleCount")) return 0;
        return (uint) MeasurementParameter["CycleCount"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("CycleCount")) return;
        MeasurementParameter["CycleCount"].Value = value;
      }
    }

    [Composables.Property("DurationBetweenMeasurementsMs", "DurationBetweenMeasurementsMs", "SampleMeasurementCategory",
      "DurationBetweenMeasurementsMs_Description", 10d, SortOrder = 1003)]
    public double DurationBetweenMeasurementsMs { get; set; }

    public bool IsStreamModeAcceleratedByHardware { get; protected set; }

    public uint MeasurementDelayMs { get; set; }

    /// <summary>
    /// Backed by the "CycleIntervallMs" key; the spelling must match the key added in
    /// BuildDefaultParamter, or this reads 0 and ignores writes.
    /// </summary>
    public uint StreamIntervalMs
    {
      get
      {
        if (!MeasurementParameter.Contains("CycleIntervallMs")) return 0;
        return (uint) MeasurementParameter["CycleIntervallMs"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("CycleIntervallMs")) return;
        MeasurementParameter["CycleIntervallMs"].Value = value;
      }
    }

    public double MeasurementDurationMs { get; protected set; } = 10d;

    /// <summary>
    /// BuildDefaultParamter here adds none of the Opto keys, so this property and the three below
    /// read 0 and ignore writes unless a subclass adds those keys.
    /// </summary>
    public ushort MeasBoxWidth
    {
      get
      {
        if (!MeasurementParameter.Contains("OptoMeasBoxWidth")) return 0;
        return (ushort) MeasurementParameter["OptoMeasBoxWidth"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("OptoMeasBoxWidth")) return;
        MeasurementParameter["OptoMeasBoxWidth"].Value = value;
      }
    }

    public float MeasBoxHeight
    {
      get
      {
        if (!MeasurementParameter.Contains("OptoMeasBoxHeightInPercent")) return 0;
        return (float) MeasurementParameter["OptoMeasBoxHeightInPercent"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("OptoMeasBoxHeightInPercent")) return;
        MeasurementParameter["OptoMeasBoxHeightInPercent"].Value = value;
      }
    }

    public uint SafetyMs
    {
      get
      {
        if (!MeasurementParameter.Contains("OptoSafetyInMs")) return 0;
        return (uint) MeasurementParameter["OptoSafetyInMs"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("OptoSafetyInMs")) return;
        MeasurementParameter["OptoSafetyInMs"].Value = value;
      }
    }

    public float MeasBoxGap
    {
      get
      {
        if (!MeasurementParameter.Contains("OptoLevelDiffInPercent")) return 0;
        return (float) MeasurementParameter["OptoLevelDiffInPercent"].Value;
      }
      set
      {
        if (!MeasurementParameter.Contains("OptoLevelDiffInPercent")) return;
        MeasurementParameter["OptoLevelDiffInPercent"].Value = value;
      }
    }

    public string DeviceName
    {
      // Cached on first access; an empty name is cached as well, so a device attached after that
      // first access is not picked up.
      get { return _deviceName ?? (_deviceName = GetDeviceName()); }
    }

    public object ReferenceCheckLock
    {
      get { return _referenceCheckLock; }
    }

    public string SourceName
    {
      get { return Name; }
    }

    public Guid SourceID
    {
      get { return UniqueID; }
    }

    [Composables.Property("SupportsPlateRecognition", "SupportsPlateRecognition", "Plate Recognition",
      "SupportPlateRecognitionDescription", false, SortOrder = 3000, MayAffectOtherProperties = true)]
    public bool SupportsPlateRecognition { get; set; }

    [Composables.Property("DisplayName", "Display Name", "General",
      "The name that is displayed for this measurement unit.", SortOrder = 10, IsVisible = false)]
    public string DisplayName { get; set; }

    [Composables.Property("IsEnabled", "Enabled", "General",
      "If true, the measurement unit will be enabled and can be used", true, SortOrder = 11)]
    public override bool IsEnabled { get; set; }

    [Composables.Property("ResistanceResultChannelName", "Resistance Result Channel Name", "General",
      "The name of the result channel for resistance values.", "Resistance", SortOrder = 13)]
    public string ResistanceResultChannelName { get; set; }

    [Composables.Property("DeviceResistanceUnit", "Device Resistance Unit", "Resistance Channel",
      "Defines the unit of the measured resistance value from the device.", default(ResistanceResultUnit),
      SortOrder = 22)]
    public virtual ResistanceResultUnit DeviceNativeResultUnit { get; set; }

    [Composables.Property("OutputResistanceUnit", "Output Resistance Unit", "Resistance Channel",
      "Defines the unit of the measured resistance value that is output from this measurement unit.",
      default(ResistanceResultUnit), SortOrder = 23)]
    public ResistanceResultUnit OutputResistanceResultUnit { get; set; }

    [Composables.Property("HardwareTriggerBits", "Hardware Trigger Bits", "General",
      "Specifies the output bits that are triggered when using hardware trigger mode with CECX",
      EditorType = EditorType.DigitalOut, IsVisible = false)]
    public virtual DigitalOutConfiguration HardwareTriggerBits { get; set; }

    [Composables.Property("OrthogonalOffset", "LongitudinalOffset", "Sizes and Offsets",
      "LateralOffsetDescription", 0d, SortOrder = 40)]
    public double LongitudinalOffset { get; set; }

    [Composables.Property("ParallelOffset", "LateralOffset", "Sizes and Offsets",
      "LongitudinalOffsetDescription", 0d, SortOrder = 41)]
    public double LateralOffset { get; set; }

    [Composables.Property("MeasurementHeadDiameter", "Measurement Head Diameter", "Sizes and Offsets",
      "Diameter in mm of the measurement head", 80d, SortOrder = 43)]
    public double MeasurementHeadDiameter { get; set; }

    [Composables.Property("MeasurementSpotDiameter", "Measurement Spot Diameter", "Sizes and Offsets",
      "Diameter in mm of the measurement spot", 150d, SortOrder = 45)]
    public double MeasurementSpotDiameter { get; set; }

    public event MeasurementUnitDataEvent DataReadEvent;

    public event MeasurementUnitErrorEvent ErrorEvent;

    public event OnGlassOrGapDetectedEventHandler GlassDetected;

    public event OnGlassOrGapDetectedEventHandler GapDetected;

    protected void InvokeGlassDetectedEvent(GlassOrGapDetectedEventArgs eventArgs)
    {
      GlassDetected?.Invoke(this, eventArgs);
    }

    protected void InvokeGapDetectedEvent(GlassOrGapDetectedEventArgs eventArgs)
    {
      GapDetected?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Stop and DeInit failures are logged as warnings and swallowed, so Init still runs; an
    /// exception from Init propagates. An uninitialized unit is left untouched.
    /// </summary>
    public void Reset()
    {
      Logger.Trace(Name, "Reset()");
      var isInit = IsInitialized;
      if (isInit)
        try
        {
          StopReading();
        }
        catch (Exception ex)
        {
          Logger.Warning(ex.Message);
        }

      if (isInit)
        try
        {
          DeInit();
        }
        catch (Exception ex)
        {
          Logger.Warning(ex.Message);
        }

      if (isInit)
        Init();
    }

    protected virtual void PrepareStart()
    {
    }

    protected virtual void PrepareStop()
    {
    }

    public ChannelScan Read()
    {
      ChannelScan result;
      // The lock is held for the whole read, including a possibly unbounded wait for a software
      // trigger, which is why StopReading signals the trigger event before taking the lock.
      lock (_startStopReadLock)
      {
        CheckNotReading();
        try
        {
          IsReading = true;
          PrepareStart();
          result = ReadInternal();
          // A null result, meaning no trigger position arrived, is returned to the caller as null.
          if (result != null) ApplyResistanceUnit(result);
        }
        finally
        {
          IsReading = false;
        }
      }

      return result;
    }

    /// <summary>
    /// Draining the queue and then resetting the event keeps a stale trigger from a previous run
    /// from satisfying the next wait.
    /// </summary>
    private void ResetSubscriptionMessage()
    {
      while (SubscriptionMessageQueue.TryDequeue(out _))
      {
        /* Empty queue */
      }

      SubscriptionMessageReceivedEvent.Reset();
    }

    protected override void OnMessageInternal(SubscriptionMessage message)
    {
      // Messages are dropped unless the unit is initialized, in software trigger mode and reading,
      // so a trigger that arrives before Read or StartReading sets IsReading is lost.
      if (!IsInitialized) return;
      if (TriggerMode != TriggerMode.Software) return;
      if (!IsReading) return;
      SubscriptionMessageQueue.Enqueue(message);
      SubscriptionMessageReceivedEvent.Set();
    }

    public void StartReading(ReadMode readMode)
    {
      lock (_startStopReadLock)
      {
        CheckNotReading();
        try
        {
          // IsReading is set before the queue is cleared, so a trigger that arrives meanwhile is
          // queued and then discarded; only triggers after ResetSubscriptionMessage count.
          IsReading = true;
          ApplyParameter();
          ResetSubscriptionMessage();
          if (_readBw != null && _readBw.IsBusy)
            throw new DataServiceException(UniqueID, "Measurement already in progress (Background worker is busy)",
              Name, null);
          ReadMode = readMode;
          PrepareStart();
          _readBw = new BackgroundWorker();
          _readBw.DoWork += BwThreadProc;
          _readBw.RunWorkerCompleted += OnBackgroundWorkerCompleted;
          _readBw.WorkerSupportsCancellation = true;
          // readMode is passed as the argument. BwThreadProc stops after the first non-empty
          // result when it is ReadMode.Single.
          _readBw.RunWorkerAsync(readMode);
        }
        catch (Exception e)
        {
          // Any failure before the worker starts clears IsReading and rethrows, leaving the unit
          // able to start again.
          Logger.Error(Name, $"Error while starting measurement: {e.GetWellFormatedExceptionTree()}");
          IsReading = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Raised when BwThreadProc returns. This is the only place where a background run clears
    /// IsReading.
    /// </summary>
    private void OnBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      IsReading = false;
      PrepareStop();
      _backGroundWorkerFinished?.Set();
    }

    private void CheckNotReading()
    {
      // Checks run in order: an uninitialized unit throws NotInitializedException before any busy
      // check.
      if (!IsInitialized)
        throw new NotInitializedException(UniqueID, "Read/StartReading", Name);
      if (IsBwBusy())
        throw new DataServiceException(UniqueID, "Measurement in progress (Background worker is busy)", Name, null);
      if (IsReading)
        throw new DataServiceException(UniqueID, "Measurement in progress (IsReading returned true)", Name, null);
    }

    private bool IsBwBusy()
    {
      if (_readBw == null) return false;
      return _readBw.IsBusy;
    }

    /// <summary>
    /// Parameters are applied on every read. The method returns null when the trigger wait ends
    /// without a position or cancellation is pending, and otherwise returns a scan that may be
    /// empty.
    /// </summary>
    private ChannelScan ReadInternal()
    {
      ApplyParameter();
      var resistanceResult = new ChannelScan(UniqueID, Name);
      try
      {
        PositionalChannelData triggerPosition = null;
        if (TriggerMode == TriggerMode.Software)
        {
          triggerPosition = WaitForTriggerPosition();
          if (triggerPosition == null)
            return null;
        }

        _lastReadStopwatch.Restart();
        // Checked after the trigger wait, so a StopReading that woke the wait produces no
        // measurement.
        if (_readBw != null && _readBw.CancellationPending) return null;
        AddResults(resistanceResult);
        // The trigger position is appended to the scan, so consumers receive the measurement and
        // the place where it was triggered together.
        if (triggerPosition != null) resistanceResult.Add(triggerPosition);
        if (resistanceResult.Any())
        {
          var timeStamp = resistanceResult.GetOldestTimestamp();
          Logger.Trace(Name, $"Yielding result with timestamp {timeStamp:T}.{timeStamp.Millisecond}");
        }
      }
      finally
      {
        _lastReadStopwatch.Stop();
      }

      return resistanceResult;
    }

    protected virtual void ApplyResistanceUnit(ChannelScan resistanceResult)
    {
    }

    protected abstract void AddResults(ChannelScan results);

    protected abstract void DetermineMeasureDuration();

    /// <summary>
    /// Blocks with no timeout while the queue is empty. If the queue is still empty after waking,
    /// as when StopReading clears it and sets the event, null is returned. Messages that are not
    /// RecipeTriggered, or whose Data is not PositionalChannelData, are consumed and skipped.
    /// </summary>
    private PositionalChannelData WaitForTriggerPosition()
    {
      PositionalChannelData result = null;
      do
      {
        if (SubscriptionMessageQueue.IsEmpty)
          SubscriptionMessageReceivedEvent.WaitOne();
        if (SubscriptionMessageQueue.IsEmpty) break;
        if (!SubscriptionMessageQueue.TryDequeue(out var message))
        {
          break;
        }

        if (message.Type == MessageType.RecipeTriggered)
          result = message.Data as PositionalChannelData;
      } while (result == null);

      return result;
    }

    /// <summary>
    /// Runs on the worker thread. Reads repeat until cancelled, until the requested cycle count is
    /// reached, or after one non-empty scan in Single mode. Any exception ends the loop and is
    /// reported through ErrorEvent, with other exception types wrapped in a DataServiceException.
    /// </summary>
    protected void BwThreadProc(object sender, DoWorkEventArgs e)
    {
      var asyncWorker = (BackgroundWorker) sender;
      var waitMs = 10;
      var readMode = (ReadMode) e.Argument;
      var id = UniqueID;
      var name = Name;
      uint countedReads = 0;
      // With PlaterecognitionWithInterval the cycle count becomes the scan count handed to
      // ProcessChannelScan, and the loop is unbounded. Otherwise the loop is limited by
      // StreamCycleCount: for example, 5 stops after five non-empty scans.
      var requestedCycleCount = TriggerMode == TriggerMode.PlaterecognitionWithInterval ? 0 : StreamCycleCount;
      var scanCount = TriggerMode == TriggerMode.PlaterecognitionWithInterval ? StreamCycleCount : 0;
      _backGroundWorkerFinished.Reset();
      try
      {
        while (!asyncWorker.CancellationPending && (countedReads < requestedCycleCount || requestedCycleCount == 0))
        {
          var resistanceResult = ReadInternal();
          // Null or empty scans are not counted and are retried at once, without sleeping.
          if (resistanceResult != null && resistanceResult.Count > 0)
          {
            ++countedReads;
            waitMs = ProcessChannelScan(resistanceResult, scanCount);
            Thread.Sleep(waitMs > 0 ? waitMs : 0);
            if (asyncWorker.CancellationPending || readMode == ReadMode.Single) break;
          }
        }
      }
      catch (DataServiceException ex)
      {
        Logger.Warning(GetType().Name, ex.Message);
        InvokeErrorEvent(ex);
      }
      catch (Exception ex)
      {
        Logger.Warning(GetType().Name, ex.Message);
        InvokeErrorEvent(new DataServiceException(id, ex.Message, name, null));
      }
      finally
      {
        // Cancel stays false so RunWorkerCompleted never reports the run as cancelled, even after
        // CancelAsync.
        e.Cancel = false;
      }
    }

    /// <summary>
    /// Returns how many milliseconds to sleep before the next read. With TriggerMode.None the time
    /// already spent acquiring is subtracted from the interval: an interval of 100 ms and a 30 ms
    /// read give 70 ms. Hardware and software triggers give 0, and every other mode gives 10.
    /// </summary>
    protected virtual int ProcessChannelScan(ChannelScan channelScan, uint requestedCycleCount)
    {
      ApplyResistanceUnit(channelScan);
      InvokeDataReadEvent(channelScan);
      var result = 10;
      switch (TriggerMode)
      {
        case TriggerMode.None:
          result =
            Convert.ToInt32(System.Math.Max(0, StreamIntervalMs - _lastReadStopwatch.ElapsedMilliseconds));
          break;

        case TriggerMode.Hardware:
        case TriggerMode.Software:
          result = 0;
          break;
      }

      return result;
    }

    public void StopReading()
    {
      // A synchronous Read waiting for a software trigger holds the lock; wake it so it can return.
      if (IsReading && !IsBwBusy())
        SubscriptionMessageReceivedEvent.Set();
      lock (_startStopReadLock)
      {
        if (!IsReading)
          return;
        // The worker clears IsReading itself in OnBackgroundWorkerCompleted. The event is set
        // after CancelAsync to wake a worker blocked in WaitForTriggerPosition, which then finds
        // the queue empty and returns null.
        if (_readBw != null)
        {
          ResetSubscriptionMessage();
          _readBw.CancelAsync();
          SubscriptionMessageReceivedEvent.Set();
          _backGroundWorkerFinished.WaitOne(millisecondsTimeout: 5000);
          _readBw = null;
        }
      }
    }

    /// <summary>
    /// Snapshots the unit's settings, copies further properties by reflection, and names the device
    /// after a ProfiledDevice parent of the device when one exists, or after the device itself
    /// otherwise.
    /// </summary>
    public virtual UnitParameter GetUnitParameter()
    {
      var landParameter = new GarmerioResistanceUnitParameter(UniqueID, Name, AvailableTriggerModes, TriggerMode,
        IsInitialized, IsEnabled, IsStreamModeAcceleratedByHardware, MeasurementDelayMs, StreamIntervalMs,
        StreamCycleCount, LastZeroMeasurement);
      this.CopyPropertiesByReflectionTo<PelbevelResistanceMeasurementUnit>(landParameter, true);
      landParameter.ChannelParameters.Add(new ResistanceResultChannelParameter(ResistanceResultChannelName,
        NumericalMeasurementType.SheetResistance));
      var device = ParentComponents.Values.OfType<IDevice>().FirstOrDefault();
      var profiledDevice = device?.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
      if (profiledDevice != null)
      {
        landParameter.DeviceName = profiledDevice.Name;
        landParameter.IsDeviceEnabled = profiledDevice.IsEnabled;
        landParameter.ActiveDeviceProfile = profiledDevice.ActiveProfile;
        landParameter.AvailableDeviceProfiles = profiledDevice.ActiveProfileList;
      }
      else
      {
        landParameter.DeviceName = device?.Name;
        landParameter.IsDeviceEnabled = device?.IsEnabled ?? false;
      }

      return landParameter;
    }

    public void SetUnitParameter(UnitParameter unitParameter)
    {
      // Read-only properties are copied as well; ApplyParameter then pushes the new values to the
      // hardware layer.
      unitParameter.CopyPropertiesByReflectionTo(this, skipReadOnly: false);
      ApplyParameter();
    }

    /// <summary>
    /// OperationBehaviourEnum is always added. The trigger, cycle count and cycle time entries are
    /// added only when the first channel is an IResistanceInputChannel.
    /// </summary>
    protected virtual void BuildDefaultParamter()
    {
      MeasurementParameter.Add(new Property("OperationBehaviourEnum", typeof(ResistanceOperationBehavior),
        ResistanceOperationBehavior.Finite)
      {
        Category = CommonResources.General, DisplayName = DataResources.OpBehavior, SortOrder = 20
      });
      if (!(NumericalChannels[0] is IResistanceInputChannel)) return;
      var triggerMode = new Property("TriggerMode", typeof(TriggerMode), TriggerMode.None)
      {
        Category = CommonResources.General, Description = "CALREFEN.Driver.MeasurementParameter.TriggerModeDescription"
      };
      triggerMode.DisplayName = "Trigger Mode";
      triggerMode.IsReadOnly = false;
      triggerMode.IsVisible = true;
      triggerMode.EditorType = EditorType.SelectSingleFromList;
      triggerMode.AvailableValues = AvailableTriggerModes.Cast<object>().ToArray();
      triggerMode.SortOrder = 10;
      MeasurementParameter.Add(triggerMode);
      triggerMode = new Property("CycleCount", typeof(uint), 0)
      {
        IsReadOnly = false,
        IsVisible = true
      };
      triggerMode.Category = "Stream mode";
      triggerMode.DisplayName = "Cycle count";
      triggerMode.Description = "CycleCount_Description";
      triggerMode.MinValue = 0.0;
      triggerMode.MaxValue = 1000000.0;
      triggerMode.SortOrder = 50;
      MeasurementParameter.Add(triggerMode);
      // Casting truncates each part separately. With the defaults of 10 and 10 this gives 20 ms,
      // which is both the default and the minimum cycle time; 10.7 plus 10.7 would give 20, not
      // 21.
      var cycleTimeDefault = (uint) MeasurementDurationMs + (uint) DurationBetweenMeasurementsMs;
      triggerMode = new Property("CycleIntervallMs", typeof(uint), cycleTimeDefault)
      {
        IsReadOnly = false,
        IsVisible = true
      };
      triggerMode.Category = "Stream mode";
      triggerMode.DisplayName = "Cycle time";
      triggerMode.Description = "CycleTime_Description";
      triggerMode.MinValue = cycleTimeDefault;
      triggerMode.MaxValue = 36000.0;
      triggerMode.SortOrder = 60;
      MeasurementParameter.Add(triggerMode);
      MeasurementParameter.EntityPropertyChanged += OnMeasurementParameterChanged;
    }

    protected virtual void OnMeasurementParameterChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    protected void InvokeDataReadEvent(ChannelScan channelScan)
    {
      DataReadEvent?.Invoke(this, channelScan);
    }

    protected void InvokeErrorEvent(DataServiceException error)
    {
      ErrorEvent?.Invoke(this, error);
    }

    public override void PreSubcomponentsInit()
    {
    }

    public override bool PostSubcomponentsInit()
    {
      // The order matters: BuildDefaultParamter reads AvailableTriggerModes and
      // MeasurementDurationMs, so both must be set before it runs, and ApplyParameter comes last.
      AvailableTriggerModes = new TriggerModeCollection(DetermineSupportedTriggerModes());
      DetermineMeasureDuration();
      BuildDefaultParamter();
      ApplyParameter();
      return true;
    }

    protected string GetDeviceName()
    {
      var device = ParentComponents.Values.OfType<IDevice>().FirstOrDefault();
      if (device == null)
        return String.Empty;
      var profiledDevice = device.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
      if (profiledDevice == null)
        return device.Name;
      return profiledDevice.Name;
    }

    /// <summary>
    /// Under a device, the unit takes the device's name and adds its sort number from the second
    /// unit on: device "Dev" with sortNumber 2 gives "Dev 2".
    /// </summary>
    public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
    {
      if (parent is IDevice)
      {
        var result = parent.Name;
        if (sortNumber > 1)
          result += $" {sortNumber}";

        return result;
      }

      return base.GenerateName(parent, nameRoot, sortNumber);
    }

    /// <summary>
    /// Subclasses override this to offer hardware or plate-recognition modes; the default list has
    /// only None and Software.
    /// </summary>
    protected virtual List<TriggerMode> DetermineSupportedTriggerModes()
    {
      return new List<TriggerMode>
      {
        TriggerMode.None,
        TriggerMode.Software
      };
    }

    /// <summary>
    /// Reports success without doing anything.
    /// </summary>
    public bool SynchronizeTime()
    {
      return true;
    }

    [Composables.Property("LastZeroMeasurement", "LastZeroMeasurement", "ExternalReferenceCategory",
      "LastZeroMeasurementDescription", IsReadonly = true, SortOrder = 400)]
    public DateTime LastZeroMeasurement { get; set; }


    public IExternalReferenceVerificationSettings GetReferenceVerificationSettings()
    {
      // A non-null override takes precedence over the configured refresh time.
      return new SpectralExternalReferenceSettings
      {
        DefermentPeriodForExternalReference = DefermentPeriodForExternalReference,
        MaxRefreshTimeInSecondsForExternalReference =
          MaxRefreshTimeInSecondsForExternalReferenceOverride ?? MaxRefreshTimeInSecondsForExternalReference,
      };
    }

    [Composables.Property("AutomaticExternalReferenceMeasurement", "AutomaticExternalReferenceMeasurement",
      "ExternalReferenceCategory", "AutomaticExternalReferenceMeasurementDescription", true,
      SortOrder = 300)]
    public bool AutomaticExternalReferenceMeasurement { get; set; }


    [Composables.Property("ExternalReferenceMeasurementGroupingIndex",
      "ReferenceMeasurementGroupingIndex", "ExternalReferenceCategory",
      "ReferenceMeasurementGroupingIndexDescription", -1, SortOrder = 310)]
    public int ExternalReferenceMeasurementGroupingIndex { get; set; }

    [Composables.Property("MaxRefreshTimeInSecondsForExternalReference",
      "MaxRefreshTimeInSecondsForExternalReference", "ExternalReferenceCategory",
      "MaxRefreshTimeInSecondsForExternalReferenceDescription", 3600, SortOrder = 330)]
    public int MaxRefreshTimeInSecondsForExternalReference { get; set; }

    /// <summary>
    /// Carries no Composables.Property attribute, so it is not exposed with the configurable
    /// properties.
    /// </summary>
    public int? MaxRefreshTimeInSecondsForExternalReferenceOverride { get; set; }

    [Composables.Property("DefermentPeriodForExternalReference",
      "DefermentPeriodForExternalReference", "ExternalReferenceCategory",
      "DefermentPeriodForExternalReference_Description", 120, MinValue = 60, MaxValue = 86400,
      SortOrder = 335)]
    public int DefermentPeriodForExternalReference { get; set; }
  }
}
