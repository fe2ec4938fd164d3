/*
 * Runs the external maximum and minimum reference steps for a spectral measurement unit.
 * OnPerformAllReferenceMeasurementSteps picks the requested steps, waits for the condition
 * provider's external condition for each, then runs the maximum step before the minimum one. Each
 * step first puts the unit on reference integration times and averages and may re-determine those
 * times against the reference-verification warning band. It then measures the step's behaviours
 * from ReferenceResultMap, derives and applies sample integration times, and takes an extra dark
 * at sample parameters when needed. Errors after the prepared check are logged and stored in
 * LastException instead of being thrown; on success the unit's references are published through
 * NewReferences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Referencing
{
    using Math = System.Math;
    /// <summary>
    /// External-reference variant of SpectralReferenceMeasurementBase. The steps it can run are
    /// decided by which ReferenceMeasurementType keys ReferenceResultMap holds.
    /// </summary>
    public class SpectralExternalReferenceMeasurement
        : SpectralReferenceMeasurementBase, IExternalReferenceMeasurement
    {
        /// <summary>
        /// True when ReferenceResultMap has an ExternalMax entry. The step guards on this, and the
        /// maximum step's dark condition checks its counterpart for the minimum.
        /// </summary>
        public bool ExternalMaximumReferenceStep
        {
            get { return ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMax); }
        }

        /// <summary>
        /// True when ReferenceResultMap has an ExternalMin entry. If it is false, the maximum step
        /// takes the sample-parameter dark itself whenever a dark is reported missing.
        /// </summary>
        public bool ExternalMinimumReferenceStep
        {
            get { return ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMin); }
        }

        public SpectralExternalReferenceMeasurement(
            ISpectralMeasurementUnit spectralMeasurementUnit,
            IReferenceConditionProvider referenceConditionProvider,
            string processControllerName,
            bool createInterlinkedReferenceSpectra,
            bool createLocalizedResultNames)
            : base(spectralMeasurementUnit,
                referenceConditionProvider,
                processControllerName,
                createInterlinkedReferenceSpectra,
                createLocalizedResultNames)
        {
        }

        /// <summary>
        /// A step runs only if both its map entry exists and the requested type includes its flag.
        /// For example, ExternalMax alone skips the minimum step even when an ExternalMin entry
        /// exists. Each wait call comes before its measurement, so the unit is measured only once
        /// the provider returns for that condition.
        /// </summary>
        protected override void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            if (ExternalMaximumReferenceStep && referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
            {
                ReferenceConditionProvider.WaitForExternalMaximumCondition(
                    SpectralMeasurementUnit,
                    cancellationToken,
                    contextFlags
                    );
                PerformExternalMaximumReferenceStep(cancellationToken, contextFlags);
            }

            if (ExternalMinimumReferenceStep && referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                ReferenceConditionProvider.WaitForExternalMinimumCondition(
                    SpectralMeasurementUnit,
                    cancellationToken,
                    contextFlags
                    );
                PerformExternalMinimumReferenceStep(cancellationToken, contextFlags);
            }
        }

        /// <summary>
        /// Runs after preparation. This check sits outside the try, so an unprepared call throws to
        /// the caller. Every later exception, including cancellation, is caught, logged and stored
        /// in LastException as a ReferenceMeasurementException, and the method returns normally.
        /// </summary>
        public void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (!IsPrepared)
            {
                throw new InvalidOperationException("Reference measurement is not prepared!");
            }

            var watch = Stopwatch.StartNew();
            try
            {
                Logger.Information(GetLoggingCatecory(), "Executing external maximum reference measurement for " + SpectralMeasurementUnit.Name + "...", ForceLogging);

                if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMax))
                {
                    throw new LocalizableException("Maximum reference will not be supported!");
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Puts the unit on reference times and averages with the maximum-reference
                // behaviour before any adaptation or shot, so both start from the stored reference
                // parameters.
                SetMeasurementParametersForExternalReference(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);

                // Computed once and used twice: for dependent-module adjustment during adaptation
                // and again when deriving sample times below.
                var channelTypesToIgnore = GetChannelTypesToIgnoreForSampleMeasurementTimeDeterminationForExternamMaximumReference();

                bool integrationTimeChanged = false;
                if (IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled)
                {
                    try
                    {
                        // A DataServiceException triggers one ResetDevice and one retry. If the
                        // retry also fails, the exception leaves this block and ends up in
                        // LastException through the outer catch.
                        AdaptIntegrationTimesOnExternalMaximumReference(contextFlags, cancellationToken, out integrationTimeChanged,
                            channelTypesToIgnore);
                    }
                    catch (DataServiceException e)
                    {
                        // try resetting the device and doing the measurement again if there was a problem...
                        Logger.Error(GetLoggingCatecory(), "There was an error during integration time determination, the device will be resetted: " + e.GetWellFormatedExceptionTree());
                        ResetDevice();

                        AdaptIntegrationTimesOnExternalMaximumReference(contextFlags, cancellationToken, out integrationTimeChanged,
                            channelTypesToIgnore);
                        Logger.Warning(GetLoggingCatecory(),
                            "The device was successfully resetted during reference measurement!");
                    }
                }

                // The new reference times drop the stored dark, so one is taken at them before the
                // maximum is shot.
                if (integrationTimeChanged)
                {
                    // The map passed here holds only the dark behaviour, listing every module
                    // identifier of the ExternalMax entry. That way the dark runs at the new times
                    // before the full entry is measured on the next line.
                    MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMax, null, cancellationToken, contextFlags,
                        new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax) { [SpectralOperationBehavior.DarkMeasurementBehaviour] = ReferenceResultMap[ReferenceMeasurementType.ExternalMax].GetAllModuleIdentifiers().ToList() });
                }

                // Measures the behaviours of the ExternalMax entry at the current reference
                // parameters, including any times just adapted.
                MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMax, null, cancellationToken, contextFlags);

                // Collects behaviours that CheckNormalizationCanBeDone reports as missing. The
                // same list is passed to both checks below.
                var missingReferencesBehaviors = new List<SpectralOperationBehavior>();

                cancellationToken.ThrowIfCancellationRequested();

                // Sample times are derived after the reference data exists. They are set with
                // the sample behaviour so that the unit holds sample parameters, not reference ones.
                var sampleModuleIntegrationTimes = DetermineIntegrationTimesForSampleMeasurement(channelTypesToIgnore);
                sampleModuleIntegrationTimes.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                SpectralMeasurementUnit.SetUnitParameter(sampleModuleIntegrationTimes);

                // Single-beam reflection units whose measuring beam cannot be switched skip the
                // sample-dark handling entirely. Times count as different when any pair differs by
                // 0.001 ms or more, or when the lists differ in length.
                if (!SpectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam() && DifferentIntegrationTimes(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs, sampleModuleIntegrationTimes.GetIntegrationTimes()))
                {
                    // now we need to measure the sample dark at...
                    sampleModuleIntegrationTimes.SetIntegrationTimeAndAverage(sampleModuleIntegrationTimes.SampleMeasurementModuleIntegrationTimesMs,
                        sampleModuleIntegrationTimes.ReferenceMeasurementAverages);
                    SpectralMeasurementUnit.SetUnitParameter(sampleModuleIntegrationTimes);
                    SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingReferencesBehaviors, ModuleCompensationFlags.NormalizeAll, sampleModuleIntegrationTimes);
                    // && binds tighter than ||. A dark at sample parameters is taken either when a
                    // dark is missing and no ExternalMin step will run (flag absent or no map
                    // entry), or unconditionally when DarkOnExternalReferenceBehavior is
                    // OnExternalMaximumMeasurement or the combined minimum-and-maximum setting.
                    if (missingReferencesBehaviors.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour) &&
                        (!ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin) ||
                         !ExternalMinimumReferenceStep)
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior ==
                        Driver.DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement ||
                        SpectralMeasurementUnit.DarkOnExternalReferenceBehavior ==
                        Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement)
                    {
                        PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType.ExternalMax, contextFlags, cancellationToken);
                    }
                }

                // A missing maximum reference is logged as an error and other gaps as information.
                // Either way the step goes on and publishes NewReferences.
                SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingReferencesBehaviors, ModuleCompensationFlags.NormalizeAll, sampleModuleIntegrationTimes);
                if (missingReferencesBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
                {
                    Logger.Error(GetLoggingCatecory(), "Missing behaviors after maximum reference: " + String.Join(",", missingReferencesBehaviors));
                }
                else if (missingReferencesBehaviors.Any())
                {
                    Logger.Information(GetLoggingCatecory(), "Missing behaviors after maximum reference: " + String.Join(",", missingReferencesBehaviors), ForceLogging);
                }

                // These diagnostics use ForceLogging, unlike the equivalent lines in the minimum
                // step.
                Logger.Information(GetLoggingCatecory(), "Reference Integration Times: " + String.Join(",", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Sample Integration Times: " + String.Join(",", SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Spectrum Source Integration Times: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMs)), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Spectrum Source Integration Times 2: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMsWithRange.Value)), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "UnitParameter Integration Times: " + String.Join(",", SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter().ModuleParameters.Select(ss => ss.IntegrationTime.Value)), ForceLogging);
                // Reached only when every earlier step succeeded, so a failed step leaves
                // NewReferences unassigned here.
                NewReferences = ((SpectralMeasurementUnitBase)SpectralMeasurementUnit).GetReferences();
            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformExternalMaximumReferenceStep(): " + e.GetWellFormatedExceptionTree());
                // The original exception becomes the inner exception. The minimum step, by
                // contrast, stores its exception unwrapped.
                LastException = new ReferenceMeasurementException(MeasurementUnit, String.Format("Error while executing reference measurement for device {0}: {1}", MeasurementUnit, e.Message), e);
            }
            finally
            {
                watch.Stop();
                Logger.Trace(GetLoggingCatecory(), String.Format("External maximum reference for {0} finished in {1}ms", MeasurementUnit.Name, watch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Walks both sequences in lockstep and stops at the first pair differing by 0.001 or more,
        /// or when either runs out. The result is true if either sequence still had an element at
        /// the stop. For example, [10,20] vs [10,20.0005] gives false, [10,20] vs [10,25] gives
        /// true, [10] vs [10,20] gives true, and two empty sequences give false.
        /// </summary>
        private bool DifferentIntegrationTimes(IEnumerable<double> referenceModuleIntegrationTimesMs, IEnumerable<double> sampleModuleIntegrationTimesMs)
        {
            var refEnumerator = referenceModuleIntegrationTimesMs.GetEnumerator();
            var sampleEnumerator = sampleModuleIntegrationTimesMs.GetEnumerator();
            bool refHasNext;
            bool sampleHasNext;
            do
            {
                refHasNext = refEnumerator.MoveNext();
                sampleHasNext = sampleEnumerator.MoveNext();
            } while (refHasNext && sampleHasNext && Math.Abs(refEnumerator.Current - sampleEnumerator.Current) < 0.001);

            bool result = refHasNext || sampleHasNext;
            Logger.Information(GetLoggingCatecory(),
                $"{(result ? "Differing" : "Same")} parameters for reference ({String.Join("/", referenceModuleIntegrationTimesMs)}) & sample ({String.Join("/", sampleModuleIntegrationTimesMs)})", ForceLogging);
            return result;
        }

        /// <summary>
        /// Returns the channel types whose values are not taken into account when determining the sample integration times
        /// </summary>
        private SpectralMeasurementChannelType[] GetChannelTypesToIgnoreForSampleMeasurementTimeDeterminationForExternamMaximumReference()
        {
            // Triple-beam is tested first, so a triple-beam unit ignores only Transmission, even
            // if a double-beam check would also match.
            if ( SpectralMeasurementUnit.IsTripleBeam())
            {
                return new[] {SpectralMeasurementChannelType.Transmission};
            }

            if ((SpectralMeasurementUnit.IsSequentialDoubleBeamReflection() || SpectralMeasurementUnit.IsSequentialDoubleBeamTransmission()))
            {
                return new[] { SpectralMeasurementChannelType.Decay };
            }

            // Null means no channel type is ignored. Callers test for null before calling
            // Contains.
            return null;
        }

        /// <summary>
        /// Builds a one-entry map for the given step's module identifiers with only the dark
        /// behaviour. It marks that entry to use sample measurement parameters and measures it, so
        /// the dark matches the sample times just applied.
        /// </summary>
        private void PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType referenceMeasurementType, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {               
            Logger.Information(GetLoggingCatecory(), String.Format("Performing dark measurement for {0} on {1} with parameters for sample measurement...", SpectralMeasurementUnit.Name, referenceMeasurementType), ForceLogging);

            // can't modify the map while iterating it...
            var resultMap = new SpectralOperationResultMap(referenceMeasurementType) { [SpectralOperationBehavior.DarkMeasurementBehaviour] = ReferenceResultMap[referenceMeasurementType].GetAllModuleIdentifiers().ToList() };
            // Without this flag, the dark entry carries no request for sample parameters.
            resultMap[SpectralOperationBehavior.DarkMeasurementBehaviour].WithSampleMeasurementParameters = true;

            MeasureSpectralOperationBehaviorsInResultMap(referenceMeasurementType, null, cancellationToken, contextFlags, resultMap);
        }

        /// <summary>
        /// Reads the current unit parameter, replaces its behaviour and its integration times and
        /// averages with the unit's reference values, and writes it back. Every external step calls
        /// this before adapting or measuring.
        /// </summary>
        private void SetMeasurementParametersForExternalReference(SpectralOperationBehavior opBeh)
        {
            var sampleIntegParmNew = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
            sampleIntegParmNew.OperationBehaviour = opBeh;
            sampleIntegParmNew.SetIntegrationTimeAndAverage(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy(),
                SpectralMeasurementUnit.ReferenceMeasurementAverages.ShallowCopy());
            SpectralMeasurementUnit.SetUnitParameter(sampleIntegParmNew);
        }

        private IEnumerable<double> GetDarkIntegrationTimes(ISpectralMeasurementUnit smu)
        {
            // Yields one value per spectrum source, in source order. The value is the last dark
            // integration time, or 0.0 when that source's dark buffer is empty.
            return smu.SpectrumSources.Select(x => x.SourceCompensation.BufferDarkTimeLast.IsEmpty ? 0.0 : x.SourceCompensation.BufferDarkTimeLast.LastIntegrationTimeMs);
        }

        /// <summary>
        /// Unlike the maximum step, the stopwatch starts before the prepared check. That check
        /// still throws outside the try, while later errors, including cancellation, are stored raw
        /// in LastException.
        /// </summary>
        public void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var watch = Stopwatch.StartNew();
            if (!IsPrepared)
            {
                throw new InvalidOperationException("Reference measurement is not prepared!");
            }

            try
            {
                Logger.Information(GetLoggingCatecory(), "Executing external minimum reference measurement for " + SpectralMeasurementUnit.Name + "...", ForceLogging);

                cancellationToken.ThrowIfCancellationRequested();

                if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMin))
                {
                    throw new LocalizableException("Minimum reference will not be supported!");
                }

                SetMeasurementParametersForExternalReference(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                cancellationToken.ThrowIfCancellationRequested();

                var integrationTimeChanged = false;

                if (IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled)
                {
                    // Unlike the maximum step, there is no reset-and-retry here. That retry lives
                    // inside AdaptIntegrationTimesOnExternalMinimumReference.
                    AdaptIntegrationTimesOnExternalMinimumReference(cancellationToken, contextFlags, out integrationTimeChanged);
                }
                // The new reference times drop the stored dark, so one is taken at them before the
                // minimum is shot, as on the maximum step.
                if (integrationTimeChanged)
                {
                    MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMin, null, cancellationToken, contextFlags,
                        new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin) { [SpectralOperationBehavior.DarkMeasurementBehaviour] = ReferenceResultMap[ReferenceMeasurementType.ExternalMin].GetAllModuleIdentifiers().ToList() });
                }
                MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMin, null, cancellationToken, contextFlags);

                cancellationToken.ThrowIfCancellationRequested();

                // Called without an ignore list, whereas the maximum step passes the channel types
                // from
                // GetChannelTypesToIgnoreForSampleMeasurementTimeDeterminationForExternamMaximumReference.
                var sampleModuleIntegrationTimes = DetermineIntegrationTimesForSampleMeasurement();
                sampleModuleIntegrationTimes.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                SpectralMeasurementUnit.SetUnitParameter(sampleModuleIntegrationTimes);

                var missingReferencesBehaviors = new List<SpectralOperationBehavior>();

                double[] sampleIntegrationTimes = sampleModuleIntegrationTimes.GetIntegrationTimes();
                // There is no single-beam exclusion here. Any difference between reference and
                // sample times leads to the normalization check.
                if (DifferentIntegrationTimes(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs, sampleIntegrationTimes))
                {
                    SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingReferencesBehaviors, ModuleCompensationFlags.NormalizeAll, sampleModuleIntegrationTimes);

                    // The sample-parameter dark is taken if a dark is missing, or if
                    // DarkOnExternalReferenceBehavior is OnExternalMinimumMeasurement or the
                    // combined setting. This does not depend on whether a maximum step runs.
                    if (missingReferencesBehaviors.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour)
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement)
                    {
                        PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType.ExternalMin, contextFlags, cancellationToken);
                    }
                }

                SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingReferencesBehaviors, ModuleCompensationFlags.NormalizeAll, sampleModuleIntegrationTimes);
                // All gaps are logged at information level here. No missing behaviour is raised to
                // an error in the minimum step.
                if (missingReferencesBehaviors.Any())
                {
                    Logger.Information(GetLoggingCatecory(), "Missing behaviors after minimum reference: " + String.Join(",", missingReferencesBehaviors), ForceLogging);
                }

                // These DBG lines go through Logger.Information without ForceLogging.
                Logger.Information(GetLoggingCatecory(), "DBG Reference Integration Times: " + String.Join(",", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs));
                Logger.Information(GetLoggingCatecory(), "DBG Sample Integration Times: " + String.Join(",", SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs));
                Logger.Information(GetLoggingCatecory(), "DBG Spectrum Source Integration Times: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMs)));
                Logger.Information(GetLoggingCatecory(), "DBG Spectrum Source Integration Times 2: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMsWithRange.Value)));
                Logger.Information(GetLoggingCatecory(), "DBG UnitParameter Integration Times: " + String.Join(",", SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter().ModuleParameters.Select(ss => ss.IntegrationTime.Value)));

                NewReferences = ((SpectralMeasurementUnitBase)SpectralMeasurementUnit).GetReferences();
            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformExternalMinimumReferenceStep(): " + e.GetWellFormatedExceptionTree());
                LastException = e;
            }
            finally
            {
                watch.Stop();
                Logger.Trace(GetLoggingCatecory(), String.Format("External minimum reference for {0} finished in {1}ms", MeasurementUnit.Name, watch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Returns false for a null unit. Otherwise it returns false only when the unit offers the
        /// dark behaviour and also ignores the minimum reference for normalization. A unit without
        /// a dark behaviour is always supported.
        /// </summary>
        protected override bool CheckIfExternalMinReferenceSupported(ISpectralMeasurementUnit measurementUnit)
        {
            if (measurementUnit == null)
            {
                return false;
            }

            return !measurementUnit.AvailableOperationBehavior.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour)
                   || !measurementUnit.IgnoresMinimumReferenceForNormalization;
        }

        /// <summary>
        /// Skipped entirely when the context suppresses determination. Otherwise each distinct
        /// channel type among the module identifiers of non-optional maximum-reference entries gets
        /// one DetermineIntegrationTime call. The out flag becomes true if any one call reports a
        /// change.
        /// </summary>
        private void AdaptIntegrationTimesOnExternalMaximumReference(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, out bool integrationTimeChanged, SpectralMeasurementChannelType[] ignoreChannelTypes)
        {
            integrationTimeChanged = false;

            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressIntegrationTimeDetermintation))
            {
                Logger.Information(GetLoggingCatecory(), "Skipping integration time determination for " + SpectralMeasurementUnit.Name + " on external maximum reference because of suppression in context flags...");
                integrationTimeChanged = false;
                return;
            }

            // The warning band is converted into a centre and half-width as fractions. For
            // example, warning min 70 and max 90 give a threshold of (90+70)/200 = 0.8 and a
            // deviation of (90-70)/200 = 0.1.
            double maximumTreshold = (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent + SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;
            double deviation =
                (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent - SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;

            // Optional maximum-reference entries and entries for any other behaviour are not used
            // to determine integration times.
            foreach (var kvp in ReferenceResultMap[ReferenceMeasurementType.ExternalMax])
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (kvp.Key == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && !kvp.Value.Optional)
                {
                    foreach (var moduleType in kvp.Value.ModuleIdentifiers.Select(mi => mi.SpectralChannelType).Distinct())
                    {
                        Logger.Information(GetLoggingCatecory(),
                            string.Format("Adjusting integration time on external maximum reference for {0} ({1})...", SpectralMeasurementUnit.Name, moduleType));

                        bool tempIntegrationTimeChanged;

                        bool resetDevice = false;
                        SpectralMeasurementUnit.DetermineIntegrationTime(moduleType, maximumTreshold, deviation, -1, ApplicationSettings.IsDebug() ? Int32.MaxValue : 20,
                            out tempIntegrationTimeChanged, resetDevice);

                        if (tempIntegrationTimeChanged)
                        {
                            integrationTimeChanged = true; // only one of this steps must determine the need to change integration time, not all as in queuing condition
                        }
                    }
                }
            }

            if (integrationTimeChanged)
            {
                var unitParameter = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
                // Dependent modules are adjusted with the same ignore list used later for sample
                // times. Null passes no exclusion.
                unitParameter.AdjustIntegrationTimesOfDependentModules(ignoreChannelTypes);

                for (int i = 0; i < unitParameter.ModuleParameters.Count; i++)
                {
                    var module = unitParameter.ModuleParameters[i];

                    // Decay modules whose type is not ignored get their sample time set to the new
                    // reference time at the same index. Sequential double-beam units ignore Decay,
                    // so their decay sample times are left as they were.
                    if (ignoreChannelTypes == null ||
                        !ignoreChannelTypes.Contains(module.ModuleType))
                    {
                        if (module.ModuleType == SpectralMeasurementChannelType.Decay)
                        {
                            unitParameter.SampleMeasurementModuleIntegrationTimesMs[i] = unitParameter.ReferenceMeasurementModuleIntegrationTimesMs[i];
                        }
                    }
                }

                // Written back only when a time changed, so an unchanged run leaves the unit
                // parameter as the maximum step set it.
                SpectralMeasurementUnit.SetUnitParameter(unitParameter);

                Logger.Information(GetLoggingCatecory(), "Integration times for " + SpectralMeasurementUnit.Name + ": " + String.Join(";", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs) + "...");
            }
        }

        /// <summary>
        /// Only triple-beam units proceed, and only after the suppression flag is checked. The out
        /// flag stays false on every early return, so the minimum step then takes no extra dark at
        /// reference times.
        /// </summary>
        private void AdaptIntegrationTimesOnExternalMinimumReference(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags, out bool integrationTimeChanged)
        {
            integrationTimeChanged = false;

            // Only triple-beam units adjust exposure on the minimum reference, and only for the
            // transmission channel (its maximum is measured there).
            if (!SpectralMeasurementUnit.IsTripleBeam())
            {
                return;
            }

            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressIntegrationTimeDetermintation))
            {
                Logger.Information(GetLoggingCatecory(), "Skipping integration time determination for " + SpectralMeasurementUnit.Name + " on external minimum reference because of suppression in context flags...");
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Uses the same band as the maximum adaptation. With warning 70 and 90 percent, the
            // centre is 0.8 and the half-width is 0.1.
            double maximumTreshold = (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent + SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;
            double deviation =
                (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent - SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200d;

            Logger.Information(GetLoggingCatecory(),
                               string.Format("Adjusting integration time on external minimum reference for {0} ({1})...", SpectralMeasurementUnit.Name, SpectralMeasurementChannelType.Transmission));

            bool resetDevice = false;
            // One DataServiceException triggers ResetDevice and a single retry. A second failure
            // propagates into the minimum step's catch.
            try
            {
                SpectralMeasurementUnit.DetermineIntegrationTime(SpectralMeasurementChannelType.Transmission, maximumTreshold, deviation, -1,
                    ApplicationSettings.IsDebug() ? Int32.MaxValue : 20, out integrationTimeChanged, resetDevice);
            }
            catch (DataServiceException e)
            {
                // try resetting the device and doing the measurement again if there was a problem...
                Logger.Error(GetLoggingCatecory(), "There was an error during integration time determination, the device will be resetted: " + e.GetWellFormatedExceptionTree());
                ResetDevice();

                SpectralMeasurementUnit.DetermineIntegrationTime(SpectralMeasurementChannelType.Transmission, maximumTreshold,
                    deviation, -1, ApplicationSettings.IsDebug() ? Int32.MaxValue : 20, out integrationTimeChanged, resetDevice);
                Logger.Warning(GetLoggingCatecory(),
                    "The device was successfully resetted during reference measurement!");
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (integrationTimeChanged)
            {
                var unitParameter = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();

                // Unlike the maximum adaptation, there is no ignore list here and no
                // dependent-module adjustment. Every Decay module's sample time follows its
                // reference time.
                for (int i = 0; i < unitParameter.ModuleParameters.Count; i++)
                {
                    var module = unitParameter.ModuleParameters[i];
                    if (module.ModuleType == SpectralMeasurementChannelType.Decay)
                    {
                        unitParameter.SampleMeasurementModuleIntegrationTimesMs[i] = unitParameter.ReferenceMeasurementModuleIntegrationTimesMs[i];
                    }
                }

                SpectralMeasurementUnit.SetUnitParameter(unitParameter);

                Logger.Information(GetLoggingCatecory(), "Integration times for " + SpectralMeasurementUnit.Name + ": " + String.Join(";", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs) + "...");
            }
        }

        /// <summary>
        /// Virtual, so a derived class can decide differently. By default it reads the unit's
        /// DetermineIntegrationTimeOnExternalReference setting, which gates adaptation in both
        /// steps.
        /// </summary>
        protected virtual bool IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled => SpectralMeasurementUnit.DetermineIntegrationTimeOnExternalReference;
    }
}
