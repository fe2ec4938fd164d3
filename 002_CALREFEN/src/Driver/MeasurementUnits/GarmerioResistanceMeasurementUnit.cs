/*
 * Abstract base for a resistance measurement unit that reads one scan synchronously through Read
 * or streams scans on a BackgroundWorker started by StartReading and ended by StopReading. Both
 * paths go through ReadInternal, which applies parameters, optionally blocks for a software
 * trigger message queued by OnMessageInternal, and asks the subclass to fill the scan through
 * AddResults. The IsReading flag, the start/stop lock, the trigger message queue and its wake-up
 * event are shared between the caller thread, the message handler and the worker thread. Settings
 * live in the MeasurementParameter collection, which PostSubcomponentsInit builds after
 * determining trigger modes and measurement duration, so that step must run before reading.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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

namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// Subclasses must provide the channel collection, AddResults and DetermineMeasureDuration; the
    /// remaining virtual members are optional hooks with empty or fixed defaults.
    /// </summary>
    public abstract class GarmerioResistanceMeasurementUnit : ParameterizableBase,
        IResistanceMeasurementUnit, ITimeStampSynchronize, IExternalReferenceVerificationSettings,
        IGarmerioResistanceMeasurementUnit
    {
        #region Fields

        /// <summary>
        /// Static, so a single dictionary is shared by every instance of every subclass.
        /// </summary>
        protected static readonly Dictionary<Int32, NagyResistanceRange> MeasurementRanges =
            new Dictionary<Int32, NagyResistanceRange>();

        /// <summary>
        /// Filled by OnMessageInternal only while reading in software trigger mode, drained by
        /// WaitForTriggerPosition and emptied by ResetSubscriptionMessage before each stream start
        /// and on stop.
        /// </summary>
        protected readonly ConcurrentQueue<SubscriptionMessage> SubscriptionMessageQueue =
            new ConcurrentQueue<SubscriptionMessage>();

        /// <summary>
        /// Auto-reset, so each Set releases one waiter and then closes again; it is signalled after
        /// each enqueue and by StopReading to wake a read blocked on a trigger.
        /// </summary>
        protected readonly AutoResetEvent SubscriptionMessageReceivedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Serializes Read, StartReading and the body of StopReading; a synchronous Read keeps it
        /// for the whole read, including the wait for a trigger.
        /// </summary>
        private readonly Object _startStopReadLock = new Object();
        private BackgroundWorker _readBw;
        /// <summary>
        /// Restarted after any trigger wait, so only the acquisition time is measured;
        /// ProcessChannelScan subtracts that time from the stream interval.
        /// </summary>
        private readonly Stopwatch _lastReadStopwatch = new Stopwatch();
        /// <summary>
        /// Reset when the worker body starts and set when the worker completes; StopReading waits
        /// on it for up to 5000 ms.
        /// </summary>
        private readonly ManualResetEvent _backGroundWorkerFinished = new ManualResetEvent(false);

        #endregion

        #region Abstract Members

        public abstract IComposableCollection<INumericalInputChannel> NumericalChannels { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Null when the channel collection is empty.
        /// </summary>
        public INumericalInputChannel MeasurementChannel
        {
            get { return NumericalChannels.FirstOrDefault(); }
        }

        public virtual bool IsSimulated { get { return false; } }

        /// <summary>
        /// The parameter exists only after BuildDefaultParamter, so before initialization the
        /// getter falls back to the sample measurement behaviour instead of reading the collection.
        /// </summary>
        public ResistanceOperationBehavior OperationBehavior
        {
            get
            {
                if (!IsInitialized)
                {
                    return ResistanceOperationBehavior.SampleMeasurementBehaviour;
                }

                return (ResistanceOperationBehavior)MeasurementParameter["OperationBehaviourEnum"].Value;
            }
            set { MeasurementParameter["OperationBehaviourEnum"].Value = value; }
        }

        /// <summary>
        /// Not supported in this base: it always reads false and the setter discards the value.
        /// </summary>
        public virtual Boolean IsDistanceCompensationEnabled
        {
            get { return false; }
            set { }
        }


        /// <summary>
        /// The TriggerMode parameter is only added when the first channel is a resistance input
        /// channel; without it the getter reports None and the setter silently ignores the value.
        /// The stream and box properties below use the same guard.
        /// </summary>
        public TriggerMode TriggerMode
        {
            get
            {
                return (!MeasurementParameter.Contains("TriggerMode"))
                    ? TriggerMode.None
                    : (TriggerMode)MeasurementParameter["TriggerMode"].Value;
            }
            set
            {
                if (!MeasurementParameter.Contains("TriggerMode"))
                {
                    return;
                }

                MeasurementParameter["TriggerMode"].Value = value;
            }
        }

        public Boolean UseLocalTime { get; set; }
        public ReadMode ReadMode { get; set; }
        public TriggerModeCollection AvailableTriggerModes { get; protected set; }
        public Boolean IsReading { get; private set; }
        public int StopReadingTimeout { get; set; }
        public double MeasurementDurationMs { get; protected set; }

        /// <summary>
        /// A value of 0 makes BwThreadProc run until cancelled rather than stop after a fixed
        /// number of scans.
        /// </summary>
        public UInt32 StreamCycleCount
        {
            get
            {
                return (!MeasurementParameter.Contains("CycleCount"))
                    ? 0
                    : (UInt32)MeasurementParameter["CycleCount"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("CycleCount"))
                {
                    return;
                }

                MeasurementParameter["CycleCount"].Value = value;
            }
        }

        [Property("DurationBetweenMeasurementsMs", "DurationBetweenMeasurementsMs", "SampleMeasurementCategory",
            "DurationBetweenMeasurementsMs_Description", 10.0, SortOrder = 1003)]
        public double DurationBetweenMeasurementsMs { get; set; }

        public Boolean IsStreamModeAcceleratedByHardware { get; protected set; }

        public UInt32 MeasurementDelayMs { get; set; }

        /// <summary>
        /// Target period between scan starts in TriggerMode.None; BwThreadProc sleeps for whatever
        /// part of it the read did not use.
        /// </summary>
        public UInt32 StreamIntervalMs
        {
            get
            {
                return (!MeasurementParameter.Contains("CycleIntervallMs"))
                    ? 0
                    : (UInt32)MeasurementParameter["CycleIntervallMs"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("CycleIntervallMs"))
                {
                    return;
                }

                MeasurementParameter["CycleIntervallMs"].Value = value;
            }
        }


        /// <summary>
        /// BuildDefaultParamter in this class never adds the Opto* keys, so this property and the
        /// three after it read 0 and drop writes until the parameter set contains those keys.
        /// </summary>
        public UInt16 MeasBoxWidth
        {
            get
            {
                return (!MeasurementParameter.Contains("OptoMeasBoxWidth"))
                    ? (UInt16)0
                    : (UInt16)MeasurementParameter["OptoMeasBoxWidth"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("OptoMeasBoxWidth"))
                {
                    return;
                }

                MeasurementParameter["OptoMeasBoxWidth"].Value = value;
            }
        }

        public Single MeasBoxHeight
        {
            get
            {
                return (!MeasurementParameter.Contains("OptoMeasBoxHeightInPercent"))
                    ? 0
                    : (Single)MeasurementParameter["OptoMeasBoxHeightInPercent"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("OptoMeasBoxHeightInPercent"))
                {
                    return;
                }

                MeasurementParameter["OptoMeasBoxHeightInPercent"].Value = value;
            }
        }

        public UInt32 SafetyMs
        {
            get
            {
                return (!MeasurementParameter.Contains("OptoSafetyInMs"))
                    ? 0
                    : (UInt32)MeasurementParameter["OptoSafetyInMs"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("OptoSafetyInMs"))
                {
                    return;
                }

                MeasurementParameter["OptoSafetyInMs"].Value = value;
            }
        }

        public Single MeasBoxGap
        {
            get
            {
                return (!MeasurementParameter.Contains("OptoLevelDiffInPercent"))
                    ? 0
                    : (Single)MeasurementParameter["OptoLevelDiffInPercent"].Value;
            }

            set
            {
                if (!MeasurementParameter.Contains("OptoLevelDiffInPercent"))
                {
                    return;
                }

                MeasurementParameter["OptoLevelDiffInPercent"].Value = value;
            }
        }

        public string DeviceName
        {
            // Computed on first access and cached; an empty name returned while no parent device
            // is found is non-null, so it is cached as well and never looked up again.
            get { return _deviceName ?? (_deviceName = GetDeviceName()); }
        }

        private readonly object _referenceCheckLock = new object();
        /// <summary>
        /// Exposes the private lock object so callers can synchronize reference checks on this
        /// unit.
        /// </summary>
        public object ReferenceCheckLock { get { return _referenceCheckLock; } }
        public string SourceName { get { return this.Name; } }
        public Guid SourceID { get { return this.UniqueID; } }

        [Property("SupportsPlateRecognition", "SupportsPlateRecognition", "Plate Recognition",
            "SupportPlateRecognitionDescription", false, SortOrder = 3000, MayAffectOtherProperties = true)]
        public Boolean SupportsPlateRecognition { get; set; }

        [Property("DisplayName", "Display Name", "General", "The name that is displayed for this measurement unit.",
            SortOrder = 10, IsVisible = false)]
        public string DisplayName { get; set; }

        [Property("IsEnabled", "Enabled", "General", "If true, the measurement unit will be enabled and can be used",
            true, SortOrder = 11)]
        public override bool IsEnabled { get; set; }

        [Property("ResistanceResultChannelName", "Resistance Result Channel Name", "General",
            "The name of the result channel for resistance values.", "Resistance", SortOrder = 13)]
        public string ResistanceResultChannelName { get; set; }

        [Property("DeviceResistanceUnit", "Device Resistance Unit", "Resistance Channel",
            "Defines the unit of the measured resistance value from the device.",
            ResistanceResultUnit.Ohm, SortOrder = 22)]
        public virtual ResistanceResultUnit DeviceNativeResultUnit { get; set; }

        [Property("OutputResistanceUnit", "Output Resistance Unit", "Resistance Channel",
            "Defines the unit of the measured resistance value that is output from this measurement unit.",
            ResistanceResultUnit.Ohm, SortOrder = 23)]
        public ResistanceResultUnit OutputResistanceResultUnit { get; set; }


        [Property("HardwareTriggerBits", "Hardware Trigger Bits", "General",
            "Specifies the output bits that are triggered when using hardware trigger mode with CECX",
            EditorType = EditorType.BitConfiguration, IsVisible = false)]
        public virtual DigitalOutConfiguration HardwareTriggerBits { get; set; }

        [Property("OrthogonalOffset", "Orthogonal Offset", "Sizes and Offsets",
           "Offset in mm orthogonal to mount axis", 0.0)]
        public double OrthogonalOffset { get; set; }

        [Property("ParallelOffset", "Parallel Offset", "Sizes and Offsets",
           "Offset in mm parallel to mount axis", 0.0)]
        public double ParallelOffset { get; set; }

        [Property("MeasurementHeadDiameter", "Measurement Head Diameter", "Sizes and Offsets",
           "Diameter in mm of the measurement head", 80.0)]
        public double MeasurementHeadDiameter { get; set; }

        [Property("MeasurementSpotDiameter", "Measurement Spot Diameter", "Sizes and Offsets",
           "Diameter in mm of the measurement spot", 150.0)]
        public double MeasurementSpotDiameter { get; set; }


        #endregion

        #region Events

        public event MeasurementUnitDataEvent DataReadEvent;
        public event MeasurementUnitErrorEvent ErrorEvent;
        public event OnGlassOrGapDetectedEventHandler GlassDetected;
        public event OnGlassOrGapDetectedEventHandler GapDetected;

        #endregion

        #region Methods

        /// <summary>
        /// The null-conditional call makes raising a no-op when nobody has subscribed.
        /// </summary>
        protected void InvokeGlassDetectedEvent(GlassOrGapDetectedEventArgs eventArgs)
        {
            GlassDetected?.Invoke(this, eventArgs);
        }

        protected void InvokeGapDetectedEvent(GlassOrGapDetectedEventArgs eventArgs)
        {
            GapDetected?.Invoke(this, eventArgs);
        }

        public void Reset()
        {
            Logger.Trace(Name, "Reset()");
            // The flag is captured before DeInit so the decision to initialize again uses the
            // state the unit had on entry.
            var initialized = IsInitialized;

            if (initialized)
            {
                // Errors from stopping and de-initializing are only logged, so Init still runs; an
                // exception from Init itself propagates to the caller. An uninitialized unit is
                // left untouched.
                try
                {
                    StopReading();
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex.Message);
                }

                try
                {
                    DeInit();
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex.Message);
                }
            }

            if (initialized)
            {
                Init();
            }
        }

        /// <summary>
        /// Hook that runs on the caller's thread under the start/stop lock, right before a
        /// synchronous read or before the worker is created.
        /// </summary>
        protected virtual void PrepareStart()
        {
        }

        public ChannelScan Read()
        {
            lock (_startStopReadLock)
            {
                // Throws when the unit is not initialized or a read or stream is already active.
                CheckNotReading();

                try
                {
                    // Set before reading so OnMessageInternal accepts trigger messages during the
                    // wait; the finally block clears it even when the read throws.
                    IsReading = true;
                    PrepareStart();
                    var result = ReadInternal();

                    // A null result means no trigger position arrived or the read was cancelled,
                    // so unit conversion is skipped and null is returned.
                    if (result != null)
                    {
                        ApplyResistanceUnit(result);
                    }
                    
                    return result;
                }
                finally
                {
                    IsReading = false;
                }
            }
        }

        /// <summary>
        /// Drops any queued messages and closes the event so a trigger received before a new start
        /// cannot release its first read.
        /// </summary>
        private void ResetSubscriptionMessage()
        {
            while (SubscriptionMessageQueue.TryDequeue(out var _))
            {
            }

            SubscriptionMessageReceivedEvent.Reset();
        }

        /// <summary>
        /// Messages are queued only while initialized, in software trigger mode and reading; all
        /// others are dropped.
        /// </summary>
        protected override void OnMessageInternal(SubscriptionMessage message)
        {
            if (!IsInitialized)
            {
                return;
            }

            if (TriggerMode != TriggerMode.Software)
            {
                return;
            }

            if (!IsReading)
            {
                return;
            }

            // Enqueue comes before Set so a woken waiter finds the message in the queue.
            SubscriptionMessageQueue.Enqueue(message);
            SubscriptionMessageReceivedEvent.Set();
        }

        /// <summary>
        /// IsReading is set before the worker exists, so a second start is rejected while this one
        /// is being set up. On a failure after that check the flag is cleared again and the exception is
        /// rethrown.
        /// </summary>
        public void StartReading(ReadMode readMode)
        {
            lock (_startStopReadLock)
            {
                CheckNotReading();
                try
                {
                    IsReading = true;
                    // Parameters are pushed before stale triggers are cleared and the worker
                    // starts.
                    ApplyParameter();
                    ResetSubscriptionMessage();

                    if ((_readBw != null) && _readBw.IsBusy)
                    {
                        throw new DataServiceException(UniqueID,
                            "Measurement already in progress (Background worker is busy)", Name);
                    }

                    PrepareStart();
                    // The mode is stored on the unit and also passed to the worker as its
                    // argument.
                    ReadMode = readMode;
                    _readBw = new BackgroundWorker();
                    _readBw.DoWork += BwThreadProc;
                    _readBw.RunWorkerCompleted += OnBackgroundWorkerCompleted;
                    _readBw.WorkerSupportsCancellation = true;
                    // The worker body runs on a background thread and this call returns at once;
                    // IsReading stays true until OnBackgroundWorkerCompleted clears it.
                    _readBw.RunWorkerAsync(readMode);
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, "Error while starting measurement: " + ex.GetWellFormatedExceptionTree());
                    IsReading = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears the reading flag and releases the wait in StopReading once the worker body has
        /// returned.
        /// </summary>
        private void OnBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsReading = false;
            _backGroundWorkerFinished?.Set();
        }

        private void CheckNotReading()
        {
            // Checks run in a fixed order: initialization first, then a busy worker, then the
            // reading flag, and each failure throws its own exception.
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "Read/StartReading", Name);
            }

            if (IsBwBusy())
            {
                throw new DataServiceException(UniqueID, "Measurement in progress (Background worker is busy)", Name);
            }

            if (IsReading)
            {
                throw new DataServiceException(UniqueID, "Measurement in progress (IsReading returned true)", Name);
            }
        }

        private bool IsBwBusy()
        {
            return (_readBw != null) && _readBw.IsBusy;
        }

        private ChannelScan ReadInternal()
        {
            // Parameters are applied again on every read, including each cycle of a stream.
            ApplyParameter();
            var resultScan = new ChannelScan(UniqueID, Name);

            try
            {
                PositionalChannelData position = null;

                // In software mode the read blocks until a trigger message carries a position; a
                // null position means the wait was woken without one, so no scan is produced.
                if (TriggerMode == TriggerMode.Software)
                {
                    position = WaitForTriggerPosition();

                    if (position == null)
                    {
                        return null;
                    }
                }

                _lastReadStopwatch.Restart();

                // Checked after the trigger wait so a stream cancelled while waiting returns
                // without acquiring.
                if (_readBw?.CancellationPending == true)
                {
                    return null;
                }

                AddResults(resultScan);

                // The trigger position is appended to the scan after the subclass results so the
                // data carries where it was triggered.
                if (position != null)
                {
                    resultScan.Add(position);
                }

                if (resultScan.Any())
                {
                    var age = resultScan.GetOldestTimestamp();
                    Logger.Trace(Name, $"Yielding result with timestamp {age:T}.{age.Millisecond}");
                }
            }
            finally
            {
                // Stopped in finally so ElapsedMilliseconds holds this read's duration when
                // ProcessChannelScan uses it.
                _lastReadStopwatch.Stop();
            }

            return resultScan;
        }

        protected abstract void AddResults(ChannelScan results);

        protected virtual void ApplyResistanceUnit(ChannelScan resistanceResult)
        {
        }

        /// <summary>
        /// Waits only while the queue is empty; if woken with nothing queued, as StopReading does,
        /// it returns null. Messages of other types are skipped, and so are trigger messages whose
        /// data is not a PositionalChannelData. Example: queue [status, trigger(pos)] skips the
        /// first message and returns pos without waiting.
        /// </summary>
        private PositionalChannelData WaitForTriggerPosition()
        {
            PositionalChannelData position = null;

            do
            {
                if (SubscriptionMessageQueue.Count == 0)
                {
                    SubscriptionMessageReceivedEvent.WaitOne();
                }

                if (SubscriptionMessageQueue.Count <= 0)
                {
                    break;
                }

                SubscriptionMessage message = null;

                if (!SubscriptionMessageQueue.TryDequeue(out message))
                {
                    break;
                }

                if (message.Type != MessageType.TriggerMeasurement)
                {
                    continue; // skip all messages that are not trigger messages
                }

                position = message.Data as PositionalChannelData;
            } while (position == null);

            return position;
        }

        protected void BwThreadProc(object sender, DoWorkEventArgs e)
        {
            var bw = (BackgroundWorker)sender;
            var processingTimeExec = 10;
            var readMode = (ReadMode) e.Argument;
            var unitId = UniqueID;
            var unitName = Name;
            UInt32 cycleCount = 0;

            // In PlaterecognitionWithInterval mode the loop bound is 0, meaning unlimited, and
            // StreamCycleCount is passed to ProcessChannelScan instead; in other modes it limits
            // the loop. Example: TriggerMode None with CycleCount 5 stops after five non-empty
            // scans.
            var requestedCycleCount = TriggerMode == TriggerMode.PlaterecognitionWithInterval
                ? 0
                : StreamCycleCount;

            var profilingCycleCount =
                (UInt32) (TriggerMode == TriggerMode.PlaterecognitionWithInterval ? StreamCycleCount : 0);

            // Runs on the worker thread before the first read, so an earlier completion signal
            // cannot satisfy the wait in StopReading.
            _backGroundWorkerFinished.Reset();

            try
            {
                while (!bw.CancellationPending && ((cycleCount < requestedCycleCount) || requestedCycleCount == 0))
                {
                    var channelScan = ReadInternal();

                    // Null or empty scans are not counted and skip the sleep, so the loop retries
                    // at once.
                    if ((channelScan == null) || (channelScan.Count == 0))
                    {                        
                        continue;
                    }

                    ++cycleCount;

                    // Checked again after acquisition so a stop requested during the read does not
                    // publish the scan.
                    if (bw.CancellationPending)
                    {
                        break;
                    }

                    processingTimeExec = ProcessChannelScan(channelScan, profilingCycleCount);

                    // Snapshot mode ends after the first published scan.
                    if (readMode == ReadMode.Snapshot)
                    {
                        break;
                    }

                    Thread.Sleep(processingTimeExec > 0 ? processingTimeExec : 0);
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
                InvokeErrorEvent(new DataServiceException(unitId, ex.Message, unitName));
            }
            finally
            {
                // Clearing Cancel makes the completion report no cancellation, even after a stop
                // request.
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Converts units, publishes the scan through DataReadEvent, and returns the milliseconds
        /// the loop should sleep. The second argument is BwThreadProc's profiling count, which is
        /// zero outside PlaterecognitionWithInterval.
        /// </summary>
        protected virtual int ProcessChannelScan(ChannelScan channelScan, UInt32 requestedCycleCount)
        {
            // apply unit conversion 
            ApplyResistanceUnit(channelScan);

            InvokeDataReadEvent(channelScan);

            var processingTimeExec = 10;

            switch (TriggerMode)
            {
                case TriggerMode.None:
                    {
                        // The uint interval minus the long elapsed time is computed as a long, so
                        // an overrun turns negative and is clamped to 0. Example: interval 100
                        // with a 30 ms read sleeps 70; a 130 ms read sleeps 0.
                        processingTimeExec = Convert.ToInt32(Math.Max(0, StreamIntervalMs - _lastReadStopwatch.ElapsedMilliseconds));
                        break;
                    }
                case TriggerMode.Software:
                case TriggerMode.PlaterecognitionWithInterval:
                    {
                        // Triggered modes are paced by their triggers, so no extra sleep is added;
                        // any other mode keeps the 10 ms default.
                        processingTimeExec = 0;
                        break;
                    }
            }

            return processingTimeExec;
        }

        public void StopReading()
        {
            // A synchronous Read waiting for a software trigger holds the lock; wake it so it can
            // return.
            if (IsReading && !IsBwBusy())
            {
                // Signalled before taking the lock because a synchronous Read waiting for a
                // trigger holds it; WaitForTriggerPosition then finds an empty queue and returns
                // null.
                SubscriptionMessageReceivedEvent.Set();
            }

            lock (_startStopReadLock)
            {
                if (!IsReading)
                {
                    return;
                }

                if (_readBw != null)
                {
                    // The queue is cleared before the event is set, so a worker blocked on a
                    // trigger wakes to an empty queue and returns instead of acquiring.
                    ResetSubscriptionMessage();
                    _readBw.CancelAsync();
                    SubscriptionMessageReceivedEvent.Set();

                    // If the worker has not finished within 5000 ms, stopping continues anyway and
                    // the worker reference is dropped.
                    _backGroundWorkerFinished.WaitOne(5000);

                    _readBw = null;
                }
            }
        }

        public virtual UnitParameter GetUnitParameter()
        {
            // Builds a fresh snapshot on each call; constructor values come first, then reflection
            // copies the remaining matching properties onto it.
            var unitParameter = new GarmerioResistanceUnitParameter(UniqueID, Name, AvailableTriggerModes,
                TriggerMode, IsInitialized, IsEnabled, IsStreamModeAcceleratedByHardware, MeasurementDelayMs,
                StreamIntervalMs, StreamCycleCount, LastZeroMeasurement);

            this.CopyPropertiesByReflectionTo(unitParameter, true);

            unitParameter.ChannelParameters.Add(new ResistanceResultChannelParameter(this.ResistanceResultChannelName,
                NumericalMeasurementType.SheetResistance));

            // The device name is looked up fresh here, preferring a profiled device above the
            // parent device together with its profiles, and falling back to the device's own name
            // or an empty string.
            var device = ParentComponents.Values.OfType<IDevice>().FirstOrDefault();

            var profiledDevice = device?.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();

            if (profiledDevice != null)
            {
                unitParameter.DeviceName = profiledDevice.Name;
                unitParameter.ActiveDeviceProfile = profiledDevice.ActiveProfile;
                unitParameter.AvailableDeviceProfiles = profiledDevice.ActiveProfileList;
            }
            else
            {
                unitParameter.DeviceName = device == null ? string.Empty : device.Name;
            }

            return unitParameter;
        }

        public void SetUnitParameter(UnitParameter unitParameter)
        {
            // Copies the matching properties onto this unit, then pushes them to the hardware
            // through ApplyParameter.
            unitParameter.CopyPropertiesByReflectionTo(this, false);
            ApplyParameter();
        }

        protected virtual void BuildDefaultParamter()
        {
            // The operation behaviour parameter is always added; every later parameter and the
            // change subscription are added only when the first channel is a resistance input
            // channel.
            var property = new Property("OperationBehaviourEnum", typeof(ResistanceOperationBehavior),
                ResistanceOperationBehavior.SampleMeasurementBehaviour)
            {
                Category = CommonResources.General,
                DisplayName = DataResources.OpBehavior,
                SortOrder = 20
            };
            MeasurementParameter.Add(property);

            if (!(NumericalChannels[0] is IResistanceInputChannel))
            {
                return;
            }

            property = new Property("TriggerMode", typeof(TriggerMode), TriggerMode.None)
            {
                Category = CommonResources.General,
                DisplayName = "Trigger Mode",
                Description = "CALREFEN.Driver.MeasurementParameter.TriggerModeDescription",
                IsReadOnly = false,
                IsVisible = true,
                EditorType = EditorType.FilteredAvailableValueList,
                AvailableValues = AvailableTriggerModes.Cast<object>().ToArray(),
                SortOrder = 10
            };
            MeasurementParameter.Add(property);

            property = new Property("CycleCount", typeof(UInt32), 0) {IsReadOnly = false, IsVisible = true};
            property.Category = "Stream mode";
            property.DisplayName = "Cycle count";
            property.Description = "CycleCount_Description";
            property.MinValue = 0;
            property.MaxValue = 1000000;
            property.SortOrder = 50;

            MeasurementParameter.Add(property);

            // Each double is truncated before the sum, which becomes both default and minimum
            // cycle time. Example: duration 45.7 and gap 10.0 give 45 + 10 = 55 ms.
            var timeRange = (UInt32) MeasurementDurationMs + (UInt32) DurationBetweenMeasurementsMs;

            property = new Property("CycleIntervallMs", typeof(UInt32), timeRange) {IsReadOnly = false, IsVisible = true};
            property.Category = "Stream mode";
            property.DisplayName = "Cycle time";
            property.Description = "CycleTime_Description";
            property.MinValue = timeRange;
            property.MaxValue = 36000;
            property.SortOrder = 60;

            MeasurementParameter.Add(property);

            // Subscribed here, so it is skipped for non-resistance channels and subscribed again
            // if this method runs a second time.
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

        public override Boolean PostSubcomponentsInit()
        {
            // Order matters: the trigger modes and measurement duration feed BuildDefaultParamter,
            // and the parameters must exist before ApplyParameter pushes them.
            AvailableTriggerModes = new TriggerModeCollection(DetermineSupportedTriggerModes());
            DetermineMeasureDuration();
            BuildDefaultParamter();
            ApplyParameter();

            return true;
        }

        protected abstract void DetermineMeasureDuration();
        private string _deviceName;

        protected string GetDeviceName()
        {
            var device = ParentComponents.Values.OfType<IDevice>().FirstOrDefault();

            if (device == null)
            {
                return string.Empty;
            }

            var profiledDevice = device.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();

            return profiledDevice == null ? device.Name : profiledDevice.Name;
        }


        protected virtual List<TriggerMode> DetermineSupportedTriggerModes()
        {
            // Base set is no trigger and software trigger; subclasses override this to offer more
            // modes such as plate recognition.
            return new List<TriggerMode> { TriggerMode.None, TriggerMode.Software };
        }

        public bool SynchronizeTime()
        {
            // Performs no synchronization and always reports success.
            return true;
        }

        #endregion

        #region IExternalReferenceVerificationSettings Members

        [Property("LastZeroMeasurement", "LastZeroMeasurement", "ExternalReferenceCategory",
"LastZeroMeasurementDescription", IsReadonly = true, SortOrder = 400)]
        public DateTime LastZeroMeasurement { get; set; }

        [Property("AutomaticExternalReferenceMeasurement", "AutomaticExternalReferenceMeasurement",
            "ExternalReferenceCategory", "AutomaticExternalReferenceMeasurementDescription", true,
            SortOrder = 300)]
        public Boolean AutomaticExternalReferenceMeasurement { get; set; }

        [Property("MaxRefreshTimeInSecondsForExternalReference", "MaxRefreshTimeInSecondsForExternalReference",
            "ExternalReferenceCategory", "MaxRefreshTimeInSecondsForExternalReferenceDescription", 3600,
            SortOrder = 330)]
        public int MaxRefreshTimeInSecondsForExternalReference { get; set; }

        /// <summary>
        /// Nullable, with no logic attached in this class.
        /// </summary>
        public int? MaxRefreshTimeInSecondsForExternalReferenceOverride { get; set; }


        /// <summary>
        /// Hidden from the editor and limited to a minimum of 60 seconds, with a default of 120.
        /// </summary>
        [Property("KarenzTimeInSecondsForExternalReference", "KarenzTimeInSecondsForExternalReference",
            "ExternalReferenceCategory", "KarenzTimeInSecondsForExternalReference_Description", 120,
            MinValue = 60, IsVisible = false, SortOrder = 335)]
        public int KarenzTimeInSecondsForExternalReference { get; set; }

        #endregion
    }
}
