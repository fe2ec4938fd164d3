/*
 * Keeps a bounded history of system events received from the event manager, persists it as a
 * data-contract XML file through a directory repository, and drives digital outputs that signal
 * unacknowledged information, warning and error events. PostSubcomponentsInit must run after
 * SetDirectoryRepository: it creates the serializer, subscribes to the event manager, loads or
 * creates the collection and starts a thread that updates the outputs once their channels are
 * initialized. Each incoming event is logged, possibly dropped as a duplicate of the newest entry,
 * timestamped, appended, trimmed to MaxItemCount and saved, and every collection change recomputes
 * the outputs. Acknowledgement methods mark events, raise SystemEventAcknowledged, save and
 * refresh the outputs. Static helpers serialize collections to files or streams without any
 * instance state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using JetBrains.Annotations;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Interface;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event history.
    /// </summary>
    [ComposableType(ComposableKind.EventHistory, "System Event Repository", "Event History")]
    public class EventHistory : ConfigurableBase, IEventHistory, ISystemInformationProvider
    {
        /// <summary>
        /// Name of the log inside the directory repository; a file that fails to load is renamed to
        /// this name with ".corrupt" appended.
        /// </summary>
        public const string Filename = "SystemLog.xml";

        #region Private variables

        /// <summary>
        /// Save is emabled
        /// </summary>
        private bool _saveEnabled = true;

        /// <summary>
        /// Sytem even repository.
        /// </summary>
        private SystemEventCollection _systemEventCollection;

        /// <summary>
        /// Serializer for the parameter repository
        /// </summary>
        private DataContractSerializer _serializer;

        /// <summary>
        /// Directory repository instance.
        /// </summary>
        private IDirectoryRepository _directoryRepository;

        /// <summary>
        /// Stop initialization thread.
        /// </summary>
        private bool _stopInitializationThread;

        /// <summary>
        /// Initialization thread
        /// </summary>
        private Thread _initializationThread;
        /// <summary>
        /// Created lazily by GetSystemSummaryEntries; GetDiagnosticCase and
        /// GetDiagnosticCasePersistentData read its Id, so the summary has to be requested before
        /// those two are called.
        /// </summary>
        private EventHistoryInfoDiagnosticCase _infoDiagnosticCase;

        #endregion

        #region Public properties

        /// <summary>
        /// Output channel.
        /// </summary>
        [ComposableLink(ComposableKind.Configuration, 10, 0, 1)]
        public IComposableCollection<IDigitalOutputChannel> OutputChannels { get; set; }

        /// <summary>
        /// Maximum item count.
        /// </summary>
        [Property("MaximumItemCount", "Item count", "General", "The maximum number of items stored.", 1000, MinValue = 10, MaxValue = 10000)]
        public int MaxItemCount { get; set; }

        /// <summary>
        /// Whether to omit duplicate items
        /// </summary>
        [Property("OmitDuplicateItems", "Omit duplicate items", "General", "Whether to omit new items that are a duplicate of the most recent item.", true, SortOrder = 1001)]
        public bool OmitDuplicateItems { get; set; }

        /// <summary>
        /// Error available output.
        /// </summary>
        [Property("ErrorAvailableOutput", "Digital out on error available", "Output", "The digital out configuration to indicate available errors in event history.", EditorType = EditorType.DigitalOut, SortOrder = 2000)]
        public DigitalOutConfiguration ErrorAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// Warning available output.
        /// </summary>
        [Property("WarningAvailableOutput", "Digital out on warning available", "Output", "The digital out configuration to indicate available warnings in event history.", EditorType = EditorType.DigitalOut, SortOrder = 2001)]
        public DigitalOutConfiguration WarningAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// Information available output.
        /// </summary>
        [Property("InformationAvailableOutput", "Digital out on information available", "Output", "The digital out configuration to indicate available information in event history.", EditorType = EditorType.DigitalOut, SortOrder = 2002)]
        public DigitalOutConfiguration InformationAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// Whether to allow simultaneous signals
        /// </summary>
        [Property("AllowSimultaneousSignals", "Allow simultaneous signals", "Output", "Whether information, warning and error can be signaled simultaneous or just the highest (default).", SortOrder = 2003)]
        public bool AllowSimultaneousSignals { get; set; }

        /// <summary>
        /// Event manager with own fire designation.
        /// </summary>
        public IEventManager EventManager { get; set; }

        #endregion

        #region Public functions

        /// <summary>
        /// Set directory repository
        /// </summary>
        /// <param name="directoryRepository">Directory repository</param>
        public void SetDirectoryRepository(IDirectoryRepository directoryRepository)
        {
            // Must be set before PostSubcomponentsInit, which reads, writes and renames the log
            // file through this repository.
            _directoryRepository = directoryRepository;
        }

        /// <summary>
        /// Get recent system events.
        /// </summary>
        /// <returns>Return recent system events as string array.</returns>
        public string[] GetRecentEvents()
        {
            // Uses only the first registered MemoryQueueLogger and returns null when none is
            // registered.
            return Logger.Loggers.OfType<MemoryQueueLogger>().FirstOrDefault()?.GetEntries();
        }

        /// <summary>
        /// Get unacknowledged system events list.
        /// </summary>
        /// <returns>Return unacknowledged system events.</returns>
        public SystemEventCollection GetUnacknowledgedSystemEvents()
        {
            // The lock keeps the filter from running while an event is added or trimmed; the
            // result is a new collection instance, so callers can enumerate it without holding the
            // lock.
            lock (_systemEventCollection)
                return new SystemEventCollection(_systemEventCollection.Where(x => x.NeedsAcknowledge)
                    .Where(x => !x.IsAcknowledged));
        }

        /// <summary>
        /// Get system events.
        /// </summary>
        /// <returns>Return all system event list.</returns>
        public SystemEventCollection GetSystemEvents()
        {
            lock (_systemEventCollection)
                return new SystemEventCollection(_systemEventCollection);
        }
        
        /// <summary>
        /// Acknoledge a system event.
        /// </summary>
        /// <param name="systemEventId">System event ID.</param>
        /// <param name="acknowledgeInfo">Acknowledge info.</param>
        public void AcknowledgeSystemEvent([NotNull] Guid systemEventId, [CanBeNull] string acknowledgeInfo)
        {
            // Only the lookup runs under the lock; Acknowledge and the acknowledged event run
            // outside it, so handlers do not block incoming events.
            SystemEvent systemEvent;
            lock (_systemEventCollection)
                systemEvent = _systemEventCollection.FirstOrDefault(x => x.UniqueID == systemEventId);

            // An unknown ID raises no event, but the log is still saved and the outputs
            // recomputed.
            if (systemEvent != null)
            {
                systemEvent.Acknowledge(acknowledgeInfo);
                InvokeSystemEventAcknowledged(new SystemEventArgs(systemEvent));
            }

            // Saving persists the acknowledgement state, and updating the outputs lets a level
            // with no remaining unacknowledged events switch its signal off.
            Save();
            UpdateDigitalOut();
        }

        /// <summary>
        /// Acknoledge a system event.
        /// </summary>
        /// <param name="systemEventIDs">System event ID.</param>
        /// <param name="acknowledgeInfo">Acknowledge info.</param>
        public void AcknowledgeSystemEvents(Guid[] systemEventIDs, [CanBeNull] string acknowledgeInfo)
        {
            // Each ID maps to the first matching event or null, in input order; a duplicated ID
            // yields the same event twice, so it is acknowledged and reported twice.
            SystemEvent[] systemEvents;
            lock (_systemEventCollection)
                systemEvents = systemEventIDs
                    .Select(systemEventID => _systemEventCollection.FirstOrDefault(x => x.UniqueID == systemEventID))
                    .ToArray();

            foreach (var systemEvent in systemEvents)
            {
                // Unknown IDs produce null and are skipped without error.
                if (systemEvent != null)
                {
                    systemEvent.Acknowledge(acknowledgeInfo);
                    InvokeSystemEventAcknowledged(new SystemEventArgs(systemEvent));
                }
            }

            // The file is written and the outputs updated once after the whole batch rather than
            // once per event.
            Save();
            UpdateDigitalOut();
        }

        #endregion

        #region Events

        /// <summary>
        /// Called when ever a event was added.
        /// </summary>
        public event SystemEventHandler SystemEventAdded;
        /// <summary>
        /// Called from OnSystemEventAdded while the collection lock is held, so handlers run inside
        /// that lock.
        /// </summary>
        private void InvokeSystemEventAdded(SystemEventArgs args)
        {
            SystemEventAdded?.Invoke(this, args);
        }

        /// <summary>
        /// Called when ever a event was removed.
        /// </summary>
        public event SystemEventHandler SystemEventRemoved;
        /// <summary>
        /// Raised for each entry dropped when the history exceeds MaxItemCount, after the entry has
        /// been removed.
        /// </summary>
        private void InvokeSystemEventRemoved(SystemEventArgs args)
        {
            SystemEventRemoved?.Invoke(this, args);
        }
        
        /// <summary>
        /// Called when ever a event was acknowleded.
        /// </summary>
        public event SystemEventHandler SystemEventAcknowledged;

        private void InvokeSystemEventAcknowledged(SystemEventArgs args)
        {
            SystemEventAcknowledged?.Invoke(this, args);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Save file.
        /// </summary>
        private void Save()
        {
            // Locks the collection before the serializer, the same order in every caller, and
            // rewrites the complete collection on each call.
            lock (_systemEventCollection)
                lock (_serializer)
                {
                    // Saving is switched off only when a corrupt log could neither be renamed nor
                    // replaced; from then on the history lives in memory only.
                    if (!_saveEnabled)
                        return;

                    using (var stream = _directoryRepository.Write(Filename))
                        _serializer.WriteObject(stream, _systemEventCollection);
                }
        }

        /// <summary>
        /// Update digital out
        /// </summary>
        private void UpdateDigitalOut()
        {
            // Only the first linked output channel is considered; without one, or before it is
            // initialized, nothing is written.
            var channel = OutputChannels.FirstOrDefault();
            if (channel == null || !channel.IsInitialized)
                return;

            // Both masks start all false and sized to the channel; the configurations below set
            // their own bits, so bits of no configured level stay untouched in the write.
            var onMask = new bool[channel.Length];
            var offMask = new bool[channel.Length];
            var argument = new DigitalArgument(onMask, offMask);

            // Lists every LogLevel value, so the comparisons below follow the enum's numeric
            // order.
            var logLevels = Enum.GetValues(typeof(LogLevel)).OfType<LogLevel>().ToList();
            
            var config = new Dictionary<LogLevel, DigitalOutConfiguration>
            {
                {LogLevel.Information, InformationAvailableOutputConfiguration},
                {LogLevel.Warning, WarningAvailableOutputConfiguration},
                {LogLevel.Error, ErrorAvailableOutputConfiguration},
            };

            // If none of the three configurations targets this channel, there is nothing to signal
            // and no write is done.
            if (config.All(x => x.Value?.DigitalOutputChannelId != channel.UniqueID))
                return;

            Dictionary<LogLevel, bool> has;
            // For each level, records whether any event of that level still needs acknowledging
            // and is not acknowledged.
            lock (_systemEventCollection)
                has = logLevels.ToDictionary(x => x, level =>
                    _systemEventCollection.Any(x => x.Type == level && x.NeedsAcknowledge && !x.IsAcknowledged));
                
            // Levels with nothing pending get their configured bits set to the off state, provided
            // the configuration targets this channel.
            foreach (var x in logLevels.Where(level => !has[level] && config[level]?.DigitalOutputChannelId == channel.UniqueID))
                config[x].SimulateSetDigitalOut(argument, false);

            // A pending level is signalled when simultaneous signals are allowed, or when no level
            // with a higher enum value is also pending; for example, with two pending levels and
            // AllowSimultaneousSignals false, only the higher one is set on and the lower one is
            // left at its initial mask state.
            foreach (var x in logLevels.Where(level => has[level]))
                if ((AllowSimultaneousSignals ||
                    has.All(y => y.Key <= x || !y.Value)) &&
                    config[x]?.DigitalOutputChannelId == channel.UniqueID)
                    config[x].SimulateSetDigitalOut(argument, true);

            // All on and off bits go out in one write, with 3 passed as the retry count.
            channel.WriteWithRetries(argument, 3);
        }

        /// <summary>
        /// Runs on the initialization thread; gathers the distinct channels named by the three
        /// output configurations, dropping configurations that match no linked channel.
        /// </summary>
        private void InitializeDigitalOut()
        {
            var channels = new List<IDigitalOutputChannel>
                {OutputChannels.FirstOrDefault(x => x.UniqueID == ErrorAvailableOutputConfiguration?.DigitalOutputChannelId),
                OutputChannels.FirstOrDefault(x => x.UniqueID == WarningAvailableOutputConfiguration?.DigitalOutputChannelId),
                OutputChannels.FirstOrDefault(x => x.UniqueID == InformationAvailableOutputConfiguration?.DigitalOutputChannelId)}
               .Where(x => x != null)
               .ToList();

            // Polls every 10 ms until every referenced channel is initialized, giving up as soon
            // as PreSubcomponentsDeInit sets the stop flag.
            while (channels.Any(x => !x.IsInitialized))
            {
                if (_stopInitializationThread)
                    return;

                Thread.Sleep(10);
            }

            // UpdateDigitalOut itself only writes to the first linked channel.
            UpdateDigitalOut();
        }

        /// <summary>
        /// On system event added.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event argument.</param>
        private void OnSystemEventAdded(object sender, SystemEventArgs args)
        {
            // Events without a SystemEvent payload are ignored completely, not even logged.
            if (args.SystemEvent == null)
                return;

            // Logging happens before the duplicate check, so even events that are then omitted
            // still reach the logger.
            LogSystemevent(args.SystemEvent);

            lock (_systemEventCollection)
            {
                var systemEvent = args.SystemEvent;
                // Duplicates are only compared with the newest entry, and only when that entry has
                // a message and OmitDuplicateItems is on.
                var previousLogEntry = _systemEventCollection.LastOrDefault();
                if (previousLogEntry?.Message != null && OmitDuplicateItems)
                {
                    // A match means both events share the same non-empty SuppressableId, or the
                    // new event has no SuppressableId and its message equals the previous one
                    // ordinally; && binds tighter than || here.
                    if (!string.IsNullOrEmpty(systemEvent.SuppressableId) &&
                        systemEvent.SuppressableId.Equals(previousLogEntry.SuppressableId, StringComparison.Ordinal) ||
                        string.IsNullOrEmpty(systemEvent.SuppressableId) &&
                        previousLogEntry.Message.Equals(systemEvent.Message, StringComparison.Ordinal))
                    {
                        // A match is dropped only while the previous entry still awaits
                        // acknowledgement and the new one needs it too; for example a repeated
                        // unacknowledged error is omitted, but once the first is acknowledged the
                        // repeat is stored again.
                        if (previousLogEntry.NeedsAcknowledge && !previousLogEntry.IsAcknowledged && systemEvent.NeedsAcknowledge)
                            return;
                    }
                }

                // The stored time is the moment of insertion; any timestamp set by the sender is
                // overwritten.
                args.SystemEvent.TimeStamp = CalrefenDateTime.Now;
                // Adding raises CollectionChanged, which recomputes the digital outputs on this
                // thread while the lock is held.
                _systemEventCollection.Add(args.SystemEvent);
                InvokeSystemEventAdded(args);

                // Removes the oldest entries first until the count is within MaxItemCount; with a
                // limit of 1000 and 1001 entries, exactly one is removed.
                while (_systemEventCollection.Count > MaxItemCount)
                {
                    var item = _systemEventCollection.FirstOrDefault();
                    if (item == null)
                        break;

                    _systemEventCollection.Remove(item);
                    InvokeSystemEventRemoved(new SystemEventArgs(item));
                }

                // Runs inside the collection lock; Save takes the same lock again, which is
                // allowed for the same thread.
                Save();
            }
        }

        /// <summary>
        /// Log system event
        /// </summary>
        /// <param name="systemEvent"></param>
        private void LogSystemevent(SystemEvent systemEvent)
        {
            // Encoded localizable messages are written to the log in their invariant form, not the
            // user's language.
            var logText = systemEvent.Message.IsEncodedLocalizableText()
                ? systemEvent.Message.LocalizeInvariant()
                : systemEvent.Message;

            // The formatted exception tree is appended directly after the message text.
            if (systemEvent.Exception != null)
                logText += systemEvent.Exception.GetWellFormatedExceptionTree();

            // Only information, warning and error are passed to the logger; other LogLevel values
            // are not logged here.
            switch (systemEvent.Type)
            {
                case LogLevel.Information:
                    Logger.Information(Name, logText);
                    break;
                case LogLevel.Warning:
                    Logger.Warning(Name, logText);
                    break;
                case LogLevel.Error:
                    Logger.Error(Name, logText);
                    break;
            }
        }

        /// <summary>
        /// On system event collection changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="notifyCollectionChangedEventArgs">Event argument.</param>
        private void OnSystemEventCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Any add, remove or other collection change recomputes the digital outputs.
            UpdateDigitalOut();
        }

        #region ComponentConfigurationBase functions

        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            // Reads the bounds from the MaxItemCount property attribute, 10 and 10000, so the
            // configuration object reports the same range as the attribute declares.
            var attribute = GetType()
                .GetProperties().First(p => p.Name == nameof(MaxItemCount))
                .GetCustomAttributes(typeof(PropertyAttribute), false).OfType<PropertyAttribute>().First();

            var component = new EventHistoryConfiguration(UniqueID)
            {
                MaxItemCountMin = (int)attribute.MinValue,
                MaxItemCountMax = (int)attribute.MaxValue
            };

            // All remaining properties are copied by reflection onto the configuration object.
            this.CopyPropertiesByReflectionTo(component);
            
            return component;
        }

        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            // Sections of any other type are ignored and leave the settings unchanged.
            if (!(configurationSection is EventHistoryConfiguration config))
                return;

            config.CopyPropertiesByReflectionTo(this);
        }

        /// <summary>
        /// Returning false tells the base class not to initialize subcomponents for this component.
        /// </summary>
        protected override bool InitSubComponents => false;

        #endregion

        #region ComposableComponentBase functions

        /// <summary>
        /// Validates the output configurations before initialization, skipping any that are null.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            var digitalOutConfigurations = 
                new[] {InformationAvailableOutputConfiguration,
                    WarningAvailableOutputConfiguration, ErrorAvailableOutputConfiguration}
                .Where(x => x != null).ToList();

            // Rejects an inverted and a non-inverted configuration whose Values share a bit; for
            // example 0b0011 inverted and 0b0010 not inverted give 0b0010, which is greater than
            // 0, so initialization fails.
            if (digitalOutConfigurations.Any(x => x.Invert && 
                digitalOutConfigurations.Any(y => !y.Invert && 
                (x.Values & y.Values) > 0)))
            {
                throw new ComposableException(UniqueID, 
                    "Information, warning and error digital out configurations with overlapping bits may not have different settings for 'invert'.", Name);
            }
        }

        public override bool PostSubcomponentsInit()
        {
            // The serializer must exist before any Save call below, and the subscription starts
            // the flow of events into the history.
            EventManager = ServiceLocator.Get<IEventManager>();
            _serializer = new DataContractSerializer(typeof(SystemEventCollection));
            EventManager.SystemEvent += OnSystemEventAdded;

            // An existing log is loaded; otherwise an empty history is created and written
            // immediately so the file exists.
            if (_directoryRepository.ExistsFile(Filename))
            {
                try
                {
                    using (var stream = _directoryRepository.Read(Filename))
                        _systemEventCollection = _serializer.ReadObject(stream) as SystemEventCollection;

                    // The change handler is attached only after loading, so deserialization itself
                    // does not trigger output updates.
                    if (_systemEventCollection != null)
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Keeps the unreadable file as a ".corrupt" copy and starts over with an
                        // empty, freshly saved history.
                        _directoryRepository.RenameFile(Filename, Filename + ".corrupt");
                        _systemEventCollection = new SystemEventCollection();
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                        Save();
                    }
                    catch
                    {
                        // If even the rename or the save fails, the history continues in memory
                        // only with saving disabled.
                        _saveEnabled = false;
                        _systemEventCollection = new SystemEventCollection();
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                    }
                    finally
                    {
                        // Runs whether or not the recovery worked, firing a warning that needs
                        // acknowledgement and carries the original load exception.
                        EventManager.Fire("topic://ApplicationController/SystemEvent", this,
                            new SystemEventArgs(
                                new SystemEvent(new LocalizableText("Not able to load system-log from file {0}.", Filename), LogLevel.Warning,
                                    "Event log", ex){NeedsAcknowledge = true}));
                    }
                }
            }
            else
            {
                _systemEventCollection = new SystemEventCollection();
                _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                Save();
            }

            // The stop flag is reset so a component initialized again can start a new
            // initialization thread.
            _stopInitializationThread = false;
            _initializationThread = new Thread(InitializeDigitalOut);
            _initializationThread.Start();

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Asks the initialization thread to stop and waits at most 20 ms for it, so shutdown
            // is not blocked by uninitialized channels.
            _stopInitializationThread = true;
            if (_initializationThread.IsAlive)
                _initializationThread.Join(20);

            // Unsubscribing stops new events from reaching the history; the change handler is
            // detached only when a collection exists.
            EventManager.SystemEvent -= OnSystemEventAdded;
            if (_systemEventCollection != null)
                _systemEventCollection.CollectionChanged -= OnSystemEventCollectionChanged;
        }

        #endregion

        #endregion

        #region Public static functions

        /// <summary>
        /// Load serialized system event list.
        /// </summary>
        /// <param name="fileName">Serialized file name.</param>
        /// <returns>Return system event list.</returns>
        public static SystemEventCollection Load(string fileName)
        {
            // The explicit cast throws if the file holds a different root type, unlike the
            // instance load, which uses as.
            using (var fs = CalrefenFile.OpenRead(fileName))
            {
                return (SystemEventCollection)new DataContractSerializer(typeof(SystemEventCollection)).ReadObject(fs);
            }
        }

        /// <summary>
        /// Save system event.
        /// </summary>
        /// <param name="systemEvent">System event.</param>
        /// <param name="fileName">Serialized file name.</param>
        public static void Save(SystemEvent systemEvent, string fileName)
        {
            // Wraps one event in a new collection so the file has the same format as a full
            // history.
            var systemEvents = new SystemEventCollection();
            systemEvents.Add(systemEvent);
            Save(systemEvents, fileName);
        }

        /// <summary>
        /// Save system event list.
        /// </summary>
        /// <param name="systemEvents">System event collection.</param>
        /// <param name="fileName">Serialized file name.</param>
        public static void Save(SystemEventCollection systemEvents, string fileName)
        {
            // Creates the parent directory when it is missing; a bare file name has no directory
            // part and skips this step.
            var directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory))
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

            using (var fs = CalrefenFile.Create(fileName))
            {
                new DataContractSerializer(typeof(SystemEventCollection)).WriteObject(fs, systemEvents);
                fs.Flush();
            }
        }

        /// <summary>
        /// Save system event list.
        /// </summary>
        /// <param name="systemEvents">System event collection.</param>
        /// <returns>Memory stream.</returns>
        public static MemoryStream SaveToStream(SystemEventCollection systemEvents)
        {
            // The stream is rewound to the start so the caller can read it at once; disposing it
            // is left to the caller.
            var ms = new MemoryStream();
            new DataContractSerializer(typeof(SystemEventCollection)).WriteObject(ms, systemEvents);
            ms.Flush();

            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        #endregion

        #region Implementation of ISystemInformationProvider

        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            // The summary case and its counts are captured only on the first call; later calls
            // return clones carrying those first counts.
            if (_infoDiagnosticCase == null)
            {
                var diagnosticCase = new EventHistoryInfoDiagnosticCase
                {
                    Id = Guid.NewGuid(),
                    TimeStamp = CalrefenDateTime.UtcNow,
                    Header = "Event History".ToLocalizableText(),
                    NumberOfEntries = _systemEventCollection.Count,
                    NumberOfUnacknowledgedEntries = _systemEventCollection.Count(x => x.NeedsAcknowledge && !x.IsAcknowledged),
                    State = DiagnosticCaseState.Info,
                };

                _infoDiagnosticCase = diagnosticCase;
            }

            // A clone is returned so callers cannot change the cached case.
            lock (_infoDiagnosticCase)
                return new DiagnosticCaseCollection() { _infoDiagnosticCase.Clone()};
        }

        /// <summary>
        /// No self-test entries exist for the event history, so this always returns an empty
        /// collection.
        /// </summary>
        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            return new DiagnosticCaseCollection();
        }

        /// <summary>
        /// Returns null for any ID other than the cached summary case; for a match the counts are
        /// refreshed and the cached instance itself is returned, not a clone.
        /// </summary>
        public DiagnosticCase GetDiagnosticCase(Guid id)
        {
            if (_infoDiagnosticCase.Id != id)
                return null;
            lock (_infoDiagnosticCase)
            {
                _infoDiagnosticCase.NumberOfEntries = _systemEventCollection.Count;
                _infoDiagnosticCase.NumberOfUnacknowledgedEntries = _systemEventCollection.Count(x => x.NeedsAcknowledge && !x.IsAcknowledged);
                return _infoDiagnosticCase;
            }
        }

        /// <summary>
        /// Bundles the raw bytes of the saved log with, when an IEventLogLogger is registered, the
        /// "Application" and "System" logs and the logger's own log.
        /// </summary>
        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
        {
            if (_infoDiagnosticCase.Id != id)
                return null;

            var namedByteDataCollection = new NamedByteDataCollection
            {
                new NamedByteData(Filename, _directoryRepository.ReadBytes(Filename))
            };

            var ioh = Logger.Loggers.OfType<IEventLogLogger>().FirstOrDefault();
            if (ioh != null)
            {
                namedByteDataCollection.Add(ioh.GetEventLogAsNamedByteData("Application"));
                namedByteDataCollection.Add(ioh.GetEventLogAsNamedByteData("System"));
                namedByteDataCollection.Add(ioh.GetEventLogAsNamedByteData(ioh.LogDisplayName));
            }
            return namedByteDataCollection;
        }

        public void RunDiagnosticCase(Guid id)
        {
        }

        public void StopDiagnosticCase(Guid id)
        {
        }

        #endregion
    }
}
