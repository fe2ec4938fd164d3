/*
 * Wraps one linked positioning service as a channel that starts, aborts and observes positioning
 * runs. Each event from the service is raised again with this channel as sender, and exceptions
 * thrown by subscribers are logged instead of passed on. When an action position asks for a
 * measurement, each set bit of its measurement-unit mask is looked up in the array built by
 * SetMeasurementUnitMapping, and a message goes to the matching unit ID. Handlers are attached in
 * PreSubcomponentsInit and removed in PreSubcomponentsDeInit. If the path contains measurements,
 * the mapping must be set before StartRun. WaitUntilRunFinishes blocks on an event that the finish
 * and abort handlers signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using System.Threading;
using System.Configuration;

namespace CALREFEN.Driver.PositioningChannel
{
    /// <summary>
    /// The positioning channel encapsulates a positioning service that in conjunction
    /// executes the positioning runs.
    /// </summary>

    [ComposableType(ComposableKind.PositioningSystem, "General")]
    public class PositioningChannel : InitializableComposableBase, IPositioningChannel, ITimeStampSynchronize
    {
        #region Private fields

        /// <summary>
        /// Unit IDs in mapping order: index i receives the messages for bit i of an action
        /// position's measurement-unit mask. It is null until SetMeasurementUnitMapping runs.
        /// </summary>
        private Guid[] _measurementUnitMappings;

        /// <summary>
        /// Set once the WritePathToTemp setting has been looked up, so the configuration is read at
        /// most once per instance.
        /// </summary>
        private bool _parsedKey;
        /// <summary>
        /// Cached result of that lookup; it stays false when the setting is missing or is not a
        /// valid bool.
        /// </summary>
        private bool _doWrite;

        /// <summary>
        /// Sum over the legacy path's positioning targets of each target's distinct measurement
        /// point indices; StartRun recomputes it under the marker lock.
        /// </summary>
        private int _maxMeasPointCount;

        #endregion

        #region public properties

        [ComposableLink(ComposableKind.TraversingService, 0, 1, 1)]
        public IComposableCollection<IPositioningService> PositioningServices { get; set; }

        #endregion

        #region Private properties

        /// <summary>
        /// First linked service. With FirstOrDefault this is null when none is linked, so every
        /// member that dereferences it needs the link already in place.
        /// </summary>
        private IPositioningService PositioningService
        {
            get
            {
                return PositioningServices.FirstOrDefault();
            }
        }

        #endregion

        #region Public methods

        public bool IsReadyToMove => PositioningService.IsReadyToMove;
        #endregion

        #region Private supporting methods

        /// <summary>
        /// Sends one PositionData message per set bit, carrying the action position itself. Bit i
        /// selects channelMapping[i], and the loop stops at the mapping length or after 64 bits,
        /// whichever comes first, so set bits beyond the mapping send nothing.
        /// </summary>
        private void SignalChannels(
            ActionPosition actionPosition,
            uint mask,
            Guid[] channelMapping,
            bool isOutputChannel)
        {
            if (mask == 0)
            {
                return;
            }

            //Using this, to prevent Board Index to wrap around (More than 64 channels are not allowed)
            for (int bitMask = 1, i = 0; i < 64; i++)
            {
                if (i >= channelMapping.Length)
                {
                    break;
                }
                if ((mask & bitMask) != 0)
                {
                    var message = new SubscriptionMessage
                    {
                        Type = MessageType.PositionData,
                        Data = actionPosition,
                        ReceiverID = channelMapping[i]
                    };

                    SendMessageToSubscribers(message);
                }
                bitMask <<= 1;
            }
        }

        /// <summary>
        /// Walks the bits the same way as SignalChannels but wraps the position in
        /// PositionalChannelData with this channel's ID and name. Example: mask 5 (binary 101) with
        /// three mapped units sends to units 0 and 2; with only two mapped units only unit 0 gets a
        /// message, because the loop breaks at index 2.
        /// </summary>
        private void SignalMeasurementUnits(
            ActionPosition actionPosition,
            uint mask,
            Guid[] channelMapping)
        {
            if (mask == 0)
            {
                return;
            }

            //Using this, to prevent Board Index to wrap around (More than 64 channels are not allowed)
            for (int bitMask = 1, i = 0; i < 64; i++)
            {
                if (i >= channelMapping.Length)
                {
                    break;
                }
                if ((mask & bitMask) != 0)
                {
                    var message = new SubscriptionMessage
                    {
                        Type = MessageType.PositionData,
                        Data = new PositionalChannelData(this.UniqueID, this.Name, actionPosition),
                        ReceiverID = channelMapping[i]
                    };

                    SendMessageToSubscribers(message);
                }
                bitMask <<= 1;
            }
        }

        /// <summary>
        /// Handlers are attached before subcomponents initialize, so the service link must already
        /// exist at this point.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            AttachEventHandler();
        }

        private void AttachEventHandler()
        {
            PositioningService.RunStarted += OnServiceRunStarted;
            PositioningService.RunFinished += OnServiceRunFinished;
            PositioningService.RunAborted += OnRunAborted;
            PositioningService.Error += OnError;
            PositioningService.AxisPositionReached += OnAxisPositionReached;
            PositioningService.ActionPositionReached += OnActionPositionReached;
        }

        private void DetachEventHandler()
        {
            PositioningService.RunStarted -= OnServiceRunStarted;
            PositioningService.RunFinished -= OnServiceRunFinished;
            PositioningService.RunAborted -= OnRunAborted;
            PositioningService.Error -= OnError;
            PositioningService.AxisPositionReached -= OnAxisPositionReached;
            PositioningService.ActionPositionReached -= OnActionPositionReached;
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            DetachEventHandler();
        }

        private void OnActionPositionReached(object sender, ActionPositionReachedEventArguments e)
        {
            // Units are signalled only when the action carries InvokeMeasPoint, lacks MeasPointEnd
            // and has a non-zero unit mask. For example, an action with both flags set is still
            // forwarded below but signals no unit.
            if (((e.ActionPosition.ActionId & (int)ActionFlag.InvokeMeasPoint) == (int)ActionFlag.InvokeMeasPoint)
                && ((e.ActionPosition.ActionId & (int)ActionFlag.MeasPointEnd) != (int)ActionFlag.MeasPointEnd)
                && e.ActionPosition.MeasurementUnitMask != 0)
            {
                // Set Measurement Units if flagged in actions.
                SignalMeasurementUnits(e.ActionPosition,
                    (uint)e.ActionPosition.MeasurementUnitMask,
                    _measurementUnitMappings);

            }
            // Forwarded for every action position, after any units have been signalled.
            FireActionPositionReached(e);
        }

        private void OnAxisPositionReached(object sender, AxisPositionReachedEventArguments e)
        {
            FireAxisPositionReached(e);
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            FireError(e);
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnRunAborted(object sender, PositioningRunAbortedEventArguments e)
        {
            FireRunAborted(e);
            // Set after subscribers have run, so a caller of WaitUntilRunFinishes wakes on an
            // abort as well as on a normal finish.
            _runFinished.Set();
        }

        private void OnServiceRunFinished(object sender, PositioningRunFinishedEventArguments e)
        {
            FireRunFinished(e);
            // Same release as for an abort; the event stays set until the next StartRun resets it.
            _runFinished.Set();

        }

        // ReSharper disable once UnusedParameter.Local
        private void OnServiceRunStarted(object sender, PositioningRunStartedEventArguments e)
        {
            FireRunStarted(e);
        }

        /// <summary>
        /// Each Fire method raises its event with this channel as sender. It logs an exception from
        /// a subscriber instead of letting it reach the positioning service that raised the
        /// original event.
        /// </summary>
        private void FireError(ErrorEventArgs errorEventArgs)
        {
            try
            {
                Error?.Invoke(this, errorEventArgs);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking ErrorEvent: " + ex.Message);
            }
        }

        private void FireAxisPositionReached(AxisPositionReachedEventArguments axisPositionReachedEventArguments)
        {
            try
            {
                AxisPositionReached?.Invoke(this, axisPositionReachedEventArguments);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking AxisPositionReachedEvent: " + ex.Message);
            }
        }

        private void FireActionPositionReached(ActionPositionReachedEventArguments actionPositionReachedEventArguments)
        {
            try
            {
                ActionPositionReached?.Invoke(this, actionPositionReachedEventArguments);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking ActionPositionReachedEvent: " + ex.Message);
            }
        }

        private void FireRunAborted(PositioningRunAbortedEventArguments positioningRunAbortedEventArguments)
        {
            try
            {
                RunAborted?.Invoke(this, positioningRunAbortedEventArguments);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking RunAbortedEvent: " + ex.Message);
            }
        }

        private void FireRunFinished(PositioningRunFinishedEventArguments positioningRunFinishedEventArguments)
        {
            try
            {
                RunFinished?.Invoke(this, positioningRunFinishedEventArguments);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking RunFinishedEvent: " + ex.Message);
            }
        }

        private void FireRunStarted(PositioningRunStartedEventArguments positioningRunStartedEventArguments)
        {
            try
            {
                RunStarted?.Invoke(this, positioningRunStartedEventArguments);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Exception while invoking RunStartedEvent: " + ex.Message);
            }
        }
        #endregion

        #region IPositioningChannel Members

        public ErrorEventArgs LastError { get; set; }

        public void StartRun()
        {
            // Without a mapping, the run is refused with PositioningException if the current
            // pattern has any measurement point or the legacy path has any action position that
            // invokes a measurement. A path without measurements may run unmapped.
            if ((_measurementUnitMappings == null) || (_measurementUnitMappings.Length == 0))
            {
                // Test for MUs in path
                bool MUS_IN_PATH = false;
                if ((PositioningService.CurrentPattern != null)
                    && (PositioningService.CurrentPattern.Moves.SelectMany(
                        m => m.MeasurementPoints).Any()))
                    {
                        MUS_IN_PATH = true;

                    }
                    if ((PositioningService.LegacyPath != null)
                        && (PositioningService.LegacyPath.PositioningTargets.SelectMany(
                            m => m.ActionPositions).Where(ap => ap.InvokesMeasurement).Any()))
                    {
                        MUS_IN_PATH = true;
                    }

                if (MUS_IN_PATH)
                {
                    throw new PositioningException("There is no information available to map a certain index in the path to " +
                        "a corresponding measurement unit. Please call SetMeasurementUnitMapping() before calling this method!");
                }
            }
            // Reset before Run, so a signal left from the previous run cannot satisfy
            // WaitUntilRunFinishes for this one, and so a fast finish by the service is not
            // cleared afterwards.
            _runFinished.Reset();
            lock (_actionPositionMarkerListLockObject)
            {
                _actionPositionMarkerList.Clear();
                // Example: two targets whose action positions have indices {0,0,1} and {2} give 2
                // + 1 = 3.
                _maxMeasPointCount = LegacyPath.PositioningTargets.Sum(
                    mv => mv.ActionPositions.Select(ac => ac.MeasPointIndex).Distinct().Count());
            }
            PositioningService.Run();
        }

        public void StopRun()
        {
            // This only issues the abort; the wait event is set when the service raises RunAborted
            // or RunFinished.
            PositioningService.Abort();
        }

        public Path LegacyPath => PositioningService?.LegacyPath;

        public Pattern CurrentPattern => PositioningService?.CurrentPattern;

        /// <summary>
        /// Saves under one fixed file name in the temp directory, so every call targets the same
        /// file.
        /// </summary>
        private static void WritePathToTemp(Path value)
        {
            var targetPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GarmerioCurrentPath.path");
            value.Save(targetPath);
        }

        /// <summary>
        /// Reads the WritePathToTemp app setting once and caches it. A missing key, or a value that
        /// bool.Parse rejects, leaves writing off.
        /// </summary>
        private bool WritePathToTemp()
        {
            if (!_parsedKey)
            {
                if (ConfigurationManager.AppSettings["WritePathToTemp"] != null)
                {
                    try
                    {
                        _doWrite = bool.Parse(ConfigurationManager.AppSettings["WritePathToTemp"]);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                _parsedKey = true;
            }
            return _doWrite;
        }

        public List<int> CurrentPositions => PositioningService.CurrentPositions;
        public event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;
        public event EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;
        public event EventHandler<PositioningRunFinishedEventArguments> RunFinished;
        public event EventHandler<PositioningRunStartedEventArguments> RunStarted;
        public event EventHandler<PositioningRunAbortedEventArguments> RunAborted;
        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// Returns true if the run finished or was aborted within timeoutMs, and false on timeout.
        /// After a run ends it returns true at once until the next StartRun.
        /// </summary>
        public bool WaitUntilRunFinishes(int timeoutMs)
        {
            return _runFinished.WaitOne(timeoutMs);
        }
        /// <summary>
        /// The enumeration order of the units defines the bit positions, and each call replaces the
        /// whole mapping.
        /// </summary>
        public void SetMeasurementUnitMapping(IEnumerable<IMeasurementUnit> measurementUnits)
        {
            ExtractChannelMapping(measurementUnits, ref _measurementUnitMappings);
        }

        public void SetPattern(Pattern pattern)
        {
            // When the setting is on, the pattern is converted to a legacy path only for the temp
            // copy; the service still receives the pattern itself.
            if (WritePathToTemp())
            {
                WritePathToTemp(pattern.ConvertToLegacyPath());
            }

            PositioningService.SetPattern(pattern);
        }

        public void SetLegacyPath(Path path)
        {
            if (WritePathToTemp())
            {
                WritePathToTemp(path);
            }

            PositioningService.SetLegacyPath(path);
        }

        /// <summary>
        /// Copies the IDs in enumeration order into a new array assigned through ref. An empty
        /// sequence yields an empty array, which StartRun treats the same as no mapping.
        /// </summary>
        private static void ExtractChannelMapping(IEnumerable<IMeasurementUnit> composableCollection, ref Guid[] mapping)
        {
            var mappingList = new List<Guid>();
            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            // Justification: Mapping List need to be built.
            foreach (var measurementUnit in composableCollection)
            {
                mappingList.Add(measurementUnit.UniqueID);
            }
            mapping = new Guid[mappingList.Count];
            var i = 0;
            foreach (var guid in mappingList)
            {
                mapping[i++] = guid;
            }
        }

        #endregion

        /// <summary>
        /// Starts unsignalled; StartRun resets it and the finish and abort handlers set it.
        /// </summary>
        private readonly ManualResetEvent _runFinished = new ManualResetEvent(false);

        /// <summary>
        /// Cleared by StartRun while it holds the lock object below.
        /// </summary>
        private List<ActionPositionMarker> _actionPositionMarkerList = new List<ActionPositionMarker>();

        private object _actionPositionMarkerListLockObject = new object();

        /// <summary>
        /// Snapshot of an action position's three channel masks, measurement point index and unit
        /// mask, plus an offset that starts at 0.
        /// </summary>
        protected class ActionPositionMarker
        {
            public ulong MeasChannelMask { get; set; }
            public ulong NumericalChannelMask { get; set; }
            public ulong DigitalChannelMask { get; set; }
            public int MeasPointIndex { get; set; }
            public int CurrentOffset { get; set; }
            public ulong MeasurementUnitMask { get; set; }

            public ActionPositionMarker(ActionPosition actionPosition)
            {
                MeasChannelMask = actionPosition.MeasChannelMask;
                NumericalChannelMask = actionPosition.NumericalChannelMask;
                DigitalChannelMask = actionPosition.DigitalChannelMask;
                MeasPointIndex = actionPosition.MeasPointIndex;
                MeasurementUnitMask = actionPosition.MeasurementUnitMask;
                CurrentOffset = 0;
            }

            /// <summary>
            /// Compares the three channel masks, the measurement point index and the unit mask;
            /// CurrentOffset is not part of equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as ActionPositionMarker;
                if (other == null)
                {
                    return false;
                }
                if (other.MeasChannelMask != MeasChannelMask)
                {
                    return false;
                }
                if (other.NumericalChannelMask != NumericalChannelMask)
                {
                    return false;
                }
                if (other.DigitalChannelMask != DigitalChannelMask)
                {
                    return false;
                }
                if (other.MeasPointIndex != MeasPointIndex)
                {
                    return false;
                }
                if (other.MeasurementUnitMask != MeasurementUnitMask)
                {
                    return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // The text form shows the index and the three channel masks, without the unit
                // mask.
                return string.Format("[{0}][{1}][{2}][{3}]", MeasPointIndex, MeasChannelMask, NumericalChannelMask,
                    DigitalChannelMask);
            }
        }

        /// <summary>
        /// Local time is never used: the getter returns false, setting true throws
        /// NotImplementedException with a localized message, and setting false does nothing.
        /// </summary>
        public bool UseLocalTime { get => false; set { if (value) throw new NotImplementedException("Sync to local time not implemented.".Localize()); } }

        /// <summary>
        /// Turns off local time on the service before asking it to synchronize. It returns true
        /// whenever those calls do not throw.
        /// </summary>
        public bool SynchronizeTime()
        {
            PositioningService.UseLocalTime = false;
            PositioningService.SynchronizeTime();
            return true;
        }
    }
}
