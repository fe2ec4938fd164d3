/*
 * Runs the external maximum and minimum reference measurements on a spectral measurement unit.
 * OnPerformAllReferenceMeasurementSteps handles the maximum first and then the minimum. Each is
 * handled only if ReferenceResultMap holds its step and the caller requested it, and it waits on
 * the condition provider before measuring. Each step loads the stored reference integration times
 * and averages into the unit, may re-tune integration times, and measures the behaviors listed in
 * the result map. It then switches the unit to sample-measurement parameters and, if reference and
 * sample integration times differ, may take an extra dark measurement with sample parameters. All
 * steps share the unit's current parameter set, so the order of SetUnitParameter calls decides
 * what each measurement uses.
 */
using CALREFEN.Babel;
using CALREFEN.Babel.Extensions;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Toolkit.Events;
using CALREFEN.Toolkit.Instance.Process.EventHandling;
using CALREFEN.Toolkit.Services.Processes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Runtime.CompilerServices;
using CALREFEN.Toolkit.Validation;
using CALREFEN.Toolkit.SpectralOperations;
using System.Numerics;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.Toolkit.Services.Storage;
using static CALREFEN.Toolkit.DropOuts;
using CALREFEN.Toolkit.Drivers.Spectrometer;

namespace CALREFEN.Toolkit.Process.Referencing
{
    public class SpectralExternalReferenceMeasurement : SpectralReferenceMeasurementBase, IExternalReferenceMeasurement
    {
        /// <summary>
        /// True only when ReferenceResultMap has an entry for the external maximum type.
        /// OnPerformAllReferenceMeasurementSteps uses it as a gate, and
        /// PerformExternalMaximumReferenceStep throws when that entry is absent.
        /// </summary>
        public bool ExternalMaximumReferenceStep
        {
            get { return ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMaximumReference); }
        }

