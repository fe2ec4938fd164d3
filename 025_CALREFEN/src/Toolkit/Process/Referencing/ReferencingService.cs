namespace CALREFEN.Toolkit.Process.Referencing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::CALREFEN.Babel;
    using global::CALREFEN.Common;
    using global::CALREFEN.Common.Constants;
    using global::CALREFEN.Common.Extensions;
    using global::CALREFEN.Common.Logging;
    using global::CALREFEN.Composables;
    using global::CALREFEN.Driver;
    using global::CALREFEN.Driver.Data;
    using global::CALREFEN.Driver.Spectrometer;
    using global::CALREFEN.Math.Calculation;
    using global::CALREFEN.Toolkit.Extensions;

    /// <summary>
    /// Perform different kind of references using measurement units.
    /// </summary>
    public partial class ReferencingService : InitializableBase, IReferencingService
    {
        #region Fields

        /// <summary>
        /// The event manager.
        /// </summary>
        protected IEventManager EventManager;

        /// <summary>
        /// The input manager.
        /// </summary>
        protected IInputRequestManager InputManager;

        /// <summary>
        /// The optional path to the reference history.
        /// </summary>
        protected string HistoryBasePath;

        /// <summary>
        /// The services measurement units.
        /// </summary>
        protected IEnumerable<IMeasurementUnit> MeasurementUnits;

        /// <summary>
        /// The cancellation token source of the cyclic reference check task.
        /// </summary>
        protected CancellationTokenSource CyclicReferenceCheckTaskCancellationTokenSource;

        /// <summary>
        /// The cancellation token source of the cyclic lamp check task.
        /// </summary>
        protected CancellationTokenSource CyclicLampCheckTaskCancellationTokenSource;

        /// <summary>
        /// The cancellation token source of the cyclic temperature update task.
        /// </summary>
        protected CancellationTokenSource CyclicTemperatureUpdateTaskCancellationTokenSource;

        /// <summary>
        /// The cyclic reference check task.
        /// </summary>
        protected Task CyclicReferenceCheckTask;

        /// <summary>
        /// The cyclic lamp check task.
        /// </summary>
        protected Task CyclicLampCheckTask;

        /// <summary>
        /// The cyclic temperature update task.
        /// </summary>
        protected Task CyclicTemperatureUpdateTask;

        private int _cyclicReferenceCheckIntervalMs;

        private int _cyclicLampCheckIntervalMs;

        private int _cyclicTemperatureUpdateIntervalMs;

        /// <summary>
        /// Contains all measurement unit provided references.
        /// </summary>
        protected ConcurrentDictionary<string, ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>> References = new ConcurrentDictionary<string, ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>>();

        /// <summary>
        /// Contains information on how long ago the service last informed that new references are needed.
        /// </summary>
        protected Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime>> ReferenceNeededLastNotification = new Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime>>();

        /// <summary>
        /// Contains the current lamp status.
        /// </summary>
        protected Dictionary<string, Dictionary<Guid, Queue<LampInformation>>> CurrentLampStatus = new Dictionary<string, Dictionary<Guid, Queue<LampInformation>>>();

        /// <summary>
        /// An object used to lock the start stop sync.
        /// </summary>
        protected object StartStopSync = new object();

        /// <summary>
        /// A collection containing pushed unit parameters.
        /// </summary>
        protected ConcurrentDictionary<string, Stack<UnitParameter>> PushedUnitParameter = new ConcurrentDictionary<string, Stack<UnitParameter>>();

        /// <summary>
        /// Contains references the background task should suppress from being determined.
        /// </summary>
        protected Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime?>> SuppressReferenceNeededUntil =
            new Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime?>>();

        /// <summary>
        /// An object used to lock the background task.
        /// </summary>
        protected object BackgroundTaskAntiStressLock = new object();

        /// <summary>
        /// The external reference measurements per measurement unit name.
        /// </summary>
        protected Dictionary<string, IExternalReferenceMeasurement> ExternalReferenceMeasurements = new Dictionary<string, IExternalReferenceMeasurement>();

        /// <summary>
        /// The internal reference measurements per measurement unit name.
        /// </summary>
        protected Dictionary<string, IInternalReferenceMeasurement> InternalReferenceMeasurements = new Dictionary<string, IInternalReferenceMeasurement>();

        private readonly List<string> _lampCurrentSuppressError = new List<string>();

        private readonly List<string> _lampTemperatureSuppressWarning = new List<string>();

        private readonly List<string> _lampTemperatureSuppressError = new List<string>();

        /// <summary>
        /// The timeout of the reference history service initialization.
        /// </summary>
        protected TimeSpan ReferencingHistoryServiceInitializationTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The lamps for which a lifetime warning has been invoked.
        /// </summary>
        protected List<Guid> LampLifeTimeWarningsInvoked = new List<Guid>();

        /// <summary>
        /// The lamps for which a current warning has been invoked.
        /// </summary>
        protected List<Guid> LampCurrentWarningsInvoked = new List<Guid>();

        /// <summary>
        /// Signaled when no operation is running.
        /// </summary>
        protected ManualResetEvent OperationComplete = new ManualResetEvent(true);

        /// <summary>
        /// An object used to lock reference operations.
        /// </summary>
        protected object BusyLock = new object();

        private bool _referenceMeasurementRequestedSubscribed;

        #endregion

        #region Contructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencingService" /> class.
        /// </summary>
        /// <param name="name">The name of the service.</param>
        /// <param name="measurementUnits">The measurement units.</param>
        /// <param name="eventManager">The event manager.</param>
        /// <param name="inputManager">The input manager.</param>
        /// <param name="historyBasePath">The history base path.</param>
        public ReferencingService(string name, IEnumerable<IMeasurementUnit> measurementUnits, IEventManager eventManager, IInputRequestManager inputManager, string historyBasePath)
        {
            this.Name = name;
            // Null entries are dropped and the sequence is copied to a list once, so later
            // enumerations neither re-run a caller's query nor meet a null unit.
            this.MeasurementUnits = measurementUnits.Where(mu => mu != null).ToList();
            this.EventManager = eventManager;
            this.InputManager = inputManager;
            this.HistoryBasePath = historyBasePath;

            // Defaults for the options a subclass or caller may override before initialization;
            // the builders read CreateInterlinkedReferenceSpectra and CreateLocalizedResultNames
            // when the steps are created in OnInit.
            this.CreateLocalizedResultNames = false;
            this.CreateInterlinkedReferenceSpectra = true;
            this.SaveRejectedReferences = true;
            // A user prompt gets 120 seconds before it times out.
            this.UserInteractionTimeout = TimeSpan.FromSeconds(120);
            this.ParallelExecution = false;
        }

        /// <summary>
        /// Returns a collection of result descriptions for all internal and external reference measurements
        /// </summary>
        /// <returns>See summary</returns>
        public IEnumerable<ResultDescription> GetResultDescriptions()
        {
            // Union drops descriptions that several units report equally, so a shared result key
            // appears only once; ToArray fixes the result so later rebuilds of the dictionaries do
            // not change it.
            IEnumerable<ResultDescription> externalResults = this.ExternalReferenceMeasurements.Values.SelectMany(em => em.GetResultDescriptions());
            IEnumerable<ResultDescription> internalResults = this.InternalReferenceMeasurements.Values.SelectMany(em => em.GetResultDescriptions());

            return externalResults.Union(internalResults).ToArray();
        }

        /// <summary>
        /// Returns a collection of result descriptions for all internal and external reference measurements
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit to scope the result descriptions to</param>
        /// <returns>See summary</returns>
        public IEnumerable<ResultDescription> GetResultDescriptions(string measurementUnitName)
        {
            // A name not among the units is rejected, while a known unit that has no internal or
            // external step yields an empty collection.
            if (this.MeasurementUnits.All(mu => mu.Name != measurementUnitName))
            {
                throw new InvalidOperationException($@"No result key available for measurement unit ""{measurementUnitName}""");
            }

            // A unit may have only an internal, only an external, or neither step; an empty
            // collection stands in for the missing side so the union still works.
            ResultDescriptionCollection externalResults = this.ExternalReferenceMeasurements.ContainsKey(measurementUnitName) ? this.ExternalReferenceMeasurements[measurementUnitName].GetResultDescriptions() : new ResultDescriptionCollection();
            ResultDescriptionCollection internalResults = this.InternalReferenceMeasurements.ContainsKey(measurementUnitName) ? this.InternalReferenceMeasurements[measurementUnitName].GetResultDescriptions() : new ResultDescriptionCollection();

            return externalResults.Union(internalResults).ToArray();
        }

        #endregion

        /// <summary>
        /// The on init.
        /// </summary>
        /// <returns>
        /// The <see cref="bool" />.
        /// </returns>
        protected override bool OnInit()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            if (this.EventManager != null && !this._referenceMeasurementRequestedSubscribed)
            {
                // The handler is an anonymous lambda, so it cannot be unsubscribed later; it is
                // therefore registered only on the first initialization.
                this.EventManager.ReferenceMeasurementRequested += (s, a) => this.OnReferenceMeasurementRequested(a);
                this._referenceMeasurementRequestedSubscribed = true;
            }

            // A missing reference is reported at most every 5 minutes.
            this.MissingReferenceWarningIntervalMinutes = 5;

            if (!string.IsNullOrWhiteSpace(this.HistoryBasePath))
            {
                // A failing history service does not stop initialization; it is reported as an
                // event that the user must acknowledge, and ReferenceHistoryService keeps whatever
                // value it had before.
                try
                {
                    this.ReferenceHistoryService = new ReferenceHistoryService(this.HistoryBasePath, this.Name, this.MeasurementUnits);
                }
                catch (Exception ex)
                {
                    this.InvokeSystemEvent(
                        new SystemEvent(
                            (string)new LocalizableText("ERR_INIT_REF_HISTORY_SERVICE{0}", ex.GetLocalizableMessage()),
                            LogLevel.Error,
                            this.Name)
                        {
                            NeedsAcknowledge = true
                        });
                }
            }

            // Only spectral units raise initialization state changes here; resistance units are
            // not watched, so their references are not unloaded when they deinitialize.
            foreach (SpectralMeasurementUnitBase spectralMeasurementUnit in this.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                spectralMeasurementUnit.InitializationStateChangedEvent +=
                    this.OnMeasurementUnitInitializationStateChanged;
            }

            // New token sources are created on every initialization, so a service deinitialized
            // and then initialized again starts its tasks with fresh, uncancelled tokens.
            this.CyclicReferenceCheckTaskCancellationTokenSource = new CancellationTokenSource();
            this.CyclicLampCheckTaskCancellationTokenSource = new CancellationTokenSource();
            this.CyclicTemperatureUpdateTaskCancellationTokenSource = new CancellationTokenSource();

            this.CyclicReferenceCheckIntervalMs = this.GetDefaultReferenceCheckIntervalMs();
            this.CyclicLampCheckIntervalMs = this.GetDefaultLampCheckIntervalMs();
            this.CyclicTemperatureUpdateIntervalMs = this.GetDefaultTemperatureUpdateIntervalMs();

            Logger.Trace(this.Name, $@"4 {stopwatch.ElapsedMilliseconds}");

            // The condition provider has to be set before the steps are built, because each
            // internal step receives it in its constructor.
            this.ReferenceConditionProvider = this.GetReferenceConditionProvider();

            this.BuildReferenceMeasurementSteps();

            Logger.Trace(this.Name, $@"5 {stopwatch.ElapsedMilliseconds}");

            return true;
        }

        /// <summary>
        /// Builds the reference measurements.
        /// </summary>
        private void BuildReferenceMeasurementSteps()
        {
            // Both dictionaries are replaced rather than cleared, so readers holding the old
            // instance are not disturbed by the rebuild; units that now yield no step drop out.
            this.ExternalReferenceMeasurements = new Dictionary<string, IExternalReferenceMeasurement>();
            this.InternalReferenceMeasurements = new Dictionary<string, IInternalReferenceMeasurement>();

            foreach (IMeasurementUnit measurementUnit in this.GetMeasurementUnits())
            {
                IExternalReferenceMeasurement externalReferenceMeasurement = this.BuildExternalReferenceMeasurementForMeasurementUnit(measurementUnit);

                if (externalReferenceMeasurement != null)
                {
                    // Add throws if two units share a name, so unit names must be unique.
                    this.ExternalReferenceMeasurements.Add(measurementUnit.Name, externalReferenceMeasurement);
                }

                IInternalReferenceMeasurement internalReferenceMeasurement = this.BuildInternalReferenceMeasurementForMeasurementUnit(measurementUnit);

                if (internalReferenceMeasurement != null)
                {
                    this.InternalReferenceMeasurements.Add(measurementUnit.Name, internalReferenceMeasurement);
                }
            }
        }

        /// <summary>
        /// Get the reference condition provider.
        /// </summary>
        /// <returns>The reference condition provider.</returns>
        protected virtual IReferenceConditionProvider GetReferenceConditionProvider()
        {
            // With an input manager the conditions come from user dialogs; without one a default
            // provider is used, so the service works with no user interface.
            return this.InputManager != null ? new DialogReferenceConditionProvider(this.InputManager) : (IReferenceConditionProvider)new DefaultReferenceConditionProvider { };
        }

        private void OnMeasurementUnitInitializationStateChanged(IComposable sender)
        {
            SpectralMeasurementUnitBase smub;

            // Non-spectral senders are ignored.
            if ((smub = sender as SpectralMeasurementUnitBase) == null)
            {
                return;
            }

            // A freshly initialized unit starts with no lamp warning suppression and no queued
            // lamp history; a unit that lost its initialization has its cached references dropped
            // instead.
            if (smub.IsInitialized)
            {
                this.ResetLampInformation(smub);
                return;
            }

            this.UnloadReference(smub.Name);
        }

        private void ResetLampTemperatureInformation(ISpectralMeasurementUnit smub)
        {
            // The suppression id depends on both unit name and profile name, so a warning
            // suppressed under one profile is not cleared when only another profile is reset.
            this._lampTemperatureSuppressWarning.Remove(this.GetLampWarnSupressionId(smub.Name, smub.ProfileName));
            this._lampTemperatureSuppressError.Remove(this.GetLampWarnSupressionId(smub.Name, smub.ProfileName));
        }

        private void ResetLampInformation(ISpectralMeasurementUnit smub)
        {
            this._lampCurrentSuppressError.Remove(this.GetLampWarnSupressionId(smub.Name, smub.ProfileName));
            this.ResetLampTemperatureInformation(smub);

            foreach (LampInformation li in LampInformation.GetLampInformation(smub))
            {
                // CurrentLampStatus is a plain Dictionary shared with the lamp check task, so
                // every access takes its lock.
                lock (this.CurrentLampStatus)
                {
                    // A unit with no recorded lamp status is left alone; only the entries of lamps
                    // the unit reports now are removed.
                    if (this.CurrentLampStatus.ContainsKey(smub.Name))
                    {
                        this.CurrentLampStatus[smub.Name].Remove(li.ComposableUniqueId);
                    }
                }
            }
        }

        /// <summary>
        /// The deinitialize process.
        /// </summary>
        protected override void OnDeinit()
        {
            // A running reference operation is cancelled and given 5 seconds to finish before the
            // background tasks are stopped; if it does not finish, deinitialization goes on anyway
            // and only an error is logged.
            if (this.IsBusy)
            {
                this.Cancel();

                if (!this.WaitUntilOperationCompleted(5000))
                {
                    Logger.Error(this.Name, "The current operation did not complete within the timeout while disposing the service!");
                }
            }

            // All three cancellation sources are signalled before any wait begins, so the three
            // background tasks wind down in parallel and the worst case stays near 5 seconds per
            // task rather than stacking cancel and wait per task.
            this.CyclicReferenceCheckTaskCancellationTokenSource.Cancel();
            this.CyclicLampCheckTaskCancellationTokenSource.Cancel();
            this.CyclicTemperatureUpdateTaskCancellationTokenSource.Cancel();

            // The task fields stay null until a task is started, so each wait is guarded; a task
            // that was never started is skipped without logging.
            if (this.CyclicReferenceCheckTask != null)
            {
                bool waitRresult;

                try
                {
                    waitRresult = this.CyclicReferenceCheckTask.Wait(5000);
                }
                catch (Exception e)
                {
                    // A ThreadAbortException during the wait is treated as a completed task, so no
                    // timeout error is logged when the runtime is aborting the thread; any other
                    // exception from the task counts as a failed wait and is logged as a timeout.
                    waitRresult = (e is AggregateException && e.InnerException is ThreadAbortException) || e is ThreadAbortException;
                }

                if (!waitRresult)
                {
                    Logger.Error(this.Name, "The cyclic reference check task did not complete within the timeout while disposing the service!");
                }
            }

            if (this.CyclicLampCheckTask != null)
            {
                bool waitRresult;

                try
                {
                    waitRresult = this.CyclicLampCheckTask.Wait(5000);
                }
                catch (Exception e)
                {
                    // Same rule as for the reference check task: a thread abort counts as
                    // completion, any other exception is logged as a timeout.
                    waitRresult = (e is AggregateException && e.InnerException is ThreadAbortException) || e is ThreadAbortException;
                }

                if (!waitRresult)
                {
                    Logger.Error(this.Name, "The cyclic lamp check task did not complete within the timeout while disposing the service!");
                }
            }

            if (this.CyclicTemperatureUpdateTask != null)
            {
                bool waitRresult;

                try
                {
                    waitRresult = this.CyclicTemperatureUpdateTask.Wait(5000);
                }
                catch (Exception e)
                {
                    // Same rule as for the other two tasks: a thread abort counts as completion,
                    // any other exception is logged as a timeout.
                    waitRresult = (e is AggregateException && e.InnerException is ThreadAbortException) || e is ThreadAbortException;
                }

                if (!waitRresult)
                {
                    Logger.Error(this.Name, "The cyclic temperature update task did not complete within the timeout while disposing the service!");
                }
            }
        }

        /// <summary>
        /// Gets the measurement units.
        /// </summary>
        /// <returns><see cref="IList{T}" /> of type <see cref="IMeasurementUnit" />.</returns>
        protected virtual IList<IMeasurementUnit> GetMeasurementUnits()
        {
            return this.MeasurementUnits.ToList();
        }

        #region Public methods

        /// <summary>
        /// Updates this instance with new states.
        /// </summary>
        /// <remarks>Already cached reference are used for the new state.</remarks>
        public void Update()
        {
            // Holding BusyLock keeps a reference run from starting while the unit list and the
            // steps are swapped.
            lock (this.BusyLock)
            {
                this.EnsureNotWorkingAndInitialized();

                // The unit list is fetched again through the virtual GetMeasurementUnits, so a
                // subclass can add or remove units; cached references stay as they are.
                this.MeasurementUnits = this.GetMeasurementUnits();

                this.BuildReferenceMeasurementSteps();
            }
        }

        /// <summary>
        /// Gets the supported reference measurements.
        /// </summary>
        /// <param name="measurementUnits">The names of the measurement units, or null for all.</param>
        /// <param name="referenceConditionType">The reference condition.</param>
        /// <returns>IEnumerable of <see cref="ReferenceMeasurementTypeInfo" /> containing info of the measurement type.</returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetReferenceMeasurementsForCondition(string[] measurementUnits, ReferenceConditionType referenceConditionType)
        {
            List<ReferenceMeasurementTypeInfo> result = new List<ReferenceMeasurementTypeInfo>();

            // With null, every unit is checked, including uninitialized ones; given names are
            // validated one by one, so an unknown name fails before any result is built.
            IMeasurementUnit[] measurementUnitAvailable = measurementUnits == null ? this.GetMeasurementUnits().ToArray() : measurementUnits.Select(this.EnsureMeasurementUnitNameValid).ToArray();
            ReferenceMeasurementTypeInfo[] measurementTypes = this.GetSupportedReferenceMeasurementTypes(measurementUnitAvailable.Select(mu => mu.Name).ToArray()).ToArray();

            // Check if any reference measurement type is available
            if (!measurementTypes.Any())
            {
                return result;
            }

            foreach (IMeasurementUnit mu in measurementUnitAvailable)
            {
                ISpectralMeasurementUnit smu;
                if ((smu = mu as ISpectralMeasurementUnit) != null)
                {
                    // Transmission spectral reference
                    if (referenceConditionType.HasFlag(ReferenceConditionType.TransmissionSpectralReference))
                    {
                        if (smu.IsTransmissionOnly())
                        {
                            result.AddRange(
                                measurementTypes.Where(
                                    rmti =>
                                        rmti.MeasurementUnitName == smu.Name
                                        && rmti.Type.HasFlag(ReferenceMeasurementType.Maximum)));
                        }

                        // Reflection spectral reference
                        if (smu.IsReflection())
                        {
                            result.AddRange(
                                measurementTypes.Where(
                                    rmti =>
                                        rmti.MeasurementUnitName == smu.Name
                                        && rmti.Type.HasFlag(ReferenceMeasurementType.Minimum)));
                        }
                    }

                    // Maximum reflection spectral reference
                    if (referenceConditionType.HasFlag(ReferenceConditionType.MaxReflectionSpectralReference) && smu.IsReflection())
                    {
                        result.AddRange(
                            measurementTypes.Where(
                                rmti =>
                                    rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.Maximum)));
                    }

                    // Internal spectral reference
                    if (referenceConditionType.HasFlag(ReferenceConditionType.InternalSpectralReference))
                    {
                        result.AddRange(
                            measurementTypes.Where(
                                rmti => rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.Internal)));
                    }
                }

                IResistanceMeasurementUnit rmu = mu as IResistanceMeasurementUnit;
                if (rmu != null)
                {
                    // External measurement unit resistance reference
                    if (referenceConditionType.HasFlag(ReferenceConditionType.TransmissionSpectralReference))
                    {
                        result.AddRange(
                            measurementTypes.Where(rmti => rmti.MeasurementUnitName == mu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.Minimum)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Performs an internal reference using all available measurement units.
        /// </summary>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform internal reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The internal reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] InternalReference()
        {
            // Only initialized units are taken; if none is initialized, the empty array goes on to
            // PerformReferenceMeasurements, which by its documented contract throws
            // ArgumentException.
            return this.InternalReference(this.GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(), ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Performs an internal reference using the specified measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform internal reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The internal reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase InternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Single throws unless exactly one result carries the requested name.
            return this.InternalReference(new[] { measurementUnitName }, contextFlags).Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Performs an internal reference using the specified measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">Names of the measurement units to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="InvalidOperationException">Unable to perform internal reference because the condition does not allow it.</exception>
        /// <exception cref="ArgumentException">Invalid measurement unit name or empty array of measurement unit names.</exception>
        /// <exception cref="NotSupportedException">The internal reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] InternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // BusyLock serializes all reference kinds and Update, so only one reference run
            // happens at a time.
            lock (this.BusyLock)
            {
                return this.PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.Internal);
            }
        }

        protected virtual IInternalReferenceMeasurement BuildInternalReferenceMeasurementForMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            ISpectralMeasurementUnit spectralMeasurementUnit;
            if ((spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit) != null)
            {
                SpectralInternalReferenceMeasurement spectralInternalReferenceMeasurement = new SpectralInternalReferenceMeasurement(spectralMeasurementUnit, this.ReferenceConditionProvider, this.Name, this.CreateInterlinkedReferenceSpectra, this.CreateLocalizedResultNames);

                // A spectral unit whose result map has no internal entry gets no internal step, so
                // it is never offered for an internal reference.
                if (!spectralInternalReferenceMeasurement.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.Internal))
                {
                    return null;
                }

                return spectralInternalReferenceMeasurement;
            }

            // Resistance units never get an internal step; any other kind of unit is a
            // configuration error and stops the build.
            if (measurementUnit is IResistanceMeasurementUnit)
            {
                return null;
            }

            throw new InvalidOperationException("Unknown type of measurement unit!");
        }

        /// <summary>
        /// Gets the reference measurement info for all specified measurement units.
        /// </summary>
        /// <typeparam name="T">Selects which types</typeparam>
        /// <param name="measurementUnitNames">The names of the measurement units.</param>
        /// <param name="onlyInitializedUnits">Whether only initialized measurement units are allowed.</param>
        /// <returns>A collection of referncing measurements which can be injected via TPL.Parallel extension</returns>
        private IEnumerable<T> GetInternalReferenceMeasurementsForMeasurementUnits<T>(string[] measurementUnitNames, bool onlyInitializedUnits = true) where T : class, IInternalReferenceMeasurement
        {
            foreach (string name in measurementUnitNames)
            {
                // check if we only allow for initialized units
                if (this.InternalReferenceMeasurements.ContainsKey(name))
                {
                    var referenceMeasurement = this.InternalReferenceMeasurements[name] as T;
                    // Unknown names, steps of another type, and, by default, uninitialized units
                    // are skipped silently, so the sequence may hold fewer items than names given.
                    if (referenceMeasurement != null && (!onlyInitializedUnits || referenceMeasurement.MeasurementUnit.IsInitialized))
                    {
                        yield return referenceMeasurement;
                    }
                }
            }
        }

        /// <summary>
        /// Called after the execution of reference measurement is finished.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit the reference was performed with.</param>
        /// <param name="referenceMeasurement">The result of the reference measurement.</param>
        /// <param name="toleranceLevelBefore">The <see cref="ToleranceLevel" /> of the old reference.</param>
        /// <param name="referenceResultWarningDialogsAlreadyShown">Indicating whether warning dialogs have already been shown to the user while preparing the reference measurement.</param>
        protected virtual void OnWillRejectReferenceMeasurement(
            IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase referenceMeasurement, ToleranceLevel toleranceLevelBefore, bool referenceResultWarningDialogsAlreadyShown)
        {
        }

        /// <summary>
        /// Called after the execution of reference measurement is finished.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit the reference was performed with.</param>
        /// <param name="result">The result of the reference measurement.</param>
        protected virtual void OnFinishedReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result)
        {

        }

        /// <summary>
        /// Performs an external reference using all available measurement units.
        /// </summary>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalReference()
        {
            // Only initialized units are taken, as for the internal reference.
            return this.ExternalReference(this.GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(), ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Performs an external reference using the specified measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase ExternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Single throws unless exactly one result carries the requested name.
            return this.ExternalReference(new[] { measurementUnitName }, contextFlags).Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Performs an external reference using the specified measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">Names of the measurement units to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="ArgumentException">Invalid measurement unit name or empty array of measurement unit names.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Shares BusyLock with the other reference kinds, so runs never overlap.
            lock (this.BusyLock)
            {
                return this.PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.External);
            }
        }

        /// <summary>
        /// Performs an external maximum reference using all available measurement units.
        /// </summary>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalMaximumReference()
        {
            // Only initialized units are taken.
            return this.ExternalMaximumReference(this.GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(), ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Performs an external maximum reference using the specified measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="ArgumentException">Invalid measurement unit name.</exception>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase ExternalMaximumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            return this.ExternalMaximumReference(new[] { measurementUnitName }, contextFlags).Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Performs an external maximum reference using the specified measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">Names of the measurement units to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="ArgumentException">Invalid measurement unit name or empty array of measurement unit names.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalMaximumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Shares BusyLock with the other reference kinds.
            lock (this.BusyLock)
            {
                return this.PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.Maximum);
            }
        }

        /// <summary>
        /// Performs an external minimum reference using all available measurement units.
        /// </summary>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalMinimumReference()
        {
            // Only initialized units are taken.
            return this.ExternalMinimumReference(this.GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(), ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Performs an external minimum reference using the specified measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase ExternalMinimumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            return this.ExternalMinimumReference(new[] { measurementUnitName }, contextFlags).Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Performs an external minimum reference using the specified measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">Names of the measurement units to use.</param>
        /// <param name="contextFlags">whether the call to this method was user initiated.</param>
        /// <exception cref="InvalidOperationException">Unable to perform external reference because the condition does not allow it.</exception>
        /// <exception cref="ArgumentException">Invalid measurement unit name or empty array of measurement unit names.</exception>
        /// <exception cref="NotSupportedException">The external reference is not supported by the measurement unit.</exception>
        /// <returns>The reference measurement result.</returns>
        public ReferenceMeasurementResultBase[] ExternalMinimumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Shares BusyLock with the other reference kinds.
            lock (this.BusyLock)
            {
                return this.PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.Minimum);
            }
        }

        #endregion
    }
}
