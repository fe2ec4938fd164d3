#region Using Directives
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Observation;
using CALREFEN.Composables;
using CALREFEN.Configuration;
using CALREFEN.Configuration.Value;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.IO.Messages;
using CALREFEN.IO.Messages.Definition;
using CALREFEN.IO.Messages.Symbols;
using CALREFEN.Toolkit.Process.Histories;
using CALREFEN.Toolkit.Process.Reference;
using CALREFEN.Toolkit.Process.ToleranceEvaluation;
using DescriptorSymbols = CALREFEN.IO.Messages.Symbols.DescriptorSymbols;
#endregion Using Directives

namespace CALREFEN.Toolkit.Process.Referencing
    {
    /// <summary>
    /// Instances of this class can be run as background thread and perform reference measurements on a given set of measurement units.
    /// </summary>
    public partial class ReferencingService : InitializableBase, IReferencingService
        {
        #region Methods

        #region Private Methods

        /// <summary>
        /// Creates external reference measurements for a given measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit to create an external measurement object for.</param>
        /// <returns>A new external reference measurement based on the type of the measurement unit.</returns>
        protected virtual IExternalReferenceMeasurement BuildExternalReferenceMeasurementForMeasurementUnit(IMeasurementUnit measurementUnit)
            {
            ISpectralMeasurementUnit specUnit;
            if ((specUnit=measurementUnit as ISpectralMeasurementUnit)!=null)
                return new SpectralExternalReferenceMeasurement(specUnit, ReferenceConditionProvider, Name, CreateInterlinkedReferenceSpectra, CreateLocalizedResultNames);
            IResistanceMeasurementUnit resUnit;
            if ((resUnit=measurementUnit as IResistanceMeasurementUnit)!=null)
                return new ResistanceExternalReferenceMeasurement(resUnit, ReferenceConditionProvider, Name);
            throw new InvalidOperationException("Unknown type of measurement unit!");
            }

        #region Reference Measurement Execution

        /// <summary>
        /// This method will perform all reference measurement steps on a group of 
        /// <see cref="IReferenceMeasurement"/> instances.
        /// </summary>
        /// <remarks>
        /// While running the reference measurement steps, a number of exceptions can be thrown. It is 
        /// assumed that a number of those exceptions is desirable and do not indicate an unusual circumstances.
        /// The following exceptions should be handled within this method. Other unhandled exceptions will 
        /// be returned as well and processed further up.
        /// - <see cref="OperationCanceledException"/>
        /// - <see cref="HardwareFailureException"/>
        /// </remarks>
        /// <remarks>
        /// This method does not incorporate exceptions of the background thread. Background exceptions 
        /// will set the last exception property in <see cref="IReferenceMeasurement"/> instances. 
        /// If something went wrong while running the reference measurement steps the implementing
        /// method should throw an <see cref="AggregateException"/>. This exception should contain
        /// an inner exception which set the background exception and exceptions that were thrown in 
        /// the foreground.
        /// </remarks>
        /// <param name="contextFlags">
        /// Flags that describe the desired behavior of <see cref="PerformReferenceMeasurements"/>.
        /// </param>
        /// <param name="referenceMeasurementType">
        /// The type(s) of reference measurements that need to performed of the given 
        /// <paramref name="referenceMeasurements"/>
        /// </param>
        /// <param name="referenceMeasurements">The reference measurement objects to run the steps for.</param>
        /// <param name="exceptions">A list of exceptions that ocurred during running these steps.</param>
        /// <returns>
        /// An array of <see cref="ReferenceMeasurementResultBase"/> instances which describe the results of the
        /// performed operations.
        /// </returns>
        private ReferenceMeasurementResultBase[] PerformReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, 
            ReferenceMeasurementType referenceMeasurementType,
            IReferenceMeasurement[] referenceMeasurements, List<Exception> exceptions)
            {
            try
                {
                if (!referenceMeasurements.Any())
                    return new ReferenceMeasurementResultBase[0];

                // ParallelExecution is copied into a local so it can be switched off for this run
                // only, without changing the setting for later runs.
                var runInParallel=ParallelExecution;

                // A spectral unit with a shared module cannot run its steps at the same time as
                // another unit. One such unit in the group forces the whole group into sequential
                // mode.
                if (runInParallel &&
                    referenceMeasurements.Select(rm=>rm.MeasurementUnit).OfType<SpectralMeasurementUnitBase>().Any(mu=>mu.HasSharedModule))
                    {
                    runInParallel=false;
                    }

                
                Logger.Information(Name, "Performing reference measurement " + (runInParallel ? "in parallel execution mode" : "in sequential execution mode"));

                // A single measurement gains nothing from Parallel.ForEach, so one element, or
                // parallel mode switched off, goes through the plain per-unit loop. Each unit then
                // runs all of its steps before the next unit starts.
                if (!runInParallel || referenceMeasurements.Length<=1)
                    {
                    // In sequential mode nothing catches an exception per unit here. The first one
                    // that escapes stops the loop and lands in the outer catch, and the remaining
                    // units are skipped.
                    foreach (var measurement in referenceMeasurements)
                        measurement.PerformAllReferenceMeasurementSteps(contextFlags, CurrentCancellationTokenSource.Token, referenceMeasurementType);
                    }
                else
                    {
                    // 1. step: This is by plan the lowest accuracy step (only 100 to 200 ms), so we do this for all measurement units first...
                    Parallel.ForEach(referenceMeasurements, (serm) =>
                        {
                        // Several worker threads run this at once, so every failure goes through
                        // RunAndCollectException, which locks the shared list. Without that, a
                        // throw inside Parallel.ForEach would come out as an AggregateException
                        // and stop the whole step.
                        RunAndCollectException(exceptions, ()=>serm.PrepareReferenceMeasurement(referenceMeasurementType));
                        });

                    //  2. We start the maximum reference measurement if requested
                    // 2.a) We wait until all external measurement units are in the right state. if this one fails, just set the error status for all devices.
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMaximumReference))
                        {
                        // Units that already failed, for example in preparation, are left out. The
                        // condition wait therefore only covers units that can still take part.
                        var externalMus=referenceMeasurements.OfType<IExternalReferenceMeasurement>().Where(erm=>erm.ExternalMaximumReferenceStep && erm.LastException==null).ToList();

                        if (externalMus.Count > 0)
                            {
                            try
                                {
                                // One wait covers all units. If it fails or is cancelled, the
                                // catch below puts that same exception on every unit in this
                                // group.
                                ReferenceConditionProvider.WaitForExternalMaximumCondition(externalMus.Select(erm=>erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);
                                    
                                // 2.b) We run the actual reference measurement step in parallel for all devices. 
                                Parallel.ForEach<IExternalReferenceMeasurement>(externalMus.Where(erm=>erm.LastException==null), (erm) =>
                                    {
                                    // The LastException filter is evaluated again after the wait,
                                    // because the wait may already have marked some units as
                                    // failed.
                                    RunAndCollectException(exceptions, ()=>erm.PerformExternalMaximumReferenceStep(CurrentCancellationTokenSource.Token, contextFlags));
                                    });
                                }
                            catch (Exception e)
                                {
                                // The caught exception is copied into a local before the lambda
                                // uses it, so every unit gets the same exception instance.
                                Exception tempE=e;
                                // Each unit in the group gets this exception.
                                // EvaluateReferenceMeasurementResults then rejects those units and
                                // raises the error event for each of them.
                                externalMus.ForEach(erm=>erm.LastException=tempE);
                                }
                            }
                        }

                    

                    // 3. We start the minimum reference measurement if requested
                    // 3.a) We wait until all external measurement units are in the right state. if this one fails, just set the error status for all devices.
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMinimumReference))
                        {
                        // The minimum step is chosen separately from the maximum step. A unit
                        // whose maximum step failed already has LastException set and drops out
                        // here.
                        var externalMus=referenceMeasurements.OfType<IExternalReferenceMeasurement>().Where(erm=>erm.ExternalMinimumReferenceStep && erm.LastException==null).ToList();
                        if (externalMus.Count > 0)
                            {
                            try
                                {
                                // Same pattern as the maximum condition: one wait for the whole
                                // group, and a failure marks every unit in it.
                                ReferenceConditionProvider.WaitForExternalMinimumCondition(externalMus.Select(erm=>erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);
                                    
                                // 3.b) We run the actual reference measurement step in parallel for all devices. 
                                Parallel.ForEach<IExternalReferenceMeasurement>(externalMus.Where(erm=>erm.LastException==null), (erm) =>
                                    {
                                    RunAndCollectException(exceptions, ()=>erm.PerformExternalMinimumReferenceStep(CurrentCancellationTokenSource.Token, contextFlags));
                                    });
                                }
                            catch (Exception e)
                                {
                                Exception tempE=e;
                                // A failure in the minimum condition wait marks every unit of this
                                // group. Units that did not request the minimum step are not
                                // touched.
                                externalMus.ForEach(erm=>erm.LastException=tempE);
                                }
                            }
                        }

                    // 4. We start the internal reference measurement if requested
                    // 4.a) We wait until all internal measurement units are in the right state. if this one fails, just set the error status for all devices.
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.InternalReference))
                        {
                        // Unlike the external branches, this one has no per-unit catch around the
                        // wait. A failure in WaitForInternalCondition skips the remaining steps
                        // and ends up in the outer catch, and no unit gets its LastException set.
                        var internalUnits=referenceMeasurements.OfType<IInternalReferenceMeasurement>().ToList();
                        // Units that already failed are not filtered out of the wait, only out of
                        // the step that follows.
                        ReferenceConditionProvider.WaitForInternalCondition(internalUnits.Select(erm=>erm.MeasurementUnit), CurrentCancellationTokenSource.Token, contextFlags);

                        // 4.b) We run the actual reference measurement step in parallel for all devices. 
                        Parallel.ForEach<IInternalReferenceMeasurement>(internalUnits.Where(erm=>erm.LastException==null), (serm) =>
                            {
                            RunAndCollectException(exceptions, ()=>serm.PerformInternalReferenceStep(CurrentCancellationTokenSource.Token, contextFlags));
                            });
                        }

                    
                    
                    }
                }
            catch (Exception ex)
                {
                // Any exception that escapes the steps is only recorded. Evaluation below still
                // runs, so every unit still returns a result.
                exceptions.Add(ex);
                }

            // 4.c) At last we evaluate the reference results. This assigns the used state and performs some actions on unused spectra if necessary (set used to false/memory)
            return EvaluateReferenceMeasurementResults(referenceMeasurements, referenceMeasurementType, exceptions, contextFlags);
            }

        /// <summary>
        /// Execute an action, catch the errot and add them to the provided exception list.
        /// </summary>
        /// <param name="exceptions">The error list to collect possible errors.</param>
        /// <param name="action">the action to perform.</param>
        private static void RunAndCollectException(List<Exception> exceptions, Action action)
            {
            try
                {
                // The action is only invoked and not otherwise checked. Each unit keeps its own
                // failure state through LastException.
                action.Invoke();
                }
            catch (Exception ex)
                {
                // The list is locked because several parallel workers can add to it at the same
                // time.
                lock (exceptions)
                    exceptions.Add(ex);
                }
            }

        /// <summary>
        /// If an operation completes, the doubt exception will be thrown or not.
        /// If this method returns false, the doubt exception won't be thrown.
        /// </summary>
        /// <remarks>
        /// Return false by default.
        /// </remarks>
        /// <returns>If we should throw an exception on an doubt/error.</returns>
        protected virtual bool ShouldThrowOnException()
            {
            // By default, collected errors are reported through events and results only. A
            // subclass that returns true makes ThrowExceptions raise an AggregateException.
            return false;
            }

        /// <summary>
        /// Performs an interrupted or non-interrupted reference calibration on a set of measurement units.
        /// This method is thread safe.
        /// </summary>
        /// <remarks>
        /// While running the reference measurement steps, a number of exceptions can be thrown. It is 
        /// assumed that a number of those exceptions is desirable and do not indicate an unusual circumstances.
        /// The following exceptions should be handled within this method. Other unhandled exceptions will 
        /// be returned as well and processed further up.
        /// - <see cref="OperationCanceledException"/>
        /// - <see cref="HardwareFailureException"/>
        /// </remarks>
        /// <remarks>
        /// This method does not incorporate exceptions of the background thread. Background exceptions 
        /// will set the last exception property in <see cref="IReferenceMeasurement"/> instances. 
        /// If something went wrong while running the reference measurement steps the implementing
        /// method should throw an <see cref="AggregateException"/>. This exception should contain
        /// an inner exception which set the background exception and exceptions that were thrown in 
        /// the foreground.
        /// </remarks>
        /// <param name="selectedMeasurementUnits">An array of measurement units that should be saturated</param>
        /// <param name="contextFlags">
        /// Flags that describe the desired behavior of <see cref="PerformReferenceMeasurements"/>.
        /// </param>
        /// <param name="referenceMeasurementType">A description of what kind of reference measurement to perform.</param>
        /// <returns>An array of <see cref="ReferenceMeasurementResultBase"/> containing a result for every input measurement (ready or not).</returns>
        private ReferenceMeasurementResultBase[] PerformReferenceMeasurements(string[] selectedMeasurementUnits, 
            ReferencingServiceExecutionContextFlags contextFlags, ReferenceMeasurementType referenceMeasurementType)
            {
            // Lockout 'PerformReferenceMeasurements' 
            lock (BusyLock)
                {
                try
                    {
                    var sw=Stopwatch.StartNew();
                    // The override hook runs before StartOperation, so a failure here never
                    // creates a token source. EndOperation still runs from the finally block.
                    var measurementUnitNames=ModifySelectedMeasurementUnits(selectedMeasurementUnits);

                    // This creates the token source that every later step reads through
                    // CurrentCancellationTokenSource.Token. It must come before anything that uses
                    // that token.
                    StartOperation();
                    EnsureIsInitialized();

                    Logger.Information(Name, string.Format("Performing reference measurement ({0}) for {1}", referenceMeasurementType, String.Join(", ", measurementUnitNames)));

                    // Initialize operation
                    var results=new List<ReferenceMeasurementResultBase>();
                    var exceptions=new List<Exception>();

                    // Foreach available external reference measurement object, if flags are set
                    List<IExternalReferenceMeasurement> externalMeasurements=new List<IExternalReferenceMeasurement>();
                    List<IInternalReferenceMeasurement> internalMeasurements=new List<IInternalReferenceMeasurement>();

                    bool doExternalMeasurements=referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMaximumReference)
                                                 || referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMinimumReference);

                    bool doInternalMeasurment=referenceMeasurementType.HasFlag(ReferenceMeasurementType.InternalReference);

                    if (doExternalMeasurements)
                        externalMeasurements=GetExternalReferenceMeasurementsForMeasurementUnits<IExternalReferenceMeasurement>(measurementUnitNames).ToList();

                    if (doInternalMeasurment)
                        internalMeasurements=GetInternalReferenceMeasurementsForMeasurementUnits<IInternalReferenceMeasurement>(measurementUnitNames).ToList();

                    if (externalMeasurements.Any())
                        {
                        if (!CurrentCancellationTokenSource.IsCancellationRequested)
                            {
                            // Spectral and resistance units run in separate groups, one after the
                            // other. A spectral shared module therefore never forces the
                            // resistance group into sequential mode.
                            results.AddRange(PerformReferenceMeasurementSteps(contextFlags, referenceMeasurementType, externalMeasurements.OfType<SpectralExternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
                                exceptions));
                            }
                        // Cancellation is checked again between the groups, so a cancel after the
                        // spectral group skips the resistance group.
                        if (!CurrentCancellationTokenSource.IsCancellationRequested)
                            {
                            results.AddRange(PerformReferenceMeasurementSteps(contextFlags, referenceMeasurementType, externalMeasurements.OfType<ResistanceExternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
                                exceptions));
                            }
                        }
                    if (internalMeasurements.Any())
                        {
                        if (!CurrentCancellationTokenSource.IsCancellationRequested)
                            {
                            // The internal run is always passed the InternalReference type only,
                            // so the external steps inside PerformReferenceMeasurementSteps are
                            // skipped for it.
                            results.AddRange(PerformReferenceMeasurementSteps(contextFlags, ReferenceMeasurementType.InternalReference, internalMeasurements.OfType<SpectralInternalReferenceMeasurement>().Cast<IReferenceMeasurement>().ToArray(),
                                exceptions));
                            }
                        }

                    // Do reset if adapter is present
                    OnResetReferenceConditionProvider();

                    // Ignore exceptions which are due to cancellation
                    exceptions = exceptions.Where((ex) =>!(ex is OperationCanceledException)).ToList();

                    // After the per-unit finished events, one summary event carries all results,
                    // with an empty unit name.
                    InvokeReferenceFinishedEvent(new ReferenceMeasurementFinishedEventArgs(Name, string.Empty, referenceMeasurementType, results));

                    Logger.Trace(Name, string.Format("Reference measurement finished in {0}s", sw.Elapsed.TotalSeconds));

                    // The summary event and the log entry are written before this may throw, so
                    // listeners are told even when the run ends with an exception.
                    ThrowExceptions(referenceMeasurementType, exceptions);
                    return results.ToArray();
                    }
                finally
                    {
                    // Clearing the token source and setting OperationComplete happen even on
                    // failure, which releases any thread waiting for the operation to end.
                    EndOperation();
                    }
                }
            }

        protected virtual string[] ModifySelectedMeasurementUnits(string[] selectedMeasurementUnits)
            {
            return selectedMeasurementUnits;
            }

        #endregion Reference Measurement Execution

        #region Thread Control

        /// <summary>
        /// Prepare to start a new asynchronous operations.
        /// </summary>
        private void StartOperation()
            {
            lock (StartStopSync)
                {
                // Each operation gets a new token source, so a cancel from an earlier run cannot
                // affect this one.
                CurrentCancellationTokenSource=new CancellationTokenSource();
                OperationComplete.Reset();
                }
            }

        /// <summary>
        /// End an asynchronous operation.
        /// </summary>
        private void EndOperation()
            {
            lock (StartStopSync)
                {
                // The token source becomes null when the run ends. Code that uses
                // CurrentCancellationTokenSource outside a running operation will meet null.
                CurrentCancellationTokenSource=null;
                OperationComplete.Set();
                }
            }

        /// <summary>
        /// Throw exceptions if we should.
        /// </summary>
        /// <param name="referenceMeasurementType">The reference measurement type.</param>
        /// <param name="exceptions">The exceptions which would be thrown.</param>
        /// <exception cref="AggregateException">Thrown if <see cref="ShouldThrowOnException"/> is true.</exception>
        private void ThrowExceptions(ReferenceMeasurementType referenceMeasurementType,
            List<Exception> exceptions)
            {
            // If there are exceptions other than the new exception which is due to cancellation throw an aggregated exception
            if (ShouldThrowOnException() && exceptions.Any())
                throw new AggregateException(string.Format("One or more exception during reference measurement ({0})!", referenceMeasurementType), exceptions);
            }

        #endregion Thread Control

        #region Managing ExternalReferenceMeasurements (List)

        /// <summary>
        /// Unit names with no registered measurement, or of another type than T, are skipped
        /// without an error. By default, units that are not initialized are skipped as well.
        /// </summary>
        private IEnumerable<T> GetExternalReferenceMeasurementsForMeasurementUnits<T>(string[] measurementUnitNames, bool onlyInitializedUnits=true)
            where T : class, IExternalReferenceMeasurement
            {
            foreach (string name in measurementUnitNames)
                {
                if (ExternalReferenceMeasurements.ContainsKey(name))
                    {
                        T erm=ExternalReferenceMeasurements[name] as T;
                        if (erm!=null)
                        {
                            if (!onlyInitializedUnits || erm.MeasurementUnit.IsInitialized)
                                yield return erm;
                        }
                        
                    }
                }
            
            }

        
        #endregion Managing ExternalReferenceMeasurements (List)

        #region History Support for References

        public static LocalizableText GetEventTextForUnsafeOrInvalidReference(string deviceName, bool rejected, ToleranceLevel tol, string details)
            {
            if (rejected)
                {
                // Only LimitLow and MinimumQualityLow produce a text here. LimitLow is worded as
                // unsafe, and MinimumQualityLow as invalid.
                if (tol==ToleranceLevel.LimitLow || tol==ToleranceLevel.MinimumQualityLow)
                    return new LocalizableText("WRN_REFERENCE_REJECTED {0}Device {1}Validity {2}Details", deviceName, tol==ToleranceLevel.LimitLow ? "ResultIsUnsafe".ToLocalizableText() : "ResultIsInvalid".ToLocalizableText(), details);
                }
            else
                {
                if (tol==ToleranceLevel.LimitLow || tol==ToleranceLevel.MinimumQualityLow)
                    return new LocalizableText("WRN_REFERENCE_BAD {0}Device {1}Validity {2}Details", deviceName, tol==ToleranceLevel.LimitLow ? "ResultIsUnsafe".ToLocalizableText() : "ResultIsInvalid".ToLocalizableText(), details);
                }
            // Any other tolerance level returns null, and GetReferenceEventText then falls back to
            // its generic rejected text.
            return null;
            }

        protected LocalizableText GetReferenceEventText(IMeasurementUnit measurementUnit, string devName, bool rejected,
            ToleranceLevel tol, ReferenceMeasurementType refType, string details)
            {
            // The fallback always uses the rejected key, even when the caller passed rejected as
            // false.
            return GetEventTextForUnsafeOrInvalidReference(devName, rejected, tol, details) ??
                new LocalizableText("WRN_REFERENCE_REJECTED {0}{1}{2}", GetLocalizableReferenceNames(EnsureMeasurementUnitNameValid(measurementUnit.Name), refType),
                devName, details);
            }

        private ReferenceMeasurementResultBase[] EvaluateReferenceMeasurementResults(
            IEnumerable<IReferenceMeasurement> referenceMeasurements, ReferenceMeasurementType referenceMeasurementType,
            List<Exception> exceptions, ReferencingServiceExecutionContextFlags contextFlags)
            {
            List<ReferenceMeasurementResultBase> lastReferenceMeasurementState = new List<ReferenceMeasurementResultBase>();

            // Create referenceEvents
            foreach (IReferenceMeasurement rm in referenceMeasurements)
                {
                ReferenceMeasurementResultBase srmr = null;
                try
                    {
                    // A unit that failed during the steps is never evaluated. It is rejected, and
                    // the finally block below still produces its result entry.
                    if (rm.LastException!=null)
                        {
                        try
                            {
                            rm.RejectReferenceMeasurement();
                            }
                        catch (Exception ex)
                            {
                            exceptions.Add(ex);
                            }
                        finally
                            {
                            // Cancellation is not treated as a fault. Only other base exceptions
                            // raise a system event that needs to be acknowledged.
                            if (rm.LastException?.GetBaseException() is OperationCanceledException == false)
                                {
                                var ex=rm.LastException.GetBaseException().GetLocalizableMessage();

                                string message=new LocalizableText("ERR_REFERENCE_ERROR {0}{1}{2}",
                                    GetLocalizableReferenceNames(rm.MeasurementUnit, referenceMeasurementType, false), rm.MeasurementUnit.Name, ex);

                                InvokeSystemEvent(new SystemEvent(message, LogLevel.Error) { NeedsAcknowledge = true });
                                }
                            }
                        // The continue statement still runs the outer finally block, so a failed
                        // unit also gets an empty result and a finished event.
                        continue;
                        }


                    if (rm.MeasurementUnit is ISpectralMeasurementUnit spms)
                        {
                        // The per-source integration times are copied into
                        // SampleMeasurementModuleIntegrationTimesMs before the result is read.
                        // This assumes that list has at least as many entries as SpectrumSources.
                        for (int i = 0; i < spms.SpectrumSources.Count; i++)
                            {
                            spms.SampleMeasurementModuleIntegrationTimesMs[i] =
                                spms.SpectrumSources[i].IntegrationTimeMs;
                            }
                        }

                    srmr = rm.GetReferenceMeasurementResult(referenceMeasurementType);
                    var tolerance=srmr.ToleranceLevel;
                    var refDetails=GetErrorMessage(srmr);
                    // The flag is passed by ref, so CanUseReferenceMeasurement may change it. The
                    // changed value is the one passed on to OnWillRejectReferenceMeasurement.
                    var refSilent=contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.ShowReferenceResultWarningDialogs);
                    srmr.Used=CanUseReferenceMeasurement(rm.MeasurementUnit, srmr, rm.ReferenceStatusBeforeReferenceMeasurement,
                        ref refSilent, refDetails);
                    
                    // Energy trends are only appended when a history service is present. History
                    // entries are added for both accepted and rejected results.
                    this.ReferenceHistoryService?.AppendEnergyTrends(srmr);

                    AddReferenceMeasurementToHistory(srmr);

                    if (srmr.Used)
                        {
                        // An accepted result can still carry a tolerance warning. Only Unknown and
                        // NotEvaluated skip the warning event.
                        if (tolerance!=ToleranceLevel.Unknown && tolerance!=ToleranceLevel.NotEvaluated)
                            {
                            string message=GetReferenceEventText(rm.MeasurementUnit, srmr.MeasurementUnitName, false, srmr.ToleranceLevel,
                                srmr.ReferenceMeasurementType, refDetails);

                            InvokeSystemEvent(new SystemEvent(message, LogLevel.Warning) { NeedsAcknowledge = !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressSystemEvents) });
                            }


                        // Accept, cache and the update event run in this order, so listeners of
                        // the update event already see the accepted reference in the cache.
                        rm.AcceptReferenceMeasurement(referenceMeasurementType);
                        AddReferenceToLocalCache(srmr);
                        InvokeReferenceUpdatedEvent(srmr, false);
                        }
                    else
                        {
                        // The hook runs before RejectReferenceMeasurement, while the unit still
                        // holds its state from before the rejection.
                        OnWillRejectReferenceMeasurement(rm.MeasurementUnit, srmr, rm.ReferenceStatusBeforeReferenceMeasurement, refSilent);
                        rm.RejectReferenceMeasurement();

                         string message=GetReferenceEventText(rm.MeasurementUnit, srmr.MeasurementUnitName, true, srmr.ToleranceLevel,
                               srmr.ReferenceMeasurementType, refDetails);

                        InvokeSystemEvent(new SystemEvent(message, LogLevel.Warning) { NeedsAcknowledge = !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressSystemEvents) });
                        }

                    OnFinishedReferenceMeasurement(rm.MeasurementUnit, srmr);
                    }
                catch (Exception ex)
                    {
                    // A failure during evaluation marks the unit, so the empty result below
                    // carries the exception message.
                    rm.LastException=ex;
                    exceptions.Add(ex);
                    }
                finally
                    {
                    // If no result was produced, an empty placeholder is used, marked as cancelled
                    // when the base exception is OperationCanceledException. This keeps one entry
                    // per input measurement.
                    var last=srmr ?? ReferenceMeasurementResultBase.GetEmptyResult(Name, rm.MeasurementUnit, referenceMeasurementType, false, rm.LastException?.GetBaseException() is OperationCanceledException,
                        rm.LastException?.GetBaseException().GetLocalizableMessageString() ?? string.Empty);
                    lastReferenceMeasurementState.Add(last);
                    // The per-unit event always reports both external types, whatever type was
                    // actually run.
                    InvokeReferenceFinishedEvent(new ReferenceMeasurementFinishedEventArgs(Name, rm.MeasurementUnit.Name, ReferenceMeasurementType.ExternalMaximumReference | ReferenceMeasurementType.ExternalMinimumReference, new [] {last}));
                    }
                }

            return lastReferenceMeasurementState.ToArray();
            }


        public static string GetErrorMessage(ReferenceMeasurementResultBase srm)
            {
            // The exception message takes priority over the spectral DetailedError. If neither is
            // present, "Unknown error" is returned.
            if (!string.IsNullOrWhiteSpace(srm.ExceptionMessage))
                {
                return srm.ExceptionMessage;
                }
            var spectralResult=srm as SpectralReferenceMeasurementResult;

            if (!string.IsNullOrWhiteSpace(spectralResult?.DetailedError))
                {
                return spectralResult.DetailedError;
                }

            return "Unknown error";
            }

        #endregion History Support for References

        /// <summary>
        /// Called before reseting <see cref="ReferenceConditionProvider"/>. Use this to clean up intermediate 
        /// data that was used during the reference measurement run.
        /// </summary>
        /// <remarks>
        /// By plan this is only called if an reference measurement operation has been completed, not if 
        /// canceled. This may change in the future.
        /// </remarks>
        protected virtual void OnResetReferenceConditionProvider()
            {
            try
                {
                // A failed reset is only logged, so it never replaces the results or the
                // exceptions of the run.
                ReferenceConditionProvider.Reset();
                }
            catch (Exception ex)
                {
                Logger.Error(Name, "Error while resetting reference condition provider: " + ex.GetWellFormatedExceptionTree());
                }
            }

        protected virtual bool CheckIfMeasurementUnitNeedsInternalReferenceMeasurement(IMeasurementUnit mu, out DetailedReferenceStatusFlags detailedReferenceFlags)
            {
            return CheckIfMeasurementUnitNeedsReferenceMeasurementBase(mu, ReferenceMeasurementType.InternalReference, out detailedReferenceFlags);
            }

        protected virtual bool CheckIfMeasurementUnitNeedsExternalReferenceMeasurement(IMeasurementUnit mu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
            {
            return CheckIfMeasurementUnitNeedsReferenceMeasurementBase(mu, referenceMeasurementType, out detailedReferenceFlags);
            }

        private bool CheckIfMeasurementUnitNeedsReferenceMeasurementBase(IMeasurementUnit mu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
            {
            detailedReferenceFlags=new DetailedReferenceStatusFlags();

            // A unit that is not initialized never reports that it needs a reference. Its out
            // flags stay at their default values.
            if (!mu.IsInitialized)
                return false;

            ISpectralMeasurementUnit smu;
            if ((smu=mu as ISpectralMeasurementUnit)!=null)
                {
                return CheckIfSpectralMeasurementUnitNeedsReferenceMeasurement(smu, referenceMeasurementType, out detailedReferenceFlags);
                }
            IResistanceMeasurementUnit rmu;
            if ((rmu=mu as IResistanceMeasurementUnit)!=null)
                {
                return CheckIfResistanceMeasurementUnitNeedsReferenceMeasurement(rmu, referenceMeasurementType);
                }

            // Unit types other than spectral and resistance are reported as not needing a
            // reference.
            return false;
            }

        protected bool CheckIfSpectralMeasurementUnitNeedsReferenceMeasurement(ISpectralMeasurementUnit smu, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags)
            {
            List<SpectralOperationBehavior> allOperationErrors=new List<SpectralOperationBehavior>();

            // This fills allOperationErrors with every behavior for the four corrections. Only the
            // subset selected below decides whether action is needed.
            smu.CheckNormalizationCanBeDone(allOperationErrors, ModuleCompensationFlags.CorrectCenterWavelength | ModuleCompensationFlags.CorrectGain
                                                               | ModuleCompensationFlags.CorrectLinearity | ModuleCompensationFlags.CorrectStrayLight);

            var operationErrorsWeCareAbout=GetOperationBehaviorsForReferenceMeasurementType(smu, referenceMeasurementType);

            bool internalReferenceRequested=((int)referenceMeasurementType & (int)ReferenceMeasurementType.InternalReference)!=0;

            // When no internal reference is requested, internal calibration needs are removed, so
            // they cannot trigger an external run.
            if (!internalReferenceRequested)
                {
                SpectralOperationBehavior requested=SpectralOperationBehavior.NeedsInternalMinimumCalibration;
                if (operationErrorsWeCareAbout.Contains(requested))
                    operationErrorsWeCareAbout.Remove(requested);
                requested=SpectralOperationBehavior.NeedsInternalMaximumCalibration;
                if (operationErrorsWeCareAbout.Contains(requested))
                    operationErrorsWeCareAbout.Remove(requested);
                }


            // One timestamp is used for both the flag checks and the suppression check, so they
            // all judge the same moment.
            var now=DateTime.UtcNow;
            bool isActionNecessary=CheckUnsafeInvalidFlags(smu, operationErrorsWeCareAbout, allOperationErrors, now, out detailedReferenceFlags);

            if (internalReferenceRequested)
                {
                ReferenceStatusFlags referenceFlags;
                // The out argument overwrites UnsafeFlags that CheckUnsafeInvalidFlags set just
                // before. ReferenceFlags, in contrast, are combined.
                if (smu.CheckInternalReferenceMeasurementRequired(now, out referenceFlags, out detailedReferenceFlags.UnsafeFlags))
                    {
                    isActionNecessary=true;
                    detailedReferenceFlags.ReferenceFlags=detailedReferenceFlags.ReferenceFlags | referenceFlags;
                    }
                }

            // Suppression only hides the need. The detailed flags are still returned filled in.
            return isActionNecessary && !IsSuppressed(smu, now, referenceMeasurementType);
            }

        private bool IsSuppressed(IMeasurementUnit measurementUnit, DateTime timeToCheckAsUtc, ReferenceMeasurementType referenceMeasurementType)
            {
            lock (SuppressReferenceNeededUntil)
                {
                // A missing unit entry is created on lookup, so the dictionary grows by one entry
                // per unit name checked.
                if (!SuppressReferenceNeededUntil.ContainsKey(measurementUnit.Name))
                    SuppressReferenceNeededUntil[measurementUnit.Name]=new Dictionary<ReferenceMeasurementType, DateTime?>();

                // Suppression holds only for a stored non-null time that is strictly later than
                // the check time. A null entry means not suppressed.
                if (SuppressReferenceNeededUntil[measurementUnit.Name].ContainsKey(referenceMeasurementType))
                    return (SuppressReferenceNeededUntil[measurementUnit.Name][referenceMeasurementType]!=null
                            &&
                            SuppressReferenceNeededUntil[measurementUnit.Name][referenceMeasurementType].Value>timeToCheckAsUtc);
                }
            return false;
            }

        #endregion Private Methods

        #endregion Methods
        }
    }
