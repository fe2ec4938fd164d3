/*
 * Exposes the referencing operations of named process controllers. Each lookup through
 * EnsureProcessControllerExistsAndIsInitialized checks that the controller exists and is
 * initialized, and on first use subscribes this provider to that controller's referencing-service
 * events. Calls that start reference measurements or query their state are serialized on
 * ReferencingBusyLock, while the cancel and wait calls skip that lock. Auto integration time
 * update and finished events are appended to one shared buffer. DetermineIntegrationTime clears
 * that buffer before starting, and GetBufferedIntegrationTimeDeterminationEventArgs drains it, so
 * callers poll the progress of a determination.
 */
using System.Linq;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Toolkit
{
    public class ReferencingControlProvider : ControlProvider, Control.IReferencingControl
    {
        #region Fields (C#)

        /// <summary>
        /// Records controllers whose referencing-service events are already subscribed. It is
        /// checked during validation so that each handler is attached once per controller.
        /// </summary>
        readonly System.Collections.Concurrent.ConcurrentBag<Process.IProcessController> _refServices = new System.Collections.Concurrent.ConcurrentBag<Process.IProcessController>();

        /// <summary>
        /// Serializes the reference-measurement and state-query methods. Monitor locks are
        /// reentrant, so the nested InternalReference call on the same thread does not block
        /// itself.
        /// </summary>
        protected object ReferencingBusyLock = new object();
        /// <summary>
        /// Holds update and finished event args in arrival order. The list doubles as its own lock
        /// object and is shared by all controllers.
        /// </summary>
        protected System.Collections.Generic.List<object> BufferedIntegrationTimeDeterminationEventArgs = new System.Collections.Generic.List<object>();

        #endregion

        #region Constructor (C#)

        public ReferencingControlProvider(IApplicationController applicationController) : base(applicationController)
        {
        }
        #endregion
        #region Methods (C#)

        /// <summary>
        /// The validation call returns the controller, so its result is used directly. The
        /// supported types for the given units are materialized into an array.
        /// </summary>
        public Process.Referencing.ReferenceMeasurementTypeInfo[] GetSupportedMeasurementTypes(string processControllerName,
            string[] measurementUnitNames)
        {
            var processController = EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return processController.ReferencingService.GetSupportedReferenceMeasurementTypes(measurementUnitNames)
                .ToArray();
        }

        /// <summary>
        /// Validates first, then fetches the controller again through the ProcessControllers
        /// indexer.
        /// </summary>
        public Process.Referencing.ReferenceMeasurementResultBase[] GetReferences(string processControllerName)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);

            return
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.GetReferences()
                    .ToArray();
        }

        public Process.Referencing.LampInfoTrend[] GetCurrentLampInfoTrend(string processControllerName, string measurementUnitName)
        {
            var processController = EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return processController.ReferencingService.GetLampInfoTrends(measurementUnitName).ToArray();
        }

        public Process.Referencing.ReferenceMeasurementQuickInfo[] GetHistory(string processControllerName,
            string measurementUnitName)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);

            return
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ReferenceHistoryService
                    .GetHistory(measurementUnitName);
        }

        /// <summary>
        /// Skips uninitialized controllers instead of throwing, and flattens every initialized
        /// controller's history snapshot into one array. It bypasses the validation call, so no
        /// event subscription happens here.
        /// </summary>
        public CALREFEN.Common.Data.NamedByteData[] GetHistorySnapshot()
        {
            return
                ApplicationController.ProcessControllers.Where(x => x.IsInitialized)
                    .SelectMany(x => x.ReferencingService.ReferenceHistoryService.GetSnapshot())
                    .ToArray();
        }

        public Process.Referencing.ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string processControllerName,
            string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, System.DateTime timestamp)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ReferenceHistoryService
                    .GetReferenceMeasurementFromHistory(measurementUnitName, referenceMeasurementType, timestamp);
        }

        /// <summary>
        /// Requires the named controller to implement IProcessControllerInternal, the unit to be an
        /// ISpectralMeasurementUnit and the referencing service to be non-null. It throws
        /// ArgumentException at the first failed check, and both out values are set only on
        /// success. A name that matches no controller also gives the "invalid type" message,
        /// because FirstOrDefault returns null.
        /// </summary>
        protected virtual void EnsureSpectralMeasurementUnitExists(string processControllerName,
            string measurementUnitName, out CALREFEN.Driver.ISpectralMeasurementUnit smu, out Process.Referencing.IReferencingService refService)
        {
            var pc = ApplicationController.ProcessControllers.FirstOrDefault(x => x.Name == processControllerName) as Process.IProcessControllerInternal;
            if (pc == null)
                throw new System.ArgumentException("The process controller " + processControllerName + " has invalid type!", processControllerName);
            smu = pc.GetMeasurementUnit(measurementUnitName) as CALREFEN.Driver.ISpectralMeasurementUnit;
            if (smu == null)
                throw new System.ArgumentException("The spectral measurement unit " + measurementUnitName + " is not available!", measurementUnitName);
            refService = pc.ReferencingService;
            if (refService == null)
                throw new System.ArgumentException("Referencing service of process controller " + processControllerName + " is not available!", processControllerName);
        }

        /// <summary>
        /// Rates the stored reference for one unit and type. It gets the operation behaviors for
        /// the type, drops those whose flags the request lacks, then lets QualifyReferenceResults
        /// return a tolerance level, error text and the measurement and expiration times.
        /// </summary>
        public Process.Referencing.ReferenceMeasurementState GetCurrentReferenceMeasurementState(string processControllerName, string measurementUnitName,
            ReferenceMeasurementType referenceMeasurementType)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                CALREFEN.Driver.ISpectralMeasurementUnit smu;
                Process.Referencing.IReferencingService referencingService;
                EnsureSpectralMeasurementUnitExists(processControllerName, measurementUnitName, out smu, out referencingService);
                var behaviorForReferenceMeasurementType = referencingService.GetOperationBehaviorsForReferenceMeasurementType(smu, referenceMeasurementType);
                // Removes only the listed behaviors whose flag is absent. For example, a type with
                // only EquivalenceCL set loses SwitchInternalReferenceLampOn,
                // SwitchInternalReferenceLampOff and MoveToRestCL but keeps MoveToEquivalenceCL. A
                // type with External, EquivalenceCL and RestCL all set keeps every behavior.
                if ((referenceMeasurementType & ReferenceMeasurementType.External) == 0)
                {
                    if (behaviorForReferenceMeasurementType.Contains(CALREFEN.Common.Constants.SpectralOperationBehavior.SwitchInternalReferenceLampOn))
                        behaviorForReferenceMeasurementType.Remove(CALREFEN.Common.Constants.SpectralOperationBehavior.SwitchInternalReferenceLampOn);
                    if (behaviorForReferenceMeasurementType.Contains(CALREFEN.Common.Constants.SpectralOperationBehavior.SwitchInternalReferenceLampOff))
                        behaviorForReferenceMeasurementType.Remove(CALREFEN.Common.Constants.SpectralOperationBehavior.SwitchInternalReferenceLampOff);
                }
                if ((referenceMeasurementType & ReferenceMeasurementType.EquivalenceCL) == 0)
                {
                    if (behaviorForReferenceMeasurementType.Contains(CALREFEN.Common.Constants.SpectralOperationBehavior.MoveToEquivalenceCL))
                        behaviorForReferenceMeasurementType.Remove(CALREFEN.Common.Constants.SpectralOperationBehavior.MoveToEquivalenceCL);
                }
                if ((referenceMeasurementType & ReferenceMeasurementType.RestCL) == 0)
                {
                    if (behaviorForReferenceMeasurementType.Contains(CALREFEN.Common.Constants.SpectralOperationBehavior.MoveToRestCL))
                        behaviorForReferenceMeasurementType.Remove(CALREFEN.Common.Constants.SpectralOperationBehavior.MoveToRestCL);
                }
                System.DateTime? measurementTime;
                System.DateTime? expirationTime;
                string errorInfo;
                CALREFEN.Common.DetailedReferenceStatusFlags referenceResultMessage;
                // The tolerance level chooses the Info text below, and both out times are copied
                // unchanged into the result.
                var toleranceLevel = Process.Referencing.ReferencingService.QualifyReferenceResults(smu, behaviorForReferenceMeasurementType, referenceMeasurementType, out referenceResultMessage, out errorInfo, out measurementTime, out expirationTime);
                var result = new Process.Referencing.ReferenceMeasurementState { ToleranceLevel = toleranceLevel };
                // For any level other than Ok, Info takes the generated event text and falls back
                // to the raw errorInfo when that text is null. An Ok level gets the localized
                // "measurement OK" text.
                if (toleranceLevel != CALREFEN.Common.Constants.ToleranceLevel.Ok)
                {
                    var eventText = Process.Referencing.ReferencingService.GetEventTextForUnsafeOrInvalidReference(smu.DeviceName, false, toleranceLevel, errorInfo);
                    result.Info = eventText != null ? (string)eventText : errorInfo;
                }
                else
                    result.Info = (string)"ReferenceHistoryPage_GeneralInformation_MeasurementOK".ToLocalizableText();
                result.MeasurementTime = measurementTime;
                result.ExpirationTime = expirationTime;
                return result;
            }
        }

        /// <summary>
        /// A null, empty or whitespace unit name calls the parameterless overload. Otherwise Normal
        /// is OR-ed into contextFlags: the default None becomes exactly Normal, and caller flags
        /// are kept alongside it. ExternalMaximumReference and ExternalMinimumReference follow the
        /// same pattern.
        /// </summary>
        public void ExternalReference(string processControllerName, string measurementUnitName,
            Process.Referencing.ReferencingServiceExecutionContextFlags contextFlags =
                Process.Referencing.ReferencingServiceExecutionContextFlags.None)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference(
                        measurementUnitName,
                        contextFlags | Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
                }
            }
        }

        /// <summary>
        /// Materializes the unit names into an array and always passes exactly Normal. Unlike the
        /// single-unit methods, the Multiple variants take no caller flags.
        /// </summary>
        public void ExternalReferenceMultiple(string processControllerName, System.Collections.Generic.IEnumerable<string> measurementUnits)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalReference(
                    measurementUnits.ToArray(),
                    Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        public void ExternalMaximumReference(string processControllerName, string measurementUnitName,
            Process.Referencing.ReferencingServiceExecutionContextFlags contextFlags =
                Process.Referencing.ReferencingServiceExecutionContextFlags.None)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference(
                        measurementUnitName,
                        contextFlags | Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
                }
            }
        }

        public void ExternalMaximumReferenceMultiple(string processControllerName, System.Collections.Generic.IEnumerable<string> measurementUnits)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMaximumReference(
                    measurementUnits.ToArray(),
                    Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        public void ExternalMinimumReference(string processControllerName, string measurementUnitName,
            Process.Referencing.ReferencingServiceExecutionContextFlags contextFlags =
                Process.Referencing.ReferencingServiceExecutionContextFlags.None)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference(
                        measurementUnitName,
                        contextFlags | Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
                }
            }
        }

        public void ExternalMinimumReferenceMultiple(string processControllerName, System.Collections.Generic.IEnumerable<string> measurementUnits)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.ExternalMinimumReference(
                    measurementUnits.ToArray(),
                    Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        /// <summary>
        /// Fixes the context flags to Normal and delegates to the overload below.
        /// </summary>
        public void InternalReference(string processControllerName, string measurementUnitName)
        {
            lock (ReferencingBusyLock)
            {
                InternalReference(processControllerName, measurementUnitName,
                    Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        /// <summary>
        /// Unlike the External methods, contextFlags are passed through unchanged, so Normal is set
        /// only when the caller includes it. A blank unit name calls the parameterless overload.
        /// </summary>
        public void InternalReference(string processControllerName, string measurementUnitName,
            Process.Referencing.ReferencingServiceExecutionContextFlags contextFlags)
        {
            lock (ReferencingBusyLock)
            {
                EnsureProcessControllerExistsAndIsInitialized(processControllerName);
                if (string.IsNullOrWhiteSpace(measurementUnitName))
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference();
                }
                else
                {
                    ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference(
                        measurementUnitName,
                        contextFlags);
                }
            }
        }

        public void InternalReferenceMultiple(string processControllerName, System.Collections.Generic.IEnumerable<string> measurementUnits)
        {
            lock (ReferencingBusyLock)
            {
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.InternalReference(measurementUnits.ToArray(),
                    Process.Referencing.ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        /// <summary>
        /// Takes no ReferencingBusyLock, so it can run while another thread holds that lock inside
        /// a referencing call.
        /// </summary>
        public void CancelReferencingServiceOperation(string processControllerName)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.Cancel();
        }

        /// <summary>
        /// Returns whatever WaitUntilOperationCompleted reports for the given timeout. Like the
        /// cancel call, it runs outside ReferencingBusyLock.
        /// </summary>
        public bool WaitForReferencingServiceOperation(string processControllerName, int timeout)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            return
                ApplicationController.ProcessControllers[processControllerName].ReferencingService.WaitUntilOperationCompleted(timeout);
        }

        /// <summary>
        /// Validation runs first, and on first use it attaches the handlers that feed the buffer.
        /// The buffer is then cleared, so args from an earlier run are dropped before the new
        /// determination starts.
        /// </summary>
        public void DetermineIntegrationTime(string processControllerName, string measurementUnit,
            Process.Referencing.ReferencingServiceExecutionContextFlags contextFlags =
                Process.Referencing.ReferencingServiceExecutionContextFlags.Normal)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            lock (BufferedIntegrationTimeDeterminationEventArgs)
                BufferedIntegrationTimeDeterminationEventArgs.Clear();
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.DetermineIntegrationTime(
                measurementUnit, true, contextFlags);
        }

        /// <summary>
        /// Copies and empties the buffer under one lock, so each entry is handed out once in
        /// arrival order. The name does not filter the result, since one buffer serves every
        /// controller.
        /// </summary>
        public object[] GetBufferedIntegrationTimeDeterminationEventArgs(string processControllerName)
        {
            lock (BufferedIntegrationTimeDeterminationEventArgs)
            {
                var result = BufferedIntegrationTimeDeterminationEventArgs.ToArray();
                BufferedIntegrationTimeDeterminationEventArgs.Clear();
                return result;
            }
        }

        /// <summary>
        /// Issues the same Cancel call as CancelReferencingServiceOperation.
        /// </summary>
        public void CancelIntegrationTimeDetermination(string processControllerName)
        {
            EnsureProcessControllerExistsAndIsInitialized(processControllerName);
            ApplicationController.ProcessControllers[processControllerName].ReferencingService.Cancel();
        }

        protected void InvokeReferenceMeasurementFinished(object sender, ReferenceMeasurementFinishedEventArgs referenceMeasurementFinishedEventArgs)
        {
        }

        protected void InvokeReferenceUpdated(object sender, Process.Referencing.ReferenceUpdatedEventArgs referenceUpdatedEventArgs)
        {
        }

        /// <summary>
        /// Attached during validation. It appends under the buffer's lock, so an add cannot
        /// interleave with a clear or a drain.
        /// </summary>
        protected void InvokeAutoIntegrationTimeFinished(object sender,
            Process.Referencing.AutoIntegrationTimeFinishedEventArgs autoIntegrationTimeFinishedEventArgs)
        {
            lock (BufferedIntegrationTimeDeterminationEventArgs)
                BufferedIntegrationTimeDeterminationEventArgs.Add(autoIntegrationTimeFinishedEventArgs);
        }

        protected void InvokeAutoIntegrationTimeUpdate(object sender,
            Process.Referencing.AutoIntegrationTimeUpdateEventArgs autoIntegrationTimeUpdateEventArgs)
        {
            lock (BufferedIntegrationTimeDeterminationEventArgs)
                BufferedIntegrationTimeDeterminationEventArgs.Add(autoIntegrationTimeUpdateEventArgs);
        }

        /// <summary>
        /// Throws ArgumentException when no controller has exactly this name (case-sensitive
        /// Equals), and InvalidOperationException when the controller is not initialized. Otherwise
        /// it returns the controller.
        /// </summary>
        protected virtual Process.IProcessController EnsureProcessControllerExistsAndIsInitialized(string processControllerName)
        {
            if (!ApplicationController.ProcessControllers.Any(pc => pc.Name.Equals(processControllerName)))
            {
                throw new System.ArgumentException("The process controller " + processControllerName + " is not available!",
                    processControllerName);
            }
            if (!ApplicationController.ProcessControllers[processControllerName].IsInitialized)
            {
                throw new System.InvalidOperationException("The process controller " + processControllerName + " is not initialized!");
            }
            var processController = ApplicationController.ProcessControllers[processControllerName];
            // The first time a controller passes validation, the four referencing-service handlers
            // are attached and the controller is recorded. Later calls find it in _refServices and
            // skip this step.
            if (!_refServices.Contains(processController))
            {
                processController.ReferencingService.AutoIntegrationTimeUpdate += InvokeAutoIntegrationTimeUpdate;
                processController.ReferencingService.AutoIntegrationTimeFinished += InvokeAutoIntegrationTimeFinished;
                processController.ReferencingService.ReferenceUpdated += InvokeReferenceUpdated;
                processController.ReferencingService.ReferenceMeasurementFinished += InvokeReferenceMeasurementFinished;
                _refServices.Add(processController);
            }
            return processController;
        }
        #endregion
    }
}
