/*
 * Keeps a size-limited history of system events raised through the event manager, stores it as XML
 * through a directory repository and drives a digital output channel to show pending information,
 * warnings or errors. PostSubcomponentsInit loads or creates the collection, subscribes to
 * incoming events and starts a background thread that waits for the configured channels before the
 * first output update. Each incoming event is logged, filtered for duplicates, stamped, appended,
 * trimmed to the item limit and saved. Acknowledgements save the file and refresh the outputs, and
 * collection changes refresh them too. _systemEventCollection is both the shared data and the lock
 * that guards it, and SetDirectoryRepository has to be called before PostSubcomponentsInit because
 * loading and saving go through that repository.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace CALREFEN.Toolkit
{
    [ComposableType(ComposableKind.Activity, "System Event Repository", "Event History")]
    public class EventHistory : ConfigurableBase, IEventHistory, ISystemInformationProvider, IDiagnosticCaseProvider
    {
        /// <summary>
        /// Name of the history file inside the directory repository; an unreadable file is renamed
        /// to this name plus ".corrupt".
        /// </summary>
        private const string Filename = "SystemLog.xml";
        /// <summary>
        /// Assigned only in PostSubcomponentsInit and used as the lock object by every method that
        /// reads or changes it, so methods that lock it fail if they are called before
        /// initialization.
        /// </summary>
        private SystemEventCollection _systemEventCollection;
        /// <summary>
        /// Also locked inside Save, always after the collection lock, so writes to the file are
        /// serialized.
        /// </summary>
        private DataContractSerializer _serializer;
        private IDirectoryRepository _directoryRepository;
        /// <summary>
        /// Set by PreSubcomponentsDeInit so the polling loop in InitializeDigitalOut returns
        /// without touching the outputs.
        /// </summary>
        private bool _stopInitializationThread;
        private Thread _initializationThread;

        private EventHistoryInfoDiagnosticCase _infoDiagnosticCase;

        #region Configuration

        /// <summary>
        /// UpdateDigitalOut drives only the first linked channel.
        /// </summary>
        [ComposableLink(ComposableKind.HardwareResource, 10, 0, 1)]
        public IComposableCollection<IDigitalOutputChannel> OutputChannels { get; set; }

        /// <summary>
        /// Once the count exceeds this value the oldest entries are removed from the front; with
        /// 1000 and a 1001st event, exactly one entry is dropped.
        /// </summary>
        [Property("MaximumItemCount", "Item count", "General", "The maximum number of items stored.", 1000)]
        public int MaxItemCount { get; set; }

        /// <summary>
        /// Compared only against the last stored entry, and only while both need acknowledgement
        /// and the last one is still unacknowledged.
        /// </summary>
        [Property("OmitDuplicateItems", "Omit duplicate items", "General", "Whether to omit new items that are a duplicate of the most recent item.", true, SortOrder = 1001)]
        public bool OmitDuplicateItems { get; set; }

        [Property("ErrorAvailableOutput", "Digital out on error available", "Output", "The digital out configuration to indicate available errors in event history.", EditorType = EditorType.DigitalOutConfiguration, SortOrder = 2000)]
        public DigitalOutConfiguration ErrorAvailableOutputConfiguration { get; set; }

        [Property("WarningAvailableOutput", "Digital out on warning available", "Output", "The digital out configuration to indicate available warnings in event history.", EditorType = EditorType.DigitalOutConfiguration, SortOrder = 2001)]
        public DigitalOutConfiguration WarningAvailableOutputConfiguration { get; set; }

        [Property("InformationAvailableOutput", "Digital out on information available", "Output", "The digital out configuration to indicate available information in event history.", EditorType = EditorType.DigitalOutConfiguration, SortOrder = 2002)]
        public DigitalOutConfiguration InformationAvailableOutputConfiguration { get; set; }

        /// <summary>
        /// When false, only the pending level with the greatest LogLevel value is signaled, and
        /// lower pending levels are treated as having nothing pending.
        /// </summary>
        [Property("AllowSimultaneousSignals", "Allow simultaneous signals", "Output", "Whether information, warning and error can be signaled simultaneous or just the highest (default).", SortOrder = 2003)]
        public bool AllowSimultaneousSignals { get; set; }

        #endregion

        /// <summary>
        /// Filled from the ServiceLocator in PostSubcomponentsInit.
        /// </summary>
        public IEventManager EventManager { get; set; }

        public void SetDirectoryRepository(IDirectoryRepository directoryRepository)
        {
            _directoryRepository = directoryRepository;
        }

        /// <summary>
        /// The filter runs inside the lock, so concurrent adds or trims cannot change the
        /// collection while it is enumerated.
        /// </summary>
        public SystemEventCollection GetUnacknowledgedSystemEvents()
        {
            lock (_systemEventCollection)
            {
                return new SystemEventCollection(_systemEventCollection.Where(x => x.NeedsAcknowledge).Where(x => !x.IsAcknowledged));
            }
        }

        public SystemEventCollection GetSystemEvents()
        {
            lock (_systemEventCollection)
            {
                return new SystemEventCollection(_systemEventCollection);
            }
        }

        /// <summary>
        /// Only the lookup holds the lock; acknowledging and raising the event happen outside it.
        /// Save and the output refresh run even when no event has this id.
        /// </summary>
        public void AcknowledgeSystemEvent(Guid systemEventId, string acknowledgeInfo)
        {
            SystemEvent systemEvent;
            lock (_systemEventCollection)
            {
                systemEvent = _systemEventCollection.FirstOrDefault(x => x.UniqueID == systemEventId);
            }

            if (systemEvent != null)
            {
                systemEvent.Acknowledge(acknowledgeInfo);
                InvokeSystemEventAcknowledged(new SystemEventArgs(systemEvent));
            }

            Save();
            UpdateDigitalOut();
        }

        /// <summary>
        /// Unknown ids map to null and are skipped; an id listed twice acknowledges and reports the
        /// same event twice. The file is saved once for the whole batch.
        /// </summary>
        public void AcknowledgeSystemEvents(Guid[] systemEventIDs, string acknowledgeInfo)
        {
            SystemEvent[] systemEvents;
            lock (_systemEventCollection)
            {
                systemEvents = systemEventIDs.Select(systemEventID => _systemEventCollection.FirstOrDefault(x => x.UniqueID == systemEventID)).ToArray();
            }
            foreach (var systemEvent in systemEvents.Where(systemEvent => systemEvent != null))
            {
                systemEvent.Acknowledge(acknowledgeInfo);
                InvokeSystemEventAcknowledged(new SystemEventArgs(systemEvent));
            }

            Save();
            UpdateDigitalOut();
        }

        public event SystemEventHandler SystemEventAdded;
        public event SystemEventHandler SystemEventRemoved;
        public event SystemEventHandler SystemEventAcknowledged;

        private void InvokeSystemEventAdded(SystemEventArgs args)
        {
            SystemEventAdded?.Invoke(this, args);
        }

        private void InvokeSystemEventRemoved(SystemEventArgs args)
        {
            SystemEventRemoved?.Invoke(this, args);
        }

        private void InvokeSystemEventAcknowledged(SystemEventArgs args)
        {
            SystemEventAcknowledged?.Invoke(this, args);
        }

        /// <summary>
        /// Cleared only when a corrupt history file could not be replaced, after which Save does
        /// nothing and the history lives in memory only.
        /// </summary>
        bool _saveEnabled = true;
        /// <summary>
        /// Rewrites the whole collection to the file on every call. Both locks are taken before the
        /// flag check, so a disabled save still waits for other holders.
        /// </summary>
        private void Save()
        {
            lock (_systemEventCollection)
            {
                lock (_serializer)
                {
                    if (!_saveEnabled) return;
                    using (var stream = _directoryRepository.Write(Filename))
                    {
                        _serializer.WriteObject(stream, _systemEventCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every configured level on the first channel and writes them in one call, so
        /// the channel state always reflects the current acknowledgement state, not a single
        /// change.
        /// </summary>
        private void UpdateDigitalOut()
        {
            var channel = OutputChannels.FirstOrDefault();
            if (channel == null || !channel.IsInitialized) return;

            // Both arrays are sized to the channel width and filled by the SimulateSetDigitalOut
            // calls below before the single write.
            var arg = new DigitalArgument(new bool[channel.Length], new bool[channel.Length]);

            // Takes every LogLevel value, while the config map below has only the three signaled
            // levels.
            var logLevels = Enum.GetValues(typeof(LogLevel)).OfType<LogLevel>().ToList();

            var config = new Dictionary<LogLevel, DigitalOutConfiguration>
            {
                { LogLevel.Information, InformationAvailableOutputConfiguration },
                { LogLevel.Warning, WarningAvailableOutputConfiguration },
                { LogLevel.Error, ErrorAvailableOutputConfiguration },
            };

            // Nothing to do when no configuration targets this channel, for example when all three
            // are null.
            if (config.All(x => x.Value?.DigitalOutputChannelId != channel.UniqueID)) return;

            Dictionary<LogLevel, bool> has;
            lock (_systemEventCollection)
            {
                // A level counts as pending only for events that need acknowledgement and are not
                // yet acknowledged; events that need none never light an output.
                has = logLevels.ToDictionary(level => level, level => _systemEventCollection.Any(x => x.Type == level && x.NeedsAcknowledge && !x.IsAcknowledged));
            }

            // Calls without the true flag for non-pending levels are made before the calls for
            // pending ones, so on a bit shared by both the pending level's call comes last.
            foreach (var x in logLevels.Where(level => !has[level] && config[level]?.DigitalOutputChannelId == channel.UniqueID))
            {
                config[x].SimulateSetDigitalOut(arg);
            }

            // Example with AllowSimultaneousSignals false and pending Warning and Error: each
            // level is skipped if any pending level has a greater enum value, so only that highest
            // one gets its call.
            foreach (var x in logLevels.Where(level => (AllowSimultaneousSignals || !has.Any(y => y.Key > level && y.Value)) && has[level] && config[level]?.DigitalOutputChannelId == channel.UniqueID))
            {
                config[x].SimulateSetDigitalOut(arg, true);
            }

            channel.WriteWithRetries(arg);
        }

        /// <summary>
        /// Runs on the thread started in PostSubcomponentsInit and polls every 10 ms until every
        /// channel referenced by a configuration reports initialized. With no matching channels the
        /// list is empty and the update runs at once.
        /// </summary>
        private void InitializeDigitalOut()
        {
            var channels = new List<IDigitalOutputChannel>
            {
                OutputChannels.FirstOrDefault(x => x.UniqueID == ErrorAvailableOutputConfiguration?.DigitalOutputChannelId),
                OutputChannels.FirstOrDefault(x => x.UniqueID == WarningAvailableOutputConfiguration?.DigitalOutputChannelId),
                OutputChannels.FirstOrDefault(x => x.UniqueID == InformationAvailableOutputConfiguration?.DigitalOutputChannelId),
            }.Where(x => x != null).ToList();

            while (channels.Any(x => !x.IsInitialized))
            {
                if (_stopInitializationThread) return;
                Thread.Sleep(10);
            }

            UpdateDigitalOut();
        }

        /// <summary>
        /// Handler for EventManager.SystemEvent. The event is logged before the duplicate check, so
        /// a dropped duplicate still reaches the logger.
        /// </summary>
        private void OnSystemEventAdded(object sender, SystemEventArgs args)
        {
            if (args.SystemEvent == null) return;
            LogSystemevent(args.SystemEvent);
            lock (_systemEventCollection)
            {
                var se = args.SystemEvent;
                var lastEntry = _systemEventCollection.LastOrDefault();
                // Example: the last entry "Door open" needs acknowledgement and is unacknowledged,
                // and a new "Door open" that needs acknowledgement arrives, so it is dropped. If
                // the last one was already acknowledged, the new one is stored.
                if (lastEntry?.Message != null && OmitDuplicateItems && lastEntry.Message.Equals(se.Message) && lastEntry.NeedsAcknowledge && !lastEntry.IsAcknowledged && se.NeedsAcknowledge) return;

                // Overwrites any time stamp the sender set with local receipt time.
                args.SystemEvent.TimeStamp = DateTime.Now;
                _systemEventCollection.Add(args.SystemEvent);
                InvokeSystemEventAdded(args);

                // Each removed entry raises SystemEventRemoved; the file is saved once after
                // trimming, still under the lock.
                while (_systemEventCollection.Count > MaxItemCount)
                {
                    var systemEvent = _systemEventCollection.FirstOrDefault();
                    if (systemEvent == null) break;
                    _systemEventCollection.Remove(systemEvent);
                    InvokeSystemEventRemoved(new SystemEventArgs(systemEvent));
                }
                Save();
            }
        }

        /// <summary>
        /// Encoded localizable messages are rendered in the invariant culture, and the exception
        /// tree is appended. Levels other than the three handled ones are not logged.
        /// </summary>
        private void LogSystemevent(SystemEvent systemEvent)
        {
            var message = systemEvent.Message.IsEncodedLocalizableText() ? systemEvent.Message.Localize(System.Globalization.CultureInfo.InvariantCulture) : systemEvent.Message;
            if (systemEvent.Exception != null)
            {
                message += systemEvent.Exception.GetWellFormatedExceptionTree();
            }
            switch (systemEvent.Type)
            {
                case LogLevel.Error:
                    Logger.Error(Name, message);
                    break;
                case LogLevel.Warning:
                    Logger.Warning(Name, message);
                    break;
                case LogLevel.Information:
                    Logger.Information(Name, message);
                    break;
            }
        }

        /// <summary>
        /// Keeps the outputs in step with any add or remove on the collection, including trims and
        /// a history loaded from file.
        /// </summary>
        private void OnSystemEventCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateDigitalOut();
        }

        /// <summary>
        /// Copies this component's properties by reflection into a new section keyed by UniqueID.
        /// </summary>
        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            var configurationProperties =
                new EventHistoryConfiguration(UniqueID);

            (this).CopyPropertiesByReflectionTo(configurationProperties);

            return configurationProperties;
        }


        /// <summary>
        /// Sections of any other type are ignored, leaving the current settings unchanged.
        /// </summary>
        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            var eventHistoryConfig =
                configurationSection as EventHistoryConfiguration;

            if (!(configurationSection is EventHistoryConfiguration)) return;

            eventHistoryConfig.CopyPropertiesByReflectionTo(this);
        }

        protected override bool InitSubComponents
        {
            get { return false; }
        }

        /// <summary>
        /// Rejects an inverted configuration that shares any bit with a non-inverted one. Example:
        /// Values 5 inverted and Values 4 not inverted gives 5 &amp; 4 = 4, so it throws; 5 and 2
        /// give 0 and pass.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            var digitalOutConfigurations = new[]
            {
                InformationAvailableOutputConfiguration,
                WarningAvailableOutputConfiguration,
                ErrorAvailableOutputConfiguration
            }.Where(x => x != null).ToList();

            if (digitalOutConfigurations.Any(x => x.Invert && digitalOutConfigurations.Any(y => !y.Invert && ((x.Values & y.Values) > 0))))
                throw new ComposableException(UniqueID, "Information, warning and error digital out configurations with overlapping bits may not have different settings for 'invert'.", Name);
        }


        /// <summary>
        /// The serializer and the event subscription are set up before the file is read. A read
        /// failure renames the file, starts an empty history and saves it; if that also fails,
        /// saving is turned off.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            EventManager = ServiceLocator.Get<IEventManager>();

            _serializer = new DataContractSerializer(typeof(SystemEventCollection));

            EventManager.SystemEvent += OnSystemEventAdded;

            if (_directoryRepository.ExistsFile(Filename))
            {
                try
                {
                    using (var stream = _directoryRepository.Read(Filename))
                    {
                        _systemEventCollection = _serializer.ReadObject(stream) as SystemEventCollection;
                    }
                    if (_systemEventCollection != null)
                    {
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                    }
                }
                catch (Exception exception)
                {
                    try
                    {
                        _directoryRepository.RenameFile(Filename, Filename + ".corrupt");
                        _systemEventCollection = new SystemEventCollection();
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                        Save();
                    }
                    catch
                    {
                        _saveEnabled = false;
                        _systemEventCollection = new SystemEventCollection();
                        _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                    }
                    finally
                    {
                        // Runs on both failure paths and fires a warning that needs
                        // acknowledgement, carrying the original load exception.
                        EventManager.Fire("topic://ApplicationController/SystemEvent", this, new SystemEventArgs(new SystemEvent((string)new LocalizableText("Not able to load system-log from file {0}.", new object[] { Filename }), LogLevel.Warning, "Event log", exception)
                        { NeedsAcknowledge = true }));
                    }
                }
            }
            else
            {
                // Create new SystemEvents-File
                _systemEventCollection = new SystemEventCollection();
                _systemEventCollection.CollectionChanged += OnSystemEventCollectionChanged;
                Save();
            }

            // The flag is reset because a previous deinit may have set it.
            _stopInitializationThread = false;
            _initializationThread = new Thread(InitializeDigitalOut);
            _initializationThread.Start();

            return true;
        }

        /// <summary>
        /// Waits at most 20 ms for the polling thread; it checks the stop flag every 10 ms.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            _stopInitializationThread = true;
            if (_initializationThread.IsAlive)
            {
                _initializationThread.Join(20);
            }
            EventManager.SystemEvent -= OnSystemEventAdded;
            if (_systemEventCollection != null)
            {
                _systemEventCollection.CollectionChanged -= OnSystemEventCollectionChanged;
            }
        }

        /// <summary>
        /// Reads straight from the file system, not through the directory repository; FileMode.Open
        /// throws if the file does not exist.
        /// </summary>
        public static SystemEventCollection Load(string fileName)
        {
            using (var stream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                return (SystemEventCollection)new DataContractSerializer(typeof(SystemEventCollection)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Wraps a single event in a new collection so the file has the same format as a full
        /// history.
        /// </summary>
        public static void Save(SystemEvent systemEvent, string fileName)
        {
            var events = new SystemEventCollection { systemEvent };
            Save(events, fileName);
        }

        /// <summary>
        /// Creates the missing directory first; File.Create overwrites any existing file.
        /// </summary>
        public static void Save(SystemEventCollection systemEvents, string fileName)
        {
            string directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (var stream = System.IO.File.Create(fileName))
            {
                new DataContractSerializer(typeof(SystemEventCollection)).WriteObject(stream, systemEvents);
                stream.Flush();
            }
        }

        /// <summary>
        /// Rewound to position 0 so the caller can read it at once; the caller owns the stream and
        /// must dispose it.
        /// </summary>
        public static MemoryStream SaveToStream(SystemEventCollection systemEvents)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(SystemEventCollection)).WriteObject(stream, systemEvents);
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        #region Implementation of IDiagnosticCaseProvider

        /// <summary>
        /// The case and its Id are created on the first call with counts from that moment. Later
        /// calls return a clone of that same case, and only GetDiagnosticCase refreshes its counts.
        /// </summary>
        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            if (_infoDiagnosticCase == null)
                _infoDiagnosticCase = new EventHistoryInfoDiagnosticCase
                {
                    Id = Guid.NewGuid(),
                    TimeStamp = DateTime.UtcNow,
                    Header = "Event History".ToLocalizableText(),
                    NumberOfEntries = _systemEventCollection.Count,
                    NumberOfUnacknowledgedEntries = _systemEventCollection.Count((x) => x.NeedsAcknowledge && !x.IsAcknowledged),
                    State = DiagnosticCaseState.Information
                };
            lock (_infoDiagnosticCase)
            {
                return new DiagnosticCaseCollection { _infoDiagnosticCase.Clone() };
            }
        }


        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            return new DiagnosticCaseCollection();
        }

        /// <summary>
        /// Refreshes the counts and returns the shared case itself rather than a clone; any other
        /// id gives null.
        /// </summary>
        public DiagnosticCase GetDiagnosticCase(Guid id)
        {
            if (_infoDiagnosticCase.Id == id)
                lock (_infoDiagnosticCase)
                {
                    _infoDiagnosticCase.NumberOfEntries = _systemEventCollection.Count;
                    _infoDiagnosticCase.NumberOfUnacknowledgedEntries = _systemEventCollection.Count((x) => x.NeedsAcknowledge && !x.IsAcknowledged);
                    return _infoDiagnosticCase;
                }
            return null;
        }

        /// <summary>
        /// Bundles the raw history file with the Windows Application and System event logs, and
        /// adds the log of the first EventLogLogger when one is registered.
        /// </summary>
        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
        {
            if (_infoDiagnosticCase.Id != id) return null;

            var collection = new NamedByteDataCollection
            {
                new NamedByteData(Filename, _directoryRepository.ReadBytes(Filename)),
                EventLogLogger.GetWindowsEventLogAsNamedByteData("Application"),
                EventLogLogger.GetWindowsEventLogAsNamedByteData("System")
            };

            var logger = Logger.Loggers.OfType<EventLogLogger>().FirstOrDefault();
            if (logger != null)
                collection.Add(EventLogLogger.GetWindowsEventLogAsNamedByteData(logger.Log.LogDisplayName));

            return collection;
        }

        /// <summary>
        /// Both do nothing.
        /// </summary>
        public void RunDiagnosticCase(Guid id)
        {
        }

        public void StopDiagnosticCase(Guid id)
        {
        }

        #endregion
    }
}
