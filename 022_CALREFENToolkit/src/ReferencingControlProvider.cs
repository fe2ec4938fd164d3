using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Process;
using CALREFEN.Driver.Constants;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using System;
using CALREFEN.Babel;
using CALREFEN.Driver.Data;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Provider for referencing controls.
    /// </summary>
    public class ReferencingControlProvider : ControlProvider, IReferencingControl
    {
        /// <summary>
        /// Holds the referencing services.
        /// </summary>
        private readonly ConcurrentBag<IProcessController> _refServices = new ConcurrentBag<IProcessController>();

        // object to syncronize critical sections
        protected object ReferenceControlProviderSync = new object();

        protected List<object> BufferedIntegrationTimeDeterminationEventArgs = new List<object>();

        /// <summary>
        /// holds the last <see cref="ReferenceMeasurementState"/> for a process controller and measurement unit and measurement type
        /// </summary>
        protected Dictionary<string, ReferenceMeasurementState> LastReferenceMeasurementState = new Dictionary<string, ReferenceMeasurementState>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencingControlProvider"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        public ReferencingControlProvider(IApplicationController applicationController) : base(applicationController) { }

        /// <summary>
        /// Gets the supported measurement types.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitNames">Measurement unit names.</param>
        /// <returns><see cref="ReferenceMeasurementTypeInfo"/> containing the supported measurement types.</returns>
        public ReferenceMeasurementTypeInfo[] GetSupportedMeasurementTypes(string processControllerName, string[] measurementUnitNames)
        {
            // Looking the controller up here also subscribes this provider to its referencing
            // service events on first use, so integration time events are buffered from then on.
            var processController = EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            // Copies the result into an array so the caller gets a fixed snapshot rather than the
            // service's live enumerable.
            return processController.ReferencingService.GetSupportedReferenceMeasurementTypes(measurementUnitNames).ToArray();
        }


        /// <summary>
        /// Gets the current references.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <returns><see cref="ReferenceMeasurementResultBase"/> containing the current references.</returns>
        public ReferenceMeasurementResultBase[] GetReferences(string processControllerName)
        {
            // Called for its checks and event subscription only; the controller is then looked up
            // again by name.
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return ApplicationController.ProcessControllers[processControllerName].ReferencingService.GetReferences().ToArray();
        }

        /// <summary>
        /// Gets the current <see cref="LampInfoTrend"/> array.
        /// </summary>
        /// <param name="processControllerName">The name of the process controller.</param>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <returns><see cref="LampInfoTrend"/> array containing the data.</returns>
        public LampInfoTrend[] GetCurrentLampInfoTrend(string processControllerName, string measurementUnitName)
        {
            var processController = EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return processController.ReferencingService.GetLampInfoTrends(measurementUnitName).ToArray();
        }

        /// <summary>
        /// Gets a snapshot copy of the current reference history.
        /// </summary>
        /// <returns>A copy of the reference history.</returns>
        public NamedByteData GetHistorySnapshot()
        {
            // Returns null when no reference history service is registered, unlike the overview
            // and history queries, which fall back to an empty array.
            return ServiceLocator.TryGet<IReferenceHistoryServiceV2>()?.GetSnapshot();
        }

        /// <summary>
        /// Gets the overview snapshot of all saved reference history data.
        /// </summary>
        /// <returns>The overview snapshot list.</returns>
        public ReferenceMeasurementsInfo[] GetHistoryOverview()
        {
            // A missing history service and a null result both give an empty array, so clients
            // never receive null here.
            return ServiceLocator.TryGet<IReferenceHistoryServiceV2>()?.GetHistoryOverview() ?? new ReferenceMeasurementsInfo[] { };
        }

        /// <summary>
        /// Get detailed history for a single unit identified by unitKey.
        /// </summary>
        /// <param name="unitKey">The key identifying the unit.</param>
        /// <returns>Array of available detailed history snapshots of <see cref="ReferenceMeasurementQuickInfo"/>.</returns>
        public ReferenceMeasurementQuickInfo[] GetHistory(string unitKey)
        {
            // A missing history service and a null result both give an empty array.
            return ServiceLocator.TryGet<IReferenceHistoryServiceV2>()?.GetHistory(unitKey) ?? new ReferenceMeasurementQuickInfo[] { };
        }

        /// <summary>
        /// Returns null when no reference history service is registered.
        /// </summary>
        public string GetUnitKeyForInitializedMeasurementUnit(string processControllerName, string measurementUnitName)
        {
            return ServiceLocator.TryGet<IReferenceHistoryServiceV2>()
                ?.GetUnitKeyForInitializedMeasurementUnit(processControllerName, measurementUnitName);
        }

        /// <summary>
        /// Gets the referenceMeasurement history.
        /// </summary>
        /// <param name="id">reference id to load.</param>
        /// <returns>Reference object containing all required data.</returns>
        public ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string id)
        {
            // Returns null when no reference history service is registered.
            return ServiceLocator.TryGet<IReferenceHistoryServiceV2>()?.GetReferenceMeasurementFromHistory(id);
        }

        /// <summary>
        /// Deletes the reference measurement from history.
        /// </summary>
        /// <param name="id">reference id to delete.</param>
        public void DeleteReferenceMeasurementFromHistory(string id)
        {
            // Does nothing at all when no reference history service is registered.
            ServiceLocator.TryGet<IReferenceHistoryServiceV2>()?.DeleteReferenceMeasurementFromHistory(id);
        }

        /// <summary>
        /// Gets the current state based on the most recent measurement or reference check.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="unitParameter">The unit parameter containing the current value - needed for calculation when optical operation mode is dynamic spot size.</param>
        /// <returns>ReferenceMeasurementState for the measurement result.</returns>
        public ReferenceMeasurementState GetCurrentReferenceMeasurementState(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, UnitParameter unitParameter)
        {
            // Stays null when the unit is neither spectral nor resistance; that null is then
            // cached and returned like any other state.
            ReferenceMeasurementState returnValue = null;

            // The key depends only on the arguments, so it can be built before taking the lock.
            var lastReferenceMeasurementStateKey = GetLastReferenceCacheKey(processControllerName, measurementUnitName, referenceMeasurementType);
            // lock to prevent asking an instrument where a reference measurement is going on
            lock (ReferenceControlProviderSync)
            {
                // Validation runs inside the lock so the controller checked is the same one
                // queried below while no reference start can interleave.
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);

                // GetMeasurementUnit needs the internal interface; a controller of any other type
                // is rejected as an invalid argument.
                var processController = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName) as IProcessControllerInternal;
                if (processController == null)
                    throw new ArgumentException("The process controller " + processControllerName + " has invalid type!", nameof(processControllerName));

                IMeasurementUnit measurementUnit = processController.GetMeasurementUnit(measurementUnitName) as IMeasurementUnit;
                if (measurementUnit == null)
                    throw new ArgumentException("The measurement unit " + measurementUnitName + " is not available!", nameof(measurementUnitName));

                var referencingService = processController.ReferencingService;
                if (referencingService == null)
                    throw new ArgumentException("Referencing service of process controller " + processControllerName + " is not available!", nameof(processControllerName));

                // Makes sure the key exists so the busy branch can index the dictionary without a
                // KeyNotFoundException; until a first state is computed that branch returns null.
                if (!LastReferenceMeasurementState.ContainsKey(lastReferenceMeasurementStateKey))
                    LastReferenceMeasurementState[lastReferenceMeasurementStateKey] = null;

                // reference measurement is in process, return last valid reference state
                if (referencingService.IsBusy)
                {
                    Logger.Trace("ReferenceControlProvider", $"Returning cached reference state beacuse reference measurement is in progress ({processControllerName},{measurementUnitName},{referenceMeasurementType})!");
                    // The instrument must not be queried during a running reference, so the last
                    // computed state is returned and the cache is left unchanged.
                    return LastReferenceMeasurementState[lastReferenceMeasurementStateKey];
                }
                // no  reference measurement, calculate result for corresponding reference type
                // in case of spectral measurement unit, qualify spectral reference result
                var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
                if (spectralMeasurementUnit != null)
                {
                    // The returned collection is narrowed in place with Remove below, keeping only
                    // the behaviors the requested type bits ask for.
                    var operationBehaviors = referencingService.GetOperationBehaviorsForReferenceMeasurementType(spectralMeasurementUnit, referenceMeasurementType);
                    // filter operation behaviors based on reference type
                    if ((referenceMeasurementType & ReferenceMeasurementType.All) == 0)
                    {
                        // Black and blank reference behaviors are dropped only when the requested
                        // type shares no bit with All.
                        if (operationBehaviors.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
                            operationBehaviors.Remove(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                        if (operationBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
                            operationBehaviors.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                    }

                    // Each flag bit keeps or drops its behavior independently, so a combined type
                    // such as Internal | External keeps both internal and external references.
                    if ((referenceMeasurementType & ReferenceMeasurementType.Internal) == 0)
                    {
                        // filter out internal references
                        if (operationBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                            operationBehaviors.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
                    }

                    if ((referenceMeasurementType & ReferenceMeasurementType.External) == 0)
                    {
                        // filter out external references
                        if (operationBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
                            operationBehaviors.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                    }

                    DetailedReferenceStatusFlags detailedReferenceStatusFlags;
                    string referenceEvaluationDetailMessage;
                    DateTime? expirationTime;
                    DateTime? measurementTime;
                    // The tolerance level picks the info text below; the measurement and
                    // expiration times are copied unchanged into the returned state.
                    var toleranceLevel = ReferencingServiceHelper.QualifySpectralReferenceResults(spectralMeasurementUnit,
                        operationBehaviors,
                        referenceMeasurementType,
                        out detailedReferenceStatusFlags,
                        out referenceEvaluationDetailMessage,
                        out measurementTime,
                        out expirationTime, unitParameter);

                    string info;
                    // Any level other than Ok gets device-specific event text instead of the
                    // generic OK message.
                    if (toleranceLevel != ToleranceLevel.Ok)
                    {
                        LocalizableText eventText = CalrefenReferencingService.GetEventTextForUnsafeOrInvalidReference(spectralMeasurementUnit.DeviceName,
                            false, toleranceLevel, referenceEvaluationDetailMessage);
                        // Falls back to the raw detail message when no event text is produced.
                        info = eventText != null ? (string)eventText : referenceEvaluationDetailMessage;
                    }
                    else
                        info = (string)"ReferenceHistoryPage_GeneralInformation_MeasurementOK".ToLocalizableText();

                    var currentReferenceMeasurementState =
                        new ReferenceMeasurementState()
                        {
                            ToleranceLevel = toleranceLevel,
                            Info = info
                        };

                    currentReferenceMeasurementState.MeasurementTime = measurementTime;
                    currentReferenceMeasurementState.ExpirationTime = expirationTime;
                    returnValue = currentReferenceMeasurementState;
                }

                // if the measurement unit is of type IResistanceMeasurementUnit just retrieve the appropriate reference state
                var resistanceMeasurementUnit = measurementUnit as IResistanceMeasurementUnit;
                if (resistanceMeasurementUnit != null)
                {
                    // Resistance units accept only the exact combination Internal | External; a
                    // single flag or any other combination throws.
                    if (referenceMeasurementType != (ReferenceMeasurementType.Internal | ReferenceMeasurementType.External))
                        throw new ArgumentException("Unsupported reference measurement type for resistance measurement unit.", nameof(referenceMeasurementType));

                    DateTime? expirationTime;
                    DateTime? measurementTime;
                    var flags = ReferencingServiceHelper.GetResistanceReferenceStatusFlags(resistanceMeasurementUnit, out measurementTime, out expirationTime);
                    var referenceEvaluationDetailMessage = ReferencingServiceHelper.GetLocalizableResistanceReferenceDetailMessages(resistanceMeasurementUnit, referenceMeasurementType, flags);
                    // No flags gives Ok; any flags including ReferenceOutOfTolerance give
                    // OutOfTolerance; any other set of flags gives Warning.
                    var toleranceLevel = flags == ReferenceStatusFlags.None ? ToleranceLevel.Ok : (flags.HasFlag(ReferenceStatusFlags.ReferenceOutOfTolerance) ? ToleranceLevel.OutOfTolerance : ToleranceLevel.Warning);

                    string info;
                    if (toleranceLevel != ToleranceLevel.Ok)
                    {
                        LocalizableText eventText = CalrefenReferencingService.GetEventTextForUnsafeOrInvalidReference(resistanceMeasurementUnit.DeviceName, false, toleranceLevel, referenceEvaluationDetailMessage);
                        info = eventText != null ? (string)eventText : referenceEvaluationDetailMessage;
                    }
                    else
                        info = (string)"ReferenceHistoryPage_GeneralInformation_MeasurementOK".ToLocalizableText();

                    var currentReferenceMeasurementState =
                        new ReferenceMeasurementState()
                        {
                            ToleranceLevel = toleranceLevel,
                            Info = info
                        };
                    currentReferenceMeasurementState.MeasurementTime = measurementTime;
                    currentReferenceMeasurementState.ExpirationTime = expirationTime;
                    returnValue = currentReferenceMeasurementState;
                }

                // Only a freshly computed result updates the cache; if a unit were both spectral
                // and resistance, the resistance result would be the one stored.
                LastReferenceMeasurementState[lastReferenceMeasurementStateKey] = returnValue;
                return returnValue;
            }
        }

        /// <summary>
        /// gets the cache key for <see cref="LastReferenceMeasurementState"/>
        /// </summary>
        /// <param name="processControllerName"></param>
        /// <param name="measurementUnitName"></param>
        /// <param name="referenceMeasurementType"></param>
        /// <returns></returns>
        private static string GetLastReferenceCacheKey(string processControllerName, string measurementUnitName,
            ReferenceMeasurementType referenceMeasurementType)
        {
            // Plain concatenation without separator, e.g. "PC1" + "MU2" + the enum text "Internal"
            // gives "PC1MU2Internal".
            return processControllerName + measurementUnitName + referenceMeasurementType;
        }

        /// <summary>
        /// Performs an external reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitName">Measurement unit name a null or empty string </param>
        /// <param name="contextFlags">refernce contexts</param>
        public void ExternalReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext)
        {
            // The shared lock serializes reference starts with each other and with state queries,
            // which must not ask an instrument mid-reference.
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                // With a blank unit name all units are referenced through the parameterless
                // overload, so the passed context flags are not used in this branch.
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference();
                }
                else
                {
                    // A named unit always gets IsUserAction added to whatever context flags were
                    // passed.
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference(measurementUnitName, contextFlags | ReferencingServiceExecutionContextFlags.IsUserAction);
                }
            }
        }

        /// <summary>
        /// Performs an external reference for selected spectral measurement units.
        /// </summary>
        public void ExternalReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                // The flags are passed as given, defaulting to IsUserAction; the unit names are
                // enumerated once inside the lock, and a null sequence makes ToArray throw
                // ArgumentNullException.
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference(measurementUnits.ToArray(), contextFlags);
            }
        }

        /// <summary>
        /// Performs an external maximum reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitName">Measurement unit name a null or empty string</param>
        public void ExternalMaximumReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference(measurementUnitName, contextFlags | ReferencingServiceExecutionContextFlags.IsUserAction);
                }
            }
        }

        /// <summary>
        /// Performs an external maximum reference on multiple measurement units.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnits">Measurement unit names.</param>
        public void ExternalMaximumReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                // This variant always uses IsUserAction as the only context.
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference(measurementUnits.ToArray(), ReferencingServiceExecutionContextFlags.IsUserAction);
            }
        }

        /// <summary>
        /// Performs an external minimum reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitName">Measurement unit name a null or empty string </param>
        public void ExternalMinimumReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference(measurementUnitName, contextFlags | ReferencingServiceExecutionContextFlags.IsUserAction);
                }
            }
        }

        /// <summary>
        /// Performs an external minimum reference on multiple measurement units.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnits">Measurement unit names.</param>
        public void ExternalMinimumReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference(measurementUnits.ToArray(), ReferencingServiceExecutionContextFlags.IsUserAction);
            }
        }

        /// <summary>
        /// Performs an internal reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitName">Measurement unit name. Use "null" or an empty string if you want all measurement units to be referenced or use a measurement unit name as a filter.</param>
        public void InternalReference(string processControllerName, string measurementUnitName)
        {
            // perform internal reference for single unit
            lock (ReferenceControlProviderSync)
            {
                // Monitor locks are reentrant, so the overload locking the same object again on
                // this thread does not deadlock.
                InternalReference(processControllerName, measurementUnitName, ReferencingServiceExecutionContextFlags.IsUserAction);
            }
        }

        /// <summary>
        /// Performs an external blank or black reference on multiple measurement units.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnits">Measurement unit names. showing lamp specific feedback. Lamp Id's should be formated like this ("MU1Name", "MU2Name").</param>
        public void BlankOrBlackReferenceMultiple(string processControllerName,
            IEnumerable<string> measurementUnits)
        {
            lock (ReferenceControlProviderSync)
            {
                ReferenceForConditionMultiple(ReferenceConditionType.ExternalBlankOrBlack, processControllerName, measurementUnits, ReferencingServiceExecutionContextFlags.IsUserAction);
            }
        }

        /// <summary>
        /// Performs a reference for the specified condition
        /// </summary>
        /// <param name="referenceConditionType"></param>
        /// <param name="processControllerName"></param>
        /// <param name="measurementUnitName"></param>
        public void ReferenceForCondition(ReferenceConditionType referenceConditionType, string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                // The single name is wrapped in a one-element array and passed through as is,
                // including null or empty.
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ReferenceForCondition(
                    new string[] { measurementUnitName }, referenceConditionType, contextFlags);
            }
        }

        /// <summary>
        /// Performs a reference for the specified condition on all units
        /// </summary>
        /// <param name="referenceConditionType"></param>
        /// <param name="processControllerName"></param>
        /// <param name="measurementUnits"></param>
        /// <param name="contextFlags"></param>
        public void ReferenceForConditionMultiple(ReferenceConditionType referenceConditionType, string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags)
        {
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ReferenceForCondition(measurementUnits.ToArray(), referenceConditionType, contextFlags);
            }
        }


        /// <summary>
        /// Performs an internal reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="measurementUnitName">Measurement unit name. Use "null" or an empty string if you want all measurement units to be referenced or use a measurement unit name as a filter.</param>
        /// <param name="contextFlags">Special context flags. Use null or empty to send no context.</param>
        public void InternalReference(string processControllerName,
            string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // perform internal reference for single unit
            lock (ReferenceControlProviderSync)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                // A blank name references all units and drops contextFlags; unlike the external
                // variants, IsUserAction is not added for a named unit.
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference();
                else
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference(measurementUnitName, contextFlags);
            }
        }

        /// <summary>
        /// Performs an internal reference for selected spectral measurement units.
        /// </summary>
        public void InternalReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction)
        {
            lock (ReferenceControlProviderSync)
            {
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference(measurementUnits.ToArray(), contextFlags);
            }
        }

        /// <summary>
        /// Cancels the current reference measurement.
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        public void CancelReferencingServiceOperation(string processControllerName)
        {
            // Not locked, so a cancel request is not queued behind a running start or state query.
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.Cancel();
        }

        /// <summary>
        /// Waits until the current reference measurement
        /// </summary>
        /// <param name="processControllerName">Process controller name.</param>
        /// <param name="timeout">Time limit in milliseconds. -1 for <see cref="Timeout.Infinite"/> time limit.</param>
        /// <returns>True if operation is finished, false if timeout expires.</returns>
        public bool WaitForReferencingServiceOperation(string processControllerName, int timeout)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            // Not locked, so waiting here never blocks other clients from querying or cancelling;
            // -1 waits without limit.
            return ApplicationController.ProcessControllers[processControllerName].ReferencingService.WaitUntilOperationCompleted(timeout);
        }

        /// <summary>
        /// Determines the auto integration time for given measurement unit in continuously mode.
        /// </summary>
        /// <remarks>Call this function whenever the conditions (ie. optics) for the measurement change.</remarks>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnit">Name of the measurement unit.</param>
        /// <param name="contextFlags">refernce contexts</param>
        public void DetermineIntegrationTime(string processControllerName, string measurementUnit, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction)
        {
            // Runs first so the event subscription exists before the run starts and its events
            // reach the buffer.
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            // clear registration events
            lock (BufferedIntegrationTimeDeterminationEventArgs)
            {
                // Drops leftovers from an earlier run; the buffer is shared by all controllers, so
                // pending args of other controllers are dropped too.
                BufferedIntegrationTimeDeterminationEventArgs.Clear();
            }
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.DetermineIntegrationTime(measurementUnit, true, contextFlags);
        }

        /// <summary>
        /// Reads and clears under one lock so each buffered event arg is handed out once; the
        /// controller name does not filter anything.
        /// </summary>
        public object[] GetBufferedIntegrationTimeDeterminationEventArgs(string processControllerName)
        {
            lock (BufferedIntegrationTimeDeterminationEventArgs)
            {
                var retValue = BufferedIntegrationTimeDeterminationEventArgs.ToArray();
                BufferedIntegrationTimeDeterminationEventArgs.Clear();
                return retValue;
            }
        }

        /// <summary>
        /// Cancels the integration time determination.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        public void CancelIntegrationTimeDetermination(string processControllerName)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            // Uses the same Cancel as reference measurements, so it stops whatever operation the
            // referencing service is running.
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.Cancel();
        }

        /// <summary>
        /// Ease helper to register <see cref="ReferencingServiceBase.ReferenceMeasurementFinished"/>-EventHandler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="referenceMeasurementFinishedEventArgs">Event arguments.</param>
        protected void InvokeReferenceMeasurementFinished(object sender, ReferenceMeasurementFinishedEventArgs referenceMeasurementFinishedEventArgs)
        {

        }

        /// <summary>
        /// Ease helper to register <see cref="ReferencingServiceBase.ReferenceUpdated"/> EventHandler.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="referenceUpdatedEventArgs">Event arguments.</param>
        protected void InvokeReferenceUpdated(object sender, ReferenceUpdatedEventArgs referenceUpdatedEventArgs)
        {

        }

        /// <summary>
        /// Ease helper to register <see cref="ReferencingServiceBase.AutoIntegrationTimeFinished"/> EventHandler.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="autoIntegrationTimeFinishedEventArgs">Event arguments.</param>
        protected void InvokeAutoIntegrationTimeFinished(object sender, AutoIntegrationTimeFinishedEventArgs autoIntegrationTimeFinishedEventArgs)
        {
            // Events may be raised on another thread, so adds share the lock used by the drain and
            // clear calls.
            lock (BufferedIntegrationTimeDeterminationEventArgs)
            {
                BufferedIntegrationTimeDeterminationEventArgs.Add(autoIntegrationTimeFinishedEventArgs);
            }
        }

        /// <summary>
        /// Ease helper to register <see cref="ReferencingServiceBase.AutoIntegrationTimeUpdate"/> EventHandler.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="autoIntegrationTimeUpdateEventArgs">Event arguments.</param>
        protected void InvokeAutoIntegrationTimeUpdate(object sender, AutoIntegrationTimeUpdateEventArgs autoIntegrationTimeUpdateEventArgs)
        {
            lock (BufferedIntegrationTimeDeterminationEventArgs)
            {
                BufferedIntegrationTimeDeterminationEventArgs.Add(autoIntegrationTimeUpdateEventArgs);
            }
        }

        /// <summary>
        /// Checks if item with specified name exists and is initialized in collection.
        /// </summary>
        /// <param name="processControllerName">The process controller name.</param>
        /// <returns>Process controller.</returns>
        /// <exception cref="ArgumentException">if the process controller with the specified name does not exist.</exception>
        /// <exception cref="InvalidOperationException">if the process controller with the specified name has not been initialized yet.</exception>
        protected virtual IProcessController EnsureProcessControllerExistsAndIsInitialized(string processControllerName)
        {
            // Compares names with string.Equals, so matching is exact and case-sensitive.
            if (!ApplicationController.ProcessControllers.Any(pc => pc.Name.Equals(processControllerName)))
                throw new ArgumentException("The process controller " + processControllerName + " is not available!", processControllerName);

            if (!ApplicationController.ProcessControllers[processControllerName].IsInitialized)
                throw new InvalidOperationException("The process controller " + processControllerName + " is not initialized!");

            var processController = ApplicationController.ProcessControllers[processControllerName];

            // Each controller is subscribed once; the bag remembers which controllers already have
            // handlers attached, so repeated calls do not add duplicate handlers.
            if (!_refServices.Contains(processController)) // subscribe event
            {
                processController.ReferencingService.AutoIntegrationTimeUpdate += InvokeAutoIntegrationTimeUpdate;
                processController.ReferencingService.AutoIntegrationTimeFinished += InvokeAutoIntegrationTimeFinished;
                processController.ReferencingService.ReferenceUpdated += InvokeReferenceUpdated;
                processController.ReferencingService.ReferenceMeasurementFinished += InvokeReferenceMeasurementFinished;
                _refServices.Add(processController);
            }

            return processController;
        }
    }
}
