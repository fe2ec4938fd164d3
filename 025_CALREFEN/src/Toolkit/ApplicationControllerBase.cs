/*
 * Forms the abstract root of an application's component tree. The constructor sets default names
 * and the start time and wires an aggregate diagnostic provider. PreSubcomponentsInit publishes
 * the instance as Current and builds providers. PostSubcomponentsInit starts I/O interfaces,
 * initializes enabled process controllers and then performance monitors, and finally fires an
 * initialized event. Initialization failures are reported as system events through EventManager
 * instead of being thrown, so EventManager must be set before PostSubcomponentsInit runs. Shutdown
 * de-initializes process controllers, then I/O interfaces, then the result processing service.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Async;
using CALREFEN.Common.Computing;
using CALREFEN.Common.Config;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Base;
using CALREFEN.Composables.Utility;
using CALREFEN.DataStorage.Storage;
using CALREFEN.Diagnostics.SystemInformation;
using CALREFEN.Driver;
using CALREFEN.Driver.Base;
using CALREFEN.Toolkit.Base;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Channel;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.IO;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Process.Base;
using CALREFEN.Toolkit.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Math;
using CALREFEN.Toolkit.Storage.Base;
using CALREFEN.Toolkit.Generic;
using CALREFEN.Toolkit.NextAction;

namespace CALREFEN.Toolkit
{
    public abstract partial class ApplicationControllerBase : ConfigurableBase, IApplicationController
    {
        /// <summary>
        /// Assigned in PreSubcomponentsInit, so it stays null until the first controller reaches
        /// that step, and any later controller that reaches it replaces the earlier one.
        /// </summary>
        public static IApplicationController Current { get; protected set; }

        /// <summary>
        /// Captured once in the constructor in UTC; initialization and shutdown leave it unchanged.
        /// </summary>
        public DateTime StartTimeUtc { get; private set; }

        #region [ Repositories ]

        public abstract ApplicationInfo ApplicationInfo { get; }
        /// <summary>
        /// Called from PreSubcomponentsInit right after Current is set, so implementations can
        /// already read Current as this instance.
        /// </summary>
        protected abstract void BuildProviders();

        private ApplicationDataRepository _applicationRepository;

        /// <summary>
        /// Created on first access through the abstract factory and cached afterwards; if the
        /// factory returns null, it is called again on the next access.
        /// </summary>
        public CALREFEN.Toolkit.Storage.IDirectoryRepository ApplicationRepository
        {
            get
            {
                if (_applicationRepository == null) _applicationRepository = GetApplicationDataRepository();
                return _applicationRepository;
            }
        }

        protected abstract ApplicationDataRepository GetApplicationDataRepository();

        #endregion

        /// <summary>
        /// Read by the Equipment getter only when the Equipments collection is null or empty; once
        /// linked equipment exists, values assigned through the setter are no longer returned.
        /// </summary>
        private IEquipment _equipment;

        /// <summary>
        /// Currently configured equipment.
        /// 
        /// If there is more than one equipment object, the first on will be used,
        /// which will cause wrong results, if more than one are defined.
        /// </summary>
        public IEquipment Equipment
        {
            get
            {
                // Linked equipment takes precedence over a directly assigned value.
                if (Equipments != null && Equipments.Count > 0)
                    return Equipments.First();
                // else
                return _equipment;
            }
            set
            {
                _equipment = value;
            }
        }

        /// <summary>
        /// Returned by GetLastError, replaced by SetLastError and cleared to null by ResetError.
        /// </summary>
        protected ApplicationControllerException LastException { get; set; }

        public IInformationProvider InformationProvider { get; protected set; }
        public IEventManager EventManager { get; protected set; }
        public IConfigurationProvider ConfigurationProvider { get; protected set; }

        protected ComposableManagerBase ComposableManager;

        [ComposableLink(ComposableKind.Equipment, 0, 1, 1)]
        public IComposableCollection<IEquipment> Equipments { get; set; }

        [ComposableLink(ComposableKind.ProcessController, 1, 1, 100)]
        public virtual IComposableCollection<IProcessController> ProcessControllers { get; set; }

        /// <summary>
        /// Per its named arguments, linking a performance monitor is optional and at most one may
        /// be linked.
        /// </summary>
        [ComposableLink(kind: ComposableKind.PerformanceMonitor, order: 1000, minCount: 0, maxCount: 1)]
        public virtual IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors { get; set; }

        /// <summary>
        /// Read in PostSubcomponentsInit to choose between initializing enabled process controllers
        /// one by one in collection order or concurrently.
        /// </summary>
        [Property("ParallelInitialization", "ParallelInitialization", "General", "ParallelInitializationDescription", true, IsVisible = false, SortOrder = 30)]
        public virtual bool ParallelInitialization { get; set; }


        protected override bool InitSubComponents
        {
            get
            {
                return false;
            }
        }

        [Property("DisplayName", "Display Name", "General", "The name that is displayed for this application controller.")]
        public virtual string DisplayName { get; set; }

        [Property(nameof(SapNumber), "ApplicationController.SapNumber", "General", "ApplicationController.SapNumber.Description")]
        public string SapNumber { get; set; }

        [Property(nameof(Tags), "ApplicationController.Tags", "General", "ApplicationController.Tags.Description")]
        public string[] Tags { get; set; }

        [Property(nameof(Renderer), "Renderer", "General", "The renderer that is used when displaying charts etc..", RendererKind.Undefined)]
        public virtual RendererKind Renderer { get; set; }

        [Property(nameof(MaxDegreeOfParallelism), "MaxDegreeOfParallelism", "Result processing", "MaxDegreeOfParallelism_PropertyDescription", SortOrder = 200)]
        public uint? MaxDegreeOfParallelism { get; set; }


        public IControlProvider ControlProvider { get; protected set; }

        internal static class PropertyNames
        {
            internal const string DisplayName = "DisplayName";
        }

        #region [ Public Methods ]

        public override void PreSubcomponentsInit()
        {
            // Current is set before BuildProviders so that anything built there can already reach
            // this controller through the static property.
            Current = this;
            BuildProviders();

            // A missing or whitespace SapNumber in a non-debug run only raises a warning system
            // event; initialization continues.
            if (!ApplicationSettings.IsDebug() && string.IsNullOrWhiteSpace(SapNumber))
            {
                SystemEvent.Fire(this, "WRN_INIT_SAP_NUMBER_NOT_SET".ToLocalizableText(), LogLevel.Warning, true, null, null, null, false);
            }
        }

        /// <summary>
        /// This <i>method</i> will automatically be called from the base class after 
        /// all child components have been initialized.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // Interfaces are taken in reverse of the recursive discovery order, so the last one
            // found is initialized and started first.
            var orderedIIOInterfaces = this.FindChildComponentsOfTypeRecursive<IIOInterface>().Reverse();

            // The sequence is materialized before the loop, so Init and Start calls do not re-run
            // the recursive search.
            foreach (var service in orderedIIOInterfaces.ToArray().ToList())
            {
                // Each interface has its own try block, so a failing Init or Start is logged and
                // the remaining interfaces are still processed. Start is skipped when DoStart is
                // false or the interface is already started.
                try
                {
                    service?.Init();

                    if (service.DoStart)
                    {
                        if (!service.IsStarted)
                        {
                            service.Start();
                        }
                    }
                }
                catch (Exception err)
                {
                    Logger.Error(Name, $"Unable to start service {service.Name}: {err.Message}");
                }
            }

            // Order is important

            if (!ParallelInitialization)
            {
                // Controllers are initialized in collection order. An exception from one becomes
                // an error system event that needs acknowledgement, and the loop continues with
                // the next controller.
                IEnumerable<IProcessController> enabledProceeControllers = ProcessControllers.Where(pc => pc.IsEnabled); 

                foreach (var processController in enabledProceeControllers)
                {
                    try
                    {
                        processController.Init();
                    }
                    catch (Exception exception)
                    {
                        InvokeSystemEvent(new SystemEvent(new LocalizableText("ERR_INIT_PROCESS_CONTROLLER {0} {1}", new object[] { processController.Name, exception.GetLocalizableMessage() }), LogLevel.Error, Name, exception)
                        {
                            NeedsAcknowledge = true
                        });
                    }
                }
            }
            else
            {
                // Parallel mode initializes only enabled controllers, in no set order.
                // InvokeSystemEvent may then be called from several threads at once.
                Parallel.ForEach(ProcessControllers.Where(pc => pc.IsEnabled), (processController) =>
                {
                    // Uses the same per-controller error handling as the sequential path, so one
                    // failure does not cancel the others. Parallel.ForEach returns only after
                    // every controller has finished.
                    try
                    {
                        processController.Init();
                    }
                    catch (Exception exception)
                    {
                        InvokeSystemEvent(new SystemEvent(new LocalizableText("ERR_INIT_PROCESS_CONTROLLER {0} {1}", new object[] { processController.Name, exception.GetLocalizableMessage() }), LogLevel.Error, Name, exception)
                        {
                            NeedsAcknowledge = true
                        });
                    }
                });
            }

            // Performance monitors are initialized only after all process controllers, in either
            // mode. Unlike the controllers, they are not filtered by an enabled flag.
            foreach (var pm in ProcessPerformanceMonitors)
            {
                try
                {
                    pm.Init();
                }
                catch (Exception exception)
                {
                    InvokeSystemEvent(new SystemEvent(new LocalizableText("ERR_INIT_PERFORMANCEMONITOR {0} {1}", new object[] { pm.Name, exception.GetLocalizableMessage() }), LogLevel.Error, Name, exception)
                    {
                        NeedsAcknowledge = true
                    });
                }
            }

            // Fired after every controller and monitor initialization attempt, whether or not any
            // of them failed; the method then reports true in every case.
            EventManager.Fire("topic://ApplicationController/ApplicationControllerInitialized", this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Closes down all instantiated objects owned by the ApplcationController
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // Every linked process controller is de-initialized, enabled or not, and before the
            // I/O interfaces. An exception here is not caught, so the steps after it do not run.
            foreach (var processController in ProcessControllers)
            {
                processController.DeInit();
            }

            // Unlike start-up, which searched recursively, this takes only direct child
            // components. It de-initializes only those that are enabled initializables.
            foreach (IIOInterface ioInterface in GetChildComponents().OfType<IIOInterface>())
            {
                if (ioInterface is IInitializable initializableInterface && initializableInterface.IsEnabled)
                {
                    initializableInterface.DeInit();
                }
            }

            // The result processing service is de-initialized if it is registered and then removed
            // from the service locator, so later lookups no longer return it.
            ServiceLocator.TryGet<XResultProcessingService>()?.Deinit();
            ServiceLocator.Remove(typeof(XResultProcessingService));
        }
        #endregion

        protected ApplicationControllerBase()
        {
            // DisplayName starts out equal to the default Name.
            Name = "Application Controller";
            DisplayName = Name;
            StartTimeUtc = System.DateTime.UtcNow;

            // The aggregate receives a delegate to GetDiagnosticCaseProviders rather than a list,
            // so the provider set is produced whenever the aggregate invokes it.
            _diagnosticCaseProvider = new AggregateDiagnosticCaseProvider(GetDiagnosticCaseProviders);
            _systemInformationDiagnosticCaseProvider = new SystemInformationDiagnosticCaseProvider();
        }

        /// <summary>
        /// Constructor for when the Application Controller needs an event manager
        /// </summary>
        /// <param name="eventManager"></param>
        protected ApplicationControllerBase(IEventManager eventManager) : this()
        {
            EventManager = eventManager;
            // Also registers the event manager in the service locator, so other components can
            // resolve it.
            ServiceLocator.Add(eventManager, true);
        }


        protected void InvokeSystemEvent(SystemEvent systemEvent)
        {
            // Every system event goes out on this single topic, wrapped in SystemEventArgs;
            // EventManager must already be set.
            EventManager.Fire("topic://ApplicationController/SystemEvent", this, new SystemEventArgs(systemEvent));
        }

        /// <summary>
        /// By default, links a single new Equipment named "Equipment" to this controller. Derived
        /// classes can override this to build a different set of child components.
        /// </summary>
        public virtual void CreateChildComponents()
        {
            ((IComposable)this).AddLink(new Equipment() { Name = "Equipment" }, false);
        }

        protected void StopAllProcessControllers()
        {
            // Finds process controllers among all composables instead of using the
            // ProcessControllers link, and stops them concurrently. Controllers that are not
            // running are skipped, and an exception from one Stop is discarded so the others still
            // get stopped.
            IEnumerable<IProcessController> processControllers = AllComposables().OfType<IProcessController>();
            Parallel.ForEach(processControllers, pc =>
            {
                try
                {
                    if (!pc.IsRunning)
                        return;

                    pc.Stop();
                }
                catch (Exception)
                {

                }
            });
        }

        protected void SwitchLamps(LampSwitchBehavior lampSwitchBehavior)
        {
            try
            {
                // None leaves the lamps untouched. Only SwitchOff starts with switchOff true;
                // every other value starts false unless the AlwaysAsk branch changes it.
                if (lampSwitchBehavior == LampSwitchBehavior.None)
                    return;
                bool switchOff = lampSwitchBehavior == LampSwitchBehavior.SwitchOff;

                IInputRequestManager inputRequestManager = ServiceLocator.TryGet<IInputRequestManager>();
                // Asking needs an input request manager. Without one, AlwaysAsk keeps switchOff
                // false and false is passed to every controller.
                if (lampSwitchBehavior == LampSwitchBehavior.AlwaysAsk && inputRequestManager != null)
                {
                    // Only an interactive process can answer a console dialog; otherwise the
                    // non-interactive branch switches off without asking.
                    if (Environment.UserInteractive)
                    {
                        // ask if user wants the lamps to be switched off
                        var askForLampOffDialog = new DialogRequest(
                            null,
                            "TITLE_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            "MSG_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            InputRequestScope.Console,
                            Array.Empty<string>())
                        {
                            ShowCancelButton = true,
                            ShowOkButton = true
                        };
                        // Waits up to 60 seconds for a response. A null result or a cancelled
                        // response gives false; any other response gives true.
                        var result = inputRequestManager.RequestAndWaitForResponse(askForLampOffDialog, TimeSpan.FromSeconds(60), CancellationToken.None);
                        switchOff = result != null && !result.IsCancelled;
                    }
                    else
                    {
                        // application is windows service --> switchOff
                        switchOff = true;
                    }
                }

                // The single decision is applied to every linked process controller in order. An
                // exception is only logged and ends the loop, so controllers after the failing one
                // are not switched.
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

        #region [ Error handling ]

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

        #endregion

        #region [ DiagnosticCase Provider ]

        private ApplicationInfoDiagnosticCaseProvider _applicationInfoDiagnosticCaseProvider;
        private ApplicationTestDiagnosticCaseProvider _applicationTestDiagnosticCaseProvider;
        private UsedConfigurationInfoDiagnosticCaseProvider _usedConfigurationInfoDiagnosticCaseProvider;
        private readonly SystemInformationDiagnosticCaseProvider _systemInformationDiagnosticCaseProvider;

        private readonly AggregateDiagnosticCaseProvider _diagnosticCaseProvider;

        /// <summary>
        /// This method and the diagnostic methods after it all delegate to the aggregate built in
        /// the constructor.
        /// </summary>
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
        /// This is an iterator, so nothing runs until the sequence is enumerated. The built-in
        /// providers are created on first enumeration and reused afterwards. The order is:
        /// application info, application test, used configuration, system information, each process
        /// controller itself, and then only those performance monitors whose DiagnosticCaseProvider
        /// is not null.
        /// </summary>
        protected virtual IEnumerable<IDiagnosticCaseProvider> GetDiagnosticCaseProviders()
        {
            if (_applicationInfoDiagnosticCaseProvider == null)
                _applicationInfoDiagnosticCaseProvider = new ApplicationInfoDiagnosticCaseProvider(this);
            yield return _applicationInfoDiagnosticCaseProvider;

            if (_applicationTestDiagnosticCaseProvider == null)
                _applicationTestDiagnosticCaseProvider = new ApplicationTestDiagnosticCaseProvider();
            yield return _applicationTestDiagnosticCaseProvider;

            if (_usedConfigurationInfoDiagnosticCaseProvider == null)
                _usedConfigurationInfoDiagnosticCaseProvider = new UsedConfigurationInfoDiagnosticCaseProvider(this);
            yield return _usedConfigurationInfoDiagnosticCaseProvider;

            yield return _systemInformationDiagnosticCaseProvider;

            foreach (var processController in ProcessControllers)
            {
                yield return processController;
            }

            foreach (var performanceMonitor in ProcessPerformanceMonitors.Where(x => x.DiagnosticCaseProvider != null))
            {
                yield return performanceMonitor.DiagnosticCaseProvider;
            }
        }

        #region [ Provider implementations ]

        private partial class ApplicationInfoDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
        {
            protected override void RunInternal(CancellationToken cancellationToken)
            {
                // State and timestamp are set together under a lock on the case object, so other
                // code that locks the same case never sees one updated without the other. An
                // information case always reports OK.
                lock (DiagnosticCase)
                {
                    DiagnosticCase.State = DiagnosticCaseState.OK;
                    DiagnosticCase.TimeStamp = DateTime.UtcNow;
                }
            }

            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                // The cast requires DiagnosticCase to be an ApplicationInfoDiagnosticCase. The
                // result is one text file whose only line is the application version.
                var diagnosticCase = (ApplicationInfoDiagnosticCase)DiagnosticCase;
                var dataCollection = new NamedByteDataCollection();
                dataCollection.Add(DiagnosticCaseProviderUtils.CreateTextFile("ApplicationInformation.txt", new[]
                {
                    $"Version: {diagnosticCase.ApplicationVersion}"
                }));
                return dataCollection;
            }
        }

        private partial class ApplicationTestDiagnosticCaseProvider : SingleTestDiagnosticCaseProviderBase
        {
            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                // This test has no persistent data and returns null instead of an empty
                // collection.
                return null;
            }

            protected override void RunInternal(CancellationToken cancellationToken)
            {
                lock (DiagnosticCase)
                {
                    // GetTotalMemory(true) forces a garbage collection before measuring. The
                    // stopwatch therefore times that collection, and EstimatedBytes reflects
                    // memory after it.
                    var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                    ((ApplicationTestDiagnosticCase)DiagnosticCase).EstimatedBytes = System.GC.GetTotalMemory(true);
                    ((ApplicationTestDiagnosticCase)DiagnosticCase).CollectTimeMs = stopWatch.ElapsedMilliseconds;
                    DiagnosticCase.State = DiagnosticCaseState.OK;
                    DiagnosticCase.TimeStamp = DateTime.UtcNow;
                }
            }
        }

        private partial class UsedConfigurationInfoDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
        {
            /// <summary>
            /// Supplies the ApplicationInfo that is used to locate the application's system
            /// configuration file.
            /// </summary>
            private readonly ApplicationControllerBase _applicationController;

            protected override void RunInternal(CancellationToken cancellationToken)
            {
                lock (DiagnosticCase)
                {
                    DiagnosticCase.State = DiagnosticCaseState.OK;
                    DiagnosticCase.TimeStamp = DateTime.UtcNow;
                }
            }

            protected override NamedByteDataCollection GetPersistentDataInternal()
            {
                // Builds the path as the system configuration repository path, then the
                // application's directory name, then its system configuration file name. That one
                // file is loaded as the only entry of the collection.
                var systemConfigRepository = new CalrefenConfigurationFileStorage().AppSysConfigRepository;

                var appSysConfig = Path.Combine(
                    Path.Combine(systemConfigRepository.GetPath(), _applicationController.ApplicationInfo.GetDirectoryName()),
                    _applicationController.ApplicationInfo.GetSystemConfigurationFilename());

                var dataCollection = new NamedByteDataCollection();

                dataCollection.Add(NamedByteData.Load(appSysConfig, false));

                return dataCollection;
            }
        }
        #endregion // Provider implementations

        #endregion // DiagnosticCase Provider
    }
}
