/*
 * Base for the top-level application controller, which subclasses complete by supplying
 * ApplicationInfo, BuildProviders and the data repository. PreSubcomponentsInit publishes the
 * instance as Current, builds providers and warns about missing identifiers. PostSubcomponentsInit
 * then initializes and starts IIOInterface services, then the enabled process controllers (one by
 * one or in parallel), then the performance monitors. It imports old references and finally fires
 * an initialized event. PreSubcomponentsDeInit winds down process controllers, enabled
 * direct-child services and the result processing service in that order. Diagnostic queries all go
 * through one aggregate provider, which draws its providers from GetDiagnosticCaseProviders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver;
using CALREFEN.Driver.Actions;
using CALREFEN.Exceptions;
using CALREFEN.Interface;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit
{
    /// <summary>
    ///     Controller of the overall application
    /// </summary>
    public abstract partial class ApplicationControllerBase : ConfigurableBase, IApplicationController
    {
        /// <summary>
        /// Fallback for Equipment, returned only when the Equipments collection is null or empty.
        /// </summary>
        private IEquipment _equipment;

        /// <summary>
        /// Created lazily in GetDiagnosticCaseProviders, so every later enumeration yields the same
        /// instance with the same diagnostic case Id.
        /// </summary>
        private ApplicationInfoDiagnosticCaseProvider _applicationInfoDiagnosticCaseProvider;
        private ApplicationTestDiagnosticCaseProvider _applicationTestDiagnosticCaseProvider;
        private UsedConfigurationInfoDiagnosticCaseProvider _usedConfigurationInfoDiagnosticCaseProvider;
        /// <summary>
        /// Created eagerly in the constructor, unlike the three lazily created providers above.
        /// </summary>
        private readonly SystemInformationDiagnosticCaseProvider _systemInformationDiagnosticCaseProvider;
        /// <summary>
        /// Receives GetDiagnosticCaseProviders as a delegate; every public diagnostic method of
        /// this class forwards to it.
        /// </summary>
        private readonly AggregateDiagnosticCaseProvider _diagnosticCaseProvider;
        /// <summary>
        /// Cache behind ApplicationRepository, filled on first access.
        /// </summary>
        private ApplicationDataRepository _applicationRepository;

        public abstract ApplicationInfo ApplicationInfo { get; }

        protected abstract void BuildProviders();

        protected abstract ApplicationDataRepository GetApplicationDataRepository();

        /// <summary>
        /// Assigned in PreSubcomponentsInit; if several controllers are initialized, the last one
        /// to run it is kept.
        /// </summary>
        public static IApplicationController Current { get; protected set; }

        /// <summary>
        /// Captured once in the constructor and later copied into the application information
        /// diagnostic case.
        /// </summary>
        public DateTime StartTimeUtc { get; private set; }
        public ComposableManagerBase ComposableManager { get; set; }

        public IDirectoryRepository ApplicationRepository
        {
            get
            {
                // GetApplicationDataRepository runs on first access only; if it returns null, the
                // next access calls it again.
                if (_applicationRepository == null)
                {
                    _applicationRepository = GetApplicationDataRepository();
                }

                return _applicationRepository;
            }
        }

        public IEquipment Equipment
        {
            get
            {
                // A linked equipment takes precedence over a value assigned through the setter.
                // With two links the first one wins, and a set value only shows when nothing is
                // linked.
                if (Equipments != null && Equipments.Count > 0)
                {
                    return Equipments.First();
                }

                return _equipment;
            }
            set
            {
                _equipment = value;
            }
        }

        /// <summary>
        /// Backing store for GetLastError, SetLastError and ResetError.
        /// </summary>
        protected ApplicationControllerException LastException { get; set; }

        [ComposableLink(ComposableKind.ActUnit, 0, 1, 1)]
        public IComposableCollection<IEquipment> Equipments { get; set; }

        [ComposableLink(ComposableKind.ProcessController, 1, 0, 100)]
        public virtual IComposableCollection<IProcessController> ProcessControllers { get; set; }

        [ComposableLink(ComposableKind.ProcessPerformanceMonitor, 1000, 0, 1)]
        public virtual IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors { get; set; }

        [ComposableLink(ComposableKind.Service, new[] { "CALREFEN Diagnostic OPC UA Server" }, 11, 0, 5)]
        public IComposableCollection<IComposable> DebugServer { get; set; }

        public IInformationProvider InformationProvider { get; protected set; }

        public IEventManager EventManager { get; protected set; }

        public IConfigurationProvider ConfigurationProvider { get; protected set; }

        public IControlProvider ControlProvider { get; protected set; }

        /// <summary>
        /// Defines whether child components should be initialized in parallel.
        /// </summary>
        [Property(nameof(ParallelInitialization), "ParallelInitialization", "General", "ParallelInitializationDescription", true, IsVisible = false, SortOrder = 30)]
        public virtual bool ParallelInitialization { get; set; }

        internal static class PropertyNames
        {
            internal const string DisplayName = nameof(DisplayName);
        }

        [Property(nameof(DisplayName), "Display Name", "General", "The name that is displayed for this application controller.")]
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// SAP-Nummer/Anlagennummer (SAP number/plant number)
        /// </summary>
        [Property(nameof(SapNumber), "ApplicationController.SapNumber", "General", "ApplicationController.SapNumber.Description")]
        public string SapNumber { get; set; }

        /// <summary>
        /// NLS ID
        /// </summary>
        [Property(nameof(SystemId), "ApplicationController.SystemId", "General", "ApplicationController.SystemId.Description")]
        public string SystemId { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        [Property(nameof(Tags), "ApplicationController.Tags", "General", "ApplicationController.Tags.Description")]
        public string[] Tags { get; set; }

        [Property(nameof(MaxDegreeOfParallelism), "MaxDegreeOfParallelism", "Result processing", "MaxDegreeOfParallelism_PropertyDescription", SortOrder = 200)]
        public uint? MaxDegreeOfParallelism { get; set; }

        [ComposableAction(nameof(ConvertToSimulation), "://L/SConvert to simulation")]
        public ComposableActionResult ConvertToSimulation() => ConvertToSimulationContext.ConvertToSimulation(this);

        /// <summary>
        /// Name and DisplayName start with the same default text; both can be changed later through
        /// configuration.
        /// </summary>
        protected ApplicationControllerBase()
        {
            Name = "Application Controller";
            DisplayName = Name;

            StartTimeUtc = CalrefenDateTime.UtcNow;

            // The method group is passed as a delegate; an iterator method's body only runs when
            // its result is enumerated.
            _diagnosticCaseProvider = new AggregateDiagnosticCaseProvider(GetDiagnosticCaseProviders);
            _systemInformationDiagnosticCaseProvider = new SystemInformationDiagnosticCaseProvider();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then replaces any event manager already
        /// registered in the ServiceLocator with this one.
        /// </summary>
        protected ApplicationControllerBase(IEventManager eventManager)
            : this()
        {
            EventManager = eventManager;
            ServiceLocator.Add(eventManager, replaceIfExists: true);
        }

        /// <summary>
        /// Returns false; this class initializes its services, process controllers and performance
        /// monitors explicitly in PostSubcomponentsInit.
        /// </summary>
        protected override bool InitSubComponents => false;

        /// <summary>
        /// EventManager must already be set, for example by the constructor that takes one, or this
        /// call throws.
        /// </summary>
        protected void InvokeSystemEvent(SystemEvent systemEvent)
        {
            EventManager.Fire("topic://ApplicationController/SystemEvent", this, new SystemEventArgs(systemEvent));
        }

        /// <summary>
        /// Links a single Equipment named "Equipment"; subclasses can override to create a
        /// different set.
        /// </summary>
        public virtual void CreateChildComponents()
        {
            AddLink(new Equipment { Name = "Equipment" });
        }

        public override void PreSubcomponentsInit()
        {
            // Current is assigned before BuildProviders runs, so code called from BuildProviders
            // already sees this instance through Current.
            Current = this;

            BuildProviders();

            // Outside debug mode, each missing identifier raises its own warning, so both can
            // appear at once; neither stops initialization.
            if (!ApplicationSettings.IsDebug() && string.IsNullOrWhiteSpace(SapNumber))
            {
                SystemEvent.Fire(this, (string)"WRN_INIT_SAP_NUMBER_NOT_SET".ToLocalizableText(), LogLevel.Warning, true, null, null, null, false);
            }

            if (!ApplicationSettings.IsDebug() && string.IsNullOrWhiteSpace(SystemId))
            {
                SystemEvent.Fire(this, (string)"WRN_INIT_SYSTEM_ID_NOT_SET".ToLocalizableText(), LogLevel.Warning, true, null, null, null, false);
            }
        }

        public override bool PostSubcomponentsInit()
        {
            // Services are searched recursively and initialized in the reverse of the order the
            // search returns them; ToList takes a fixed snapshot.
            var services = this.FindChildComponentsOfTypeRecursive<IIOInterface>().Reverse().ToList();

            Logger.Information(Name, "Initializing services...");

            foreach (var service in services)
            {
                try
                {
                    service?.Init();
                    // A service is started only when it asks to be started and is not already
                    // running. An exception from Init or Start is logged and the loop moves on to
                    // the next service.
                    if (service.DoStart && !service.IsStarted)
                    {
                        service.Start();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, $"Unable to start service {service.Name}: {ex.Message}");
                }
            }

            Logger.Information(Name, "Initializing groups...");

            // The sequential path initializes only enabled controllers. The parallel path below
            // does the same, in no fixed order, and may raise failure events from
            // several threads at once.
            if (!ParallelInitialization)
            {
                foreach (var processController in ProcessControllers.Where(pc => pc.IsEnabled))
                {
                    try
                    {
                        processController.Init();
                    }
                    catch (Exception ex)
                    {
                        // A failed controller raises a system event that needs acknowledgement,
                        // and the remaining controllers are still initialized.
                        InvokeSystemEvent(new SystemEvent((string)new LocalizableText("ERR_INIT_PROCESS_CONTROLLER {0} {1}", processController.Name, ex.GetLocalizableMessage()), LogLevel.Error, category: Name, exception: ex) { NeedsAcknowledge = true });
                    }
                }
            }
            else
            {
                // Parallel.ForEach returns only after every controller has finished, so the
                // performance monitors below still start after all controllers.
                Parallel.ForEach(ProcessControllers.Where(pc => pc.IsEnabled), processController =>
                {
                    try
                    {
                        processController.Init();
                    }
                    catch (Exception ex)
                    {
                        InvokeSystemEvent(new SystemEvent((string)new LocalizableText("ERR_INIT_PROCESS_CONTROLLER {0} {1}", processController.Name, ex.GetLocalizableMessage()), LogLevel.Error, category: Name, exception: ex) { NeedsAcknowledge = true });
                    }
                });
            }

            // Monitors are initialized one by one and without an enabled filter; a failure is
            // reported the same way as for controllers.
            foreach (var processPerformanceMonitor in ProcessPerformanceMonitors)
            {
                try
                {
                    processPerformanceMonitor.Init();
                }
                catch (Exception ex)
                {
                    InvokeSystemEvent(new SystemEvent((string)new LocalizableText("ERR_INIT_PERFORMANCEMONITOR {0} {1}", processPerformanceMonitor.Name, ex.GetLocalizableMessage()), LogLevel.Error, category: Name, exception: ex) { NeedsAcknowledge = true });
                }
            }

            // Runs only if a DatabaseReferenceHistoryService is registered, for instance by
            // BuildReferenceHistoryService.
            ServiceLocator.TryGet<DatabaseReferenceHistoryService>()?.ImportOldReferences();

            Logger.Information(Name, "Application controller initialized.");

            EventManager.Fire("topic://ApplicationController/ApplicationControllerInitialized", this, EventArgs.Empty);

            // Returns true even when some services, controllers or monitors failed; those failures
            // are only logged or reported as events.
            return true;
        }

        /// <summary>
        /// Every process controller is deinitialized here, disabled ones included, and without a
        /// try block, so an exception skips the remaining steps.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            foreach (var processController in ProcessControllers)
            {
                processController.DeInit();
            }

            // Only direct children are checked here, unlike the recursive search used during
            // initialization, and only enabled ones are deinitialized.
            foreach (var service in GetChildComponents().OfType<IIOInterface>())
            {
                if (service?.IsEnabled == true)
                {
                    service.DeInit();
                }
            }

            ServiceLocator.TryGet<XResultProcessingService>()?.Deinit();
            // The service type is removed from the locator whether or not an instance was found.
            ServiceLocator.Remove(typeof(XResultProcessingService));
        }

        /// <summary>
        /// Pairs each process controller name with the measurement units found anywhere below it,
        /// then registers a new reference history service under the repository path. Any existing
        /// one is replaced.
        /// </summary>
        protected void BuildReferenceHistoryService()
        {
            var path = ApplicationRepository.GetPath();

            var measurementUnitsDictionary = ProcessControllers.SelectMany(x => x.FindChildComponentsOfTypeRecursive<IMeasurementUnit>()).Distinct().ToList();
            var processControllerAndMeasurementUnits = ProcessControllers.SelectMany(x => x.FindChildComponentsOfTypeRecursive<IMeasurementUnit>().Distinct().Select(y => (x.Name, y))).ToList();

            // Example: controller A holds units u1 and u2 and controller B holds u2. The distinct
            // list has 2 entries but the pairs list has 3, so this throws. A unit found twice
            // under one controller counts once, because the pairs are made distinct per
            // controller.
            if (measurementUnitsDictionary.Count != processControllerAndMeasurementUnits.Count)
            {
                // Duplicate measurement unit
                throw new Exception("Measurement unit used by more than one process controller.");
            }

            ServiceLocator.Add(new DatabaseReferenceHistoryService(path, processControllerAndMeasurementUnits), replaceIfExists: true);
        }

        protected void StopAllProcessControllers()
        {
            // Covers every IProcessController among all composables, not only the linked
            // ProcessControllers. Controllers that are not running are skipped, and exceptions are
            // swallowed so one failure does not stop the others.
            Parallel.ForEach(AllComposables().OfType<IProcessController>(), processController =>
            {
                try
                {
                    if (!processController.IsRunning)
                    {
                        return;
                    }

                    processController.Stop();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// None does nothing. SwitchOff switches lamps off. AlwaysAsk with an input request manager
        /// either asks the user or, when not interactive, switches off. Any other case switches
        /// lamps on. Every process controller then gets the same choice, and errors are only
        /// logged.
        /// </summary>
        protected void SwitchLamps(LampSwitchBehavior lampSwitchBehavior)
        {
            try
            {
                if (lampSwitchBehavior == LampSwitchBehavior.None)
                {
                    return;
                }

                bool switchOff = lampSwitchBehavior == LampSwitchBehavior.SwitchOff;
                var inputRequestManager = ServiceLocator.TryGet<IInputRequestManager>();

                if (lampSwitchBehavior == LampSwitchBehavior.AlwaysAsk && inputRequestManager != null)
                {
                    if (Environment.UserInteractive)
                    {
                        var dialogRequest = new DialogRequest(
                            null,
                            (string)"TITLE_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            (string)"MSG_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            InputRequestScope.Global,
                            new[]
                            {
                                (string)"BTN_ON_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                                (string)"BTN_OFF_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText()
                            });

                        // Nothing cancels this token, so only an answer or the 60 second timeout
                        // ends the wait.
                        var response = inputRequestManager.RequestAndWaitForResponse(dialogRequest, TimeSpan.FromSeconds(60), new CancellationTokenSource().Token) as DialogResponse;
                        // Only the second button switches off. A timeout or any response that is
                        // not a DialogResponse leaves the value null, so the lamps are switched
                        // on.
                        switchOff = response?.ButtonIndex == 1;
                    }
                    else
                    {
                        switchOff = true;
                    }
                }

                foreach (var processController in ProcessControllers)
                {
                    processController.SwitchLamps(switchOff);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error switiching lamps " + ex.Message);
            }
        }

        #region Last Error Handling

        /// <summary>
        /// Plain get, set and clear of the stored exception; nothing is raised or logged here.
        /// </summary>
        public ApplicationControllerException GetLastError()
        {
            return LastException;
        }

        public void SetLastError(ApplicationControllerException exception)
        {
            LastException = exception;
        }

        public void ResetError()
        {
            LastException = null;
        }

        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            return _diagnosticCaseProvider.GetSystemSummaryEntries();
        }

        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            return _diagnosticCaseProvider.GetSystemSelfTestEntries();
        }

        public DiagnosticCase GetDiagnosticCase(Guid id)
        {
            return _diagnosticCaseProvider.GetDiagnosticCase(id);
        }

        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
        {
            return _diagnosticCaseProvider.GetDiagnosticCasePersistentData(id);
        }

        public void RunDiagnosticCase(Guid id)
        {
            _diagnosticCaseProvider.RunDiagnosticCase(id);
        }

        public void StopDiagnosticCase(Guid id)
        {
            _diagnosticCaseProvider.StopDiagnosticCase(id);
        }

        /// <summary>
        /// Yields, in order, the application information, application test, used configuration and
        /// system information providers. Then each process controller follows as a provider itself,
        /// and finally each monitor's provider that is not null. Subclasses can override this to
        /// change the set.
        /// </summary>
        protected virtual IEnumerable<IDiagnosticCaseProvider> GetDiagnosticCaseProviders()
        {
            if (_applicationInfoDiagnosticCaseProvider == null)
            {
                _applicationInfoDiagnosticCaseProvider = new ApplicationInfoDiagnosticCaseProvider(this);
            }
            yield return _applicationInfoDiagnosticCaseProvider;

            if (_applicationTestDiagnosticCaseProvider == null)
            {
                _applicationTestDiagnosticCaseProvider = new ApplicationTestDiagnosticCaseProvider();
            }
            yield return _applicationTestDiagnosticCaseProvider;

            if (_usedConfigurationInfoDiagnosticCaseProvider == null)
            {
                _usedConfigurationInfoDiagnosticCaseProvider = new UsedConfigurationInfoDiagnosticCaseProvider(this);
            }
            yield return _usedConfigurationInfoDiagnosticCaseProvider;

            yield return _systemInformationDiagnosticCaseProvider;

            foreach (var processController in ProcessControllers)
            {
                yield return processController;
            }

            foreach (var processPerformanceMonitor in ProcessPerformanceMonitors.Where(x => x.DiagnosticCaseProvider != null))
            {
                yield return processPerformanceMonitor.DiagnosticCaseProvider;
            }
        }

        private partial class ApplicationInfoDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
        {
            /// <summary>
            /// Version comes from the assembly of the concrete controller type and is null when
            /// that assembly has no version. Start time is a snapshot taken at construction.
            /// </summary>
            public ApplicationInfoDiagnosticCaseProvider(ApplicationControllerBase applicationController)
                : base(new ApplicationInfoDiagnosticCase
                {
                    Header = "Application Information".ToLocalizableText(),
                    Id = Guid.NewGuid(),
                    TimeStamp = CalrefenDateTime.UtcNow,
                    ApplicationVersion = applicationController.GetType().Assembly.GetName().Version?.ToString(),
                    StartTimeUtc = applicationController.StartTimeUtc
                })
            {
            }

            /// <summary>
            /// Persists a single text file holding the version line.
            /// </summary>
            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                var applicationInfoDiagnosticCase = (ApplicationInfoDiagnosticCase)DiagnosticCase;

                return new NamedByteDataCollection
                {
                    DiagnosticCaseProviderUtils.CreateTextFile("ApplicationInformation.txt", new[] { $"Version: {applicationInfoDiagnosticCase.ApplicationVersion}" })
                };
            }

            /// <summary>
            /// Always passes; running only refreshes the timestamp, under a lock on the diagnostic
            /// case.
            /// </summary>
            protected override void RunInternal(CancellationToken cancellationToken)
            {
                lock (DiagnosticCase)
                {
                    DiagnosticCase.State = DiagnosticCaseState.Passed;
                    DiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;
                }
            }
        }

        private class ApplicationTestDiagnosticCaseProvider : SingleTestDiagnosticCaseProviderBase
        {
            public ApplicationTestDiagnosticCaseProvider()
                : base(new ApplicationTestDiagnosticCase { Header = "Application Test".ToLocalizableText(), Id = Guid.NewGuid(), TimeStamp = CalrefenDateTime.UtcNow })
            {
            }

            /// <summary>
            /// This test has no persistent data, so it returns null.
            /// </summary>
            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                return null;
            }

            protected override void RunInternal(CancellationToken token)
            {
                lock (DiagnosticCase)
                {
                    var stopWatch = Stopwatch.StartNew();

                    // Passing true makes GetTotalMemory force a garbage collection first, so the
                    // stopwatch times that collection as well.
                    long estimatedBytes = GC.GetTotalMemory(true);
                    stopWatch.Stop();

                    ((ApplicationTestDiagnosticCase)DiagnosticCase).EstimatedBytes = estimatedBytes;
                    ((ApplicationTestDiagnosticCase)DiagnosticCase).CollectTimeMs = stopWatch.ElapsedMilliseconds;

                    DiagnosticCase.State = DiagnosticCaseState.Passed;
                    DiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;
                }
            }
        }

        private partial class UsedConfigurationInfoDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
        {
            private readonly ApplicationControllerBase _applicationController;

            public UsedConfigurationInfoDiagnosticCaseProvider(ApplicationControllerBase applicationController)
                : base(new UsedConfigurationInfoDiagnosticCase { Header = "Used Configuration".ToLocalizableText(), Id = Guid.NewGuid(), TimeStamp = CalrefenDateTime.UtcNow })
            {
                _applicationController = applicationController;
            }

            /// <summary>
            /// FileName becomes null when no ComposableManager is set.
            /// </summary>
            protected override void RunInternal(CancellationToken cancellationToken)
            {
                lock (DiagnosticCase)
                {
                    ((UsedConfigurationInfoDiagnosticCase)DiagnosticCase).FileName = _applicationController.ComposableManager?.GetLoadedSystemConfigurationPath();
                    DiagnosticCase.State = DiagnosticCaseState.Passed;
                    DiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;
                }
            }

            /// <summary>
            /// Total attempts at loading the configuration file, not extra retries after the first.
            /// </summary>
            private const int retryCount = 3;

            /// <summary>
            /// Trace: count starts at 3. The first failure makes it 2 and the second makes it 1,
            /// and both retry after 10 ms. The third makes it 0, so the filter fails and that
            /// exception reaches the caller. A null path returns null without trying.
            /// </summary>
            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                string usedConfigurationFilePath = _applicationController.ComposableManager?.GetLoadedSystemConfigurationPath();

                if (usedConfigurationFilePath == null)
                {
                    return null;
                }

                int count = retryCount;
                while (true)
                {
                    try
                    {
                        return new NamedByteDataCollection
                        {
                            NamedByteData.Load(usedConfigurationFilePath)
                        };
                    }
                    catch (Exception ex) when (--count > 0)
                    {
                        Logger.Warning(ex);
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                }
            }
        }
        #endregion
    }
}
