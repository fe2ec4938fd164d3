using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
	using Math = System.Math;
	/// <summary>
	/// Init from InitializableBase calls OnInit and DeInit calls OnDeinit; Dispose only forwards to
	/// DeInit. No measurement work is accepted until Init has succeeded, because every operation
	/// calls EnsureIsInitialized.
	/// </summary>
	public class CalrefenReferencingService : InitializableBase, IReferencingService, IDisposable
	{
		public event EventHandler<AutoIntegrationTimeUpdateEventArgs> AutoIntegrationTimeUpdate;
        public event EventHandler<AutoIntegrationTimeFinishedEventArgs> AutoIntegrationTimeFinished;
        /// <summary>
        /// Raised for an accepted measurement in EvaluateReferenceMeasurementResults with wasLoaded
        /// false, and from LoadReference with wasLoaded true. It is invoked directly, so an
        /// exception thrown by a handler reaches the caller.
        /// </summary>
        public event EventHandler<ReferenceUpdatedEventArgs> ReferenceUpdated;
		/// <summary>
		/// Raised once per evaluated unit, with that unit's name and a single result, and once more
		/// at the end of a whole run with an empty unit name and all results of the run.
		/// </summary>
		public event EventHandler<ReferenceMeasurementFinishedEventArgs> ReferenceMeasurementFinished;

        /// <summary>
        /// Cache of the latest accepted result per unit name and per reference measurement type.
        /// Only SpectralReferenceMeasurementResult instances are stored, and a unit's entry is
        /// dropped when that unit leaves the initialized state.
        /// </summary>
        protected ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>> References = new ConcurrentDictionary<string, ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>>();
        
        /// <summary>
        /// Holds the units without nulls, as filtered by the constructor; Update replaces the whole
        /// list with the output of GetMeasurementUnits.
        /// </summary>
        protected IList<IMeasurementUnit> MeasurementUnits;
        
        protected CancellationTokenSource CyclicReferenceCheckTaskCancellationTokenSource;
        
        protected CancellationTokenSource CyclicLampCheckTaskCancellationTokenSource;
        
        protected Task CyclicReferenceCheckTask;
        
        protected Task CyclicLampCheckTask;
        
        /// <summary>
        /// Time of the last unable-to-measure notification per unit. Only the key
        /// ReferenceMeasurementType.All is ever written, so all types of a unit share one throttle
        /// window.
        /// </summary>
        protected Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime>> ReferenceNeededLastNotification = new Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime>>();

        /// <summary>
        /// Lamp history per unit name and per lamp id, one queue of samples per lamp, filled by
        /// CheckLampStates and capped at 1500 entries. All access takes a lock on the dictionary
        /// itself, because the lamp loop writes it while public getters read it.
        /// </summary>
        protected Dictionary<string, Dictionary<Guid, Queue<LampInformation>>> CurrentLampStatus =
            new Dictionary<string, Dictionary<Guid, Queue<LampInformation>>>();

        /// <summary>
        /// Backing field of CyclicReferenceCheckIntervalMs; it starts at 0, so the first assignment
        /// in OnInit always passes the equality check in the setter.
        /// </summary>
        private int _cyclicReferenceCheckIntervalMs;
        /// <summary>
        /// Backing field of CyclicLampCheckIntervalMs; CyclicLampCheckTaskProc reads it again
        /// before each wait, so a new value applies from the next cycle on.
        /// </summary>
        private int _cyclicLampCheckIntervalMs;

        /// <summary>
        /// Guards the pair CurrentCancellationTokenSource and OperationComplete, so that the busy
        /// marker and the completion event always change together.
        /// </summary>
        protected object StartStopSync = new object();

        /// <summary>
        /// Serializes measurements, Update, integration time determination and provider changes.
        /// Several entry points take it and then call PerformReferenceMeasurements, which takes it
        /// again; Monitor locks are reentrant on the same thread, so this nesting does not
        /// deadlock.
        /// </summary>
        protected object BusyLock = new object();

        /// <summary>
        /// Set to 120 seconds in the constructor.
        /// </summary>
        public TimeSpan UserInteractionTimeout { get; set; }
        
        /// <summary>
        /// One stack per unit name, so nested PushUnitParameter and PopUnitParameter calls restore
        /// parameters in last-in, first-out order. The ConcurrentDictionary only protects the
        /// mapping; the stacks themselves are not synchronized.
        /// </summary>
        protected ConcurrentDictionary<string, Stack<UnitParameter>> PushedUnitParameter =
            new ConcurrentDictionary<string, Stack<UnitParameter>>();

        /// <summary>
        /// Per unit and per exact reference measurement type, the UTC time until which a "reference
        /// needed" result is held back; a null value or a time that has passed means no
        /// suppression.
        /// </summary>
        protected Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime?>> SuppressReferenceNeededUntil =
            new Dictionary<string, Dictionary<ReferenceMeasurementType, DateTime?>>();

        /// <summary>
        /// Computed on every read by CheckIfAllReferencesAreValid, which asks each spectral unit
        /// whether normalization can be done with the references it has now.
        /// </summary>
        public bool HasValidReferences => CheckIfAllReferencesAreValid();
        
        /// <summary>
        /// Filled in OnInit from GetReferenceConditionProvider when still null. The measurement
        /// objects receive it at construction through the ReferenceConditionProvider getter, so it
        /// must be set before BuildReferenceMeasurementSteps runs.
        /// </summary>
        private IReferenceConditionProvider _referenceConditionProvider = null;

        public bool CreateLocalizedResultNames { get; }

        public bool CreateInterlinkedReferenceSpectra { get; }

        /// <summary>
        /// OnInit sets this to 5, overwriting any value set earlier;
        /// CanInvokeUnableToMeasureReferenceSystemEvent uses it as the throttle window.
        /// </summary>
        public uint MissingReferenceWarningIntervalMinutes { get; set; }
        
        /// <summary>
        /// Taken by both the lamp loop and the temperature loop around one iteration each, so lamp
        /// checks and temperature refreshes never run at the same time.
        /// </summary>
        protected object BackgroundTaskAntiStressLock = new object();

        /// <summary>
        /// When true, PropagateReferenceUpdatedEvent also publishes results whose tolerance level
        /// is an error or undetermined.
        /// </summary>
        public bool PublishRejectedReferences { get; set; }

        public IReferenceHistoryServiceV2 ReferenceHistoryService { get; protected set; }

        public string Name { get; }

        /// <summary>
        /// Not read or written by the code in this class.
        /// </summary>
        public Task CurrentTask { get; set; }

        /// <summary>
        /// Defaults to false. Even when true, steps run in parallel only if
        /// CheckReferenceStepHasSharedBypassOrLampOrMux finds no bypass source, lamp or multiplexer
        /// shared between the units involved.
        /// </summary>
        public bool ParallelExecution { get; set; }

        #region ExternalReferenceMeasurements

        /// <summary>
        /// External reference measurement objects keyed by unit name.
        /// BuildReferenceMeasurementSteps replaces the whole dictionary, so a reader that already
        /// holds the old instance keeps a consistent view.
        /// </summary>
        protected Dictionary<string, IExternalReferenceMeasurement> ExternalReferenceMeasurements =
            new Dictionary<string, IExternalReferenceMeasurement>();

        #endregion

        #region lamp checker
        /// <summary>
        /// Returns true if the event was already invoked once.
        /// </summary>
        /// <param name="lampId"></param>
        /// <returns></returns>
        public static bool IsExpiredLampLifetimeWarningInvoked(Guid lampId)
        {
            // Check and record in one call: the first call for a lamp id returns false and stores
            // the id, and every later call returns true. The list is static, so the record is
            // shared by all instances for the life of the process, and it is not locked.
            bool ret = LampLifeTimeExpiredInvoked.Contains(lampId);
            if (!ret)
            {
                LampLifeTimeExpiredInvoked.Add(lampId);
            }

            return ret;
        }

        /// <summary>
        /// Determines whether a lamp change warning has to be raised based on the lamp hours left.
        /// A warning is due when the lamp hours left fall below 1000, 500, 100, 50 or 10 hours.
        /// Returns false if the warning has to be raised.
        /// </summary>
        /// <param name="lampId"></param>
        /// <param name="currentLifeTime"></param>
        /// <param name="maximumLifeTime"></param>
        /// <returns></returns>
        public static bool IsLampHasToChangeWarningInvoked(Guid lampId, uint currentLifeTime, uint maximumLifeTime)
        {
            // Hours left may be negative when the current lifetime exceeds the maximum.
            // Convert.ToInt32 throws an OverflowException for a uint above int.MaxValue.
            var hoursLeft = Convert.ToInt32(maximumLifeTime) - Convert.ToInt32(currentLifeTime);
            if (!LampHasToChangeWarningInvoked.ContainsKey(lampId))
            {
                // The seed 2000 lies above every band, so the first band can fire for a lamp that
                // has not triggered yet.
                LampHasToChangeWarningInvoked.Add(lampId, 2000);
            }

            // Each band fires only if the hours stored at the last trigger lie above that band, so
            // each band fires at most once per lamp. Trace: seed 2000, hours left 900 triggers
            // band 1 and stores 900; 850 triggers nothing; 480 triggers band 2 because 900 >= 750.
            // Hours that fall between bands, such as 600 or 200, trigger nothing, and a drop from
            // 1200 straight to 200 stays silent until the hours reach 100 or less.
            var oldHours = LampHasToChangeWarningInvoked[lampId];

            //1. Check if triggered
            var triggered = (oldHours >= 2000 && hoursLeft <= 1000 && hoursLeft > 750)
                            || (oldHours >= 750 && hoursLeft <= 500 && hoursLeft > 300)
                            || (oldHours >= 300 && hoursLeft <= 100 && hoursLeft > 75)
                            || (oldHours >= 75 && hoursLeft <= 50 && hoursLeft > 30)
                            || (oldHours >= 30 && hoursLeft <= 10);
            // Only a trigger updates the stored hours, so the next band is measured against the
            // hours of the last warning and not against the last check.
            if (triggered)
            {
                //2. Update list of events
                LampHasToChangeWarningInvoked[lampId] = hoursLeft;
            }

            //Return
            return !triggered;
        }
        #endregion

        #region result descriptions

        /// <summary>
        /// Combines the descriptions of every built external and internal measurement object. Union
        /// removes duplicates by the equality of ResultDescription, and ToArray materializes the
        /// result so later rebuilds do not change it.
        /// </summary>
        public IEnumerable<ResultDescription> GetResultDescriptions()
        {
            var externalResultDescriptions = ExternalReferenceMeasurements.Values.SelectMany(em => em.GetResultDescriptions());
            var internalResultDescriptions = InternalReferenceMeasurements.Values.SelectMany(em => em.GetResultDescriptions());

            return externalResultDescriptions.Union(internalResultDescriptions).ToArray();
        }

        /// <summary>
        /// An unknown unit name throws; a known unit without an external or internal object adds an
        /// empty collection instead of failing.
        /// </summary>
        public IEnumerable<ResultDescription> GetResultDescriptions(string measurementUnitName)
        {
            if (MeasurementUnits.All(mu => mu.Name != measurementUnitName))
            {
                throw new InvalidOperationException("No result key available for measurement unit \"" + measurementUnitName + "\"");
            }

            var externalResultDescriptions = ExternalReferenceMeasurements.ContainsKey(measurementUnitName)
                ? ExternalReferenceMeasurements[measurementUnitName].GetResultDescriptions()
                : new ResultDescriptionCollection();
            var internalResultDescriptions = InternalReferenceMeasurements.ContainsKey(measurementUnitName)
                ? InternalReferenceMeasurements[measurementUnitName].GetResultDescriptions()
                : new ResultDescriptionCollection();

            return externalResultDescriptions.Union(internalResultDescriptions).ToArray();
        }

        /// <summary>
        /// Same lookup as the name overload, but each measurement object returns only the
        /// descriptions for the requested type.
        /// </summary>
        public IEnumerable<ResultDescription> GetResultDescriptions(ReferenceMeasurementTypeInfo measurementType)
        {
            var measurementUnitName = measurementType.MeasurementUnitName;
            if (MeasurementUnits.All(mu => mu.Name != measurementUnitName))
            {
                throw new InvalidOperationException("No result key available for measurement unit \"" + measurementUnitName + "\"");
            }

            var externalResultDescriptions = ExternalReferenceMeasurements.ContainsKey(measurementUnitName)
                ? ExternalReferenceMeasurements[measurementUnitName].GetResultDescriptions(measurementType.Type)
                : new ResultDescriptionCollection();
            var internalResultDescriptions = InternalReferenceMeasurements.ContainsKey(measurementUnitName)
                ? InternalReferenceMeasurements[measurementUnitName].GetResultDescriptions(measurementType.Type)
                : new ResultDescriptionCollection();

            return externalResultDescriptions.Union(internalResultDescriptions).ToArray();
        }

        /// <summary>
        /// Looks the unit up by SourceID in GetAllMeasurementUnits and builds fresh measurement
        /// objects instead of using the dictionaries, so it also works for units that have no entry
        /// there. The build methods throw for a unit that is neither spectral nor resistance; a
        /// null result from them becomes an empty collection.
        /// </summary>
        public IEnumerable<ResultDescription> GetResultDescriptions(Guid sourceId)
        {
            IMeasurementUnit unit = GetAllMeasurementUnits().FirstOrDefault(x => x.SourceID == sourceId);
            if (unit == null)
            {
                throw new InvalidOperationException($"No result key available for measurement unit with id \"{sourceId}\"");
            }

            var externalResultDescriptions = BuildExternalReferenceMeasurementForMeasurementUnit(unit)?.GetResultDescriptions() ?? new ResultDescriptionCollection();
            var internalResultDescriptions = BuildInternalReferenceMeasurementForMeasurementUnit(unit)?.GetResultDescriptions() ?? new ResultDescriptionCollection();

            return externalResultDescriptions.Union(internalResultDescriptions).ToArray();
        }

        #endregion

        #region constructors
        /// <summary>
        /// Only stores settings; no measurement objects, background tasks or event subscriptions
        /// exist until Init runs OnInit.
        /// </summary>
        public CalrefenReferencingService(string name, IEnumerable<IMeasurementUnit> measurementUnits)
        {
            Name = name;

            // ToList takes a copy, so later changes to the enumerable passed in do not reach the
            // service.
            MeasurementUnits = measurementUnits.Where(mu => mu != null).ToList();

            CreateLocalizedResultNames = false;
            CreateInterlinkedReferenceSpectra = true;

            // Rejected results are saved to the history service by default;
            // AddReferenceMeasurementToHistory reads this flag.
            SaveRejectedReferences = true;

            UserInteractionTimeout = TimeSpan.FromSeconds(120);

            ParallelExecution = false;
        }

        /// <summary>
        /// The order matters: the history service and the unit event subscriptions come first, then
        /// the cancellation sources and intervals, whose setters start the lamp and temperature
        /// loops, and last the condition provider followed by the measurement objects that take it
        /// over. Returning true reports success to InitializableBase.
        /// </summary>
        protected override bool OnInit()
        {
            var sw = Stopwatch.StartNew();
            ReferenceHistoryService = ServiceLocator.TryGet<IReferenceHistoryServiceV2>();

            MissingReferenceWarningIntervalMinutes = 5;

            // Only SpectralMeasurementUnitBase units raise InitializationStateChangedEvent here;
            // OnDeinit and Update remove the handler again.
            foreach (var mu in MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                mu.InitializationStateChangedEvent += OnMeasurementUnitInitializationStateChanged;
            }

            // New sources replace the ones cancelled by an earlier OnDeinit. The lamp and
            // temperature setters below create their own sources again before they start their
            // tasks.
            CyclicReferenceCheckTaskCancellationTokenSource = new CancellationTokenSource();
            CyclicLampCheckTaskCancellationTokenSource = new CancellationTokenSource();
            CyclicTemperatureUpdateTaskCancellationTokenSource = new CancellationTokenSource();

            // Goes through the property setter, which clamps the default 60000 to the range 10000
            // to 3600000 but starts no task.
            CyclicReferenceCheckIntervalMs = GetDefaultReferenceCheckIntervalMs();
            // The setter starts CyclicLampCheckTaskProc with the clamped interval; with the
            // default 2500 the first lamp check runs at once.
            CyclicLampCheckIntervalMs = GetDefaultLampCheckIntervalMs();
            // Starts the temperature loop in the same way, with the default of 20000 ms.
            CyclicTemperatureUpdateIntervalMs = GetDefaultTemperatureUpdateIntervalMs();
            Logger.Trace(Name, $"4 {sw.ElapsedMilliseconds}");

            // The field is assigned directly, so the property setter is not used: its busy and
            // initialized checks and its propagation to measurement objects are skipped, and the
            // objects built next read the provider through the getter.
            if (_referenceConditionProvider == null)
            {
                _referenceConditionProvider = GetReferenceConditionProvider();
            }

            BuildReferenceMeasurementSteps();
            Logger.Trace(Name, $"5 {sw.ElapsedMilliseconds}");

            return true;
        }

        /// <summary>
        /// Builds new dictionaries rather than clearing the old ones. A duplicate unit name makes
        /// Dictionary.Add throw an ArgumentException. Resistance units only get an external entry,
        /// because the internal builder returns null for them.
        /// </summary>
        private void BuildReferenceMeasurementSteps()
        {
            ExternalReferenceMeasurements = new Dictionary<string, IExternalReferenceMeasurement>();
            InternalReferenceMeasurements = new Dictionary<string, IInternalReferenceMeasurement>();

            foreach (var measurementUnit in MeasurementUnits)
            {
                var externalReferenceMeasurement = BuildExternalReferenceMeasurementForMeasurementUnit(measurementUnit);
                if (externalReferenceMeasurement != null)
                {
                    ExternalReferenceMeasurements.Add(measurementUnit.Name, externalReferenceMeasurement);
                }

                var internalReferenceMeasurement = BuildInternalReferenceMeasurementForMeasurementUnit(measurementUnit);
                if (internalReferenceMeasurement != null)
                {
                    InternalReferenceMeasurements.Add(measurementUnit.Name, internalReferenceMeasurement);
                }
            }
        }

        /// <summary>
        /// Override to supply a different provider; it is only called when no provider has been set
        /// before OnInit.
        /// </summary>
        protected virtual IReferenceConditionProvider GetReferenceConditionProvider()
        {
            return new DefaultReferenceConditionProvider();
        }

        /// <summary>
        /// When a unit becomes initialized, its lamp warning suppressions and lamp history are
        /// cleared so warnings can be raised again from fresh samples; when it leaves the
        /// initialized state, its cached references are dropped so GetReferences no longer returns
        /// them.
        /// </summary>
        protected void OnMeasurementUnitInitializationStateChanged(IComposable sender)
        {
            var smub = sender as SpectralMeasurementUnitBase;
            if (smub == null)
            {
                return;
            }

            if (smub.IsInitialized)
            {
                ResetLampInformation(smub);
            }
            else
            {
                UnloadReference(smub.Name);
            }
        }

       
        
        /// <summary>
        /// Removing the suppression ids lets the temperature warning and error be raised again.
        /// List.Remove does nothing when the id is absent.
        /// </summary>
        private void ResetLampTemperatureInformation(ISpectralMeasurementUnit smub)
        {
            _lampTemperatureSuppressWarning.Remove(GetLampWarnSupressionId(smub.Name, smub.ProfileName));
            _lampTemperatureSuppressError.Remove(GetLampWarnSupressionId(smub.Name, smub.ProfileName));
        }

       

        /// <summary>
        /// Clears the current-warning suppression and the temperature suppressions, then removes
        /// the stored sample queue of every lamp the unit reports now. The lock is taken per lamp,
        /// and a unit without recorded history is skipped.
        /// </summary>
        private void ResetLampInformation(ISpectralMeasurementUnit smub)
        {
            _lampCurrentSuppressError.Remove(GetLampWarnSupressionId(smub.Name, smub.ProfileName));
            ResetLampTemperatureInformation(smub);
            foreach (var li in LampInformation.GetLampInformation(smub))
            {
                lock (CurrentLampStatus)
                {
                    if (!CurrentLampStatus.ContainsKey(smub.Name)) continue;
                    CurrentLampStatus[smub.Name].Remove(li.ComposableUniqueId);
                }
            }
        }


        /// <summary>
        /// A running operation is cancelled first and given 5 s to finish; then all three
        /// background loops are cancelled and each is given up to 5 s. A timeout is only logged, so
        /// DeInit always goes on to remove the event subscriptions.
        /// </summary>
        protected override void OnDeinit()
        {
            if (IsBusy)
            {
                Cancel();
                if (!WaitUntilOperationCompleted(5000))
                {
                    Logger.Error(Name, "The current operation did not complete within the timeout while disposing the service!");
                }
            }

            // All three sources are cancelled before any wait, so the loops stop in parallel: the
            // WaitOne on each token's wait handle returns at once and ends its do-while loop.
            CyclicReferenceCheckTaskCancellationTokenSource.Cancel();
            CyclicLampCheckTaskCancellationTokenSource.Cancel();
            CyclicTemperatureUpdateTaskCancellationTokenSource.Cancel();
            if (CyclicReferenceCheckTask != null)
            {
                bool completed;
                try
                {
                    completed = CyclicReferenceCheckTask.Wait(5000);
                }
                catch (Exception ex)
                {
                    // A ThreadAbortException, bare or wrapped in an AggregateException, counts as
                    // completed. Any other exception, including a faulted or cancelled task,
                    // leaves completed false and leads to the error log below.
                    completed = (ex is AggregateException && ex.InnerException is ThreadAbortException) || ex is ThreadAbortException;
                }

                if (!completed)
                {
                    Logger.Error(Name, "The cyclic reference check task did not complete within the timeout while disposing the service!");
                }
            }

            if (CyclicLampCheckTask != null)
            {
                bool completed;
                try
                {
                    completed = CyclicLampCheckTask.Wait(5000);
                }
                catch (Exception ex)
                {
                    completed = (ex is AggregateException && ex.InnerException is ThreadAbortException) || ex is ThreadAbortException;
                }

                if (!completed)
                {
                    Logger.Error(Name, "The cyclic lamp check task did not complete within the timeout while disposing the service!");
                }
            }

            if (CyclicTemperatureUpdateTask != null)
            {
                bool completed;
                try
                {
                    completed = CyclicTemperatureUpdateTask.Wait(5000);
                }
                catch (Exception ex)
                {
                    completed = (ex is AggregateException && ex.InnerException is ThreadAbortException) || ex is ThreadAbortException;
                }

                if (!completed)
                {
                    Logger.Error(Name, "The cyclic temperature update task did not complete within the timeout while disposing the service!");
                }
            }

            // Removing the handler keeps units from calling into a deinitialized service.
            foreach (var mu in MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                mu.InitializationStateChangedEvent -= OnMeasurementUnitInitializationStateChanged;
            }
        }

		#endregion

        /// <summary>
        /// Returns a copy, so callers may change it freely. Overrides can return a different set of
        /// units; Update takes its new list from here.
        /// </summary>
        protected virtual IList<IMeasurementUnit> GetMeasurementUnits()
        {
            return MeasurementUnits.ToList();
        }

        /// <summary>
        /// Used for the SourceID lookups; an override may return more units than MeasurementUnits
        /// holds.
        /// </summary>
        protected virtual IList<IMeasurementUnit> GetAllMeasurementUnits()
        {
            return MeasurementUnits.ToList();
        }

        #region update reference service

        /// <summary>
        /// Throws when the service is busy or not initialized. Handlers are moved from the old list
        /// to the new one so that units removed by GetMeasurementUnits stop calling back. The
        /// References cache is kept as it is.
        /// </summary>
        public void Update()
        {
            lock (BusyLock)
            {
                EnsureNotWorkingAndInitialized();

                foreach (var mu in MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
                {
                    mu.InitializationStateChangedEvent -= OnMeasurementUnitInitializationStateChanged;
                }

                MeasurementUnits = GetMeasurementUnits();

                foreach (var mu in MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
                {
                    mu.InitializationStateChangedEvent += OnMeasurementUnitInitializationStateChanged;
                }

                BuildReferenceMeasurementSteps();
            }
        }
        #endregion

        #region Reference for condition

        /// <summary>
        /// Executes reference measurements for one condition. When receiving a <see cref="ReferenceConditionType.All"/> a
        /// <see cref="InvalidOperationException"/> will be thrown.
        /// </summary>
        /// <param name="measurementUnits">The measurement units to add for referencing. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="referenceConditionType">The reference condition for which the reference measurement shall be executed.</param>
        /// <param name="contextFlags"></param>
        /// <returns></returns>
        public ReferenceMeasurementResultBase[] ReferenceForCondition(string[] measurementUnits, ReferenceConditionType referenceConditionType,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            // PerformReferenceMeasurementForCondition throws an InvalidOperationException for
            // ReferenceConditionType.All before it takes any lock.
            return PerformReferenceMeasurementForCondition(measurementUnits, contextFlags, referenceConditionType);
        }

        /// <summary>
        /// Gets a list of reference measurements which are supported by this instance and have to be executed for the given
        /// groups of measurement units and the reference condition.
        /// </summary>
        /// <param name="measurementUnits">The measurement units to add for referencing. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="referenceConditionType">The reference condition for which the reference measurement shall be executed.</param>
        /// <returns></returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetReferenceMeasurementsForCondition(string[] measurementUnits, ReferenceConditionType referenceConditionType)
        {
            // Maps condition flags to reference types per unit: for a spectral unit, blank or
            // black gives ExternalMax when it is transmission-only and ExternalMin when it is
            // reflection, white gives ExternalMax for reflection, and internal gives Internal; for
            // a resistance unit, blank or black gives ExternalMin. Results follow the order of the
            // units and are filtered from the supported types, so only units with a built
            // measurement object appear.
            var result = new List<ReferenceMeasurementTypeInfo>();

            // With null, all units from GetMeasurementUnits are taken, initialized or not;
            // otherwise each name is validated, and an unknown name throws an
            // InvalidOperationException.
            var filteredMeasurementUnits = measurementUnits == null ?
                GetMeasurementUnits().ToArray() :
                measurementUnits.Select(EnsureMeasurementUnitNameValid).ToArray();

            // The supported types carry the step group index and the automatic flag that the step
            // group builder and the callers need later.
            var supportedReferenceMeasurementTypes = GetSupportedReferenceMeasurementTypes(filteredMeasurementUnits.Select(mu => mu.Name).ToArray()).ToArray();
            if (!supportedReferenceMeasurementTypes.Any())
            {
                return result;
            }

            foreach (var mu in filteredMeasurementUnits)
            {
                var smu = mu as ISpectralMeasurementUnit;
                if (smu != null)
                {
                    if (referenceConditionType.HasFlag(ReferenceConditionType.ExternalBlankOrBlack))
                    {
                        if (smu.IsTransmissionOnly())
                        {
                            result.AddRange(supportedReferenceMeasurementTypes.Where(rmti =>
                                rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.ExternalMax)));
                        }

                        if (smu.IsReflection())
                        {
                            result.AddRange(supportedReferenceMeasurementTypes.Where(rmti =>
                                rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.ExternalMin)));
                        }
                    }


                    if (referenceConditionType.HasFlag(ReferenceConditionType.ExternalWhite))
                    {
                        if (smu.IsReflection())
                        {
                            result.AddRange(supportedReferenceMeasurementTypes.Where(rmti =>
                                rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.ExternalMax)));
                        }
                    }

                    if (referenceConditionType.HasFlag(ReferenceConditionType.Internal))
                    {
                        result.AddRange(supportedReferenceMeasurementTypes.Where(rmti =>
                            rmti.MeasurementUnitName == smu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.Internal)));
                    }
                }

                if (mu is IResistanceMeasurementUnit)
                {
                    if (referenceConditionType.HasFlag(ReferenceConditionType.ExternalBlankOrBlack))
                    {
                        result.AddRange(supportedReferenceMeasurementTypes.Where(rmti =>
                            rmti.MeasurementUnitName == mu.Name && rmti.Type.HasFlag(ReferenceMeasurementType.ExternalMin)));
                    }
                }
            }

            return result;
        }

        #endregion

        #region Internal referencing - OBSOLETE


        /// <summary>
        /// Gets the internal reference informations for all measurement units.
        /// </summary>
        /// <returns></returns>
        public ReferenceMeasurementResultBase[] InternalReference()
        {
            // Only initialized units are included, so an uninitialized unit never produces an
            // empty result here.
            return InternalReference(GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(),
                ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Gets the internal reference information for the given measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">The measurement units which have to be calibrate</param>
        /// <param name="contextFlags"></param>
        /// <returns>the internal reference</returns>
        public ReferenceMeasurementResultBase InternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var result = InternalReference(new[] { measurementUnitName }, contextFlags);

            // Single throws an InvalidOperationException when the run returns no result for the
            // unit, for example when it has no internal measurement object, or when it returns
            // more than one.
            return result.Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Gets the internal reference informations for the given measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">The measurement units which have to be calibrate. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="contextFlags"></param>
        /// <returns>the array of internal reference results</returns>
        public ReferenceMeasurementResultBase[] InternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // The BusyLock taken here is taken again inside PerformReferenceMeasurements; the
            // reentrant lock makes that harmless and keeps the Update call out for the whole run.
            lock (BusyLock)
            {
                return PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.Internal);
            }
        }

        /// <summary>
        /// Internal reference measurement objects keyed by unit name; only spectral units whose
        /// result map has an Internal entry get one.
        /// </summary>
        protected Dictionary<string, IInternalReferenceMeasurement> InternalReferenceMeasurements =
            new Dictionary<string, IInternalReferenceMeasurement>();

        /// <summary>
        /// A spectral unit gets an internal measurement object only when its default result map
        /// contains an Internal entry; a resistance unit gets null, and any other unit type throws.
        /// </summary>
        protected virtual IInternalReferenceMeasurement BuildInternalReferenceMeasurementForMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            var spcMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (spcMeasurementUnit != null)
            {
                // The provider is read through the property at this moment, so a later provider
                // change reaches the object only through the ReferenceConditionProvider setter.
                var referenceMeasurement = new SpectralInternalReferenceMeasurement(spcMeasurementUnit, ReferenceConditionProvider, Name,
                    CreateInterlinkedReferenceSpectra, CreateLocalizedResultNames);
                var referenceResultMap = referenceMeasurement.ReferenceResultMap;
                if (!referenceResultMap.ContainsKey(ReferenceMeasurementType.Internal))
                {
                    return null;
                }

                return referenceMeasurement;
            }

            if (measurementUnit is IResistanceMeasurementUnit)
            {
                return null;
            }

            throw new InvalidOperationException("Unknown type of measurement unit!");
        }

        /// <summary>
        /// A lazy iterator: names without an entry, entries of another type and, by default,
        /// uninitialized units are skipped without error. The dictionary is read when the caller
        /// enumerates, which here happens inside the caller's BusyLock.
        /// </summary>
        private IEnumerable<T> GetInternalReferenceMeasurementsForMeasurementUnits<T>(string[] measurementUnitNames, bool onlyInitializedUnits = true)
            where T : class, IInternalReferenceMeasurement
        {
            foreach (var mun in measurementUnitNames)
            {
                if (InternalReferenceMeasurements.ContainsKey(mun))
                {
                    var refMeas = InternalReferenceMeasurements[mun] as T;
                    if (refMeas != null)
                    {
                        if (!onlyInitializedUnits || refMeas.MeasurementUnit.IsInitialized)
                        {
                            yield return refMeas;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Called before a reference measurement is rejected.
        /// </summary>
        protected virtual void OnWillRejectReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result,
            ToleranceLevel oldToleranceLevel, bool showReferenceResultWarningDialogs)
        {
            
        }

        /// <summary>
        /// Does some actions after a reference measurement was finished
        /// </summary>
        protected virtual void OnFinishedReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result)
        {
            
        }

        #region external referencing
		
        /// <summary>
        /// Gets the external reference information for all measurement units.
        /// </summary>
        /// <returns>the maximum reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalReference()
        {
            // Only initialized units are included; the single-name overload below uses Single to
            // pick out the result for the requested unit.
            return ExternalReference(GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(),
                ReferencingServiceExecutionContextFlags.Normal);
        }

		/// <summary>
        /// Gets the external reference information for the given measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">The measurement units which have to be calibrate</param>
        /// <param name="contextFlags"></param>
        /// <returns>the external reference</returns>
        public ReferenceMeasurementResultBase ExternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var result = ExternalReference(new[] { measurementUnitName }, contextFlags);

            // Throws when the run returns no result, or more than one, for the unit name.
            return result.Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

		/// <summary>
        /// Gets the external reference informations for the given measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">The measurement units which have to be calibrate. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="contextFlags"></param>
        /// <returns>the array of external reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            lock (BusyLock)
            {
                // ReferenceMeasurementType.External is handled as covering both external flags, so
                // maximum and minimum steps both run for units that support them.
                return PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.External);
            }
        }


        /// <summary>
        /// Gets the external maximum reference information for all measurement units.
        /// </summary>
        /// <returns>the maximum reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalMaximumReference()
        {
            return ExternalMaximumReference(GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(),
                ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Gets the external maximum reference information for the given measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">The measurement units which have to be calibrate</param>
        /// <param name="contextFlags"></param>
        /// <returns>the maximum reference</returns>
        public ReferenceMeasurementResultBase ExternalMaximumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var result = ExternalMaximumReference(new[] { measurementUnitName }, contextFlags);

            return result.Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Gets the external maximum reference informations for the given measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">The measurement units which have to be calibrate. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="contextFlags"></param>
        /// <returns>the array of maximum reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalMaximumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            lock (BusyLock)
            {
                // Requests only the maximum step, so units whose external object has no maximum
                // step still produce a result in the evaluation, which then decides on its use.
                return PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.ExternalMax);
            }
        }

        /// <summary>
        /// Gets the external minimum reference information for all measurement units.
        /// </summary>
        /// <returns>the minimum reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalMinimumReference()
        {
            return ExternalMinimumReference(GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray(),
                ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Gets the external minimum reference information for the given measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">The measurement units which have to be calibrate</param>
        /// <param name="contextFlags"></param>
        /// <returns>the minimum reference</returns>
        public ReferenceMeasurementResultBase ExternalMinimumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var result = ExternalMinimumReference(new[] { measurementUnitName }, contextFlags);

            return result.Single(rmr => rmr.MeasurementUnitName == measurementUnitName);
        }

        /// <summary>
        /// Gets the external minimum reference informations for the given measurement units.
        /// </summary>
        /// <param name="measurementUnitNames">The measurement units which have to be calibrate. Set to <code>null</code> to add all measurement units.</param>
        /// <param name="contextFlags"></param>
        /// <returns>the array of minimum reference results</returns>
        public ReferenceMeasurementResultBase[] ExternalMinimumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags)
        {
            lock (BusyLock)
            {
                // Requests only the minimum step; the same lock nesting as in the other overloads
                // applies.
                return PerformReferenceMeasurements(measurementUnitNames, contextFlags, ReferenceMeasurementType.ExternalMin);
            }
        }



        /// <summary>
        /// Unlike the internal builder, every spectral and resistance unit gets an external object;
        /// which of the maximum and minimum steps it supports is reported by the object's own
        /// flags. Any other unit type throws.
        /// </summary>
        protected virtual IExternalReferenceMeasurement BuildExternalReferenceMeasurementForMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            if (measurementUnit is ISpectralMeasurementUnit smu)
            {
                return new SpectralExternalReferenceMeasurement(smu, ReferenceConditionProvider, Name, CreateInterlinkedReferenceSpectra, CreateLocalizedResultNames);
            }

            if (measurementUnit is IResistanceMeasurementUnit rmu)
            {
                return new ResistanceExternalReferenceMeasurement(rmu, ReferenceConditionProvider, Name);
            }

            throw new InvalidOperationException("Unknown type of measurement unit!");
        }

        #endregion

        #region generic reference mesaurement
        /// <summary>
        /// One batch of measurement objects of a single kind is run and then always evaluated, even
        /// after a failure. In parallel mode all objects are prepared at once and each step kind
        /// waits for its condition once for all units before the steps run concurrently; in
        /// sequential mode each object runs all of its own steps in turn. Exceptions are collected
        /// in the shared list instead of being thrown.
        /// </summary>
        private ReferenceMeasurementResultBase[] PerformReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
            ReferenceMeasurementType referenceMeasurementType, IReferenceMeasurement[] referenceMeasurements, List<Exception> exceptions)
        {
            try
            {
                // An empty batch returns at once, so no evaluation and no per-unit finished events
                // take place.
                if (!referenceMeasurements.Any())
                {
                    return new ReferenceMeasurementResultBase[0];
                }
                

                // Units that share a bypass source, a lamp or a multiplexer would disturb each
                // other, so any such sharing forces sequential mode.
                bool parallelExecution = this.ParallelExecution && !CheckReferenceStepHasSharedBypassOrLampOrMux(referenceMeasurements);

                // A batch of one object always takes the sequential branch.
                if (parallelExecution && referenceMeasurements.Length > 1)
                {
                    Logger.Information(Name, "Performing reference measurement " + (parallelExecution ? "in parallel execution mode" : "in sequential execution mode"), false);
                    // RunAndCollectException catches per object, so one failed preparation does
                    // not stop the others and Parallel.ForEach itself does not throw.
                    Parallel.ForEach(referenceMeasurements, serm => RunAndCollectException(exceptions, () =>
                    {
                        serm.PrepareReferenceMeasurement(referenceMeasurementType);
                    }, serm));

                    // If ExternalMax measurement is requested, first wait for external max condition
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
                    {
                        // Objects whose preparation failed are left out, so no condition is
                        // requested for them.
                        var externalMaxMeasurements = referenceMeasurements.OfType<IExternalReferenceMeasurement>().Where(erm =>
                            erm.ExternalMaximumReferenceStep && erm.LastException == null).ToList();
                        if (externalMaxMeasurements.Count > 0)
                        {
                            try
                            {
                                // The condition is requested once for all units of the batch, with
                                // the operation's token so that Cancel can interrupt it.
                                ReferenceConditionProvider.WaitForExternalMaximumCondition(
                                    externalMaxMeasurements.Select(erm => erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);

                                Parallel.ForEach(externalMaxMeasurements.Where(erm => erm.LastException == null), erm => RunAndCollectException(exceptions, () =>
                                {
                                    erm.PerformExternalMaximumReferenceStep(CurrentCancellationTokenSource.Token, contextFlags);
                                }, erm));
                            }
                            catch (Exception ex)
                            {
                                // When the wait fails or is cancelled, every object of the step
                                // gets the same exception, which makes the evaluation reject each
                                // of them.
                                externalMaxMeasurements.ForEach(erm => erm.LastException = ex);
                            }
                        }
                        else
                        {
                            referenceMeasurementType = referenceMeasurementType & ~ReferenceMeasurementType.ExternalMax;
                        }
                    }

                    // If ExternalMin measurement is requested, first wait for external Min condition
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                    {
                        var externalMinMeasurements = referenceMeasurements.OfType<IExternalReferenceMeasurement>().Where(erm =>
                            erm.ExternalMinimumReferenceStep && erm.LastException == null).ToList();
                        if (externalMinMeasurements.Count > 0)
                        {
                            try
                            {
                                ReferenceConditionProvider.WaitForExternalMinimumCondition(
                                    externalMinMeasurements.Select(erm => erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);
                                Parallel.ForEach(externalMinMeasurements.Where(erm => erm.LastException == null), erm => RunAndCollectException(exceptions, () =>
                                {
                                    erm.PerformExternalMinimumReferenceStep(CurrentCancellationTokenSource.Token, contextFlags);
                                }, erm));
                            }
                            catch (Exception ex)
                            {
                                externalMinMeasurements.ForEach(erm => erm.LastException = ex);
                            }
                        }
                        else
                        {
                            referenceMeasurementType = referenceMeasurementType & ~ReferenceMeasurementType.ExternalMin;
                        }
                    }

                    // If internal reference, wait for internal condition (use Parallel.ForEach for execution)
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                    {
                        // Unlike the external steps, every internal object takes part in the wait;
                        // an exception from WaitForInternalCondition reaches the outer catch and
                        // no internal step runs.
                        var internalReferenceMeasurements = referenceMeasurements.OfType<IInternalReferenceMeasurement>().ToList();

                        ReferenceConditionProvider.WaitForInternalCondition(
                            internalReferenceMeasurements.Select(erm => erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);

                        Parallel.ForEach(internalReferenceMeasurements.Where(erm => erm.LastException == null), serm => RunAndCollectException(exceptions, () =>
                        {
                            serm.PerformInternalReferenceStep(CurrentCancellationTokenSource.Token, contextFlags);
                        }, serm));
                    }
                }
                else
                {
                    foreach (var r in referenceMeasurements)
                    {
                        // An exception from one object ends this loop, so the objects after it are
                        // not measured; they are still evaluated below.
                        r.PerformAllReferenceMeasurementSteps(contextFlags, CurrentCancellationTokenSource.Token, referenceMeasurementType);
                    }
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            // The evaluation marks a result as used only when the shared exception list is empty,
            // so one failure anywhere in the batch makes every result of the batch unused.
            return EvaluateReferenceMeasurementResults(referenceMeasurements, exceptions, contextFlags);
        }

        /// <summary>
        /// Both failure styles end up in the list: an exception thrown by the action, and a
        /// LastException that the object only recorded. The lock is needed because Parallel.ForEach
        /// calls this from several threads.
        /// </summary>
        private static void RunAndCollectException(List<Exception> exceptions, Action action, IReferenceMeasurement referenceMeasurement)
        {
            try
            {
                action();
                if (referenceMeasurement.LastException != null)
                {
                    lock (exceptions)
                    {
                        exceptions.Add(referenceMeasurement.LastException);
                    }
                }
            }
            catch (Exception ex)
            {
                // The lock guards the shared list against concurrent Parallel.ForEach bodies.
                lock (exceptions)
                {
                    exceptions.Add(ex);
                }
            }
        }

        /// <summary>
        /// With false, errors only show in the results, events and logs; an override returning true
        /// makes the run throw after it finished.
        /// </summary>
        protected virtual bool ShouldThrowOnException()
        {
            return false;
        }

        /// <summary>
        /// Groups are built in a fixed order: white first, then blank or black, then internal.
        /// Within each, the types are grouped by ReferenceStepGroup, and the steps of a group
        /// follow the order of the unit names. Example: units A and B with grouping indices 0 and 1
        /// under a white condition give two groups. The dictionary lookups succeed because the
        /// supported types only list units that have a built object.
        /// </summary>
        protected ReferenceMeasurementStepGroupCollection BuildReferenceMeasurementConditionStepGroupCollection(ReferenceConditionType referenceConditionType, string[] measurementUnits)
        {
            var result = new ReferenceMeasurementStepGroupCollection();

            if (referenceConditionType.HasFlag(ReferenceConditionType.ExternalWhite))
            {
                var externalWhiteReferenceMeasurementTypeInfos = GetReferenceMeasurementsForCondition(measurementUnits, ReferenceConditionType.ExternalWhite);

                foreach (var group in externalWhiteReferenceMeasurementTypeInfos.GroupBy(x => x.ReferenceStepGroup))
                {
                    var externalWhiteReferenceMeasurements = new List<ReferenceMeasurementStep>();

                    foreach(var mu in measurementUnits)
                    {
                        // Only the first matching type of a unit becomes a step in a group; each
                        // unit appears at most once per group.
                        var measurementType = group.FirstOrDefault(rmi => rmi.MeasurementUnitName == mu);
                        if (measurementType != null)
                        {
                            externalWhiteReferenceMeasurements.Add(new ReferenceMeasurementStep(group.Key, measurementType.Type, ExternalReferenceMeasurements[mu]));
                        }
                    }

                    result.Add(new ReferenceMeasurementStepGroup(externalWhiteReferenceMeasurements.ToList(), ReferenceConditionType.ExternalWhite, group.Key));
                }
            }
            if (referenceConditionType.HasFlag(ReferenceConditionType.ExternalBlankOrBlack))
            {
                var externalBlankOrBlackReferenceMeasurementTypeInfos = GetReferenceMeasurementsForCondition(measurementUnits, ReferenceConditionType.ExternalBlankOrBlack);
                foreach (var group in externalBlankOrBlackReferenceMeasurementTypeInfos.GroupBy(x => x.ReferenceStepGroup))
                {
                    var externalBlankOrBlackReferenceMeasurements = new List<ReferenceMeasurementStep>();

                    foreach (var mu in measurementUnits)
                    {
                        var measurementType = group.FirstOrDefault(rmi => rmi.MeasurementUnitName == mu);
                        if (measurementType != null)
                        {
                            externalBlankOrBlackReferenceMeasurements.Add(new ReferenceMeasurementStep(group.Key, measurementType.Type, ExternalReferenceMeasurements[mu]));
                        }
                    }

                    result.Add(new ReferenceMeasurementStepGroup(externalBlankOrBlackReferenceMeasurements.ToList(), ReferenceConditionType.ExternalBlankOrBlack, group.Key));
                }    
            }
            if (referenceConditionType.HasFlag(ReferenceConditionType.Internal))
            {
                var internalReference = GetReferenceMeasurementsForCondition(measurementUnits, ReferenceConditionType.Internal);

                foreach (var group in internalReference.GroupBy(x => x.ReferenceStepGroup))
                {
                    var internalReferenceMeasurements = new List<ReferenceMeasurementStep>();

                    foreach (var mu in measurementUnits)
                    {
                        var measurementType = group.FirstOrDefault(rmi => rmi.MeasurementUnitName == mu);
                        if (measurementType != null)
                        {
                            internalReferenceMeasurements.Add(new ReferenceMeasurementStep(group.Key, measurementType.Type, InternalReferenceMeasurements[mu]));
                        }
                    }

                    result.Add(new ReferenceMeasurementStepGroup(internalReferenceMeasurements.ToList(), ReferenceConditionType.Internal, group.Key));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Runs by reference measurement type: spectral external objects, then resistance external
        /// objects, then internal objects, each as its own batch. Cancellation is checked before
        /// each batch. All batches share one exception list, so a failure in the spectral batch
        /// also makes the results of the later batches unused. Ends with a finished event for the
        /// whole run.
        /// </summary>
        private ReferenceMeasurementResultBase[] PerformReferenceMeasurements(string[] selectedMeasurementUnits, 
            ReferencingServiceExecutionContextFlags contextFlags, ReferenceMeasurementType referenceMeasurementType)
        {
			lock (BusyLock)
			{
				try
				{
					Stopwatch sp = Stopwatch.StartNew();

					// The hook may rewrite the selection; when it returns null, all initialized
					// units are used.
					var filteredMeasurementUnits = ModifySelectedMeasurementUnits(selectedMeasurementUnits) ??
						GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray();

					// StartOperation runs before the initialization check, and the finally block
					// calls EndOperation, so a failed check still leaves the service idle.
					StartOperation();
					EnsureIsInitialized();

					Logger.Information(Name, $"Performing reference measurement ({referenceMeasurementType}) for {String.Join(", ", filteredMeasurementUnits)}");

					var referenceMeasurementResults = new List<ReferenceMeasurementResultBase>();
					var exceptions = new List<Exception>();

					var externalReferenceMeasurementsForMeasurementUnits = new List<IExternalReferenceMeasurement>();
					var internalReferenceMeasurementsForMeasurementUnits = new List<IInternalReferenceMeasurement>();

					// The check uses the two single flags, so External, which combines them,
					// counts as external referencing.
					var doExternalReferencing =
						referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
						referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin);
					var doInternalReferencing = referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal);

					if (doExternalReferencing)
					{
						externalReferenceMeasurementsForMeasurementUnits =
							GetExternalReferenceMeasurementsForMeasurementUnits<IExternalReferenceMeasurement>(filteredMeasurementUnits).ToList();
					}

					if (doInternalReferencing)
					{
						internalReferenceMeasurementsForMeasurementUnits =
							GetInternalReferenceMeasurementsForMeasurementUnits<IInternalReferenceMeasurement>(filteredMeasurementUnits).ToList();
					}

					if (externalReferenceMeasurementsForMeasurementUnits.Any())
					{
						if (!CurrentCancellationTokenSource.IsCancellationRequested)
						{
							// The shared exceptions list is passed to each batch, so exceptions
							// from earlier batches are visible in the evaluation of later ones.
							referenceMeasurementResults.AddRange(PerformReferenceMeasurementSteps(
								contextFlags, referenceMeasurementType,
								externalReferenceMeasurementsForMeasurementUnits.OfType<SpectralExternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
								exceptions));
						}

						if (!CurrentCancellationTokenSource.IsCancellationRequested)
						{
							referenceMeasurementResults.AddRange(PerformReferenceMeasurementSteps(
								contextFlags, referenceMeasurementType,
								externalReferenceMeasurementsForMeasurementUnits.OfType<ResistanceExternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
								exceptions));
						}
					}

					if (internalReferenceMeasurementsForMeasurementUnits.Any() && !CurrentCancellationTokenSource.IsCancellationRequested)
					{
						// Internal is passed alone so that the internal objects run only their
						// internal step, whatever combination the caller asked for.
						referenceMeasurementResults.AddRange(PerformReferenceMeasurementSteps(
							contextFlags, ReferenceMeasurementType.Internal,
							internalReferenceMeasurementsForMeasurementUnits.OfType<SpectralInternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
							exceptions));
					}

					// The provider is reset after all batches; a failing reset is only logged.
					OnResetReferenceConditionProvider();

					// Cancellations are removed so that Cancel never makes ThrowExceptions throw;
					// the evaluation above has already seen them, and the cancelled results were
					// marked as not used there.
					exceptions = exceptions.Where(ex => !(ex is OperationCanceledException)).ToList();
					InvokeReferenceFinishedEvent(new ReferenceMeasurementFinishedEventArgs(Name, String.Empty, referenceMeasurementType,
						referenceMeasurementResults));

					Logger.Trace(Name, $"Reference measurement finished in {sp.Elapsed.TotalSeconds}s");

					// Throws only when ShouldThrowOnException is true and an exception is left,
					// like the ReferenceConditionType overload.
					ThrowExceptions(referenceMeasurementType, exceptions);
					return referenceMeasurementResults.ToArray();
				}
				finally
				{
					EndOperation();
				}
			}
        }

        /// <summary>
        /// Override to add units to or remove units from the selection; the condition type is
        /// passed by the condition-based path only.
        /// </summary>
        protected virtual string[] ModifySelectedMeasurementUnits(string[] selectedMeasurementUnits,
            ReferenceConditionType referenceConditionType = ReferenceConditionType.All)
        {
            return selectedMeasurementUnits;
        }

		/// <summary>
		/// Runs by reference condition: builds step groups before the service is marked busy, so an
		/// unknown unit name throws before StartOperation, then runs the groups, resets the
		/// provider and raises one finished event. Its type is the OR of the types of all groups;
		/// with no groups it is 0.
		/// </summary>
		private ReferenceMeasurementResultBase[] PerformReferenceMeasurementForCondition(
            string[] selectedMeasurementUnits, ReferencingServiceExecutionContextFlags contextFlags,
            ReferenceConditionType referenceConditionType)
        {
            if (referenceConditionType == ReferenceConditionType.All)
            {
                throw new InvalidOperationException($"Reference condition type {referenceConditionType} is not supported!");
            }

            lock (BusyLock)
            {
                try
                {
                    var sp = Stopwatch.StartNew();

                    var filteredMeasurementUnits = ModifySelectedMeasurementUnits(selectedMeasurementUnits, referenceConditionType) ??
                        GetMeasurementUnits().Where(mu => mu.IsInitialized).Select(mu => mu.Name).ToArray();

                    // Building the groups first also validates the unit names through
                    // GetReferenceMeasurementsForCondition.
                    var referenceMeasurementStepGroups = BuildReferenceMeasurementConditionStepGroupCollection(referenceConditionType, filteredMeasurementUnits);

                    var exceptions = new List<Exception>();

                    StartOperation();
                    EnsureIsInitialized();

                    Logger.Information(Name, $"Performing reference measurement ({referenceConditionType}) for {String.Join(", ", filteredMeasurementUnits)}");

                    var referenceMeasurementResults = PerformReferenceMeasurementStepsGeneric(referenceMeasurementStepGroups, contextFlags, exceptions);

                    OnResetReferenceConditionProvider();

                    exceptions = exceptions.Where(ex => !(ex is OperationCanceledException)).ToList();

                    ReferenceMeasurementType refType = 0;
                    foreach (var group in referenceMeasurementStepGroups)
                    {
                        refType |= group.ReferenceMeasurementType;
                    }
                    InvokeReferenceFinishedEvent(new ReferenceMeasurementFinishedEventArgs(Name, String.Empty, refType, referenceMeasurementResults));

                    Logger.Trace(Name, $"Reference measurement finished in {sp.Elapsed.TotalSeconds}s");

                    ThrowExceptions(referenceConditionType, exceptions);
                    return referenceMeasurementResults.ToArray();
                }
                finally
                {
                    EndOperation();
                }
            }
        }

        /// <summary>
        /// Each measurement object is prepared once per step, all before the first group runs, so a
        /// unit with steps in two groups is prepared twice, each time with its combined type over
        /// the whole collection. Groups then run in order, each waiting for its condition with its
        /// group index. An exception thrown while a group runs ends all later groups.
        /// </summary>
        private ReferenceMeasurementResultBase[] PerformReferenceMeasurementStepsGeneric(
            ReferenceMeasurementStepGroupCollection referenceMeasurementStepGroupCollection, ReferencingServiceExecutionContextFlags contextFlags,
            List<Exception> exceptions)
        {
            try
            {

                // ExternalAll and All would need more than one physical condition at once, so only
                // single-condition groups are accepted.
                if(referenceMeasurementStepGroupCollection.Any(rsg => rsg.ConditionType == ReferenceConditionType.ExternalAll || rsg.ConditionType == ReferenceConditionType.All))
                {
                    throw new InvalidOperationException("Invalid reference condition type!");
                }

                if (!referenceMeasurementStepGroupCollection.Any())
                {
                    return new ReferenceMeasurementResultBase[0];
                }

                Logger.Information(Name, "Performing reference measurement...");

                foreach (var referenceMeasurementStepGroup in referenceMeasurementStepGroupCollection)
                {
                    referenceMeasurementStepGroup.ReferenceMeasurementSteps.ForEach(rms =>
                    {
                        rms.ReferenceMeasurement.PrepareReferenceMeasurement(referenceMeasurementStepGroupCollection.GetCombinedReferenceMeasurementType(rms.ReferenceMeasurement.MeasurementUnit));
                    });
                }
                

                foreach (var referenceMeasurementStepGroup in referenceMeasurementStepGroupCollection)
                {
                    var parallelExecution = this.ParallelExecution &&
                                            !CheckReferenceStepHasSharedBypassOrLampOrMux(referenceMeasurementStepGroup.ReferenceMeasurementSteps.Select(s => s.ReferenceMeasurement));

                    Logger.Information(Name, $"Performing {(parallelExecution ? "parallel" : "sequential")} step {referenceMeasurementStepGroup.ReferenceMeasurementType} for unit(s) {String.Join(", ", referenceMeasurementStepGroup.ReferenceMeasurementSteps.Select(rm => rm.ReferenceMeasurement.MeasurementUnit.Name))}...");

                    // Groups without a condition type skip the wait and measure at once.
                    if (referenceMeasurementStepGroup.ConditionType != null)
                    {
                        ReferenceConditionProvider.WaitForReferenceCondition(referenceMeasurementStepGroup.ConditionType.Value, referenceMeasurementStepGroup.GroupIndex,
                            referenceMeasurementStepGroup.ReferenceMeasurementSteps.Select(s => s.ReferenceMeasurement.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);    
                    }

                    

                    // A group with one step always runs sequentially. In that path no step is
                    // skipped because of an earlier LastException, unlike the parallel path below.
                    if (!parallelExecution || referenceMeasurementStepGroup.ReferenceMeasurementSteps.Count() <= 1)
                    {
                        foreach (var referenceMeasurementStep in referenceMeasurementStepGroup.ReferenceMeasurementSteps)
                        {
                            // Only ExternalMax is compared for equality; for the other kinds any
                            // type containing the flag matches, checked in the order ExternalMin,
                            // then Internal. A step that matches none is skipped.
                            if (referenceMeasurementStep.ReferenceMeasurementType == ReferenceMeasurementType.ExternalMax)
                            {
                                ((IExternalReferenceMeasurement)referenceMeasurementStep.ReferenceMeasurement).PerformExternalMaximumReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                            else if (referenceMeasurementStep.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                            {
                                ((IExternalReferenceMeasurement)referenceMeasurementStep.ReferenceMeasurement).PerformExternalMinimumReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                            else if (referenceMeasurementStep.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                            {
                                ((IInternalReferenceMeasurement)referenceMeasurementStep.ReferenceMeasurement).PerformInternalReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                        }
                    }
                    else
                    {
                        // Steps whose object already holds an exception are left out. If any body
                        // throws, Parallel.ForEach raises an AggregateException, which reaches the
                        // outer catch and ends the remaining groups.
                        Parallel.ForEach(referenceMeasurementStepGroup.ReferenceMeasurementSteps.Where(rms => rms.ReferenceMeasurement.LastException == null), rms =>
                        {
                            if (rms.ReferenceMeasurementType == ReferenceMeasurementType.ExternalMax)
                            {
                                ((IExternalReferenceMeasurement)rms.ReferenceMeasurement).PerformExternalMaximumReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                            else if (rms.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                            {
                                ((IExternalReferenceMeasurement)rms.ReferenceMeasurement).PerformExternalMinimumReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                            else if (rms.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                            {
                                ((IInternalReferenceMeasurement)rms.ReferenceMeasurement).PerformInternalReferenceStep(
                                    CurrentCancellationTokenSource.Token, contextFlags);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            // Collects the recorded exception of each step, so an object with steps in several
            // groups contributes its exception once per step; this list only feeds the throw
            // below.
            var exceptionsList = referenceMeasurementStepGroupCollection.SelectMany(rms => rms.ReferenceMeasurementSteps).Where(rms => rms.ReferenceMeasurement.LastException != null).Select(rms => rms.ReferenceMeasurement.LastException).ToList();

            exceptionsList.AddRange(exceptions);

            // Throwing here happens before evaluation, so no result of the run is accepted,
            // rejected or reported, and the caller's provider reset is skipped as well; its
            // finally block still calls EndOperation.
            if (ShouldThrowOnException() && exceptionsList.Count > 0)
            {
                if (exceptionsList.Count == 1)
                {
                    throw exceptionsList.First();
                }
                else
                {
                    throw new AggregateException("One ore more exceptions occurred during reference measurement", exceptionsList);
                }
            }

            // Distinct makes each object evaluated once even when it has several steps.
            return EvaluateReferenceMeasurementResults(referenceMeasurementStepGroupCollection.SelectMany(g => g.ReferenceMeasurementSteps.Select(s => s.ReferenceMeasurement)).Distinct(), exceptions, contextFlags);
        }

        /// <summary>
        /// Collects the bypass spectrum sources, lamps and multiplexers of every spectral unit,
        /// each de-duplicated per unit, and reports sharing when the global count shrinks under
        /// Distinct. Example: units A and B both hold lamp L, so the list holds L twice, Distinct
        /// leaves one, and 2 differs from 1, which returns true. Resistance units contribute
        /// nothing; equality is the default equality of the components.
        /// </summary>
        private bool CheckReferenceStepHasSharedBypassOrLampOrMux(IEnumerable<IReferenceMeasurement> referenceMeasurementSteps)
        {
            var spectralSources = new List<ISpectrumSource>();
            var spectralLamps = new List<ISpectralContinuousLampControl>();
            var spectralMuxes = new List<ISpectralMultiplexerControl>();

            foreach(var referenceMeasurementStep in referenceMeasurementSteps)
            {
                if(referenceMeasurementStep.MeasurementUnit is ISpectralMeasurementUnit smu)
                {
                    spectralSources.AddRange(smu.SpectrumSources.Where(x => x.SpectralType == SpectralMeasurementChannelType.Bypass).Distinct());
                    spectralLamps.AddRange(smu.FindChildComponentsOfTypeRecursive<ISpectralContinuousLampControl>().Distinct());
                    spectralMuxes.AddRange(smu.FindChildComponentsOfTypeRecursive<ISpectralMultiplexerControl>().Distinct());
                }
            }

            var distinctSpectralSources = spectralSources.Distinct().ToList();
            if(spectralSources.Count != distinctSpectralSources.Count)
            {
                return true;
            }

            var distinctSpectralLamps = spectralLamps.Distinct().ToList();
            if (spectralLamps.Count != distinctSpectralLamps.Count)
            {
                return true;
            }

            var distinctSpectralMuxes = spectralMuxes.Distinct().ToList();
            if (spectralMuxes.Count != distinctSpectralMuxes.Count)
            {
                return true;
            }

            return false;
        } 

        /// <summary>
        /// A fresh token source per operation means an earlier Cancel cannot affect a new
        /// operation. Resetting the event makes WaitUntilOperationCompleted block until
        /// EndOperation.
        /// </summary>
        protected void StartOperation()
        {
            lock (StartStopSync)
            {
                CurrentCancellationTokenSource = new CancellationTokenSource();
                OperationComplete.Reset();
            }
        }

        /// <summary>
        /// Setting the source to null makes IsBusy false and makes Cancel a no-op; Set releases
        /// every waiter.
        /// </summary>
        protected void EndOperation()
        {
            lock (StartStopSync)
            {
                CurrentCancellationTokenSource = null;
                OperationComplete.Set();
            }
        }

        /// <summary>
        /// Throws one AggregateException holding every remaining exception, and only when
        /// ShouldThrowOnException allows it.
        /// </summary>
        private void ThrowExceptions(ReferenceMeasurementType referenceMeasurementType, List<Exception> exceptions)
        {
            if (ShouldThrowOnException() && exceptions.Any())
            {
                throw new AggregateException($"One or more exception during reference measurement ({referenceMeasurementType})!",
                    exceptions);
            }
        }

        private void ThrowExceptions(ReferenceConditionType referenceConditionType, List<Exception> exceptions)
        {
            if (ShouldThrowOnException() && exceptions.Any())
            {
                throw new AggregateException($"One or more exception during reference measurement ({referenceConditionType})!",
                    exceptions);
            }
        }

        /// <summary>
        /// Same lazy filtering as the internal variant: unknown names, entries of another type and,
        /// by default, uninitialized units are skipped.
        /// </summary>
        private IEnumerable<T> GetExternalReferenceMeasurementsForMeasurementUnits<T>(string[] measurementUnitNames, bool onlyInitializedUnits = true)
            where T : class, IExternalReferenceMeasurement
        {
            foreach (var mun in measurementUnitNames)
            {
                if (ExternalReferenceMeasurements.ContainsKey(mun))
                {
                    var refMeas = ExternalReferenceMeasurements[mun] as T;
                    if (refMeas != null)
                    {
                        if (!onlyInitializedUnits || refMeas.MeasurementUnit.IsInitialized)
                        {
                            yield return refMeas;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Absorbance warnings and errors get the specific texts from
        /// GetEventTextForUnsafeOrInvalidReference; all other levels fall back to the generic
        /// rejected text. EnsureMeasurementUnitNameValid throws when the unit is no longer in
        /// MeasurementUnits.
        /// </summary>
        protected LocalizableText GetReferenceEventText(IMeasurementUnit measurementUnit, string devName, bool rejected, ToleranceLevel tol, ReferenceMeasurementType refType, string details)
        {
            return GetEventTextForUnsafeOrInvalidReference(devName, rejected, tol, details) ??
                   new LocalizableText("WRN_REFERENCE_REJECTED {0}{1}{2}", ReferencingServiceHelper.GetLocalizableReferenceNames(EnsureMeasurementUnitNameValid(measurementUnit.Name), refType),
                       devName, details);
        }

        /// <summary>
        /// For each object: copy the integration times, read the result, decide whether it is used,
        /// save it to history, then accept or reject it and raise the events. Any exception rejects
        /// the object and records the exception. The finally block always adds one result per
        /// object, an empty one after a failure, and raises a per-unit finished event, which always
        /// carries the type External.
        /// </summary>
        private ReferenceMeasurementResultBase[] EvaluateReferenceMeasurementResults(IEnumerable<IReferenceMeasurement> referenceMeasurements, List<Exception> exceptions, ReferencingServiceExecutionContextFlags contextFlags)
        {
            List<ReferenceMeasurementResultBase> evaluatedReferenceMeasurementResults = new List<ReferenceMeasurementResultBase>();

            foreach (var referenceMeasurement in referenceMeasurements)
            {
                ReferenceMeasurementResultBase result = null;

                try
                {
                    var smu = referenceMeasurement.MeasurementUnit as ISpectralMeasurementUnit;
                    if (smu != null)
                    {
                        // Each source's current integration time is stored as the one for sample
                        // measurements before the result is read.
                        smu.SpectrumSources.ForEach(ss => ss.SampleMeasurementModuleIntegrationTimeMs = ss.IntegrationTimeMs);
                    }

                    result = referenceMeasurement.GetReferenceMeasurementResult(exceptions);
                    var toleranceLevel = result.ToleranceLevel;
                    string details = GetErrorMessage(result);
                    bool showReferenceResultWarningDialog = contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.ShowReferenceResultWarningDialogs);
                    // The && chain stops early, so CanUseReferenceMeasurement, and any dialog it
                    // shows, only runs when neither this object nor the whole batch has failed.
                    result.Used = referenceMeasurement.LastException == null &&
                                !exceptions.Any() &&
                                CanUseReferenceMeasurement(referenceMeasurement.MeasurementUnit, result, referenceMeasurement.ReferenceStatusBeforeReferenceMeasurement,
                                                             ref showReferenceResultWarningDialog, details);

                    // Cancelled results are never saved. Rejected ones are saved unless
                    // SaveRejectedReferences is false, because the history method checks the Used
                    // flag itself.
                    if(!result.Cancelled)
                        AddReferenceMeasurementToHistory(result);

					if (result.Used)
                    {
                        // An accepted result with a tolerance level other than OK or
                        // ErrorUndetermined is still used, but a warning event is raised and the
                        // previous status is logged.
                        if (toleranceLevel != ToleranceLevel.MeasuringAreaToleranceOk && toleranceLevel != ToleranceLevel.ErrorUndetermined)
                        {
                            LocalizableText eventText = GetReferenceEventText(referenceMeasurement.MeasurementUnit, result.MeasurementUnitName, false, result.ToleranceLevel, result.ReferenceMeasurementType, details);
                            InvokeSystemEvent(eventText, LogLevel.Warning, smu.Name, !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressSystemEvents));
                            Logger.Warning("Reference status before: " + referenceMeasurement.ReferenceStatusBeforeReferenceMeasurement);
                        }

						// Accepting before caching and raising ReferenceUpdated keeps the unit's
						// state in line with what listeners read. A handler exception raised in
						// ReferenceUpdated lands in the catch below.
						referenceMeasurement.AcceptReferenceMeasurement(referenceMeasurement.ReferenceMeasurementType);
                        
                        AddReferenceToLocalCache(result);

                        InvokeReferenceUpdatedEvent(result, false);
                    }
                    else
                    {
						// The hook receives the dialog flag after CanUseReferenceMeasurement may
						// have cleared it, so a dialog already shown there is not shown twice.
						OnWillRejectReferenceMeasurement(referenceMeasurement.MeasurementUnit, result, referenceMeasurement.ReferenceStatusBeforeReferenceMeasurement, showReferenceResultWarningDialog);

                        referenceMeasurement.RejectReferenceMeasurement();

                        if (!result.Cancelled)
                        {
                            LocalizableText eventText = GetReferenceEventText(referenceMeasurement.MeasurementUnit, result.MeasurementUnitName, true, result.ToleranceLevel,
                                result.ReferenceMeasurementType, details);
                            InvokeSystemEvent(eventText, LogLevel.Warning, referenceMeasurement.MeasurementUnit.Name, !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressSystemEvents));
                        }
                    }

                    OnFinishedReferenceMeasurement(referenceMeasurement.MeasurementUnit, result);
                }
                catch (Exception ex)
                {
					// The failure is recorded on the object, so the finally block builds an empty
					// result that carries the exception's message.
					referenceMeasurement.LastException = ex;
					referenceMeasurement.RejectReferenceMeasurement();

                    exceptions.Add(ex);
                    result = null;

                    InvokeSystemEvent(ex.Message, LogLevel.Error, referenceMeasurement.MeasurementUnit.Name, !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressSystemEvents));
                }
                finally
				{
                    // An empty result is marked cancelled when the base exception is an
                    // OperationCanceledException, and it carries the localizable message of the
                    // base exception, or an empty string when there is none.
                    var r = result ?? ReferenceMeasurementResultBase.GetEmptyResult(Name, referenceMeasurement.MeasurementUnit, referenceMeasurement.ReferenceMeasurementType, false, referenceMeasurement.LastException?.GetBaseException() is OperationCanceledException, referenceMeasurement.LastException?.GetBaseException().GetLocalizableMessageString() ?? String.Empty);
					evaluatedReferenceMeasurementResults.Add(r);

					InvokeReferenceFinishedEvent(new ReferenceMeasurementFinishedEventArgs(Name, referenceMeasurement.MeasurementUnit.Name, ReferenceMeasurementType.External, new [] { r }));
				}
            }

            return evaluatedReferenceMeasurementResults.ToArray();
        }

		/// <summary>
		/// Gives the exception message first, then the detailed error of spectral results, and
		/// otherwise "Unknown error", so the text is never empty, even for a successful result.
		/// </summary>
		public static string GetErrorMessage(ReferenceMeasurementResultBase srm)
        {
			if (!string.IsNullOrWhiteSpace(srm.ExceptionMessage))
			{
				return srm.ExceptionMessage;
			}

			if (!string.IsNullOrWhiteSpace((srm as SpectralReferenceMeasurementResult)?.DetailedError))
			{
				return ((SpectralReferenceMeasurementResult)srm).DetailedError;
			}

            return "Unknown error";
        }

   
		/// <summary>
		/// The provider is reset after each run; a failure is logged so that the run's results
		/// still reach the caller.
		/// </summary>
		protected virtual void OnResetReferenceConditionProvider()
        {
            try
            {
                ReferenceConditionProvider.Reset();
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error while resetting reference condition provider: " + ex.GetWellFormatedExceptionTree());
            }
        }

        protected virtual bool CheckIfMeasurementUnitNeedsInternalReferenceMeasurement(IMeasurementUnit mu, out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            return CheckIfMeasurementUnitNeedsReferenceMeasurementBase(mu, ReferenceMeasurementType.Internal, out detailedReferenceFlags);
        }

        protected virtual bool CheckIfMeasurementUnitNeedsExternalReferenceMeasurement(IMeasurementUnit mu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            return CheckIfMeasurementUnitNeedsReferenceMeasurementBase(mu, referenceMeasurementType, out detailedReferenceFlags);
        }

        /// <summary>
        /// An uninitialized unit never needs a reference. Spectral and resistance units are checked
        /// by their own methods, and other types return false. The flags stay at their default
        /// unless the spectral check fills them.
        /// </summary>
        private bool CheckIfMeasurementUnitNeedsReferenceMeasurementBase(IMeasurementUnit mu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            detailedReferenceFlags = new DetailedReferenceStatusFlags();
            if (!mu.IsInitialized)
            {
                return false;
            }

            var spectralMeasurementUnit = mu as ISpectralMeasurementUnit;
            if (spectralMeasurementUnit != null)
            {
                return CheckIfSpectralMeasurementUnitNeedsReferenceMeasurement(spectralMeasurementUnit, referenceMeasurementType, out detailedReferenceFlags);
            }

            var resisanceMeasurementUnit = mu as IResistanceMeasurementUnit;
            if (resisanceMeasurementUnit != null)
            {
                return CheckIfResistanceMeasurementUnitNeedsReferenceMeasurement(resisanceMeasurementUnit, referenceMeasurementType, out detailedReferenceFlags);
            }

            return false;
        }

        /// <summary>
        /// ReferencingServiceHelper qualifies the unit's current references for the behaviours of
        /// the requested type; a non-zero status means a reference is needed, unless a suppression
        /// entry for this exact type is still active. The same `now` is used for both checks.
        /// </summary>
        protected bool CheckIfSpectralMeasurementUnitNeedsReferenceMeasurement(
            ISpectralMeasurementUnit smu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            var currentUnitParameter = smu.GetUnitParameter();
            var now = CalrefenDateTime.UtcNow;

            var behavior = GetOperationBehaviorsForReferenceMeasurementType(smu, referenceMeasurementType);
            string errorMessage;
            DateTime? nextTimeAsUtc;
            DateTime? expiresOnAsUtc;
            var referenceStatus = ReferencingServiceHelper.QualifySpectralReferenceResults(smu, behavior,
                referenceMeasurementType, out detailedReferenceFlags, out errorMessage, out nextTimeAsUtc, out expiresOnAsUtc, currentUnitParameter, true, now);
            return referenceStatus != 0 && !IsSuppressed(smu, now, referenceMeasurementType);
        }

        /// <summary>
        /// Creates the unit's inner dictionary on first use as a side effect. The comparison is
        /// strict: with the suppression running until 10:05, a check at 10:04 is suppressed and one
        /// at 10:05 is not.
        /// </summary>
        private bool IsSuppressed(IMeasurementUnit measurementUnit, DateTime timeToCheckAsUtc, ReferenceMeasurementType referenceMeasurementType)
        {
            lock (SuppressReferenceNeededUntil)
            {
                if (!SuppressReferenceNeededUntil.ContainsKey(measurementUnit.Name))
                {
                    SuppressReferenceNeededUntil[measurementUnit.Name] = new Dictionary<ReferenceMeasurementType, DateTime?>();
                }
                if (SuppressReferenceNeededUntil[measurementUnit.Name].ContainsKey(referenceMeasurementType))
                {
                    return SuppressReferenceNeededUntil[measurementUnit.Name][referenceMeasurementType] != null &&
                            SuppressReferenceNeededUntil[measurementUnit.Name][referenceMeasurementType] > timeToCheckAsUtc;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites any earlier entry. The key is the exact type, so suppressing ExternalMin does
        /// not suppress a check made with the combined External type.
        /// </summary>
        protected void SuppressReferenceNeeded(string measurementUnitName, DateTime until, ReferenceMeasurementType referenceMeasurementType)
        {
            lock (SuppressReferenceNeededUntil)
            {
                if (!SuppressReferenceNeededUntil.ContainsKey(measurementUnitName))
                {
                    SuppressReferenceNeededUntil[measurementUnitName] = new Dictionary<ReferenceMeasurementType, DateTime?>();
                }
                SuppressReferenceNeededUntil[measurementUnitName][referenceMeasurementType] = until;
            }
        }

        /// <summary>
        /// Only the ExternalMin flag is evaluated; a reference is needed once the last zero
        /// measurement is older than the maximum refresh time. Example: last zero at 10:00 with
        /// 3600 s gives true from 11:00:00 plus a moment, unless suppressed.
        /// </summary>
        protected bool CheckIfResistanceMeasurementUnitNeedsReferenceMeasurement(IResistanceMeasurementUnit rmu, ReferenceMeasurementType referenceMeasurementType,
            out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            var now = CalrefenDateTime.UtcNow;
            detailedReferenceFlags = new DetailedReferenceStatusFlags();

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                if(now > rmu.LastZeroMeasurement.AddSeconds(rmu.MaxRefreshTimeInSecondsForExternalReference))
                {
                    return !IsSuppressed(rmu, now, referenceMeasurementType);
                }
            }

           return false;
        }
        #endregion
        #region load references
        /// <summary>
        /// Validates the unit and its state, requires a spectral unit and a result, and compares
        /// module serials; on success the loaded result goes into the cache and ReferenceUpdated is
        /// raised with wasLoaded true.
        /// </summary>
        public void LoadReference(string measurementUnitName, SpectralReferenceMeasurementResult spectralReferenceMeasurementResult)
        {
            IMeasurementUnit measurementUnit = EnsureMeasurementUnitNameValid(measurementUnitName);
            EnsureMeasurementUnitReady(measurementUnit);
            
            ISpectralMeasurementUnit smu = measurementUnit as ISpectralMeasurementUnit;
            if (smu == null)
            {
                throw new InvalidOperationException("The specified measurement unit is not a spectral measurement unit!");
            }

            if (spectralReferenceMeasurementResult == null) throw new ArgumentNullException(nameof(spectralReferenceMeasurementResult));

            // Both serial lists are sorted before comparison, so order does not matter but the
            // number of modules must match, duplicates included.
            var moduleSerials = spectralReferenceMeasurementResult.RawData.Select(rd => rd.ModuleSerial).OrderBy(ms => ms).ToList();
            if (!smu.SpectrumSources.Select(ss => ss.ModuleSerial).OrderBy(ms => ms).ToList().SequenceEqual(moduleSerials))
            {
                InvokeSystemEvent(new LocalizableText("ERR_LOAD_REFERENCE_MODULE_SERIAL_MISMATCH {0}", measurementUnitName), LogLevel.Information, smu.Name, true);
                throw new ApplicationException("Unable to load references for measurement unit \"" + smu.Name + "\". The module serial numbers of the device do not match the module serial numbers of the reference!");
            }

            // When loading the raw data fails, the unit reloads its own references before the
            // exception, so it is not left with partly loaded data where its own reload succeeds.
            if (!((SpectralMeasurementUnitBase)smu).LoadReferences(spectralReferenceMeasurementResult.RawData))
            {
                smu.LoadReferences();
                throw new ApplicationException("Unable to load references for measurement unit \"" + smu.Name +
                                              "\". The measurement unit may be in an inconsistant state!");
            }

            AddReferenceToLocalCache(spectralReferenceMeasurementResult);
            InvokeReferenceUpdatedEvent(spectralReferenceMeasurementResult, true);
        }

        /// <summary>
        /// Non-spectral results are ignored. A new unit gets a dictionary with one entry; for a
        /// known unit the entry for that type is replaced. Example: the cache holds A with
        /// Internal, and adding an ExternalMax result for A leaves A with Internal and ExternalMax.
        /// </summary>
        protected void AddReferenceToLocalCache(ReferenceMeasurementResultBase reference)
        {
            var spectralReferenceMeasurementResult = reference as SpectralReferenceMeasurementResult;
            if (spectralReferenceMeasurementResult == null) return;

            var newValue = new ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>();
            newValue.TryAdd(spectralReferenceMeasurementResult.ReferenceMeasurementType, spectralReferenceMeasurementResult);

            References.AddOrUpdate(reference.MeasurementUnitName, newValue, (key, oldValue) => AddOrUpdateReferenceMeasurement(oldValue, newValue));
        }

        /// <summary>
        /// Doing nothing when the name is absent keeps repeated deinitialization events harmless.
        /// </summary>
        private void UnloadReference(string name)
        {
            System.Collections.Concurrent.ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> deletedValue;
            References.TryRemove(name, out deletedValue);
        }

        /// <summary>
        /// Clears the unit's references and loads them again from the unit itself. Returns false
        /// for an uninitialized unit or on any exception, which is logged.
        /// </summary>
        protected bool ResetAndReloadReferences(ISpectralMeasurementUnit spectralMeasurementUnit)
        {
            try
            {
                if (!spectralMeasurementUnit.IsInitialized)
                {
                    return false;
                }

                spectralMeasurementUnit.ClearReferences();
                return spectralMeasurementUnit.LoadReferences();
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error while restoring references: " + ex.GetWellFormatedExceptionTree());
                return false;
            }
        }
        #endregion
        #region integration determination evts
		/// <summary>
		/// Only the unit keys are used: transmission-only units wait for a white condition, and
		/// reflection units without automatic white referencing wait for a reflection white. The
		/// channel values in the dictionary are not read.
		/// </summary>
		protected virtual void ActionBeforeIntegrationTimeDetermination(Dictionary<ISpectralMeasurementUnit, SpectralMeasurementChannelType> measurementUnitsAndChannelTypes,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            var smu = measurementUnitsAndChannelTypes.Keys;

            var transmissionUnitsMus = smu.Where(mu => mu.IsTransmissionOnly()).ToList();
            if (transmissionUnitsMus.Any())
            {
                WaitForTransmissionWhiteOnIntegrationTimeDetermination(transmissionUnitsMus, contextFlags, cancellationToken);
            }

            var reflectionUnitsWoA = smu.Where(mu => !mu.AutoWhiteReference && mu.IsReflection()).ToList();
            if (reflectionUnitsWoA.Any())
            {
                WaitForReflectionWhiteOnIntegrationTimeDetermination(reflectionUnitsWoA, contextFlags, cancellationToken);
            }
        }
        /// <summary>
        /// A reflection channel waits unless the unit references white automatically and no probe
        /// is requested. A transmission channel waits only when no probe is requested. Other
        /// channel types wait for nothing.
        /// </summary>
        protected virtual void ActionBeforeIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit, SpectralMeasurementChannelType spectralMeasurementChannelType,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken token)
        {
            if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Reflection)
            {
                if (!measurementUnit.AutoWhiteReference || contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe))
                {
                    WaitForReflectionWhiteOnIntegrationTimeDetermination(new List<ISpectralMeasurementUnit>{measurementUnit}, contextFlags, token);
                    return;
                }
            }

            if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Transmission)
            {
                if (!contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe))
                {
                    WaitForTransmissionWhiteOnIntegrationTimeDetermination(new List<ISpectralMeasurementUnit> { measurementUnit }, contextFlags, token);
                }
            }
        }

        protected virtual void ActionAfterIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit, SpectralMeasurementChannelType spectralMeasurementChannelType,
            ReferencingServiceExecutionContextFlags contextFlags)
        {

        }
        #endregion integration determination evts
        #region unit parameters
        /// <summary>
        /// Restores the four settings that MeasureResistanceReference and the referencing steps
        /// change on a resistance unit.
        /// </summary>
        protected virtual void PopResistanceUnitParameter(IResistanceMeasurementUnit measurementUnit, GarmerioResistanceUnitParameter pushedResistanceUnitParameter)
        {
            measurementUnit.OperationBehavior = pushedResistanceUnitParameter.OperationBehavior;
            measurementUnit.TriggerMode = pushedResistanceUnitParameter.TriggerMode;
            measurementUnit.StreamCycleCount = pushedResistanceUnitParameter.StreamCycleCount;
            measurementUnit.StreamIntervalMs = pushedResistanceUnitParameter.StreamIntervalMs;
        }

        /// <summary>
        /// Without a reset, each pushed module takes the current integration time before
        /// SetUnitParameter, so all other settings are restored while the determined times stay.
        /// Example: pushed 100 ms, determined 250 ms: resetIntegrationTime false keeps 250 ms, true
        /// goes back to 100 ms. ModuleId is used as the index into SpectrumSources.
        /// </summary>
        protected virtual void PopSpectralUnitParameter(ISpectralMeasurementUnit measurementUnit, SpectralUnitParameter pushedSpectralUnitParameter, bool resetIntegrationTime, bool antiSol)
        {
            if (!resetIntegrationTime)
            {
                // If only the operation behavior has changed, the integration time should NOT be changed
                foreach (var smu in pushedSpectralUnitParameter.ModuleParameters)
                {
                    smu.IntegrationTime.Value = measurementUnit.SpectrumSources[smu.ModuleId].IntegrationTimeMs;
                }
            }

            measurementUnit.SetUnitParameter(pushedSpectralUnitParameter);
            // Runs after the parameters are applied, so it works with the restored settings.
            if (antiSol)
                measurementUnit.AntiSolarization();
        }
        #endregion unit parameters
        #region events        
		/// <summary>
		/// A failing handler is logged instead of thrown, so the evaluation loop continues with the
		/// next unit.
		/// </summary>
		protected virtual void InvokeReferenceFinishedEvent(ReferenceMeasurementFinishedEventArgs args)
		{
            try
            {
                ReferenceMeasurementFinished?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error while invoking reference finished event: " + ex.GetWellFormatedExceptionTree());
            }
        }

        /// <summary>
        /// Same isolation for AutoIntegrationTimeFinished; DetermineIntegrationTime raises that
        /// event directly with its own try/catch.
        /// </summary>
        protected virtual void InvokeAutoIntegrationTimeFinished(AutoIntegrationTimeFinishedEventArgs args)
        {
            try
            {
                AutoIntegrationTimeFinished?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error while invoking Auto IntegrationTime Finished event: " + ex.GetWellFormatedExceptionTree());
            }
        }
		#endregion
		#region Basics
		/// <summary>
		/// Name matching uses Equals and is case-sensitive. A null name matches no unit and throws
		/// an InvalidOperationException; with duplicate names the first unit is returned.
		/// </summary>
		protected virtual IMeasurementUnit EnsureMeasurementUnitNameValid(string measurementUnitName)
        {
            if (!MeasurementUnits.Any(mu => mu.Name.Equals(measurementUnitName)))
            {
                throw new InvalidOperationException("The measurement unit \"" + measurementUnitName + "\" could not be found!");
            }

            return MeasurementUnits.FirstOrDefault(mu => mu.Name.Equals(measurementUnitName));
        }

        /// <summary>
        /// A null unit, an uninitialized unit and a unit that is still reading each throw, with
        /// NotInitializedException for the second case.
        /// </summary>
        protected virtual void EnsureMeasurementUnitReady(IMeasurementUnit measurementUnit)
        {
            if (measurementUnit == null)
            {
                throw new InvalidOperationException("The given measurement unit is not available!");
            }
            if (!measurementUnit.IsInitialized)
            {
                throw new NotInitializedException("The measurement unit \"" + measurementUnit.Name + "\" is not initialized!");
            }
            if (measurementUnit.IsReading)
            {
                throw new InvalidOperationException("The measurement unit \"" + measurementUnit.Name + "\" is currently reading!");
            }
        }

        /// <summary>
        /// The initialization check runs first, so an uninitialized service reports that rather
        /// than a busy state.
        /// </summary>
        protected virtual void EnsureNotWorkingAndInitialized()
        {
            EnsureIsInitialized();
            EnsureNotWorking();
        }

        protected virtual void EnsureIsInitialized()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("The reference service is not initialized yet. Please call Init() before working with this instance!");
            }
        }

        protected virtual void EnsureNotWorking()
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("A reference measurement is already in proggress!");
            }
        }
        #endregion 
        #region AskUserWhetherRejectReference
        /// <summary>
        /// The base class drops all messages; overrides decide how to show them, and
        /// needsAcknowledge and suppressableId are passed through to them.
        /// </summary>
        protected virtual void InvokeSystemEvent(string message, LogLevel logLevel, string category, bool needsAcknowledge, string suppressableId = null)
        {
            // do nothing
        }

        /// <summary>
        /// Decides whether a reference measurement result can be used.
        /// </summary>
        /// <param name="measurementUnit"></param>
        /// <param name="result"></param>
        /// <param name="oldToleranceLevel"></param>
        /// <param name="showDialog"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        protected virtual bool CanUseReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result, ToleranceLevel oldToleranceLevel, ref bool showDialog,
            string errorMessage)
        {
            // No valid spectra -> reject
            if (result is SpectralReferenceMeasurementResult && !((SpectralReferenceMeasurementResult)result).Results.Any())
            {
                // A spectral result without any spectra is rejected, whatever its tolerance level
                // and whatever the dialog flag says.
                return false;
            }

            // Without dialogs, a result that is not OK is rejected unless the old level was
            // Undetermined, or the old level was AbsorbanceError and the new one is an absorbance
            // warning or error, or both are AbsorbanceWarning. Example: old OK and new
            // AbsorbanceWarning is rejected; old Undetermined accepts any level.
            if (!showDialog || !(result is SpectralReferenceMeasurementResult))
            {
                if (result.ToleranceLevel != ToleranceLevel.MeasuringAreaToleranceOk && (oldToleranceLevel != ToleranceLevel.ErrorUndetermined || !result.ToleranceLevel.IsValidAndNotErrorOrUndetermined()))
                {
                    if (oldToleranceLevel != ToleranceLevel.Undetermined)
                    {
                        if (!(oldToleranceLevel == ToleranceLevel.AbsorbanceError &&
                              (result.ToleranceLevel == ToleranceLevel.AbsorbanceError || result.ToleranceLevel == ToleranceLevel.AbsorbanceWarning))
                            && !(oldToleranceLevel == ToleranceLevel.AbsorbanceWarning && result.ToleranceLevel == ToleranceLevel.AbsorbanceWarning))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            // Clearing the ref flag tells the caller a dialog decision was made here, so
            // OnWillRejectReferenceMeasurement does not show another one.
            showDialog = false;

            var detailText = GetReferenceEventText(measurementUnit, result.MeasurementUnitName, false, result.ToleranceLevel,
                result.ReferenceMeasurementType, errorMessage);
            Logger.Information($"Reference acception will be made by user: status old={oldToleranceLevel}, new={result.ToleranceLevel}");

            // A warning after a good reference asks the user. The base AcceptReferenceMsgBox
            // returns false, so without an override this case is rejected.
            if (result.ToleranceLevel == ToleranceLevel.AbsorbanceWarning && oldToleranceLevel == ToleranceLevel.MeasuringAreaToleranceOk)
            {
                return AcceptReferenceMsgBox(new DialogRequest("Referencing",
                       new LocalizableText("CAPTION_Unsafe_reference_measurement"),
                       new LocalizableText("ASK_REJECT {0}WRN_REFERENCE_BAD", detailText),
                       MessageDialogStyle.Warning,
                       InputRequestScope.SpecificServiceInstance,
                       new LocalizableText("BUTTON_Deny").ToString(),
                       new LocalizableText("BUTTON_Accept_anyway").ToString()));
            }
            // A warning after an already bad or undetermined state only informs the user; the
            // result is accepted whatever the dialog returns.
            if (result.ToleranceLevel == ToleranceLevel.AbsorbanceWarning)
            {
                if ((oldToleranceLevel == ToleranceLevel.ErrorUndetermined || oldToleranceLevel == ToleranceLevel.AbsorbanceWarning || oldToleranceLevel == ToleranceLevel.AbsorbanceError))
                {
                    AcceptReferenceMsgBox(new DialogRequest("Referencing",
                        new LocalizableText("CAPTION_Unsafe_reference_measurement"),
                        detailText,
                        MessageDialogStyle.Warning,
                        InputRequestScope.SpecificServiceInstance,
                        new LocalizableText("OK").ToString()));

                    return true;
                }
            }
            // An error after a good or warning state asks the user, with the same base behaviour
            // of rejecting.
            if (result.ToleranceLevel == ToleranceLevel.AbsorbanceError)
            {
                if (oldToleranceLevel == ToleranceLevel.MeasuringAreaToleranceOk || oldToleranceLevel == ToleranceLevel.AbsorbanceWarning)
                {
                    return AcceptReferenceMsgBox(new DialogRequest("Referencing",
                       new LocalizableText("CAPTION_Invalid_reference_measurement"),
                       new LocalizableText("ASK_REJECT {0}WRN_REFERENCE_BAD", detailText),
                       MessageDialogStyle.Error,
                       InputRequestScope.SpecificServiceInstance,
                       new LocalizableText("BUTTON_Deny").ToString(),
                       new LocalizableText("BUTTON_Accept_anyway").ToString()));
                }
            }
            // An error after an error or undetermined state is shown for information and then
            // accepted.
            if (result.ToleranceLevel == ToleranceLevel.AbsorbanceError)
            {
                if ((oldToleranceLevel == ToleranceLevel.ErrorUndetermined || oldToleranceLevel == ToleranceLevel.AbsorbanceError))
                {
                    AcceptReferenceMsgBox(new DialogRequest("Referencing",
                       new LocalizableText("CAPTION_Invalid_reference_measurement"),
                       detailText,
                       MessageDialogStyle.Error,
                       InputRequestScope.SpecificServiceInstance,
                       new LocalizableText("OK").ToString()));

                    return true;
                }
            }

            // Every remaining combination is accepted without a dialog, including an OK result and
            // a warning or error after Undetermined.
            return true;
        }
        /// <summary>
        /// Returns null for any level other than AbsorbanceWarning and AbsorbanceError, which makes
        /// GetReferenceEventText use its generic text.
        /// </summary>
        public static LocalizableText GetEventTextForUnsafeOrInvalidReference(string deviceName, bool rejected, ToleranceLevel tol, string details)
        {
            if (rejected && (tol == ToleranceLevel.AbsorbanceWarning || tol == ToleranceLevel.AbsorbanceError))
            {
                return new LocalizableText("WRN_REFERENCE_REJECTED {0}Device {1}Validity {2}Details", deviceName,
                    tol == ToleranceLevel.AbsorbanceWarning ? "ResultIsUnsafe".ToLocalizableText() : "ResultIsInvalid".ToLocalizableText(), details);
            }
            if (!rejected && (tol == ToleranceLevel.AbsorbanceWarning || tol == ToleranceLevel.AbsorbanceError))
            {
                return new LocalizableText("WRN_REFERENCE_BAD {0}Device {1}Validity {2}Details", deviceName,
                    tol == ToleranceLevel.AbsorbanceWarning ? "ResultIsUnsafe".ToLocalizableText() : "ResultIsInvalid".ToLocalizableText(), details);
            }
            return null;
        }
        /// <summary>
        /// Override to show the request; the base result false means reject for the asking dialogs,
        /// while the informational calls ignore the return value.
        /// </summary>
        protected virtual bool AcceptReferenceMsgBox(IInputRequest inputRequest)
        {

            return false;
        }
		#endregion
		#region Time determable reference measurement
		/// <summary>
		/// The external settings are checked first, so a type carrying both external and internal
		/// flags gets the external refresh time. Returns null when the unit implements neither
		/// settings interface or no flag matches.
		/// </summary>
		public static TimeSpan? GetMaxRefreshTimeForReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType, ISpectralMeasurementUnit spectralMeasurementUnit)
        {
            var cvs = spectralMeasurementUnit as ISpectralExternalReferenceMeasurementSettings;
            if (cvs != null)
            {
                if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.External) || referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
                    referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                {
                    return TimeSpan.FromSeconds(cvs.MaxRefreshTimeInSecondsForExternalReference);
                }
            }

            var ms = spectralMeasurementUnit as IInternalReferenceMeasurementSettings;
            if (ms != null)
            {
                if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                {
                    return TimeSpan.FromSeconds(ms.MaxRefreshTimeInSecondsForInternalReference);
                }
            }

            return null;
        }

        /// <summary>
        /// Rejected or undetermined results are only published when PublishRejectedReferences is
        /// set.
        /// </summary>
        protected void PropagateReferenceUpdatedEvent(ReferenceMeasurementResultBase refMeas)
        {
            if (refMeas.ToleranceLevel.IsValidAndNotErrorOrUndetermined() || PublishRejectedReferences)
            {
                InvokeReferenceUpdatedEvent(refMeas, false);
            }
        }

        /// <summary>
        /// Only the exact type ExternalMin takes a single relative reading without trigger; any
        /// other type, including combinations, does nothing. A unit still reading afterwards throws
        /// an InvalidOperationException.
        /// </summary>
        protected static void MeasureResistanceReference(IResistanceMeasurementUnit resistanceMeasurementUnit, ReferenceMeasurementType referenceMeasurementType,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
            {
                resistanceMeasurementUnit.OperationBehavior = ResistanceOperationBehavior.Relative;
                resistanceMeasurementUnit.TriggerMode = TriggerMode.None;
                resistanceMeasurementUnit.Read();
                if (resistanceMeasurementUnit.IsReading)
                {
                    throw new InvalidOperationException($"Measurement unit {resistanceMeasurementUnit} is reading when it should not!");
                }
            }
        }
        #endregion
        #region supported reference measurements
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes()
        {
            return GetSupportedReferenceMeasurementTypes((string[])null);
        }

        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string measurementUnit)
        {
            return GetSupportedReferenceMeasurementTypes(new [] { measurementUnit });
        }
        /// <summary>
        /// Null or empty means all units; unknown names are dropped silently here, unlike in
        /// GetReferenceMeasurementsForCondition. For each unit the order is maximum, minimum,
        /// internal, as its objects support them.
        /// </summary>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string [] measurementUnits)
        {
            var result = new List<ReferenceMeasurementTypeInfo>();

            List<IMeasurementUnit> measurementUnitList;
            if (measurementUnits == null || !measurementUnits.Any())
            {
                measurementUnitList = GetMeasurementUnits().ToList();
            }
            else
            {
                measurementUnitList = new List<IMeasurementUnit>();
                foreach (var mun in measurementUnits)
                {
                    try
                    {
                        var mu = EnsureMeasurementUnitNameValid(mun);
                        if (mu != null)
                        {
                            measurementUnitList.Add(mu);
                        }
                    }
                    catch (Exception) { }
                }
            }

            foreach (var unit in measurementUnitList)
            {
                IExternalReferenceMeasurement erm;
                if (ExternalReferenceMeasurements.TryGetValue(unit.Name, out erm))
                {
                    if (erm.ExternalMaximumReferenceStep)
                    {
                        result.Add(CreateExternalMaximumReferenceTypeInfo(unit));
                    }
                    if (erm.ExternalMinimumReferenceStep)
                    {
                        result.Add(CreateExternalMinimumReferenceTypeInfo(unit));
                    }
                }

                IInternalReferenceMeasurement irm;
                if (InternalReferenceMeasurements.TryGetValue(unit.Name, out irm))
                {
                    result.Add(CreateInternalReferenceTypeInfo(unit));
                }
            }

            return result;
        }

        /// <summary>
        /// A transmission-only spectral unit takes its maximum under a blank or black condition,
        /// and all other units, resistance units included, under a white condition. The automatic
        /// flag is only computed when requested.
        /// </summary>
        private ReferenceMeasurementTypeInfo CreateExternalMaximumReferenceTypeInfo(IMeasurementUnit unit, bool checkIfAutomatic = true)
        {
            return new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.ExternalMax,
                unit.Name, ReferencingServiceHelper.GetMaximumReferenceName(unit), 
                unit is ISpectralMeasurementUnit smu && smu.IsTransmissionOnly() ? ReferenceConditionType.ExternalBlankOrBlack : ReferenceConditionType.ExternalWhite,
                checkIfAutomatic && CheckIfAutomaticReferencingIsSupported(unit.Name, ReferenceMeasurementType.ExternalMax), GetGroupingIndex(unit, ReferenceMeasurementType.ExternalMax));
        }

        /// <summary>
        /// Minimum references always belong to the blank or black condition.
        /// </summary>
        private ReferenceMeasurementTypeInfo CreateExternalMinimumReferenceTypeInfo(IMeasurementUnit unit, bool checkIfAutomatic = true)
        {
            return new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.ExternalMin,
                unit.Name, ReferencingServiceHelper.GetMinimumReferenceName(unit),
                ReferenceConditionType.ExternalBlankOrBlack,
                checkIfAutomatic && CheckIfAutomaticReferencingIsSupported(unit.Name, ReferenceMeasurementType.ExternalMin), GetGroupingIndex(unit, ReferenceMeasurementType.ExternalMin));
        }

        private ReferenceMeasurementTypeInfo CreateInternalReferenceTypeInfo(IMeasurementUnit unit, bool checkIfAutomatic = true)
        {
            return new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.Internal,
                unit.Name, ReferencingServiceHelper.GetInternalReferenceName(unit),
                ReferenceConditionType.Internal,
                checkIfAutomatic && CheckIfAutomaticReferencingIsSupported(unit.Name, ReferenceMeasurementType.Internal), GetGroupingIndex(unit, ReferenceMeasurementType.Internal));
        }

        /// <summary>
        /// Builds fresh objects for a unit found by SourceID. Passing false skips
        /// CheckIfAutomaticReferencingIsSupported, which would throw for a unit that is not in
        /// MeasurementUnits. An unknown SourceID gives an empty list.
        /// </summary>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(Guid sourceId)
        {
            var result = new List<ReferenceMeasurementTypeInfo>();

            IMeasurementUnit unit = GetAllMeasurementUnits().FirstOrDefault(x => x.SourceID == sourceId);
            if (unit == null)
            {
                return result;
            }

            IExternalReferenceMeasurement erm = BuildExternalReferenceMeasurementForMeasurementUnit(unit);
            if (erm != null)
            {
                if (erm.ExternalMaximumReferenceStep)
                {
                    result.Add(CreateExternalMaximumReferenceTypeInfo(unit, false));
                }
                if (erm.ExternalMinimumReferenceStep)
                {
                    result.Add(CreateExternalMinimumReferenceTypeInfo(unit, false));
                }
            }

            IInternalReferenceMeasurement irm = BuildInternalReferenceMeasurementForMeasurementUnit(unit);
            if (irm != null)
            {
                result.Add(CreateInternalReferenceTypeInfo(unit, false));
            }

            return result;
        }

        /// <summary>
        /// External grouping indices below zero fall back to group 0. Example: A with index 1 and B
        /// with index -1 give groups 1 and 0, so they wait for their conditions separately.
        /// </summary>
        protected virtual int GetGroupingIndex(IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType)
        {
            if (referenceMeasurementType == ReferenceMeasurementType.Internal)
            {
                // Always use the same grouping index for all devices and internal reference since all devices
                // use the same internal reference (and therefore all devices have to be measured at the same
                // time)
                return 0;
            }
            else
            {
                if (measurementUnit.ExternalReferenceMeasurementGroupingIndex >= 0)
                {
                    return measurementUnit.ExternalReferenceMeasurementGroupingIndex;
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

        #region reference database handling

        /// <summary>
        /// Rejects UnknownBehaviour and the combined types All and External. Transmission maps
        /// Internal, ExternalMax and ExternalMin to 0, 2 and 4; reflection, absorbance and
        /// fluorescence return 1, 3 and 5 whatever the type. Any other combination reaches the
        /// final throw.
        /// </summary>
        protected static int GetSpectrumSourceCompensationDataIndex(ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior operationBehavior)
        {
            if (operationBehavior == SpectralOperationBehavior.UnknownBehaviour)
            {
                throw new ArgumentException(string.Format("Operation behavior \"{0}\" is not a valid argument for this function!", operationBehavior));
            }

            if (referenceMeasurementType == ReferenceMeasurementType.All || referenceMeasurementType == ReferenceMeasurementType.External)
            {
                throw new ArgumentException(string.Format("Reference measurement typ \"{0}\" is not valid argument. You may use this function with \"{1}\", \"{2}\" or \"{3}\" as parameter!",
                    referenceMeasurementType, ReferenceMeasurementType.ExternalMax, ReferenceMeasurementType.ExternalMin, ReferenceMeasurementType.Internal));
            }

            switch (operationBehavior)
            {
                case SpectralOperationBehavior.Transmission:
                    if (referenceMeasurementType == ReferenceMeasurementType.Internal) return 0;
                    if (referenceMeasurementType == ReferenceMeasurementType.ExternalMax) return 2;
                    if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin) return 4;
                    break;

                case SpectralOperationBehavior.Reflection:
                    return 1;

                case SpectralOperationBehavior.Absorbance:
                    return 3;

                case SpectralOperationBehavior.Fluorescence:
                    return 5;
            }

            throw new ArgumentException(string.Format("Could not determine index for behavior \"{0}\" for reference measurement \"{1}\"", operationBehavior, referenceMeasurementType));
        }

        /// <summary>
        /// Spectral and resistance units get their default result map; any other implementation
        /// throws an ArgumentException.
        /// </summary>
        protected virtual ReferenceResultMap BuildResultMapForMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            ISpectralMeasurementUnit spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (spectralMeasurementUnit != null)
            {
                return ReferenceResultMap.BuildDefaultMap(spectralMeasurementUnit);
            }

            IResistanceMeasurementUnit resistanceMeasurementUnit = measurementUnit as IResistanceMeasurementUnit;
            if (resistanceMeasurementUnit != null)
            {
                return ReferenceResultMap.BuildDefaultMap(resistanceMeasurementUnit);
            }

            throw new ArgumentException("Unsupported implementation of IMeasurementUnit");
        }



        /// <summary>
        /// For an initialized spectral unit, the required-reference state is reset before listeners
        /// hear of the new reference. The event is raised without a try/catch.
        /// </summary>
        protected void InvokeReferenceUpdatedEvent(ReferenceMeasurementResultBase referenceMeasurementResult, bool wasLoaded)
        {
            var imu = MeasurementUnits.FirstOrDefault(m => m.Name == referenceMeasurementResult.MeasurementUnitName) as ISpectralMeasurementUnit;
            if (imu != null && imu.IsInitialized)
            {
                imu.ResetReferenceMeasurementIsRequired();
            }

            ReferenceUpdated?.Invoke(this, new ReferenceUpdatedEventArgs(referenceMeasurementResult, wasLoaded));
        }

        /// <summary>
        /// Only scans marked Invalid fail; any other validity passes.
        /// </summary>
        protected virtual bool VerifyChannelScanIsValid(ChannelScan scans)
        {
            if(scans.Validity == ScanValidity.Invalid)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region public API

        /// <summary>
        /// The SelectMany is lazy and runs when the caller enumerates; ConcurrentDictionary allows
        /// that while other threads change the cache.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> GetReferences()
        {
            return References.Values.SelectMany(rm => rm.Values);
        }

        /// <summary>
        /// Throws for an unknown unit and for a known unit that has no cached references yet.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> GetReferences(string measurementUnitName)
        {
            EnsureMeasurementUnitNameValid(measurementUnitName);

            if (!References.ContainsKey(measurementUnitName))
            {
                throw new InvalidOperationException("No reference data for measurement unit \"" + measurementUnitName + "\"");
            }

            return References[measurementUnitName].Values;
        }

        

        /// <summary>
        /// Without recorded history the lamps are read live; otherwise the newest sample of each
        /// lamp is returned. The unknown-unit error is thrown before the try block, so only errors
        /// from reading are wrapped into a generic Exception carrying the base message.
        /// </summary>
        public IEnumerable<LampInformation> GetLampInformation(string measurementUnitName)
        {
            var measurementUnit = MeasurementUnits.OfType<ISpectralMeasurementUnit>()
                .FirstOrDefault(mu => mu.Name == measurementUnitName);
            if (measurementUnit == null)
            {
                throw new InvalidOperationException("The specified measurement unit \"" + measurementUnitName +
                                                    "\" is not available for checking the lamp referenceStatus!");
            }

            try
            {
                lock (CurrentLampStatus)
                {
                    if (!CurrentLampStatus.ContainsKey(measurementUnitName))
                        return LampInformation.GetLampInformation(measurementUnit);

                    // Last gives the newest sample because CheckLampStates enqueues at the end.
                    return CurrentLampStatus[measurementUnitName].Select(kvp => CurrentLampStatus[measurementUnitName][kvp.Key].Last()).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error checking lamp referenceStatus: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Builds one trend per lamp from its whole queue of up to 1500 samples; a unit without
        /// history gives an empty list.
        /// </summary>
        public IEnumerable<LampInfoTrend> GetLampInfoTrends(string measurementUnitName)
        {
            var measurementUnit = MeasurementUnits.OfType<ISpectralMeasurementUnit>()
                .FirstOrDefault(mu => mu.Name == measurementUnitName);
            if (measurementUnit == null)
            {
                throw new InvalidOperationException("The specified measurement unit \"" + measurementUnitName +
                                                    "\" is not available for retreiving the lamp info trend!");
            }
            try
            {
                lock (CurrentLampStatus)
                {
                    if (!CurrentLampStatus.ContainsKey(measurementUnitName)) return new List<LampInfoTrend>();

                    return
                        CurrentLampStatus[measurementUnitName].Select(
                            kvp => LampInfoTrend.CreateFromItems(measurementUnit, CurrentLampStatus[measurementUnitName][kvp.Key])).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error checking lamp referenceStatus: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Check if automatic referencing is supported by a measurement unit type.
        /// </summary>
        /// <param name="measurementUnitName">The name of the device.</param>
        /// <param name="referenceMeasurementType">The reference measurement div to check.</param>
        /// <returns>true if the measurement method is supported</returns>
        public bool CheckIfAutomaticReferencingIsSupported(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            var muu = EnsureMeasurementUnitNameValid(measurementUnitName);

            var smu = muu as ISpectralMeasurementUnit;
            if (smu != null)
            {
                return CheckSpectralMeasurementUnitForAutoReferencingCapabilities(smu, referenceMeasurementType, ReferencingServiceExecutionContextFlags.Normal);
            }

            IResistanceMeasurementUnit rmu = muu as IResistanceMeasurementUnit;
            if (rmu != null)
            {
                return CheckResistanceMeasurementUnitForAutoreferencingCapabilites(rmu, referenceMeasurementType, ReferencingServiceExecutionContextFlags.Normal);
            }

            return false;
        }

        /// <summary>
        /// Internal and external needs are checked separately and combined with OR. Only the
        /// internal check fills detailedReferenceFlags; the external flags are discarded. Example:
        /// Internal combined with ExternalMin runs the internal check and the external check with
        /// ExternalMin.
        /// </summary>
        public bool CheckIfMeasurementUnitNeedsReferenceMeasurement(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            detailedReferenceFlags = new DetailedReferenceStatusFlags();
            IMeasurementUnit measurementUnit = EnsureMeasurementUnitNameValid(measurementUnitName);

            if (measurementUnit == null || !measurementUnit.IsInitialized)
            {
                return false;
            }

            bool doInternalReferencing = referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal);
            bool doExternalReferencing = referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
                                         referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin);

            bool internalReferenceNeeded = doInternalReferencing &&
                                           CheckIfMeasurementUnitNeedsInternalReferenceMeasurement(measurementUnit, out detailedReferenceFlags);

            // Masking with External keeps only the external bits, so the internal flag never
            // reaches the external check.
            var erFlags = referenceMeasurementType & ReferenceMeasurementType.External;
            bool externalReferenceNeeded = doExternalReferencing &&
                                           CheckIfMeasurementUnitNeedsExternalReferenceMeasurement(measurementUnit, erFlags, out var _);

            return internalReferenceNeeded || externalReferenceNeeded;
        }

		/// <summary>
		/// Gets a list of spectral operation behaviors which match to the given reference measurement type.
		/// </summary>
		/// <param name="spectralMeasurementUnit"></param>
		/// <param name="referenceMeasurementType"></param>
		/// <returns></returns>
		public List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(ISpectralMeasurementUnit spectralMeasurementUnit, ReferenceMeasurementType referenceMeasurementType)
        {
            var spectralOperationBehaviors = new List<SpectralOperationBehavior>();

            IInternalReferenceMeasurement irm;
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                if (InternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out irm))
                {
                    if (((SpectralReferenceMeasurementBase)irm).ReferenceResultMap.ContainsKey(ReferenceMeasurementType.Internal))
                    {
                        spectralOperationBehaviors.AddRange(((SpectralReferenceMeasurementBase)irm).ReferenceResultMap[ReferenceMeasurementType.Internal].GetSpectralOperationBehaviours());
                    }
                }
            }

            IExternalReferenceMeasurement erm;
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
            {
                if (ExternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out erm))
                {
                    if (((SpectralReferenceMeasurementBase)erm).ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMax))
                    {
                        spectralOperationBehaviors.AddRange(((SpectralReferenceMeasurementBase)erm).ReferenceResultMap[ReferenceMeasurementType.ExternalMax].GetSpectralOperationBehaviours());
                    }
                }
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                if (ExternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out erm))
                {
                    if (((SpectralReferenceMeasurementBase)erm).ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMin))
                    {
                        spectralOperationBehaviors.AddRange(((SpectralReferenceMeasurementBase)erm).ReferenceResultMap[ReferenceMeasurementType.ExternalMin].GetSpectralOperationBehaviours());
                    }
                }
            }

            return spectralOperationBehaviors.Distinct().ToList();
        }

        /// <summary>
        /// The first call for a unit stores DateTime.MinValue, so it is allowed at once. Later
        /// calls are blocked for the interval plus 250 ms: with the last notice at 10:00:00 and 5
        /// minutes, the next is allowed after 10:05:00.250. This method never records a time;
        /// SupressUnableToMeasureReferenceSystemEvent does.
        /// </summary>
        protected bool CanInvokeUnableToMeasureReferenceSystemEvent(string measurementUnitName)
        {
            if (!ReferenceNeededLastNotification.ContainsKey(measurementUnitName))
            {
                ReferenceNeededLastNotification.Add(measurementUnitName, new Dictionary<ReferenceMeasurementType, DateTime>());
            }

            if (!ReferenceNeededLastNotification[measurementUnitName].ContainsKey(ReferenceMeasurementType.All))
            {
                ReferenceNeededLastNotification[measurementUnitName].Add(ReferenceMeasurementType.All, DateTime.MinValue);
            }

            if (ReferenceNeededLastNotification[measurementUnitName][ReferenceMeasurementType.All] + TimeSpan.FromMinutes(MissingReferenceWarningIntervalMinutes) + TimeSpan.FromMilliseconds(250) >
                CalrefenDateTime.UtcNow)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates only an entry that CanInvokeUnableToMeasureReferenceSystemEvent has already
        /// created; for any other unit it does nothing.
        /// </summary>
        protected void SupressUnableToMeasureReferenceSystemEvent(string measurementUnitName, DateTime timestamp)
        {
            if (ReferenceNeededLastNotification.ContainsKey(measurementUnitName) && ReferenceNeededLastNotification[measurementUnitName].ContainsKey(ReferenceMeasurementType.All))
            {
                ReferenceNeededLastNotification[measurementUnitName][ReferenceMeasurementType.All] = timestamp;
            }
        }


        /// <summary>
        /// External types get the external text and Internal the internal one; any other type
        /// raises nothing but still returns true when the throttle allows it.
        /// </summary>
        protected virtual bool InvokeUnableToMeasureReferenceSystemEvent(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            if (!CanInvokeUnableToMeasureReferenceSystemEvent(measurementUnitName))
            {
                return false;
            }

            if (referenceMeasurementType == ReferenceMeasurementType.External || referenceMeasurementType == ReferenceMeasurementType.ExternalMax ||
                referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
            {
                InvokeSystemEvent(new LocalizableText("WRN_EXTERNAL_REFERENCE_TOO_OLD {0}", measurementUnitName), LogLevel.Warning, "", true);
            }

            if (referenceMeasurementType == ReferenceMeasurementType.Internal)
            {
                InvokeSystemEvent(new LocalizableText("WRN_INTERNAL_REFERENCE_TOO_OLD {0}", measurementUnitName), LogLevel.Warning, "", true);
            }

            return true;
        }

        protected virtual bool OnExternalReferenceMeasurementRequired(string measurementUnitName)
        {
            return false;
        }

        protected virtual bool OnInternalReferenceMeasurementRequired(string measurementUnitName)
        {
            return false;
        }

        /// <summary>
        /// Returns true if the service is performing a reference measurement.
        /// </summary>
        public bool IsBusy => CurrentCancellationTokenSource != null;

        /// <summary>
        /// Replaced by StartOperation and set to null by EndOperation, both under StartStopSync.
        /// </summary>
        protected CancellationTokenSource CurrentCancellationTokenSource { get; set; }

        /// <summary>
        /// Read by AddReferenceMeasurementToHistory; the constructor sets it to true.
        /// </summary>
        public bool SaveRejectedReferences { get; set; }

        /// <summary>
        /// Returns true at once when idle, because the event starts signaled and EndOperation sets
        /// it again.
        /// </summary>
        public bool WaitUntilOperationCompleted(int timeoutMs)
        {
            // The wait does not hold StartStopSync, so EndOperation can set the event while it
            // waits.
            return OperationComplete.WaitOne(timeoutMs);
        }

		/// <summary>
		/// Does nothing when no operation runs, because the source is null between operations.
		/// </summary>
		public void Cancel()
		{
            CurrentCancellationTokenSource?.Cancel();
		}

        public void DetermineIntegrationTime(string measurementUnitName, bool resetIntegrationTimes)
        {
            DetermineIntegrationTime(measurementUnitName, resetIntegrationTimes, ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Fails if the service is busy, then marks it busy. The target level and tolerance come
        /// from the warning limits: max 80 and min 40 give (80 + 40) / 200 = 0.6 and (80 - 40) /
        /// 200 = 0.2. The finished event is always raised, with results or the caught exception; a
        /// non-spectral unit returns early and raises it with null results and no exception.
        /// </summary>
        public void DetermineIntegrationTime(string measurementUnitName, bool resetIntegrationTimes, ReferencingServiceExecutionContextFlags contextFlags)
        {
            IList<AutoIntegrationTimeAtomicResult> results = null;
            Exception exception = null;

            lock (BusyLock)
            {
                try
                {
                    EnsureNotWorkingAndInitialized();
                    StartOperation();

                    var smu = EnsureMeasurementUnitNameValid(measurementUnitName) as ISpectralMeasurementUnit;
                    if (smu == null)
                    {
                        return;
                    }

                    EnsureMeasurementUnitReady(smu);

                    var optimalLevelPercent = (smu.ReferenceVerification.WarningMaxSignalLevelPercent + smu.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;
                    var tolerancePercent = (smu.ReferenceVerification.WarningMaxSignalLevelPercent - smu.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;

                    // -1 turns off the multiple constraint, 20 is the timeout in seconds, all
                    // channel types are adjusted and antiSol is true.
                    results = ExecuteIntegrationTimeDetermination(smu, optimalLevelPercent, tolerancePercent, -1, 20, contextFlags,
                        CurrentCancellationTokenSource.Token, resetIntegrationTimes, out _, SpectralMeasurementChannelType.All, true);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    EndOperation();

                    try
                    {
                        AutoIntegrationTimeFinished?.Invoke(this, new AutoIntegrationTimeFinishedEventArgs(measurementUnitName, exception)
                        {
                            Results = results != null ? results.ToArray() : null
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(Name, "Error invoking \"AutoIntegrationTimeFinished\": " + ex.GetBaseException().Message);
                    }
                }
            }
        }

        protected virtual bool CheckIfAllReferencesAreValid()
        {
            return CheckIfAllSpectralReferencesAreValid(MeasurementUnits.OfType<ISpectralMeasurementUnit>().ToList()) &&
                   CheckIfAllResistanceReferencesAreValid(MeasurementUnits.OfType<IResistanceMeasurementUnit>().ToList());
        }

        /// <summary>
        /// Stops at the first spectral unit that reports missing behaviours for its requested
        /// compensations.
        /// </summary>
        protected virtual bool CheckIfAllSpectralReferencesAreValid(List<ISpectralMeasurementUnit> spectralMeasurementUnits)
        {
            foreach (var smu in spectralMeasurementUnits)
            {
                var missingBehaviors = new List<SpectralOperationBehavior>();
                var unitParameter = smu.GetUnitParameter();
                smu.CheckNormalizationCanBeDone(missingBehaviors, smu.RequestedCompensations, unitParameter);
                if (missingBehaviors.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual bool CheckIfAllResistanceReferencesAreValid(List<IResistanceMeasurementUnit> resistanceMeasurementUnits)
        {
            return true;
        }

        protected virtual bool CheckResistanceMeasurementUnitForAutoreferencingCapabilites(IResistanceMeasurementUnit rmu, ReferenceMeasurementType referenceMeasurementType,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            return false;
        }

        /// <summary>
        /// Each requested flag is checked against the behaviours of its result map. The Manual
        /// context disables automatic minimum and internal referencing but not maximum, and an
        /// internal reference with no behaviours is never automatic. Example: ExternalMax on a
        /// reflection unit without automatic white gives false.
        /// </summary>
        private bool CheckSpectralMeasurementUnitForAutoReferencingCapabilities(ISpectralMeasurementUnit smu, ReferenceMeasurementType referenceMeasurementType,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
            {
                var behaviors = GetOperationBehaviorsForReferenceMeasurementType(smu, ReferenceMeasurementType.ExternalMax);
                if (behaviors.Contains(SpectralOperationBehavior.Reflection) && !CheckSpectralMeasurementUnitAutoMaximum(smu))
                {
                    return false;
                }
                if (behaviors.Contains(SpectralOperationBehavior.Transmission) && !CheckSpectralMeasurementUnitAutoDark(smu))
                {
                    return false;
                }
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                var behaviors = GetOperationBehaviorsForReferenceMeasurementType(smu, ReferenceMeasurementType.ExternalMin);
                if ((behaviors.Contains(SpectralOperationBehavior.Absorbance) && !CheckSpectralMeasurementUnitAutoMinimum(smu)) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual))
                {
                    return false;
                }
                if ((behaviors.Contains(SpectralOperationBehavior.Transmission) && !CheckSpectralMeasurementUnitAutoDark(smu)) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual))
                {
                    return false;
                }
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                var behaviors = GetOperationBehaviorsForReferenceMeasurementType(smu, ReferenceMeasurementType.Internal);
                if ((behaviors.Contains(SpectralOperationBehavior.Transmission) && !CheckSpectralMeasurementUnitAutoDark(smu)) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual) || !behaviors.Any())
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual bool CheckSpectralMeasurementUnitAutoMaximum(ISpectralMeasurementUnit smu)
        {
            return smu.AutoWhiteReference;
        }

        protected virtual bool CheckSpectralMeasurementUnitAutoMinimum(ISpectralMeasurementUnit smu)
        {
            return smu.AutoBlackReference;
        }

        /// <summary>
        /// A single-beam reflection unit whose measuring beam cannot be switched uses its black
        /// capability for dark references.
        /// </summary>
        protected virtual bool CheckSpectralMeasurementUnitAutoDark(ISpectralMeasurementUnit smu)
        {
            if (smu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
            {
                return CheckSpectralMeasurementUnitAutoMinimum(smu);
            }

            return smu.AutoDarkReference;
        }

        /// <summary>
        /// Internal gives the "(updated)" suffix; ExternalMin gives "(for Black)" on a bypass
        /// channel or for behaviours other than reflection and absorbance; everything else gives an
        /// empty string, so the return type mixes LocalizableText and string.
        /// </summary>
        protected static object GetLocalizedReferenceMeasurementTypeSuffix(ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType)
        {
            if (referenceMeasurementType == ReferenceMeasurementType.Internal)
            {
                return new LocalizableText(false, " {0}", "(updated)".ToLocalizableText());
            }

            if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
            {
                if (spectralChannelType == SpectralMeasurementChannelType.Bypass)
                {
                    return new LocalizableText(false, " {0}", "(for Black)".ToLocalizableText());
                }

                if (spectralOperationBehavior != SpectralOperationBehavior.Reflection && spectralOperationBehavior != SpectralOperationBehavior.Absorbance)
                {
                    return new LocalizableText(false, " {0}", "(for Black)".ToLocalizableText());
                }
            }

            return "";
        }

        /// <summary>
        /// Bypass channels are shown as "internal"; unknown types fall back to their description
        /// attribute.
        /// </summary>
        protected static LocalizableText GetLocalizedChannelTypeString (SpectralMeasurementChannelType spectralChannelType)
        {
            switch (spectralChannelType)
            {
                case SpectralMeasurementChannelType.Reflection:
                    return "Reflection".ToLocalizableText();
                case SpectralMeasurementChannelType.Transmission:
                    return "Transmission".ToLocalizableText();
                case SpectralMeasurementChannelType.Bypass:
                    return "internal".ToLocalizableText();
                case SpectralMeasurementChannelType.All:
                    return "Unspecified".ToLocalizableText();
                default:
                    return spectralChannelType.GetDescription().ToLocalizableText();
            }
        }

        #region Adjustment

        /// <summary>
        /// Stores the <see cref="UnitParameter"/> and pushes them to the given <paramref name="measurementUnit"/>.
        /// </summary>
        /// <param name="measurementUnit"></param>
        private void PushUnitParameter(IMeasurementUnit measurementUnit)
        {
            // Takes a snapshot of the unit's current parameters and pushes it onto the unit's
            // stack, creating the stack on first use.
            var key = measurementUnit.Name;
            if (key == null || PushedUnitParameter == null)
                throw new Exception("Cannot push unit parameters.");

            var up = measurementUnit.GetUnitParameter();
            PushedUnitParameter.AddOrUpdate(key, k => PushAddUnitParameter(up), (k, s) => PushUpdateUnitParameter(s, up));
        }

        private static Stack<UnitParameter> PushUpdateUnitParameter(Stack<UnitParameter> stack, UnitParameter unitParameter)
        {
            stack.Push(unitParameter);
            return stack;
        }

        private static Stack<UnitParameter> PushAddUnitParameter(UnitParameter up)
        {
            var stack = new Stack<UnitParameter>();
            stack.Push(up);
            return stack;
        }

        /// <summary>
        /// Restores the stored <see cref="UnitParameter"/> for the given <paramref name="measurementUnit"/> and removes
        /// it from the dictionary.
        /// </summary>
        /// <param name="measurementUnit"></param>
        /// <param name="resetIntegrationTime"></param>
        /// <param name="antisolarisation"></param>
        private void PopUnitParameter(IMeasurementUnit measurementUnit, bool resetIntegrationTime, bool antisolarisation)
        {
            // Pops the newest snapshot and applies it by unit type. A missing or empty stack
            // throws, so every pop needs an earlier push.
            var key = measurementUnit.Name;
            if (!PushedUnitParameter.TryGetValue(key, out var stack))
                throw new Exception("Measurement unit " + key + " not known.");

            if (!stack.Any())
                throw new Exception("Could not pop unit parameter for measurement unit " + key + ".");

            var pushedUnitParameters = stack.Pop();

            // The popped parameter is cast with as; the spectral and resistance branches are
            // separate ifs, so a unit of both kinds receives both.
            if (measurementUnit is ISpectralMeasurementUnit smu &&
                PushedUnitParameter.ContainsKey(key) && PushedUnitParameter[key] != null)
            {
                var pushedSpectralUnitParameter = pushedUnitParameters as SpectralUnitParameter;
                PopSpectralUnitParameter(smu, pushedSpectralUnitParameter, resetIntegrationTime ,antisolarisation);
            }

            if (measurementUnit is IResistanceMeasurementUnit rmu &&
                PushedUnitParameter.ContainsKey(measurementUnit.Name) && PushedUnitParameter[measurementUnit.Name] != null)
            {
                var pushedResistanceUnitParameter = pushedUnitParameters as GarmerioResistanceUnitParameter;
                PopResistanceUnitParameter(rmu, pushedResistanceUnitParameter);
            }
        }
		#endregion

		/// <summary>
		/// Determines the optimal integration times for spectral source types of a
		/// given measurement unit. The integration time will be adjusted to mce spectrum
		/// source itegration time.
		/// </summary>
		/// <example>
		/// Use <see cref="optimalLevelPercent"/> = 0.60, <see cref="tolerancePercent"/> = 0.20 if
		/// channel is to be measured in white condition. After this, compensations may still be measured
		/// for STEP=100%, BAND=-20%, BAND=-60%.
		/// </example>
		/// <example>
		/// Use <see cref="optimalLevelPercent"/> = 0.20, <see cref="tolerancePercent"/> = 0.15 if
		/// channel is to be measured in white condition. After this, no compensations may be taken.
		/// </example>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="optimalLevelPercent">Level of the saturation: 0.0-1.0</param>
		/// <param name="tolerancePercent">Tolerance of the saturation: 0.0-1.0</param>
		/// <param name="integrationTimeMultiple">Force integration time to be multiple of this value (use -1 to disable)</param>
		/// <param name="timeoutSeconds">The number of seconds after which an <see cref="System.InvalidOperationException"/> is thrown on timeout.</param>
		/// <param name="contextFlags"></param>
		/// <param name="token"></param>
		protected List<AutoIntegrationTimeAtomicResult> ExecuteIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit, double optimalLevelPercent, double tolerancePercent,
            double integrationTimeMultiple,
			long timeoutSeconds, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken token, bool resetIntegrationTime, out bool isModified, SpectralMeasurementChannelType channelType, bool antiSol, bool forceSample = false)
		{
			// Locks the unit's SyncRoot for the whole run, so no other caller that uses it can
			// read in between. Parameters are pushed, every selected channel type is adjusted in
			// turn, dependent modules are aligned, and the result is applied; the finally block
			// then pops the snapshot, which keeps or resets the new integration times.
			var syncObject = ((SpectralMeasurementUnitBase)measurementUnit).SyncRoot;
            // A probe is requested when forced or when the context asks for one; the flag is
            // passed to the unit's own determination.
            var ask = forceSample || contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe);
			lock (syncObject)
			{
				isModified = false;

				if (measurementUnit == null)
				{
					return null;
				}

				var result = new List<AutoIntegrationTimeAtomicResult>();
				// Only channel types present on the unit are adjusted, in the fixed order given by
				// the ordering method.
				var originalSpectralTypes = measurementUnit.SpectrumSources.Select(sp => sp.SpectralType).Distinct().ToArray();
				var spectralTypes =
					GetOrderedSpectralTypesForIntegrationTimeDetermination(originalSpectralTypes);

				try
				{
					PushUnitParameter(measurementUnit);
					ActionBeforeIntegrationTimeDetermination(measurementUnit, contextFlags, token);

					foreach (var spectralMeasurementChannelType in spectralTypes)
					{
						if (channelType == SpectralMeasurementChannelType.All || spectralMeasurementChannelType == channelType)
						{
							token.ThrowIfCancellationRequested();

							// Forwards each read to AutoIntegrationTimeUpdate; the handler is
							// removed in the finally block so it does not outlive this channel.
							MeasurementUnitDataEvent dataReadHandler = (sender, data) => { InvokeAutoIntegrationTimeUpdate(data); };
							try
							{
								measurementUnit.DataReadEvent += dataReadHandler;
								measurementUnit.TriggerMode = TriggerMode.None;
								measurementUnit.ReadMode = ReadMode.Single;

								ActionBeforeIntegrationTimeDetermination(measurementUnit, spectralMeasurementChannelType, contextFlags, token);


                                token.ThrowIfCancellationRequested();
								
                                Logger.Information(measurementUnit.Name, $"Adjusting integration time in referencing service for {measurementUnit.Name} ({spectralMeasurementChannelType})...");
                                // ignoreSignalLevel is true, so only an unstable signal or a
                                // timeout stops the run. isModified is overwritten for each
                                // channel type, so it reflects the last one adjusted.
                                ThrowIfError(measurementUnit.DetermineIntegrationTime(spectralMeasurementChannelType, optimalLevelPercent,
                                                tolerancePercent, integrationTimeMultiple, timeoutSeconds, out isModified, antiSol, ask), true);
                                var currentUnitParameter = measurementUnit.GetUnitParameter().ToSpectralUnitParameter();
								
								// Adds one result per module of this channel type, with the time
								// the unit now holds.
								result.AddRange(currentUnitParameter.ModuleParameters
									.Where(mp => mp.ModuleType == spectralMeasurementChannelType)
									.Select(sp => new AutoIntegrationTimeAtomicResult
									{
										ChannelType = spectralMeasurementChannelType,
										IntegrationTimeMs = sp.IntegrationTime.Value,
										Range = sp.SpectralRange
									}));

								ProcessIntegrationTimeDeterminationResults(result);
							}
							finally
							{
								measurementUnit.DataReadEvent -= dataReadHandler;
								try
								{
									// A failing StopReading is only logged, so the after-channel
									// hook still runs.
									measurementUnit.StopReading();
								}
								catch (Exception ex)
								{
									Logger.Error(Name, "Error stopping reading: " + ex.Message);
								}

								ActionAfterIntegrationTimeDetermination(measurementUnit, spectralMeasurementChannelType, contextFlags);
							}
						}
					}

					// There are not necessarily values for all given modules in the result!
					var spectralUnitParameterAfterAutoIntegration = measurementUnit.GetUnitParameter().ToSpectralUnitParameter();
					// Dependent modules are only aligned when all channel types were adjusted
					// together.
					if (channelType == SpectralMeasurementChannelType.All)
					{
						spectralUnitParameterAfterAutoIntegration.AdjustIntegrationTimesOfDependentModules();
					}

					foreach (var spectrumSource in spectralUnitParameterAfterAutoIntegration.ModuleParameters)
					{
						foreach (var linkedSpectrumSource in spectrumSource.LinkedSpectrumSources)
						{
							// Result entries of linked modules are matched by channel type and
							// spectral range and take the adjusted time, so the returned list
							// matches what gets applied.
							var dependentSpectrumSource = spectralUnitParameterAfterAutoIntegration.ModuleParameters[linkedSpectrumSource];
							var autoIntegrationResult = result.FirstOrDefault(ar =>
								ar.ChannelType == dependentSpectrumSource.ModuleType && ar.Range == dependentSpectrumSource.SpectralRange);
							if (autoIntegrationResult != null)
							{
								autoIntegrationResult.IntegrationTimeMs = dependentSpectrumSource.IntegrationTime.Value;
							}
						}
					}

                    // Applied before the pop, so PopSpectralUnitParameter reads these times when
                    // it keeps them.
                    measurementUnit.SetUnitParameter(spectralUnitParameterAfterAutoIntegration);
				}
				finally
				{
					ActionAfterIntegrationTimeDetermination(measurementUnit, contextFlags, token);
					PopUnitParameter(measurementUnit, resetIntegrationTime, antiSol);
				}

				return result;
			}
		}

        /// <summary>
        /// Fixed order Reflection, Bypass, Transmission; other types are dropped. Example: an input
        /// of Transmission and Reflection gives Reflection, then Transmission.
        /// </summary>
        private static SpectralMeasurementChannelType[] GetOrderedSpectralTypesForIntegrationTimeDetermination(SpectralMeasurementChannelType[] spectralTypes)
        {
            var tmpList = new List<SpectralMeasurementChannelType>();
            if (spectralTypes.Contains(SpectralMeasurementChannelType.Reflection))
            {
                tmpList.Add(SpectralMeasurementChannelType.Reflection);
            }
            if (spectralTypes.Contains(SpectralMeasurementChannelType.Bypass))
            {
                tmpList.Add(SpectralMeasurementChannelType.Bypass);
            }
            if (spectralTypes.Contains(SpectralMeasurementChannelType.Transmission))
            {
                tmpList.Add(SpectralMeasurementChannelType.Transmission);
            }
            return tmpList.ToArray();
        }

		protected virtual void ActionBeforeIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
        }

        protected virtual void ActionAfterIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
        }


		/// <summary>
		/// Does something with the integration time determination result, e.g. shutting down LED or something else.
		/// </summary>
		/// <param name="result">the integration time per spectral type</param>
		protected virtual void ProcessIntegrationTimeDeterminationResults(List<AutoIntegrationTimeAtomicResult> result)
        {
        }

        /// <summary>
        /// Invoke <see cref="AutoIntegrationTimeUpdate"/>
        /// </summary>
        /// <param name="data"></param>
        private void InvokeAutoIntegrationTimeUpdate(ChannelScan data)
        {
            // Returns early without subscribers so no channel arrays are built; otherwise one
            // event per spectral channel of the scan.
            if (AutoIntegrationTimeUpdate == null) return;

            foreach (var spectrum in data.GetSpectralChannelDataArray().Select(scans => scans.Data))
            {
                AutoIntegrationTimeUpdate?.Invoke(this, new AutoIntegrationTimeUpdateEventArgs(spectrum, Name));
            }
        }

		/// <summary>
		/// Throws an exception of the given integration determination result.
		/// </summary>
		/// <param name="integrationDeterminationResultCode"></param>
		/// <param name="ignoreSignalLevel">if <code>true</code> only not stable and timeout result will throw an exception</param>
		protected static void ThrowIfError(int integrationDeterminationResultCode, bool ignoreSignalLevel)
        {
            // Codes -2 and -3 throw only when the signal level is not ignored, -4 and -5 always
            // throw, and any other code passes.
            switch (integrationDeterminationResultCode)
            {
                case -2:
                    if (!ignoreSignalLevel) throw new InvalidOperationException("Could not determine integration time: Too much energy!");
                    break;

                case -3:
                    if (!ignoreSignalLevel) throw new InvalidOperationException("Could not determine integration time: Insufficient energy!");
                    break;

                case -4:
                    throw new InvalidOperationException("Could not determine integration time: Signal not stable!");

                case -5:
                    throw new InvalidOperationException("Could not determine integration time: Timeout!");
            }
        }

		/// <summary>
		/// Saves only spectral results, only when a history service was found in OnInit, and
		/// rejected ones only when SaveRejectedReferences is set. Storage failures are logged so
		/// that evaluation goes on.
		/// </summary>
		protected void AddReferenceMeasurementToHistory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            if (ReferenceHistoryService == null)
            {
                return;
            }

            if (!(referenceMeasurementResult is SpectralReferenceMeasurementResult))
            {
                return;
            }

            if (!SaveRejectedReferences && !referenceMeasurementResult.Used)
            {
                return;
            }

            try
            {
                ReferenceHistoryService.AddToHistory(referenceMeasurementResult);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error saving reference measurement in history: " + ex.Message);
            }
        }

		protected virtual void WaitForTransmissionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            // Do nothing, but could be overriden (e.g. user has to press a button on the device)
        }

        protected virtual void WaitForReflectionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            // Do nothing, but could be overriden (e.g. user has to press a button on the device)
        }

        protected virtual void WaitForBlack(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            // Do nothing, but could be overriden (e.g. user has to press a button on the device)
        }

        [Obsolete("In der Form obsolet, muss für Traverse in irgendeiner Form wieder gangbar gemacht werden")]
        protected virtual void BeforeBeginningReferenceMeasurement(IEnumerable<IMeasurementUnit> measurementUnits, ReferenceMeasurementType referenceMeasurementType,
            CancellationToken token, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Do nothing, but could be overriden (e.g. user has to press a button on the device)
        }

        /// <summary>
        /// Takes the single entry of newValue and writes it into the existing inner dictionary,
        /// replacing the same type. The old instance is returned so the cache keeps its dictionary;
        /// an empty newValue makes First throw.
        /// </summary>
        protected static ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> AddOrUpdateReferenceMeasurement(
            ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> oldValue,
            ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> newValue)
        {
            var referenceMeasurementType = newValue.Keys.First();
            var refMeas = newValue[referenceMeasurementType];
            oldValue.AddOrUpdate(referenceMeasurementType, refMeas, (key, oValue) => refMeas);
            return oldValue;
        }

        /// <summary>
        /// Override to read in another way; the base only forwards to the unit's Read.
        /// </summary>
        protected virtual ChannelScan ReadSpectralMeasurementUnit(ISpectralMeasurementUnit measurementUnit)
        {
            return measurementUnit.Read();
        }

        #endregion public API

        #region cyclic reference checking

        /// <summary>
        /// One minute; OnInit passes it through the clamping setter.
        /// </summary>
        protected virtual int GetDefaultReferenceCheckIntervalMs()
        {
            return 60000;
        }

        /// <summary>
        /// Assigning the current value does nothing; any other value goes through
        /// SetCyclicReferenceCheckIntervalMs.
        /// </summary>
        public int CyclicReferenceCheckIntervalMs
        {
            get { return _cyclicReferenceCheckIntervalMs; }
            set
            {
                if (value == _cyclicReferenceCheckIntervalMs) return;

                SetCyclicReferenceCheckIntervalMs(value);
            }
        }

        /// <summary>
        /// -1 is stored as is; everything else is clamped. Example: 5000 becomes 10000, 0 or -2
        /// become 10000, and 7200000 becomes 3600000.
        /// </summary>
        private void SetCyclicReferenceCheckIntervalMs(int value)
        {
            lock (this)
            {
                // No reference-check task is started here.
                if (CyclicReferenceCheckTask != null) CyclicReferenceCheckTaskCancellationTokenSource.Cancel();

                _cyclicReferenceCheckIntervalMs = value;
                if (_cyclicReferenceCheckIntervalMs == -1)
                    return; // Timer is not started automatically!

                // Ensure boundaries
                _cyclicReferenceCheckIntervalMs = Math.Max(_cyclicReferenceCheckIntervalMs, 10_000);   // 10 s
                _cyclicReferenceCheckIntervalMs = Math.Min(_cyclicReferenceCheckIntervalMs, 3_600_000); // 1 h
            }
        }

        /// <summary>
        /// Base version only writes a trace entry.
        /// </summary>
        protected virtual void OnCyclicReferenceCheckFinished()
        {
            Logger.Trace(Name, "Finished cylcic reference check...");
        }
        #endregion

        #region cyclic lamp checking
        /// <summary>
        /// Default interval of the cyclic lamp check.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetDefaultLampCheckIntervalMs()
        {
            // The lower bound of the setter is the same 2500, so the default passes unchanged.
            return 2500;
        }

        /// <summary>
        /// Sets the amount of time used for the cyclic lamp checking. Default is 2500ms. Valid values are -1 to disable the cyclic
        /// checking, otherwise the value will be limited to 2500ms - 1h.
        /// </summary>
        public int CyclicLampCheckIntervalMs
        {
            get { return _cyclicLampCheckIntervalMs; }
            set
            {
                // The setter returns early only when the value is unchanged and the task is still
                // running; the same value restarts a loop that has ended.
                if (value == _cyclicLampCheckIntervalMs && CyclicLampCheckTask != null && !CyclicLampCheckTask.IsCompleted) return;

                lock (this)
                {
                    // The old loop is cancelled first, so at most one lamp loop keeps running;
                    // with -1 it stays stopped.
                    if (CyclicLampCheckTask != null) CyclicLampCheckTaskCancellationTokenSource.Cancel();

                    _cyclicLampCheckIntervalMs = value;
                    if (_cyclicLampCheckIntervalMs == -1)
                        return; // Timer is not started automatically!

                    // Ensure boundaries
                    _cyclicLampCheckIntervalMs = Math.Max(_cyclicLampCheckIntervalMs, 2500);   // 2,5 s
                    _cyclicLampCheckIntervalMs = Math.Min(_cyclicLampCheckIntervalMs, 3_600_000); // 1 h

                    // Create cancellation token for task
                    CyclicLampCheckTaskCancellationTokenSource = new CancellationTokenSource();

                    // Start task
                    CyclicLampCheckTask = Task.Factory.StartNew(() => CyclicLampCheckTaskProc(CyclicLampCheckTaskCancellationTokenSource.Token),
                        CyclicLampCheckTaskCancellationTokenSource.Token);
                }
            }
        }

        #region temperature database handling
        /// <summary>
        /// A do-while: the first check runs at once, and each later one follows after the interval
        /// or stops when cancelled. The interval is read before each wait, and exceptions are
        /// logged so the loop keeps running.
        /// </summary>
        private void CyclicLampCheckTaskProc(CancellationToken cancellationToken)
        {
            do
            {
                lock (BackgroundTaskAntiStressLock)
                {
                    try
                    {
                        CheckLampStates();
                        OnCyclicLampCheckFinished();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex);
                    }
                }
            } while (!cancellationToken.WaitHandle.WaitOne(_cyclicLampCheckIntervalMs));
        }

        /// <summary>
        /// Adds one sample per lamp of each initialized spectral unit and drops the oldest above
        /// 1500. At 2500 ms that keeps about 3750 s, roughly 62 minutes, of history per lamp. A
        /// failing unit is logged and skipped.
        /// </summary>
        protected virtual void CheckLampStates()
        {
            foreach (ISpectralMeasurementUnit mu in MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                try
                {
                    lock (CurrentLampStatus)
                    {
                        if (!mu.IsInitialized) continue;
                        var currentLampStates = LampInformation.GetLampInformation(mu);

                        if (!CurrentLampStatus.ContainsKey(mu.Name)) CurrentLampStatus[mu.Name] = new Dictionary<Guid, Queue<LampInformation>>();
                        var statusDict = CurrentLampStatus[mu.Name];

                        foreach (var lampInformation in currentLampStates)
                        {
                            if (!statusDict.ContainsKey(lampInformation.ComposableUniqueId))
                                statusDict.Add(lampInformation.ComposableUniqueId, new Queue<LampInformation>());
                            var currentLampQueue = statusDict[lampInformation.ComposableUniqueId];
                            currentLampQueue.Enqueue(lampInformation);
                            if (currentLampQueue.Count > 1500) currentLampQueue.Dequeue();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Debounces over the three newest samples of each lamp: a warning needs all three to
        /// agree, and lamps with fewer samples are skipped. Temperature goes to error when all
        /// three are too high, to warning when all three are high, and otherwise clears the
        /// suppressions so a later episode warns again. Example: High, TooHigh, High matches
        /// neither and clears.
        /// </summary>
        protected virtual void OnCyclicLampCheckFinished()
        {
            lock (CurrentLampStatus)
            {
                foreach (var lampStatus in CurrentLampStatus)
                {
                    var measurementUnitName = lampStatus.Key;
                    var muu = MeasurementUnits.FirstOrDefault(x => x.Name == measurementUnitName) as ISpectralMeasurementUnit;
                    if (muu != null)
                    {
                        foreach (var lampStatusOfLamp in lampStatus.Value)
                        {
                            const int DEBOUNCE_SAMPLES = 3;
                            // Reverse puts the newest sample first, so First below gives the
                            // latest one.
                            var lastItems = lampStatusOfLamp.Value?.Reverse().Take(DEBOUNCE_SAMPLES).ToArray();
                            if (lastItems != null && lastItems.Length >= DEBOUNCE_SAMPLES)
                            {
                                if (lastItems.All(i => i.LampLifetimeState != LampLifetimeState.LampOk))
                                    InvokeLampLifeTimeWarningEvent(muu, lastItems.First());

                                if (lastItems.All(i => i.LampElectricCurrentState == LampElectricCurrentState.LampCurrentIsTooLow || i.LampElectricCurrentState == LampElectricCurrentState.LampCurrentIsTooHigh))
                                    InvokeLampCurrentWarningEvent(muu, lastItems.First());

                                if (lastItems.All(i => i.LampTemperatureState == LampTemperatureState.LampTemperatureIsTooHigh))
                                    InvokeLampTemperatureErrorEvent(muu, lastItems.First());
                                else if (lastItems.All(i => i.LampTemperatureState == LampTemperatureState.LampTemperatureIsHigh))
                                    InvokeLampTemperatureWarningEvent(muu, lastItems.First());
                                else
                                    ResetLampTemperatureInformation(muu);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both too low and too high pass the debounce, but only a too low current raises an event
        /// here. The suppression id is added first, so the warning is shown once until
        /// ResetLampInformation clears it; the text depends on whether the unit has a current
        /// device profile.
        /// </summary>
        protected virtual bool InvokeLampCurrentWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            var invoked = false;
            var suppressionId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            var measurementUnitName = measurementUnit.Name;

            if (!_lampCurrentSuppressError.Contains(suppressionId))
            {
                if (lastLampStatus.LampElectricCurrentState == LampElectricCurrentState.LampCurrentIsTooLow)
                {
                    _lampCurrentSuppressError.Add(suppressionId);

                    if (!string.IsNullOrEmpty((measurementUnit as SpectralMeasurementUnitBase)?.GetCurrentDeviceProfile()))
                    {
                        InvokeSystemEvent(new LocalizableText("WRN_LAMP_CURRENT_DRAIN_TOO_LOW {0}", measurementUnitName), LogLevel.Warning, measurementUnitName, true);
                    }
                    else
                    {
                        InvokeSystemEvent(new LocalizableText("WRN_LAMP_CURRENT_DRAIN_TOO_LOW_NO_SPARE {0}", measurementUnitName), LogLevel.Warning, measurementUnitName, true);
                    }

                    invoked = true;
                }
            }

            return invoked;
        }

        /// <summary>
        /// Shown once per unit and profile until the suppression is cleared; the system event uses
        /// the service name as its category.
        /// </summary>
        protected virtual bool InvokeLampTemperatureWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            var suppressionId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            if (lastLampStatus.LampTemperatureState != LampTemperatureState.LampTemperatureIsHigh || _lampTemperatureSuppressWarning.Contains(suppressionId))
            {
                return false;
            }

            _lampTemperatureSuppressWarning.Add(suppressionId);
            InvokeSystemEvent(new LocalizableText("WRN_LAMP_TEMPERATURE_HIGH {0}", measurementUnit.Name), LogLevel.Warning, Name, true);
            return true;
        }

        /// <summary>
        /// Same single-shot rule for the error level, with its own suppression list, so the warning
        /// and the error can each be raised once.
        /// </summary>
        protected virtual bool InvokeLampTemperatureErrorEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            var suppressionId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            if (lastLampStatus.LampTemperatureState != LampTemperatureState.LampTemperatureIsTooHigh || _lampTemperatureSuppressError.Contains(suppressionId))
            {
                return false;
            }

            _lampTemperatureSuppressError.Add(suppressionId);
            InvokeSystemEvent(new LocalizableText("ERR_LAMP_TEMPERATURE_TOO_HIGH {0}", measurementUnit.Name), LogLevel.Error, Name, true);
            return true;
        }

        /// <summary>
        /// The key is the plain concatenation of unit name and profile name.
        /// </summary>
        private static string GetLampWarnSupressionId(string measurementUnitName, string profileName)
        {
            return measurementUnitName + profileName;
        }

        /// <summary>
        /// A lamp that has to be changed warns once per band through
        /// IsLampHasToChangeWarningInvoked; an expired lamp warns once per lamp id for the life of
        /// the process, with a text that depends on the device profile. Other states raise nothing.
        /// </summary>
        protected virtual void InvokeLampLifeTimeWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            var measurementUnitName = measurementUnit.Name;

            switch (lastLampStatus.LampLifetimeState)
            {
                case LampLifetimeState.LampHasToChange:
                    if (!IsLampHasToChangeWarningInvoked(lastLampStatus.ComposableUniqueId, lastLampStatus.CurrentLifetimeHours, lastLampStatus.MaximumLifetimeHours))
                    {
                        InvokeSystemEvent(new LocalizableText("WRN_CHANGE_LAMP {0}", measurementUnitName), LogLevel.Warning, Name, true);
                    }
                    break;

                case LampLifetimeState.LampLifeTimeIsExpired:
                    if (!IsExpiredLampLifetimeWarningInvoked(lastLampStatus.ComposableUniqueId))
                    {
                        if (!string.IsNullOrEmpty((measurementUnit as SpectralMeasurementUnitBase)?.GetCurrentDeviceProfile()))
                        {
                            InvokeSystemEvent(new LocalizableText("WRN_LAMP_LIFETIME_EXPIRED {0}", measurementUnitName), LogLevel.Warning, Name, true);
                        }
                        else
                        {
                            InvokeSystemEvent(new LocalizableText("WRN_LAMP_LIFETIME_EXPIRED_NO_SPARE {0}", measurementUnitName), LogLevel.Warning, Name, true);
                        }
                    }
                    break;
            }
        }

        #endregion


        /// <summary>
        /// 20 seconds, which lies within the setter's range of 2500 to 3600000.
        /// </summary>
        protected virtual int GetDefaultTemperatureUpdateIntervalMs()
        {
            return 20000;
        }

        public int CyclicTemperatureUpdateIntervalMs
        {
            get { return _cyclicTemperatureUpdateIntervalMs; }
            set
            {
                // Same early return as the lamp setter: unchanged value and a running task.
                if (value == _cyclicTemperatureUpdateIntervalMs && CyclicTemperatureUpdateTask != null && !CyclicTemperatureUpdateTask.IsCompleted) return;

                lock (this)
                {
                    if (CyclicTemperatureUpdateTask != null) CyclicTemperatureUpdateTaskCancellationTokenSource.Cancel();

                    _cyclicTemperatureUpdateIntervalMs = value;
                    if (_cyclicTemperatureUpdateIntervalMs == -1)
                        return; // Timer is not started automatically!

                    // Ensure boundaries
                    _cyclicTemperatureUpdateIntervalMs = Math.Max(_cyclicTemperatureUpdateIntervalMs, 2500);   // 2,5 s
                    _cyclicTemperatureUpdateIntervalMs = Math.Min(_cyclicTemperatureUpdateIntervalMs, 3_600_000); // 1 h

                    // Create cancellation token for task
                    CyclicTemperatureUpdateTaskCancellationTokenSource = new CancellationTokenSource();

                    // Start task
                    CyclicTemperatureUpdateTask = Task.Factory.StartNew(() => CyclicTemperatureUpdateTaskProc(CyclicTemperatureUpdateTaskCancellationTokenSource.Token),
                        CyclicTemperatureUpdateTaskCancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Runs once at start and then after each interval; it shares the anti-stress lock with the
        /// lamp loop.
        /// </summary>
        private void CyclicTemperatureUpdateTaskProc(CancellationToken cancellationToken)
        {
            do
            {
                lock (BackgroundTaskAntiStressLock)
                {
                    try
                    {
                        UpdateTemperatures();
                        OnCyclicTemperatureUpdateFinished();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex);
                    }
                }
            } while (!cancellationToken.WaitHandle.WaitOne(_cyclicTemperatureUpdateIntervalMs));
        }

		/// <summary>
		/// Uninitialized units and units without delta-temperature verification are skipped; a
		/// failing unit is logged and the loop moves on.
		/// </summary>
		public virtual void UpdateTemperatures()
        {
            foreach (var mu in MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                try
                {
                    if (!mu.IsInitialized)
                    {
                        continue;
                    }

                    // No Tempcheck, no measurement
                    if (!mu.VerifyDeltaTemperature)
                    {
                        continue;
                    }

                    mu.RefreshTemperatures();
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex);
                }
            }
        }

        protected virtual void OnCyclicTemperatureUpdateFinished()
        {
        }
        #endregion

        #region lifecycle
        /// <summary>
        /// Created by the CyclicTemperatureUpdateIntervalMs setter and waited for in OnDeinit.
        /// </summary>
        protected Task CyclicTemperatureUpdateTask;
        protected CancellationTokenSource CyclicTemperatureUpdateTaskCancellationTokenSource;

        private int _cyclicTemperatureUpdateIntervalMs;

        //LampWarning
        private readonly List<string> _lampCurrentSuppressError = new List<string>();
        /// <summary>
        /// Suppression ids of temperature warnings already shown; cleared by
        /// ResetLampTemperatureInformation.
        /// </summary>
        private readonly List<string> _lampTemperatureSuppressWarning = new List<string>();
        /// <summary>
        /// Suppression ids of temperature errors already shown, kept apart from the warnings.
        /// </summary>
        private readonly List<string> _lampTemperatureSuppressError = new List<string>();

        /// <summary>
        /// Setting the same provider does nothing. Otherwise the service must be initialized and
        /// idle, and under BusyLock the new provider is handed to every external and internal
        /// measurement object before the field changes, so later runs use it everywhere.
        /// </summary>
        public IReferenceConditionProvider ReferenceConditionProvider
        {
            get => _referenceConditionProvider;
            set
            {
                if (_referenceConditionProvider == value) return;

                EnsureNotWorkingAndInitialized();

                lock (BusyLock)
                {
                    foreach (var erm in ExternalReferenceMeasurements.Values)
                    {
                        erm.ReferenceConditionProvider = value;
                    }

                    foreach (var erm in InternalReferenceMeasurements.Values)
                    {
                        erm.ReferenceConditionProvider = value;
                    }

                    _referenceConditionProvider = value;
                }
            }
        }

        /// <summary>
        /// DeInit runs OnDeinit, which stops the operation and the background loops.
        /// </summary>
        public void Dispose()
        {
            DeInit();
        }

        /// <summary>
        /// Used to make sure that the warning is raised only once
        /// </summary>
        private static Dictionary<Guid, int> LampHasToChangeWarningInvoked = new Dictionary<Guid, int>();

        /// <summary>
        /// Used to make sure that the warning is raised only once
        /// </summary>
        private static List<Guid> LampLifeTimeExpiredInvoked = new List<Guid>();


        protected List<Guid> LampCurrentWarningsInvoked = new List<Guid>();
        /// <summary>
        /// Starts signaled, so waiting while idle returns at once.
        /// </summary>
        protected ManualResetEvent OperationComplete = new ManualResetEvent(true);

        #endregion
    }
}