        public bool ExternalMinimumReferenceStep
        {
            get { return ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMinimumReference); }
        }

        /// <summary>
        /// These three report whether the condition provider can supply the white reflection, white
        /// transmission or black condition automatically for the current unit. The answer is asked
        /// fresh from the provider on each read.
        /// </summary>
        public bool AutomaticWhiteReflectionCondition
        {
            get { return ReferenceConditionProvider.CanProvideReflectionWhiteCondition(SpectralMeasurementUnit); }
        }

        public bool AutomaticWhiteTransmissionCondition
        {
            get { return ReferenceConditionProvider.CanProvideTransmissionWhiteCondition(SpectralMeasurementUnit); }
        }

        public bool AutomaticBlackCondition
        {
            get { return ReferenceConditionProvider.CanProvideBlackCondition(SpectralMeasurementUnit); }
        }

        /// <summary>
        /// Passes every argument to the base class and adds no state of its own.
        /// </summary>
        public SpectralExternalReferenceMeasurement(ISpectralMeasurementUnit spectralMeasurementUnit, 
                                                    IReferenceConditionProvider referenceConditionProvider,
                                                    String processControllerName, Boolean createInterlinkedReferenceSpectra,
                                                    Boolean createLocalizedResultNames)
            : base(spectralMeasurementUnit, referenceConditionProvider, processControllerName, createInterlinkedReferenceSpectra, createLocalizedResultNames)
        {
        }

        /// <summary>
        /// A step runs only when both tests pass: its entry exists in ReferenceResultMap and its
        /// flag is set in referenceMeasurementType. For example, passing only
        /// ExternalMaximumReference skips the minimum step even if it is configured. The provider's
        /// wait call comes first, so measuring starts only after the provider returns or the token
        /// cancels it.
        /// </summary>
        protected override void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            if (ExternalMaximumReferenceStep && referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMaximumReference))
            {
                ReferenceConditionProvider.WaitForExternalMaximumCondition(SpectralMeasurementUnit, cancellationToken, contextFlags);

                PerformExternalMaximumReferenceStep(cancellationToken, contextFlags);
            }

            if (ExternalMinimumReferenceStep && referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMinimumReference))
            {
                ReferenceConditionProvider.WaitForExternalMinimumCondition(SpectralMeasurementUnit, cancellationToken, contextFlags);

                PerformExternalMinimumReferenceStep(cancellationToken, contextFlags);
            }
        }

        public void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // The stopwatch spans the whole try block, so the duration is logged in finally on
            // both success and failure.
            Stopwatch measurementDurationStopwatch = Stopwatch.StartNew();
            try
            {
                Logger.Information(GetLoggingCatecory(), "Executing external maximum reference measurement for " + SpectralMeasurementUnit.Name + "...", ForceLogging);

                // The method is public, so this guard also protects direct callers that skip the
                // step check in OnPerformAllReferenceMeasurementSteps.
                if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMaximumReference))
                    throw new LocalizableException("Maximum reference will not be supported!");

                cancellationToken.ThrowIfCancellationRequested();
                // Loads the reference integration times and averages before any adaptation or
                // measurement. This keeps the reference from being taken with sample parameters
                // left over from an earlier step.
                SetMeasurementParametersForExternalReference();

                Boolean anyIntegrationTimeChanged;
                // When disabled, the stored reference integration times are used as loaded just
                // above.
                if (IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled)
                {
                    AdaptIntegrationTimesOnExternalMaximumReference(contextFlags, cancellationToken, out anyIntegrationTimeChanged);
                }

                // Measures every behavior listed for the maximum type in ReferenceResultMap, using
                // whatever parameters the unit now holds.
                MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMaximumReference, null, cancellationToken, contextFlags);

                // Get missing behaviors
                List<SpectralOperationBehavior> missingBehaviors = new List<SpectralOperationBehavior>();
                cancellationToken.ThrowIfCancellationRequested();
                // Works out the sample-measurement parameters while ignoring certain channel
                // types. Triple-beam units ignore Reflection, sequential double-beam units ignore
                // Reference, and other units ignore nothing (null). The result is written to the
                // unit, so everything below runs with sample parameters.
                SpectralUnitParameter sampleMeasurementParameters = DetermineParametersForSampleMeasurement(GetChannelTypesToIgnoreForSampleMeasurementTimeDeterminationForExternamMaximumReference());
                SpectralMeasurementUnit.SetUnitParameter(sampleMeasurementParameters);

                // An extra dark measurement is considered only when the unit is not single-beam
                // reflection with a non-switchable beam, and the reference and sample integration
                // times actually differ. If they match, the reference dark already fits the sample
                // parameters.
                if (!SpectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam()
                    && DifferentIntegrationTimes(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs, sampleMeasurementParameters.GetIntegrationTimes()))
                {
                    SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.ItsCorrection | ModuleCompensationFlags.MeasurementMode | ModuleCompensationFlags.Cache);
                    // Operators group as (dark missing && minimum will not follow) || Always ||
                    // ExternalMaximumReferenceOnly. The minimum test reads the instance's
                    // ReferenceMeasurementType property and ExternalMinimumReferenceStep. For
                    // example, if dark is missing but a minimum step is configured and requested,
                    // no dark is taken here; the minimum step runs its own check later.
                    if (missingBehaviors.Contains(SpectralOperationBehavior.DarkSubtraction) && (!ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMinimumReference) || !ExternalMinimumReferenceStep)
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.Always
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.ExternalMaximumReferenceOnly)
                    {
                        PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType.ExternalMaximumReference, contextFlags, cancellationToken);
                    }
                }

                // Checks again after any dark measurement. Behaviors still missing are only
                // logged, not treated as an error.
                SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.ItsCorrection | ModuleCompensationFlags.MeasurementMode | ModuleCompensationFlags.Cache);
                if (missingBehaviors.Any())
                {
                    Logger.Information(GetLoggingCatecory(), "Missing behaviors after maximum reference: " + String.Join(",", missingBehaviors), ForceLogging);
                }

                // Force-logged diagnostics comparing the integration times as the unit reports
                // them from each source after the step.
                Logger.Information(GetLoggingCatecory(), "Reference Integration Times: " + String.Join(",", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Sample Integration Times: " + String.Join(",", SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Spectrum Source Integration Times: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMs)), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "Spectrum Source Integration Times 2: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMsWithRange.Value)), ForceLogging);
                Logger.Information(GetLoggingCatecory(), "UnitParameter Integration Times: " + String.Join(",", SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter().ModuleParameters.Select(ss => ss.IntegrationTime.Value)), ForceLogging);

                // The cast through object reaches the concrete base class. A unit of another type
                // raises InvalidCastException, which then goes through the catch below.
                NewReferences = ((SpectralMeasurementUnitBase)(object)SpectralMeasurementUnit).GetReferences();
                // Only the maximum step switches the unit to model normalization and applies the
                // parameters. The minimum step leaves the operation behaviour unchanged.
                SpectralMeasurementUnit.OperationBehaviour = SpectralOperationBehavior.UseModelNormalization;
                SpectralMeasurementUnit.ApplyParameter();
            }
            catch (Exception exc)
            {
                // Every exception, cancellation included, is logged with its full tree and wrapped
                // into LastException. It is then rethrown with "throw;" so the caller still sees
                // the original exception and stack.
                Logger.Error(GetLoggingCatecory(), "Exception on PerformExternalMaximumReferenceStep(): " + exc.GetWellFormatedExceptionTree());

                LastException = new ReferenceMeasurementException(MeasurementUnit, String.Format("Error while executing reference measurement for device {0}: {1}", MeasurementUnit, exc.Message), exc);
                throw;
            }
            finally
            {
                measurementDurationStopwatch.Stop();
                Logger.Trace(GetLoggingCatecory(), String.Format("External maximum reference for {0} finished in {1}ms", MeasurementUnit.Name, measurementDurationStopwatch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Compares element by element with a tolerance of 0.001 ms, looping over the reference
        /// array's length. Example: reference {10, 20} against sample {10, 20.0005} counts as the
        /// same, while against sample {10} it counts as different because the sample array is too
        /// short. Extra trailing sample entries are not compared.
        /// </summary>
        Boolean DifferentIntegrationTimes(Double[] referenceModuleIntegrationTimesMs, Double[] sampleModuleIntegrationTimesMs)
        {
            for (int i = 0; i < referenceModuleIntegrationTimesMs.Length; i++)
            {
                if (i >= sampleModuleIntegrationTimesMs.Length
                    || Math.Abs(referenceModuleIntegrationTimesMs[i] - sampleModuleIntegrationTimesMs[i]) > 0.001)
                {
                    Logger.Information(GetLoggingCatecory(), "Differing parameters for reference (" + String.Join("/", referenceModuleIntegrationTimesMs) + ") & sample (" + String.Join("/", sampleModuleIntegrationTimesMs) + ")", ForceLogging);
                    return true;
                }
            }

            Logger.Information(GetLoggingCatecory(), "Same parameters for reference (" + String.Join("/", referenceModuleIntegrationTimesMs) + ") & sample (" + String.Join("/", sampleModuleIntegrationTimesMs) + ")", ForceLogging);
            return false;
        }

        /// <summary>
        /// Returns the channel types to leave out when the sample integration time is determined
        /// after the maximum reference. Null means none are left out.
        /// </summary>
        SpectralMeasurementChannelType[] GetChannelTypesToIgnoreForSampleMeasurementTimeDeterminationForExternamMaximumReference()
        {
            if (SpectralMeasurementUnit.IsTripleBeam())
            {
                // White of reference channel still determined
                // Sample IT determined by white
                return new SpectralMeasurementChannelType[] { SpectralMeasurementChannelType.Reflection };
            }

            if (SpectralMeasurementUnit.IsSequentialDoubleBeamReflection()
                || SpectralMeasurementUnit.IsSequentialDoubleBeamTransmission())
            {
                // Sequential double-beam units, reflection or transmission, leave out the
                // Reference channel.
                return new SpectralMeasurementChannelType[] { SpectralMeasurementChannelType.Reference };
            }

            return null;
        }

        /// <summary>
        /// Builds a separate result map that asks only for dark subtraction, on every module listed
        /// for the given reference type. It is marked to use sample-measurement parameters and
        /// passed as the map to measure, so the main ReferenceResultMap entries are not measured
        /// again.
        /// </summary>
        void PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType referenceMeasurementType, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            Logger.Information(GetLoggingCatecory(), $"Performing dark measurement for {SpectralMeasurementUnit.Name} on {referenceMeasurementType} with parameters for sample measurement...", ForceLogging);
            SpectralOperationResultMap resultMap = new SpectralOperationResultMap(referenceMeasurementType);
            resultMap[SpectralOperationBehavior.DarkSubtraction] = ReferenceResultMap[referenceMeasurementType].GetAllModuleIdentifiers().ToList();
            resultMap[SpectralOperationBehavior.DarkSubtraction].WithSampleMeasurementParameters = true;

            MeasureSpectralOperationBehaviorsInResultMap(referenceMeasurementType, null, cancellationToken, contextFlags, resultMap);
        }

        /// <summary>
        /// Overwrites only the integration times and averages of the current parameter set with the
        /// unit's stored reference values. All other parameters stay unchanged, and the set is
        /// written back to the unit.
        /// </summary>
        void SetMeasurementParametersForExternalReference()
        {
            SpectralUnitParameter spectralUnitParameters = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();

            spectralUnitParameters.SetIntegrationTimeAndAverage(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy(),
                                                                SpectralMeasurementUnit.ReferenceMeasurementAverages.ShallowCopy());

            SpectralMeasurementUnit.SetUnitParameter(spectralUnitParameters);
        }

        /// <summary>
        /// Follows the maximum step, with these differences. Cancellation is checked before the
        /// support guard. No channel types are ignored when sample parameters are determined. The
        /// single-beam test is absent. Dark is taken whenever it is missing, without asking whether
        /// another step follows. The operation behaviour is not switched to model normalization.
        /// </summary>
        public void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            Stopwatch measurementDurationStopwatch = Stopwatch.StartNew();
            try
            {
                Logger.Information(GetLoggingCatecory(), "Executing external minimum reference measurement for " + SpectralMeasurementUnit.Name + "...", ForceLogging);

                cancellationToken.ThrowIfCancellationRequested();

                if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMinimumReference))
                    throw new LocalizableException("Minimum reference will not be supported!");

                SetMeasurementParametersForExternalReference();

                cancellationToken.ThrowIfCancellationRequested();

                Boolean anyIntegrationTimeChanged;
                if (IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled)
                {
                    AdaptIntegrationTimesOnExternalMinimumReference(cancellationToken, contextFlags, out anyIntegrationTimeChanged);
                }

                MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.ExternalMinimumReference, null, cancellationToken, contextFlags);

                // Get missing behaviors
                List<SpectralOperationBehavior> missingBehaviors = new List<SpectralOperationBehavior>();
                cancellationToken.ThrowIfCancellationRequested();

                // Without an argument, no channel types are excluded here, unlike the maximum
                // step.
                SpectralUnitParameter sampleMeasurementParameters = DetermineParametersForSampleMeasurement();
                SpectralMeasurementUnit.SetUnitParameter(sampleMeasurementParameters);

                if (DifferentIntegrationTimes(SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs, sampleMeasurementParameters.GetIntegrationTimes()))
                {
                    SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.ItsCorrection | ModuleCompensationFlags.MeasurementMode | ModuleCompensationFlags.Cache);
                    // A missing dark alone is enough here, because no later external step exists
                    // to take it. Always and ExternalMinimumReferenceOnly force it in any case.
                    if (missingBehaviors.Contains(SpectralOperationBehavior.DarkSubtraction)
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.Always
                        || SpectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.ExternalMinimumReferenceOnly)
                    {
                        PerformDarkMeasurementForSampleMeasurementParameters(ReferenceMeasurementType.ExternalMinimumReference, contextFlags, cancellationToken);
                    }
                }

                SpectralMeasurementUnit.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.ItsCorrection | ModuleCompensationFlags.MeasurementMode | ModuleCompensationFlags.Cache);
                if (missingBehaviors.Any())
                {
                    Logger.Information(GetLoggingCatecory(), "Missing behaviors after minimum reference: " + String.Join(",", missingBehaviors), ForceLogging);
                }

                // These diagnostics are written with forced logging off, unlike the maximum
                // step's.
                Logger.Information(GetLoggingCatecory(), "DBG Reference Integration Times: " + String.Join(",", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs), false);
                Logger.Information(GetLoggingCatecory(), "DBG Sample Integration Times: " + String.Join(",", SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs), false);
                Logger.Information(GetLoggingCatecory(), "DBG Spectrum Source Integration Times: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMs)), false);
                Logger.Information(GetLoggingCatecory(), "DBG Spectrum Source Integration Times 2: " + String.Join(",", SpectralMeasurementUnit.SpectrumSources.Select(ss => ss.IntegrationTimeMsWithRange.Value)), false);
                Logger.Information(GetLoggingCatecory(), "DBG UnitParameter Integration Times: " + String.Join(",", SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter().ModuleParameters.Select(ss => ss.IntegrationTime.Value)), false);

                NewReferences = ((SpectralMeasurementUnitBase)(object)SpectralMeasurementUnit).GetReferences();
            }
            catch (Exception exc)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformExternalMinimumReferenceStep(): " + exc.GetWellFormatedExceptionTree());

                LastException = new ReferenceMeasurementException(MeasurementUnit, String.Format("Error while executing reference measurement for device {0}: {1}", MeasurementUnit, exc.Message), exc);
                throw;
            }
            finally
            {
                measurementDurationStopwatch.Stop();
                Logger.Trace(GetLoggingCatecory(), String.Format("External minimum reference for {0} finished in {1}ms", MeasurementUnit.Name, measurementDurationStopwatch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// A null unit is unsupported. Otherwise the minimum reference is supported unless the unit
        /// both offers ExternalMinimumSubtraction and ignores the minimum reference for
        /// normalization. For example, offering the subtraction while not ignoring the reference
        /// gives true, and offering it while ignoring it gives false.
        /// </summary>
        protected override Boolean CheckIfExternalMinReferenceSupported(ISpectralMeasurementUnit measurementUnit)
        {
            if (measurementUnit == null)
                return false;

            return !measurementUnit.AvailableOperationBehavior.Contains(SpectralOperationBehavior.ExternalMinimumSubtraction)
                || !measurementUnit.IgnoresMinimumReferenceForNormalization;
        }

        void AdaptIntegrationTimesOnExternalMaximumReference(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, out Boolean integrationTimeChanged)
        {
            // With suppression set in the context flags, the existing reference integration times
            // are kept and no change is reported.
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressIntegrationTimeDetermintation))
            {
                Logger.Information(GetLoggingCatecory(), "Skipping integration time determination for " + SpectralMeasurementUnit.Name + " on external maximum reference because of suppression in context flags...", false);
                integrationTimeChanged = false;
                return;
            }

            integrationTimeChanged = false;
            // The warning percent limits become a target fraction and a tolerance. For example, a
            // max of 90 and a min of 50 give a target of (90+50)/200 = 0.7 and a deviation of
            // (90-50)/200 = 0.2, a window of 0.5 to 0.9.
            Double targetSignalLevelForReference = ((SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent + SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200);
            Double maximumDeviationForReference = ((SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent - SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200);

            foreach (var behaviorMap in ReferenceResultMap[ReferenceMeasurementType.ExternalMaximumReference])
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Only non-optional Normalization entries drive tuning. Other behaviors and
                // optional normalization entries leave integration times untouched.
                if (behaviorMap.Key == SpectralOperationBehavior.Normalization
                    && !behaviorMap.Value.Optional)
                {
                    // Tunes once per distinct channel type, even if several modules share that
                    // type. The limit argument passed is 20, raised to Int32.MaxValue when
                    // ApplicationSettings.IsDebug() is true.
                    foreach (var specType in behaviorMap.Value.ModuleIdentifiers.Select(mi => mi.SpectralChannelType).Distinct())
                    {
                        Logger.Information(GetLoggingCatecory(), $"Adjusting integration time on external maximum reference for {SpectralMeasurementUnit.Name} ({specType})...", false);
                        Boolean optimizedIntegrationTimeFound;
                        Boolean forceLog = false;

                        SpectralMeasurementUnit.DetermineIntegrationTime(specType, targetSignalLevelForReference, maximumDeviationForReference, -1, ApplicationSettings.IsDebug() ? Int32.MaxValue : 20, out optimizedIntegrationTimeFound, forceLog);
                        if(optimizedIntegrationTimeFound)
                        {
                            integrationTimeChanged = true;
                        }
                    }

                    // Once any channel found an optimized time, dependent modules are aligned to
                    // it. The resulting times are then stored as the reference integration times
                    // and written back, so later reference measurements and the sample comparison
                    // see the tuned values.
                    if (integrationTimeChanged)
                    {
                        SpectralUnitParameter spectralUnitParameters = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();

                        spectralUnitParameters = spectralUnitParameters.AdjustIntegrationTimesOfDependentModules();
                        spectralUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs = spectralUnitParameters.GetIntegrationTimes();

                        SpectralMeasurementUnit.SetUnitParameter(spectralUnitParameters);
                        Logger.Information(GetLoggingCatecory(), "Integration times for " + SpectralMeasurementUnit.Name + ": " + String.Join(";", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs) + "...", false);
                    }
                }
            }
        }

        /// <summary>
        /// Only triple-beam units are re-tuned on the minimum reference, and only their Reflection
        /// channel, with the same window as the maximum step. For other units
        /// optimizedIntegrationTimeFound stays false, so nothing is written back.
        /// </summary>
        void AdaptIntegrationTimesOnExternalMinimumReference(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags, out Boolean integrationTimeChanged)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressIntegrationTimeDetermintation))
            {
                Logger.Information(GetLoggingCatecory(), "Skipping integration time determination for " + SpectralMeasurementUnit.Name + " on external minimum reference because of suppression in context flags...", false);
                integrationTimeChanged = false;
                return;
            }

            Boolean optimizedIntegrationTimeFound = false;
            cancellationToken.ThrowIfCancellationRequested();

            if (SpectralMeasurementUnit.IsTripleBeam())
            {
                Double targetSignalLevelForReference = ((SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent + SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200);
                Double maximumDeviationForReference = ((SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent - SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200);

                Logger.Information(GetLoggingCatecory(), $"Adjusting integration time on external minimum reference for {SpectralMeasurementUnit.Name} ({SpectralMeasurementChannelType.Reflection})...", false);
                Boolean forceLog = false;

                SpectralMeasurementUnit.DetermineIntegrationTime(SpectralMeasurementChannelType.Reflection, targetSignalLevelForReference, maximumDeviationForReference, -1, ApplicationSettings.IsDebug() ? Int32.MaxValue : 20, out optimizedIntegrationTimeFound, forceLog);
            }

            cancellationToken.ThrowIfCancellationRequested();

            integrationTimeChanged = optimizedIntegrationTimeFound;
            // Mirrors the maximum step. Dependent modules are aligned, the times are recorded as
            // reference integration times, and the set is written back to the unit.
            if (integrationTimeChanged)
            {
                SpectralUnitParameter spectralUnitParameters = SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();

                spectralUnitParameters = spectralUnitParameters.AdjustIntegrationTimesOfDependentModules();
                spectralUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs = spectralUnitParameters.GetIntegrationTimes();

                SpectralMeasurementUnit.SetUnitParameter(spectralUnitParameters);
                Logger.Information(GetLoggingCatecory(), "Integration times for " + SpectralMeasurementUnit.Name + ": " + String.Join(";", SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs) + "...", false);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change when automatic tuning runs. Here it simply reads the
        /// unit's DetermineIntegrationTimeOnExternalReference setting.
        /// </summary>
        protected virtual Boolean IsAutomaticIntegrationDeterminationOnExternalReferenceEnabled
        {
            get
            {
                return SpectralMeasurementUnit.DetermineIntegrationTimeOnExternalReference;
            }
        }
    };
}
