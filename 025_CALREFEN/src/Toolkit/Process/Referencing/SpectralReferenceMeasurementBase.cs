/*
 * Runs a reference measurement on a spectral measurement unit and turns the acquired spectra into
 * reference results. PrepareReferenceMeasurement must run first: it records the pre-measurement
 * tolerance level, snapshots the unit parameters into PushedUnitParameters, configures the unit
 * and recreates the Results store. The measuring loop in
 * MeasureSpectralOperationBehaviorsInResultMap switches the unit through each operation behaviour
 * of the ReferenceResultMap, reads spectra and files them into Results through result keys. Those
 * keys and descriptions are built once in the constructor. GetReferenceMeasurementResult qualifies
 * and packages the stored results. AcceptReferenceMeasurement saves the new references and
 * RejectReferenceMeasurement reloads the stored ones; both restore the snapshotted parameters.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Exceptions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace CALREFEN.Toolkit.Process.Referencing
{
    public abstract class SpectralReferenceMeasurementBase : IReferenceMeasurement
    {
        /// <summary>
        /// Passed as the last argument to the informational Logger calls of this class; error and
        /// warning logs do not receive it.
        /// </summary>
        protected bool ForceLogging;
        /// <summary>
        /// Unit parameters captured in PrepareReferenceMeasurement and written back to the unit by
        /// PopSpectralUnitParameters. AcceptReferenceMeasurement nulls it in its finally block, so
        /// each accept or reject needs a prepare before it.
        /// </summary>
        protected SpectralUnitParameter PushedUnitParameters;
        /// <summary>
        /// References the unit held when PrepareReferenceMeasurement ran, captured before any new
        /// measurement replaces them.
        /// </summary>
        protected IEnumerable<SpectrumSourceCompensationData> OldReferences;
        /// <summary>
        /// Reset to null by prepare and accept; GetReferenceMeasurementResult(type) passes it on as
        /// the compensation data of the packaged result.
        /// </summary>
        protected IEnumerable<SpectrumSourceCompensationData> NewReferences;
        /// <summary>
        /// Maps each key produced by GetReferenceResultKey to its description; filled once from the
        /// constructor and looked up by BuildSpectrumResults.
        /// </summary>
        protected Dictionary<string, ResultDescription> ResultDescriptions;
        /// <summary>
        /// Lists the valid result keys per unit name; in this class the only entry added is
        /// SpectralMeasurementUnit.Name, so a spectrum is kept only if its key is in that list.
        /// </summary>
        protected Dictionary<string, List<string>> ResultKeys;
        /// <summary>
        /// Type requested by the latest PrepareReferenceMeasurement call. The dark-skip test in
        /// MeasureSpectralOperationBehaviorsInResultMap reads this field as well as the type passed
        /// to that method.
        /// </summary>
        protected ReferenceMeasurementType ReferenceMeasurementType;
        /// <summary>
        /// Copied into every packaged result, including the empty result returned when nothing was
        /// measured.
        /// </summary>
        protected readonly string ProcessControllerName;
        /// <summary>
        /// Chooses whether result names are resolved with Localize() while descriptions are built
        /// or are passed on as LocalizableText.
        /// </summary>
        private readonly bool _createLocalizedResultNames;

        /// <summary>
        /// Called by PerformAllReferenceMeasurementSteps right after a successful
        /// PrepareReferenceMeasurement. Results already exists here, so an implementation can call
        /// MeasureSpectralOperationBehaviorsInResultMap. An exception it throws is logged and
        /// stored in LastException rather than rethrown.
        /// </summary>
        protected abstract void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
            CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Gets or sets the unit to be referenced.
        /// </summary>
        /// <value>
        /// The unit to be referenced.
        /// </value>
        protected ISpectralMeasurementUnit SpectralMeasurementUnit => (SpectralMeasurementUnitBase)MeasurementUnit;

        /// <summary>
        /// Gets or sets the unit to be referenced.
        /// </summary>
        /// <value>
        /// The unit to be referenced.
        /// </value>
        public IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// Gets or sets the map containing the spectral operation behavior assignment for the reference measurement types.
        /// </summary>
        /// <value>
        /// The result map for spectral operation bahaviors of the camera.
        /// </value>
        public ReferenceResultMap ReferenceResultMap { get; }

        /// <summary>
        /// Gets or sets the tolerance level before reference measurement.
        /// </summary>
        /// <value>
        /// The status before reference measurement.
        /// </value>
        public ToleranceLevel ReferenceStatusBeforeReferenceMeasurement { get; protected set; }

        /// <summary>
        /// Gets or sets the reference condition provider.
        /// </summary>
        /// <value>
        /// The reference condition provider.
        /// </value>
        public IReferenceConditionProvider ReferenceConditionProvider { get; }

        /// <summary>
        /// Gets a value indicating whether interlinked reference spectra will be created.
        /// </summary>
        /// <value>
        /// <c>true</c> if interlinked reference spectra will be created; otherwise, <c>false</c>.
        /// </value>
        public bool CreateInterlinkedReferenceSpectra { get; }

        /// <summary>
        /// Gets the last exception that occured; otherwise <c>null</c>.
        /// </summary>
        public Exception LastException { get; set; }

        /// <summary>
        /// Gets the reference results.
        /// </summary>
        /// <value>
        /// The reference results.
        /// </value>
        private Dictionary<ReferenceMeasurementType, ResultCollection> Results { get; set; }

        /// <summary>
        /// Only referenceConditionProvider is required. A null result map is replaced by the unit's
        /// default map. Descriptions are built last because the key format depends on
        /// CreateInterlinkedReferenceSpectra and the names depend on _createLocalizedResultNames.
        /// BuildSpectralReferenceResultDescriptions calls the virtual
        /// CheckIfExternalMinReferenceSupported from here, so a subclass override runs before the
        /// subclass constructor body has set its own fields.
        /// </summary>
        protected SpectralReferenceMeasurementBase(ISpectralMeasurementUnit spectralMeasurementUnit, IReferenceConditionProvider referenceConditionProvider,
            string processControllerName, bool createInterlinkedReferenceSpectra, bool createLocalizedResultNames, ReferenceResultMap referenceResultMap)
        {
            MeasurementUnit = spectralMeasurementUnit;
            ReferenceConditionProvider = referenceConditionProvider ?? throw new ArgumentNullException(nameof(referenceConditionProvider));
            ProcessControllerName = processControllerName;
            _createLocalizedResultNames = createLocalizedResultNames;
            CreateInterlinkedReferenceSpectra = createInterlinkedReferenceSpectra;
            // The default map is built from the ISpectralMeasurementUnit argument directly, not
            // through the SpectralMeasurementUnit property cast.
            ReferenceResultMap = referenceResultMap ?? ReferenceResultMap.BuildDefaultMap(spectralMeasurementUnit);
            BuildSpectralReferenceResultDescriptions();
            // Invalid marks "not yet determined"; PrepareReferenceMeasurement replaces it, and
            // accept sets it back to Invalid.
            ReferenceStatusBeforeReferenceMeasurement = ToleranceLevel.Invalid;
        }

        /// <summary>
        /// Must precede measuring, accepting or rejecting. It creates Results and
        /// PushedUnitParameters, which those steps dereference, and it sets the unit modes the
        /// measuring loop relies on. A second call discards any earlier results.
        /// </summary>
        public void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                // Checked before any state is touched, so a failing call leaves the previous
                // snapshot and results as they were.
                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                ReferenceMeasurementType = referenceMeasurementType;
                LastException = null;

                // Computed from the references the unit holds now, before new spectra replace any
                // of them.
                ReferenceStatusBeforeReferenceMeasurement = GetReferenceToleranceLevel(referenceMeasurementType);

                // Save current intgegration times, averages and BehaviorModuleInfos for the reset.
                PushedUnitParameters = ((IMeasurementUnit)SpectralMeasurementUnit).GetUnitParameter().ToSpectralUnitParameter();
                // This cast to SpectralMeasurementUnitBase is separate from the one in the
                // SpectralMeasurementUnit property; a unit of another type fails with
                // InvalidCastException inside the try block and is logged and wrapped.
                OldReferences = ((SpectralMeasurementUnitBase)SpectralMeasurementUnit).GetReferences();
                NewReferences = null;

                // These four settings stay in force until PopSpectralUnitParameters writes the
                // snapshot back. Spectra are read with the measuring beam off by default,
                // triggered at once, returned as spectra and stored as compensation data.
                SpectralMeasurementUnit.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                SpectralMeasurementUnit.TriggerMode = TriggerMode.StartImmediately;
                SpectralMeasurementUnit.ResultModeForReferences = ModuleResultFlags.Spectrum;
                SpectralMeasurementUnit.RequestedCompensationsForReferences = ModuleCompensationFlags.Store;
                if (CreateInterlinkedReferenceSpectra)
                {
                    // In interlinked mode, BuildSpectrumResults keeps only spectra whose execution
                    // step carries this same flag, so the two places must stay in step.
                    SpectralMeasurementUnit.RequestedCompensationsForReferences |= ModuleCompensationFlags.WaitForExternalReferenceMeasurement;
                }
                // Not virtual, so subclasses cannot skip the reset of Results.
                OnPrepareReferenceMeasurement();
            }
            catch (Exception e)
            {
                // The original exception is rethrown after wrapping. When called from
                // PerformAllReferenceMeasurementSteps, that outer catch logs it again and
                // overwrites LastException with a second wrapper.
                Logger.Error(GetLoggingCatecory(), "Exception on PrepareReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other public steps, this method does not rethrow. A caller learns of failure
        /// only through LastException, which PrepareReferenceMeasurement resets to null at the
        /// start of a run.
        /// </summary>
        public void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
            CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                PrepareReferenceMeasurement(referenceMeasurementType);
                OnPerformAllReferenceMeasurementSteps(contextFlags, cancellationToken, referenceMeasurementType);
            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformAllReferenceMeasurementSteps(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
            }
        }

        /// <summary>
        /// The unit name serves as the logging category for all messages of this class, except the
        /// integration-time warning, which uses the runtime type name.
        /// </summary>
        protected string GetLoggingCatecory() => MeasurementUnit.Name;

        protected void OnPrepareReferenceMeasurement()
        {
            Results = new Dictionary<ReferenceMeasurementType, ResultCollection>();
        }

        /// <summary>
        /// Order matters: references are saved first, then internal-reference temperatures are
        /// refreshed if needed, then parameters are restored with the newly found integration times
        /// kept. The finally block clears NewReferences, the tolerance level and the snapshot even
        /// when saving fails, so a retry needs a fresh PrepareReferenceMeasurement.
        /// </summary>
        public void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                Logger.Information(GetLoggingCatecory(), "Accepting reference measurement for " + SpectralMeasurementUnit.Name, ForceLogging);

                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                SpectralMeasurementUnit.SaveReferences();

                // Reads the behaviours the map includes for the requested type; only Dark and
                // IntegratedReflection matter for the temperature refresh below.
                var operationBehaviours = ReferenceResultMap.GetIncludedOperationBehaviours(referenceMeasurementType);
                // The mask test holds only when every bit of CompleteReference is set in the
                // requested type. A partial type still triggers the refresh when its behaviours
                // include Dark or IntegratedReflection.
                if ((referenceMeasurementType & ReferenceMeasurementType.CompleteReference) == ReferenceMeasurementType.CompleteReference ||
                    operationBehaviours.Contains(SpectralOperationBehavior.Dark) ||
                    operationBehaviours.Contains(SpectralOperationBehavior.IntegratedReflection))
                {
                    SpectralMeasurementUnit.RefreshTemperaturesOfLastInternalRef();
                }

                //Pop back IntegrationTimes before Verifying 
                PopSpectralUnitParameters(true);
            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on AcceptReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }
            finally
            {
                NewReferences = null;
                ReferenceStatusBeforeReferenceMeasurement = ToleranceLevel.Invalid;
                PushedUnitParameters = null;
            }
        }

        /// <summary>
        /// Discards unsaved references by clearing them and reloading the stored set, then writes
        /// the snapshot back unchanged. Unlike accept, it leaves PushedUnitParameters,
        /// NewReferences and the tolerance level as they were.
        /// </summary>
        public void RejectReferenceMeasurement()
        {
            try
            {
                Logger.Information(GetLoggingCatecory(), "Rejecting reference measurement for " + SpectralMeasurementUnit.Name, ForceLogging);

                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                SpectralMeasurementUnit.ClearReferences();
                SpectralMeasurementUnit.LoadReferences();
                //Pop back IntegrationTimes and Averages
                PopSpectralUnitParameters(false);
                // Runs only after references and parameters have been restored; the base
                // implementation does nothing.
                OnRejectReferenceMeasurement();
            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on RejectReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }
        }

        protected virtual void OnRejectReferenceMeasurement()
        {

        }

        /// <summary>
        /// Merges the stored collections for the requested flags. For example, ExternalReference
        /// combined with MinimumReferenceCorrection yields both collections, while the
        /// CompleteReference collection is added only when the type equals CompleteReference
        /// exactly. Results exists only after PrepareReferenceMeasurement. The merged collection is
        /// never null, so an empty merge reaches the empty-result branch of the overload.
        /// </summary>
        public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType)
        {
            var combinedResults = new ResultCollection();
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalReference) && Results.ContainsKey(ReferenceMeasurementType.ExternalReference))
            {
                combinedResults.AddRange(Results[ReferenceMeasurementType.ExternalReference]);
            }
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.MinimumReferenceCorrection) && Results.ContainsKey(ReferenceMeasurementType.MinimumReferenceCorrection))
            {
                combinedResults.AddRange(Results[ReferenceMeasurementType.MinimumReferenceCorrection]);
            }
            if (referenceMeasurementType == ReferenceMeasurementType.CompleteReference && Results.ContainsKey(ReferenceMeasurementType.CompleteReference))
            {
                combinedResults.AddRange(Results[ReferenceMeasurementType.CompleteReference]);
            }

            return GetReferenceMeasurementResult(referenceMeasurementType, combinedResults, NewReferences);
        }

        /// <summary>
        /// A null input falls back to Results[type], which throws KeyNotFoundException if that
        /// exact type was never measured. Validation settings that are relaxed for one unit type
        /// are restored in the finally block, even if qualification throws.
        /// </summary>
        public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType, ResultCollection inputResultCollection, IEnumerable<SpectrumSourceCompensationData> compensationData)
        {
            try
            {
                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                var resultCollection = inputResultCollection ?? Results[referenceMeasurementType];

                // If no results are measured, return empty result
                if (!resultCollection.Any())
                {
                    // Both flags are passed as false and a fixed message is supplied; no
                    // qualification runs in this case.
                    return ReferenceMeasurementResultBase.GetEmptyResult(ProcessControllerName, SpectralMeasurementUnit, referenceMeasurementType, false, false, "No results measured during the reference measurement!");
                }

                // Qualify reference status
                var verifyDeltaTemperatureThreshold = SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature;
                // Captured so the finally block can restore the unit's verification settings after
                // the temporary override below.
                var maxRefreshTimeInSecondsForInternalReference = SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference;
                var maxRefreshTimeInSecondsForExternalReference = SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference;

                try
                {
                    // && binds tighter than ||, so the parenthesised part reads: the external map
                    // contains Dark, or MinimumReferenceCorrection is requested and its map
                    // contains Dark. The override applies when external referencing is requested,
                    // neither of those holds, and the unit is single-beam reflection with a
                    // non-switchable measuring beam.
                    if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalReference) &&
                        (ReferenceResultMap[ReferenceMeasurementType.ExternalReference].ContainsKey(SpectralOperationBehavior.Dark) ||
                         referenceMeasurementType.HasFlag(ReferenceMeasurementType.MinimumReferenceCorrection) &&
                         ReferenceResultMap[ReferenceMeasurementType.MinimumReferenceCorrection].ContainsKey(SpectralOperationBehavior.Dark)) == false &&
                        SpectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
                    {
                        // These values last only for the QualifyReferenceResults call below; the
                        // finally block puts the saved values back.
                        SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature = false;
                        SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference = 0;
                        SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference = 0;
                    }

                    // Qualification covers the union of behaviours for every requested flag, not
                    // only the behaviours measured in this run.
                    var behaviors = GetOperationBehaviorsForReferenceMeasurementType(referenceMeasurementType);
                    // Of the outputs, only the overall status, the detailed flags and the status
                    // text are used; the last two out values are discarded.
                    var referenceStatus = ReferencingService.QualifyReferenceResults(SpectralMeasurementUnit, behaviors, referenceMeasurementType, out var detailedStatus, out string referenceStatusText, out _, out _);
                    var spectralMeasurementUnitBase = SpectralMeasurementUnit as SpectralMeasurementUnitBase;
                    // The timestamp is taken in UTC at packaging time. Null reference flags become
                    // the enum default. The normalization check runs only when the unit derives
                    // from SpectralMeasurementUnitBase; otherwise null is passed.
                    var result = new SpectralReferenceMeasurementResult(ProcessControllerName, SpectralMeasurementUnit.Name,
                        SpectralMeasurementUnit.ProfileName, referenceMeasurementType, compensationData, resultCollection, null, DateTime.UtcNow,
                        referenceStatus, referenceStatusText, detailedStatus.ReferenceFlags ?? default,
                        detailedStatus.UnsafeFlags, detailedStatus.InvalidFlags,
                        spectralMeasurementUnitBase?.CheckNormalizationCanBeDone(null, ModuleCompensationFlags.NormalizeOnReferenceReflectors | ModuleCompensationFlags.ApplyInterpolation | ModuleCompensationFlags.WaitForExternalReferenceMeasurement | ModuleCompensationFlags.ApplyExtremeUnwantedSignalReduction | ModuleCompensationFlags.Store));
                    // Sample-measurement parameters and settings are copied from the unit as they
                    // stand now, after any integration-time changes made during measuring.
                    result.CopySampleMeasurementParametersFrom(SpectralMeasurementUnit);
                    result.CopySettingsFrom(SpectralMeasurementUnit);

                    if (spectralMeasurementUnitBase != null)
                    {
                        // Certificate data is available only through the base class, so other unit
                        // implementations produce results without it.
                        result.CopyCertificateDataFrom(spectralMeasurementUnitBase);
                    }

                    return result;
                }
                finally
                {
                    SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature = verifyDeltaTemperatureThreshold;
                    SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference = maxRefreshTimeInSecondsForInternalReference;
                    SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference = maxRefreshTimeInSecondsForExternalReference;

                }

            }
            catch (Exception e)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on GetReferenceMeasurementResult(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }
        }

        /// <summary>
        /// Returns a new collection over an array copy of the values, so later changes to the
        /// dictionary do not reach a returned collection.
        /// </summary>
        public ResultDescriptionCollection GetResultDescriptions() => new ResultDescriptionCollection(ResultDescriptions.Values.ToArray());

        /// <summary>
        /// Turns raw channel spectra into SpectrumResults. A null modules list disables the channel
        /// filter. Entries whose key was never registered by
        /// AddSpectralReferenceMeasurementResultDescriptions are dropped without notice. When
        /// moduleSpectra is given in interlinked mode, each kept entry also appends every spectrum
        /// in the input that shares its behaviour and source name, including itself.
        /// </summary>
        public ResultCollection BuildSpectrumResults(IReadOnlyCollection<ModuleIdentifier> modules, List<SpectralChannelData> spectra,
            ReferenceMeasurementType referenceMeasurementType, List<Spectrum> moduleSpectra, bool withSampleMeasurementParameters)
        {
            var results = new ResultCollection();

            foreach (var spectralChannelData in spectra)
            {
                // A spectrum is kept only if at least one listed module has the same channel type
                // as the spectrum's source.
                if (modules != null && modules.All(x => x.SpectralChannelType != spectralChannelData.Data.ExtendedInfo.SourceType))
                {
                    continue;
                }

                // When the IntegratedReflection behaviour is used, only accept the results of the last module that created the result over the integrating sphere
                if (CreateInterlinkedReferenceSpectra && !spectralChannelData.Data.ExtendedInfo.ExecutionStep.HasFlag(ModuleCompensationFlags.WaitForExternalReferenceMeasurement))
                {
                    // Spectra from steps without WaitForExternalReferenceMeasurement are skipped;
                    // the flag is added to the requested compensations by
                    // PrepareReferenceMeasurement in interlinked mode.
                    continue;
                }

                // The key must be built exactly as
                // AddSpectralReferenceMeasurementResultDescriptions built it. The same interlinked
                // and sample-parameter choices apply, or the lookup below misses.
                var resultKey = GetReferenceResultKey(SpectralMeasurementUnit.Name, referenceMeasurementType, spectralChannelData.Data.ExtendedInfo.SourceType,
                    spectralChannelData.Data.ExtendedInfo.OperationBehaviour, spectralChannelData.Data.SpectralRange, withSampleMeasurementParameters);

                if (ResultKeys.ContainsKey(SpectralMeasurementUnit.Name) && ResultKeys[SpectralMeasurementUnit.Name].Contains(resultKey))
                {
                    // Safe to index here because every key in ResultKeys was added to
                    // ResultDescriptions in the same step.
                    var resultDescription = ResultDescriptions[resultKey];

                    var spectrumResult = new SpectrumResult(spectralChannelData.Data, resultDescription);

                    results.Add(spectrumResult);

                    if (moduleSpectra != null && CreateInterlinkedReferenceSpectra)
                    {
                        var spectralChannelDatas = spectra.Where(s => s.Data.ExtendedInfo.OperationBehaviour == spectralChannelData.Data.ExtendedInfo.OperationBehaviour && s.SourceName == spectralChannelData.SourceName).Select(s => s.Data).ToList();
                        moduleSpectra.AddRange(spectralChannelDatas);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Rebuilds both lookup tables from scratch out of ReferenceResultMap. Each behaviour's
        /// modules get plain keys, and the optional extra dark measurements get keys marked with
        /// the sample-parameter suffix.
        /// </summary>
        private void BuildSpectralReferenceResultDescriptions()
        {
            ResultKeys = new Dictionary<string, List<string>>();
            ResultDescriptions = new Dictionary<string, ResultDescription>();

            foreach (var referenceResultMapForMeasurementType in ReferenceResultMap)
            {
                var refMeasType = referenceResultMapForMeasurementType.Key;
                var spectralResultMap = referenceResultMapForMeasurementType.Value;

                //Minimum reference is only available if supported by HW
                if (refMeasType == ReferenceMeasurementType.MinimumReferenceCorrection && !CheckIfExternalMinReferenceSupported(SpectralMeasurementUnit))
                {
                    // The base CheckIfExternalMinReferenceSupported returns false. Without an
                    // override, no minimum-reference keys exist, so BuildSpectrumResults drops
                    // every minimum-reference spectrum.
                    continue;
                }

                foreach (var moduleResults in spectralResultMap)
                {
                    AddSpectralReferenceMeasurementResultDescriptions(moduleResults.Value.ModuleIdentifiers, refMeasType);
                }

                if (spectralResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters != null)
                {
                    // The true flag appends "_SampleParameters" to these keys and chooses the
                    // "after" wording in their names, which keeps them apart from the ordinary
                    // dark keys.
                    AddSpectralReferenceMeasurementResultDescriptions(spectralResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters.ModuleIdentifiers,
                        refMeasType, true);
                }
            }
        }

        /// <summary>
        /// Registers one description and one key per module. In interlinked mode the keys omit the
        /// spectral range, and ResultDescriptions.Add throws ArgumentException on a duplicate key.
        /// Ranges are therefore cleared and duplicates removed first.
        /// </summary>
        private void AddSpectralReferenceMeasurementResultDescriptions(IReadOnlyCollection<ModuleIdentifier> moduleResults, ReferenceMeasurementType refMeasType, bool withSampleMeasurementParameters = false)
        {
            if (CreateInterlinkedReferenceSpectra)
            {
                foreach (var module in moduleResults)
                {
                    // ModuleIdentifier must be a reference type for this assignment to compile, so
                    // the range is cleared on the objects held by ReferenceResultMap itself, not
                    // on copies.
                    module.SpectralRange = default;
                }
                // Deduplicates with CompareModuleIfentifierWithoutGuid now that ranges are
                // cleared; the result replaces the parameter only for this method.
                moduleResults = moduleResults.Distinct(new CompareModuleIfentifierWithoutGuid()).ToList();
            }

            foreach (var module in moduleResults)
            {
                var resultKey = GetReferenceResultKey(SpectralMeasurementUnit.Name, refMeasType,
                    module.SpectralChannelType, module.SpectralOperationBehavior, module.SpectralRange, withSampleMeasurementParameters);
                // Both ids are derived from the key string; the trend id uses the key followed by
                // " TREND".
                var resultGuid = resultKey.GenerateFromString();
                var resultTrendGuid = (resultKey + " TREND").GenerateFromString();
                // The name is built from the same values as the key but worded for display; see
                // GetLocalizableReferenceResultName for its layout.
                var resultName = GetReferenceResultResultName(refMeasType, module.SpectralOperationBehavior, module.SpectralChannelType, module.SpectralRange, withSampleMeasurementParameters);
                var resultDescription = new ResultDescription(resultGuid, resultTrendGuid, resultName, GetResultCategory(refMeasType),
                    "Reference Measurements".ToLocalizableText())
                {
                    ResultType = ResultType.Spectral,
                    ResultSourceType = ResultSourceType.Calculated
                };

                // Throws if the same key arrives twice, for example when two map entries produce
                // identical module, behaviour and range combinations.
                ResultDescriptions.Add(resultKey, resultDescription);

                // Creates the per-unit key list on first use; every later key for this unit is
                // appended to the same list.
                if (!ResultKeys.ContainsKey(SpectralMeasurementUnit.Name))
                {
                    ResultKeys.Add(SpectralMeasurementUnit.Name, new List<string>());
                }
                ResultKeys[SpectralMeasurementUnit.Name].Add(resultKey);
            }
        }

        /// <summary>
        /// Fills "{0} - {1} ({2}) / {3}" with the section label, the localized name of the
        /// reference type, the "BruttoSignals" text and the unit name.
        /// </summary>
        private LocalizableText GetResultCategory(ReferenceMeasurementType referenceMeasurementType)
            => new LocalizableText(false, "{0} - {1} ({2}) / {3}",
                "Reference Measurements".ToLocalizableText(),
                ReferencingService.GetLocalizableReferenceNames(MeasurementUnit, referenceMeasurementType, true),
                "BruttoSignals".ToLocalizableText(),
                MeasurementUnit.Name);

        /// <summary>
        /// Called from the constructor, before a deriving constructor body runs; an override must
        /// not depend on fields that its own constructor sets.
        /// </summary>
        protected virtual bool CheckIfExternalMinReferenceSupported(ISpectralMeasurementUnit measurementUnit)
        {
            return false;
        }

        /// <summary>
        /// Example: unit "U1", ExternalReference, Reflection, ExternalReflection gives
        /// "U1_ExternalReference_Reflection_ExternalReflection" in interlinked mode. Otherwise "_"
        /// and the range name follow. Sample-parameter keys end in "_SampleParameters". Enum values
        /// are written as their names, so the keys change if an enum member is renamed.
        /// </summary>
        protected string GetReferenceResultKey(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType,
            SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralOperationBehavior spectralOperationBehavior,
            SpectralRange spectralRange, bool withSampleMeasurementParameters = false)
        {
            var key = CreateInterlinkedReferenceSpectra
                ? $"{measurementUnitName}_{referenceMeasurementType}_{spectralMeasurementChannelType}_{spectralOperationBehavior}"
                : $"{measurementUnitName}_{referenceMeasurementType}_{spectralMeasurementChannelType}_{spectralOperationBehavior}_{spectralRange}";
            if (withSampleMeasurementParameters)
                key += "_SampleParameters";
            return key;
        }

        /// <summary>
        /// Produces one of three layouts. A non-dark internal reference gets unit, channel and
        /// suffix. A dark measurement gets unit, behaviour text, channel and suffix. Everything
        /// else gets unit, reference-type name, channel, suffix and range. Only the last layout
        /// shows the range.
        /// </summary>
        protected virtual LocalizableText GetLocalizableReferenceResultName(ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralRange spectralRange, bool withSampleMeasurementParameters = false)
        {
            var behaviourStr = new LocalizableText(false, "{0}", GetLocalizedBehaviorString(spectralOperationBehavior, spectralMeasurementChannelType));
            var channelType = new LocalizableText(false, "{0}", GetLocalizedChannelTypeString(spectralMeasurementChannelType));
            // Typed as object so the empty string can replace the bracketed range text when the
            // range is NotSpecified.
            object rangeStr = new LocalizableText(false, " [{0}]", EnumDescriptionReflector.GetDescription(spectralRange, true).ToLocalizableText());
            var suffix = GetLocalizedReferenceMeasurementTypeSuffix(referenceMeasurementType, spectralOperationBehavior, spectralMeasurementChannelType, withSampleMeasurementParameters);

            if (spectralRange == SpectralRange.NotSpecified)
            {
                rangeStr = "";
            }

            // For an internal reference other than dark, the behaviour text is left out and only
            // the channel word and suffix follow the unit name.
            if (spectralMeasurementChannelType == SpectralMeasurementChannelType.InternalReference && spectralOperationBehavior != SpectralOperationBehavior.Dark)
            {
                return new LocalizableText(false, "{0} - {1} {2}", MeasurementUnit.Name, channelType, suffix);
            }

            return spectralOperationBehavior == SpectralOperationBehavior.Dark
                ? new LocalizableText(false, "{0} - {1} {2} {3}", MeasurementUnit.Name, behaviourStr, channelType, suffix)
                : new LocalizableText(false, "{0} - {1} {2} {3} {4}", MeasurementUnit.Name, ReferencingService.GetLocalizableReferenceNames(MeasurementUnit, referenceMeasurementType, true), channelType, suffix, rangeStr);
        }

        /// <summary>
        /// Returns an empty string for CompleteReference and for channels that are neither dark nor
        /// internal reference. With sample parameters, dark and internal-reference entries get
        /// "after {0}"; without them, those entries get "(for {0})", where {0} is the localized
        /// reference-type name.
        /// </summary>
        protected object GetLocalizedReferenceMeasurementTypeSuffix(ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType, bool withSampleMeasurementParameters)
        {
            if (referenceMeasurementType == ReferenceMeasurementType.CompleteReference)
                return "";

            var refForString = ReferencingService.GetLocalizableReferenceNames(MeasurementUnit, referenceMeasurementType, true);
            if (withSampleMeasurementParameters)
            {
                if (spectralOperationBehavior == SpectralOperationBehavior.Dark ||
                    spectralChannelType == SpectralMeasurementChannelType.InternalReference)
                    return new LocalizableText(true, "after {0}", refForString);
            }

            if (spectralOperationBehavior == SpectralOperationBehavior.Dark ||
                spectralChannelType == SpectralMeasurementChannelType.InternalReference)
                return new LocalizableText(true, "(for {0})", refForString);

            return "";
        }

        /// <summary>
        /// The default branch falls back to the enum description for channel types without a fixed
        /// text.
        /// </summary>
        protected static LocalizableText GetLocalizedChannelTypeString(SpectralMeasurementChannelType spectralChannelType)
        {
            switch (spectralChannelType)
            {
                case SpectralMeasurementChannelType.Reflection:
                    return "Reflection".ToLocalizableText();
                case SpectralMeasurementChannelType.Transmission:
                    return "Transmission".ToLocalizableText();
                case SpectralMeasurementChannelType.InternalReference:
                    return "internal".ToLocalizableText();
                case SpectralMeasurementChannelType.Unspecified:
                    return "Unspecified".ToLocalizableText();
                default:
                    return EnumDescriptionReflector.GetDescription(spectralChannelType, true).ToLocalizableText();
            }
        }

        /// <summary>
        /// The internal-reference check runs before the switch, so IntegratedTransmission reads
        /// "White" on an internal reference and "Black" on every other channel.
        /// </summary>
        protected static LocalizableText GetLocalizedBehaviorString(SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType)
        {
            if (spectralChannelType == SpectralMeasurementChannelType.InternalReference && spectralOperationBehavior == SpectralOperationBehavior.IntegratedTransmission)
            {
                return "White".ToLocalizableText();
            }

            switch (spectralOperationBehavior)
            {
                case SpectralOperationBehavior.Dark:
                    return "DarkUc".ToLocalizableText();
                case SpectralOperationBehavior.ExternalReflection:
                case SpectralOperationBehavior.IntegratedReflection:
                    return "White".ToLocalizableText();
                case SpectralOperationBehavior.IntegratedTransmission:
                    return "Black".ToLocalizableText();
                case SpectralOperationBehavior.Standard:
                    return "Sample".ToLocalizableText();
                default:
                    // Unlisted behaviours use the enum member name as their text.
                    return spectralOperationBehavior.ToString().ToLocalizableText();
            }
        }

        protected virtual ReferenceResultMap BuildResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
            => ReferenceResultMap.BuildDefaultMap(spectralMeasurementUnit);

        /// <summary>
        /// Qualifies only the behaviours that the requested type would remeasure. The union of
        /// mapped behaviours is trimmed: without CompleteReference bits, Dark and
        /// IntegratedReflection are removed; without ExternalReference, ExternalReflection is
        /// removed; without MinimumReferenceCorrection, IntegratedTransmission is removed. For
        /// example, a request sharing no bit with CompleteReference and lacking
        /// MinimumReferenceCorrection keeps ExternalReflection but loses Dark and
        /// IntegratedTransmission.
        /// </summary>
        protected ToleranceLevel GetReferenceToleranceLevel(ReferenceMeasurementType referenceMeasurementType)
        {
            var operationBehaviours = GetOperationBehaviorsForReferenceMeasurementType(referenceMeasurementType);

            if ((referenceMeasurementType & ReferenceMeasurementType.CompleteReference) == 0)
            {
                if (operationBehaviours.Contains(SpectralOperationBehavior.Dark))
                {
                    operationBehaviours.Remove(SpectralOperationBehavior.Dark);
                }
                if (operationBehaviours.Contains(SpectralOperationBehavior.IntegratedReflection))
                {
                    operationBehaviours.Remove(SpectralOperationBehavior.IntegratedReflection);
                }
            }
            if ((referenceMeasurementType & ReferenceMeasurementType.ExternalReference) == 0 &&
                operationBehaviours.Contains(SpectralOperationBehavior.ExternalReflection))
            {
                operationBehaviours.Remove(SpectralOperationBehavior.ExternalReflection);
            }
            if ((referenceMeasurementType & ReferenceMeasurementType.MinimumReferenceCorrection) == 0 &&
                operationBehaviours.Contains(SpectralOperationBehavior.IntegratedTransmission))
            {
                operationBehaviours.Remove(SpectralOperationBehavior.IntegratedTransmission);
            }

            // Only the overall tolerance level is returned; the detailed status and texts are
            // discarded.
            return ReferencingService.QualifyReferenceResults(SpectralMeasurementUnit, operationBehaviours, referenceMeasurementType, out var detailedStatus, out _, out _, out _);
        }



        /// <summary>
        /// Invoked after a read reported that the unit was reinitialized, before the scan's
        /// validity is checked; the base implementation does nothing.
        /// </summary>
        protected virtual void OnUnitWasReinitialized()
        {

        }

        /// <summary>
        /// Checks wether the avarage input level is valid.
        /// </summary>
        /// <param name="scans">Scan result.</param>
        /// <returns></returns>
        protected virtual bool VerifyChannelScanIsValid(ChannelScan scans)
        {
            // Only ScanValidity.Invalid is rejected; every other validity passes. A false result
            // makes the measuring loop throw ERR_SCAN_VALIDITY and stop.
            if (scans.Validity == ScanValidity.Invalid)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs while the unit still has the previous behaviour; newBehavior is the value about to
        /// be set.
        /// </summary>
        protected virtual void ActionBeforeOperationBehaviourChange(ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior currentBehavior, SpectralOperationBehavior newBehavior, ReferencingServiceExecutionContextFlags contextFlags)
        {

        }

        /// <summary>
        /// Runs after the setter. newBehavior is read back from the unit, so it shows whatever the
        /// unit stored.
        /// </summary>
        protected virtual void ActionAfterOperationBehaviourChange(ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior oldBehaviour, SpectralOperationBehavior newBehavior, ReferencingServiceExecutionContextFlags contextFlags)
        {

        }

        /// <summary>
        /// Dark spectra need the light source off or shuttered. The base blocks through the
        /// condition provider before reading and honours the cancellation token.
        /// </summary>
        protected virtual void ActionBeforeSpectralMeasurement(ISpectralMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior operationBehaviour, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if (operationBehaviour == SpectralOperationBehavior.Dark)
            {
                ReferenceConditionProvider.WaitForLampOffOrShuttered(measurementUnit, cancellationToken, contextFlags);
            }
        }

        /// <summary>
        /// Restores the light after a dark read. The loop calls this only after the read and the
        /// following cancellation check have both succeeded.
        /// </summary>
        protected virtual void ActionAfterSpectralMeasurement(ISpectralMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior operationBehaviour, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if (operationBehaviour == SpectralOperationBehavior.Dark)
            {
                ReferenceConditionProvider.WaitForLampOnOrUnshuttered(measurementUnit, cancellationToken, contextFlags);
            }
        }

        /// <summary>
        /// Derives the integration times for later sample measurements. In automatic mode,
        /// reference times are scaled per channel by the sample factors. In manual mode, sequential
        /// double-beam devices take the reference time for internal references. Synchronization can
        /// then set every included module to the smallest time. Ignored channel types are left
        /// unscaled and unsynchronized.
        /// </summary>
        protected virtual SpectralUnitParameter DetermineParametersForSampleMeasurement(SpectralMeasurementChannelType[] ignoreChannelTypes = null)
        {
            var oldSampleMeasurementModuleIntegrationTimesMs = SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs.ShallowCopy();
            var integrationTimeFactors = SpectralMeasurementUnit.SampleMeasurementIntegrationTimeFactors.ShallowCopy();
            var unitParameters = ((IMeasurementUnit)SpectralMeasurementUnit).GetUnitParameter().ToSpectralUnitParameter();

            var isSequentialDoubleBeamDevice = SpectralMeasurementUnit.IsSequentialDoubleBeamReflection() || SpectralMeasurementUnit.IsSequentialDoubleBeamTransmission();
            if (!SpectralMeasurementUnit.SampleMeasurementUseManualIntegrationTime)
            {
                // In automatic mode the reference times are the starting point, and the sample
                // times read above are discarded.
                oldSampleMeasurementModuleIntegrationTimesMs = ((ISpectralExternalReferenceMeasurementSettings)SpectralMeasurementUnit).ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy();
                // Scaling happens only when there is one factor per spectral channel; a count
                // mismatch leaves the reference times unscaled.
                if (integrationTimeFactors is not null && integrationTimeFactors.Length == unitParameters.SpectralChannelParameters.Count)
                {
                    for (var specChIndex = 0; specChIndex < unitParameters.SpectralChannelParameters.Count; specChIndex++)
                    {
                        if (ignoreChannelTypes == null || !ignoreChannelTypes.Contains(unitParameters.SpectralChannelParameters[specChIndex].SpectralChannelType))
                        {
                            foreach (var smp in unitParameters.SpectralChannelParameters[specChIndex].SpectrumSourceParameters)
                            {
                                // Internal-reference modules keep their reference time. Example: a
                                // reflection module at 10 ms in a channel with factor 1.5 becomes
                                // 15 ms.
                                if (smp.ModuleType != SpectralMeasurementChannelType.InternalReference && (ignoreChannelTypes == null || !ignoreChannelTypes.Contains(smp.ModuleType)))
                                {
                                    // The index into the time array is the module's position in
                                    // ModuleParameters, so the time arrays must follow that module
                                    // order.
                                    var idx = unitParameters.ModuleParameters.IndexOf(smp);
                                    oldSampleMeasurementModuleIntegrationTimesMs[idx] = oldSampleMeasurementModuleIntegrationTimesMs[idx] * integrationTimeFactors[specChIndex];
                                }
                            }
                        }
                    }
                }
            }
            else if (isSequentialDoubleBeamDevice)
            {
                // When dealing with a sequential double beam in reflection mode it is suitable to adopt the bypass IT,
                // because the internal reflectance reference already measures white. Now in reference measurement mode
                // we use the bypass IT as fallback instead of sample IT. The dark spectrum (which was done with bypass)
                // is overlayed geometrically with the sample transmission spectrum in the result, and is to dark and
                // therefore results in a too high sample transmission spectrum.
                foreach (var spectralChannelParameter in unitParameters.SpectralChannelParameters)
                {
                    // Only internal-reference modules are replaced; the other modules keep their
                    // manually set sample times.
                    foreach (var sourcePara in spectralChannelParameter.SpectrumSourceParameters)
                    {
                        if (sourcePara.ModuleType == SpectralMeasurementChannelType.InternalReference)
                        {
                            var idx = unitParameters.ModuleParameters.IndexOf(sourcePara);

                            oldSampleMeasurementModuleIntegrationTimesMs[idx] = ((ISpectralExternalReferenceMeasurementSettings)SpectralMeasurementUnit).ReferenceMeasurementModuleIntegrationTimesMs[idx];
                        }
                    }
                }
            }

            // Synchronization gives all included modules one common time, the smallest among them.
            if (SpectralMeasurementUnit.SynchronizeMeasurements)
            {
                // The minimum ignores internal references on sequential double-beam devices and
                // ignored channel types. If every module is excluded, Min() throws
                // InvalidOperationException on the empty sequence.
                var minValue = oldSampleMeasurementModuleIntegrationTimesMs.Where((x, i) =>
                {
                    if (isSequentialDoubleBeamDevice && unitParameters.ModuleParameters[i].ModuleType == SpectralMeasurementChannelType.InternalReference)
                    {
                        // In this case the internnal reference is a white reference,
                        // since it is only done for reflection devices in internal
                        // reflection mode.
                        return false;
                    }

                    if (ignoreChannelTypes != null && ignoreChannelTypes.Contains(unitParameters.ModuleParameters[i].ModuleType))
                    {
                        return false;
                    }

                    return true;
                }).Min();
                // Synchronize IntegrationTimes
                for (var moduleIndex = 0; moduleIndex < unitParameters.ModuleParameters.Count; moduleIndex++)
                {
                    // The exclusions here mirror those in the minimum filter. Example: times 15,
                    // 20 and internal 8 on a sequential double-beam device become 15, 15, 8.
                    if (unitParameters.ModuleParameters[moduleIndex].ModuleType == SpectralMeasurementChannelType.InternalReference && isSequentialDoubleBeamDevice)
                    {
                        continue;
                    }

                    if (ignoreChannelTypes != null && ignoreChannelTypes.Contains((unitParameters.ModuleParameters[moduleIndex].ModuleType)))
                    {
                        continue;
                    }

                    oldSampleMeasurementModuleIntegrationTimesMs[moduleIndex] = minValue;
                }
            }

            // Sample averages are taken from the unit unchanged; only the integration times were
            // derived above.
            unitParameters.SetIntegrationTimeAndAverage(oldSampleMeasurementModuleIntegrationTimesMs, SpectralMeasurementUnit.SampleMeasurementAverages.ShallowCopy());

            // Dependent modules are adjusted after the times are set, and the adjusted times are
            // stored back as the sample times of the returned parameters.
            var adjustedUnitParameters = unitParameters.AdjustIntegrationTimesOfDependentModules(ignoreChannelTypes);
            adjustedUnitParameters.SampleMeasurementModuleIntegrationTimesMs = adjustedUnitParameters.GetIntegrationTimes();

            return adjustedUnitParameters;
        }

        /// <summary>
        /// Measures each behaviour of the given map, or of the map for the requested type, in map
        /// order. Each step can skip, switch the unit's behaviour, read with hooks around it,
        /// validate, and add SpectrumResults to Results[type]. Results must already exist, which
        /// PrepareReferenceMeasurement ensures. The unit is left in the last measured behaviour.
        /// </summary>
        protected void MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType referenceMeasurementType,
            List<Spectrum> moduleSpectra, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags,
            SpectralOperationResultMap resultMap = null)
        {
            var currentResultMap = resultMap ?? ReferenceResultMap[referenceMeasurementType];

            foreach (var operationBehaviourResultTypeMapping in currentResultMap)
            {
                var sw = Stopwatch.StartNew();
                // Optional behaviours are measured only when the consistency check below shows
                // they need it.
                var isOptional = operationBehaviourResultTypeMapping.Value.Optional;

                // dismiss skipping for unit types supporting in-parallel-reference (dark) measurement 
                var missingBehaviors = new List<SpectralOperationBehavior>();
                // Consistency is re-checked for every behaviour, so a measurement made earlier in
                // the loop can change whether a later optional one is skipped.
                var unsafeBehaviors = new KeyedSpectralStatusFlagCollection();
                var invalidBehaviors = new KeyedSpectralStatusFlagCollection();
                SpectralMeasurementUnit.CheckReferencesAreConsistent(missingBehaviors, unsafeBehaviors, invalidBehaviors);
                // An optional non-dark behaviour that is not missing, invalid or unsafe is
                // skipped; mandatory behaviours are always measured.
                if (operationBehaviourResultTypeMapping.Key != SpectralOperationBehavior.Dark &&
                    !missingBehaviors.Contains(operationBehaviourResultTypeMapping.Key) &&
                    !invalidBehaviors.Contains(operationBehaviourResultTypeMapping.Key) &&
                    !unsafeBehaviors.Contains(operationBehaviourResultTypeMapping.Key) && isOptional)
                {
                    Logger.Information(GetLoggingCatecory(), $"Skipping optional {operationBehaviourResultTypeMapping.Key}, since it is not missing!");
                    continue;
                }

                // True only for an optional dark that the minimum-reference map also contains,
                // when the argument requests ExternalReference and the type from the last prepare
                // includes MinimumReferenceCorrection.
                var forceSkipDuringSampleDarkMeasurement = operationBehaviourResultTypeMapping.Key == SpectralOperationBehavior.Dark &&
                    ReferenceResultMap.ContainsKey(ReferenceMeasurementType.MinimumReferenceCorrection) &&
                    ReferenceResultMap[ReferenceMeasurementType.MinimumReferenceCorrection].ContainsKey(operationBehaviourResultTypeMapping.Key) &&
                    referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalReference) &&
                    ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.MinimumReferenceCorrection) && isOptional;
                // The forced skip applies only when dark is missing or invalid. An unsafe dark is
                // not skipped by this test.
                if ((missingBehaviors.Contains(operationBehaviourResultTypeMapping.Key) || invalidBehaviors.Contains(operationBehaviourResultTypeMapping.Key))
                    && forceSkipDuringSampleDarkMeasurement)
                {
                    // We just measured min and external together now we don't need to remeasure dark together
                    Logger.Information(GetLoggingCatecory(), "Skipping dark measurement because it will be done on minimum reference!");
                    continue;
                }

                // optional `Dark` reference's missing state is determined by external ref. or min. ref. measurement
                if (operationBehaviourResultTypeMapping.Key == SpectralOperationBehavior.Dark && isOptional &&
                    !missingBehaviors.Contains(operationBehaviourResultTypeMapping.Key) &&
                    !invalidBehaviors.Contains(operationBehaviourResultTypeMapping.Key) &&
                    !unsafeBehaviors.Contains(operationBehaviourResultTypeMapping.Key))
                    if (!unsafeBehaviors.Any(bh => (((int)bh.Value) & ((int)DetailedReferenceStatusFlags.RECOMMEND_DARK_REFERENCE_MEASUREMENT)) != 0) &&
                        !invalidBehaviors.Any(bh => (((int)bh.Value) & ((int)DetailedReferenceStatusFlags.RECOMMEND_DARK_REFERENCE_MEASUREMENT)) != 0))
                    {
                        // Reached for an optional dark that is consistent, when no unsafe or
                        // invalid entry carries the RECOMMEND_DARK_REFERENCE_MEASUREMENT bit.
                        Logger.Information(GetLoggingCatecory(), "Skipping optional dark measurement!");
                        continue;
                    }

                // Checked before the unit is reconfigured, so a cancellation at this point leaves
                // the behaviour unchanged.
                cancellationToken.ThrowIfCancellationRequested();

                var oldBehavior = SpectralMeasurementUnit.OperationBehaviour;
                ActionBeforeOperationBehaviourChange(referenceMeasurementType, oldBehavior,
                    operationBehaviourResultTypeMapping.Key, contextFlags);
                // The ActionBefore and ActionAfter behaviour hooks bracket this assignment, so
                // subclasses see the unit both before and after the switch.
                SpectralMeasurementUnit.OperationBehaviour = operationBehaviourResultTypeMapping.Key;
                ActionAfterOperationBehaviourChange(referenceMeasurementType, oldBehavior, SpectralMeasurementUnit.OperationBehaviour, contextFlags);

                if (SpectralMeasurementUnit.OperationBehaviour == SpectralOperationBehavior.IntegratedReflection)
                {
                    // Integration times are tuned before the sample parameters are derived, so
                    // DetermineParametersForSampleMeasurement builds on the adapted reference
                    // times.
                    AdaptIntegrationTimesForSequentialDoubleBeam(referenceMeasurementType, contextFlags);

                    //determine parameters for sample measurement (but not the dark measurement of the sample measurement parameters!
                    var unitPara = DetermineParametersForSampleMeasurement();
                    // Only the integration times are taken over from the derived parameters; its
                    // averages are not written to the unit here.
                    SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs = unitPara.GetIntegrationTimes();
                }

                ActionBeforeSpectralMeasurement(SpectralMeasurementUnit, referenceMeasurementType, operationBehaviourResultTypeMapping.Key,
                    contextFlags, cancellationToken);

                //Measure
                var unitParameter = ((IMeasurementUnit)SpectralMeasurementUnit).GetUnitParameter().ToSpectralUnitParameter();
                // The logged times are read from the unit after all adjustments, so they show the
                // times the read is about to use.
                Logger.Information(GetLoggingCatecory(),
                    $"Measuring {operationBehaviourResultTypeMapping.Key} with {string.Join("/", unitParameter.GetIntegrationTimes())}", ForceLogging);

                // The wasReinitialized output drives the OnUnitWasReinitialized hook below.
                var channelScans = ReadReferenceSpectrum(out var wasReinitialized, contextFlags);

                // A cancellation during the read skips the after-measurement action, including the
                // lamp restore for dark.
                cancellationToken.ThrowIfCancellationRequested();

                ActionAfterSpectralMeasurement(SpectralMeasurementUnit, referenceMeasurementType, operationBehaviourResultTypeMapping.Key,
                    contextFlags, cancellationToken);

                if (wasReinitialized)
                {
                    OnUnitWasReinitialized();
                }

                if (!VerifyChannelScanIsValid(channelScans))
                {
                    // Stops the whole loop; results already added to Results for earlier
                    // behaviours stay there.
                    throw new LocalizableException(new LocalizableText("ERR_SCAN_VALIDITY"));
                }

                // The map entry is looked up by the unit's current behaviour, which was set to
                // this entry's key above. Its module list and sample-parameter flag choose which
                // spectra become results.
                var results = BuildSpectrumResults(currentResultMap[SpectralMeasurementUnit.OperationBehaviour].ModuleIdentifiers,
                    channelScans.GetSpectralChannelDataArray().ToList(), referenceMeasurementType,
                    null, currentResultMap[SpectralMeasurementUnit.OperationBehaviour].WithSampleMeasurementParameters);

                // Results accumulate per requested type across calls until the next
                // PrepareReferenceMeasurement replaces the dictionary.
                if (!Results.ContainsKey(referenceMeasurementType))
                {
                    Results.Add(referenceMeasurementType, new ResultCollection());
                }
                Results[referenceMeasurementType].AddRange(results);

                // The elapsed time covers the consistency check, hooks, integration-time
                // adaptation and read for this behaviour.
                Logger.Information(GetLoggingCatecory(), $"Measured {operationBehaviourResultTypeMapping.Key} in {sw.ElapsedMilliseconds}ms...", ForceLogging);
            }
        }

        protected virtual ChannelScan ReadReferenceSpectrum(out bool wasReinitialized, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Virtual so subclasses can acquire spectra differently; the base passes true and 3 to
            // ReadWithRetries and returns its scan.
            return MeasurementUnit.ReadWithRetries(true, out wasReinitialized, 3);
        }

        /// <summary>
        /// Acts only when the type equals ExternalReference or CompleteReference exactly; the
        /// constant pattern does not match combined flags. It also requires the unit to be in
        /// IntegratedReflection. It tunes the internal-reference time, stores the adjusted times as
        /// reference times, and warns when sample values may need recalibration.
        /// </summary>
        protected void AdaptIntegrationTimesForSequentialDoubleBeam(ReferenceMeasurementType referenceMeasurementType, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (referenceMeasurementType is ReferenceMeasurementType.ExternalReference or ReferenceMeasurementType.CompleteReference)
            {
                if (SpectralMeasurementUnit.OperationBehaviour == SpectralOperationBehavior.IntegratedReflection)
                {
                    // Both warning limits are percentages. Their midpoint becomes the target level
                    // as a fraction: warning limits of 90 and 50 give an ideal level of 0.70.
                    var idealLevelPercent = (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent + SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / (2d * 100);
                    // Half the span between the limits becomes the tolerance: for 90 and 50 it is
                    // 0.20.
                    var tolerancePercent = (SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent - SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / (2d * 100); ;

                    Logger.Information(GetLoggingCatecory(), $"Adjusting sequential bypass integration time for {SpectralMeasurementUnit.Name} ({SpectralMeasurementChannelType.InternalReference})...");

                    // Evaluated before the integration times change, so it reflects the unit's
                    // state before tuning.
                    var mustRecalibrateSample = SpectralMeasurementUnit.HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralMeasurementUnit.OperationBehaviour);

                    //Backup the integration times, so we can check afterwards if there are changes 
                    var integrationTimesBackup = SpectralMeasurementUnit.SpectrumSources.ToDictionary(x => x, x => x.IntegrationTimeMs);

                    // Only the InternalReference channel is tuned toward the ideal level; the
                    // debug build passes int.MaxValue instead of 20 for that argument.
                    SpectralMeasurementUnit.DetermineIntegrationTime(SpectralMeasurementChannelType.InternalReference, idealLevelPercent,
                        tolerancePercent, -1, ApplicationSettings.IsDebug() ? int.MaxValue : 20, out bool reachedIdealLevel, false, false);

                    // The tuned times are propagated to dependent modules and written as reference
                    // times before the early return, so they apply whether or not the ideal level
                    // was reached.
                    var adjustedPara = ((IMeasurementUnit)SpectralMeasurementUnit).GetUnitParameter().ToSpectralUnitParameter().AdjustIntegrationTimesOfDependentModules();
                    adjustedPara.ReferenceMeasurementModuleIntegrationTimesMs = adjustedPara.GetIntegrationTimes();
                    ((IMeasurementUnit)SpectralMeasurementUnit).SetUnitParameter(adjustedPara);

                    // The warning and hook below run only when the ideal level was reached and the
                    // earlier check returned true.
                    if (!reachedIdealLevel || !mustRecalibrateSample)
                    {
                        return;
                    }

                    var integrationTimesAfterSet = SpectralMeasurementUnit.SpectrumSources.ToDictionary(x => x, x => x.IntegrationTimeMs);

                    var sb = new StringBuilder();
                    sb.Append("Bypass integration times for '" + SpectralMeasurementUnit.Name + "' were changed during reference measurement!" + Environment.NewLine);

                    // Every source in the backup is listed, whether or not its time changed. Each
                    // line shows the old and new value in milliseconds with two decimals.
                    foreach (var source in integrationTimesBackup.Keys)
                    {
                        var oldValue = integrationTimesBackup[source];
                        var newValue = integrationTimesAfterSet[source];
                        sb.Append($"'{source.Name}': {oldValue:F2} ms > {newValue:F2} ms" + Environment.NewLine);
                    }

                    // Logged under the runtime type name rather than the unit name used elsewhere.
                    Logger.Warning(GetType().Name, sb.ToString());

                    // Subclasses react to the changed bypass times here; the base does nothing.
                    OnBypassIntegrationTimeChangedOnInternalReference();
                }
            }
        }

        protected virtual void OnBypassIntegrationTimeChangedOnInternalReference()
        {
        }

        private string GetReferenceResultResultName(ReferenceMeasurementType refMeasType, SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType, SpectralRange spectralRange, bool withSampleMeasurementParameters)
        {
            // Localized names are resolved once, while descriptions are built in the constructor.
            return _createLocalizedResultNames
                ? GetLocalizableReferenceResultName(refMeasType, spectralOperationBehavior, spectralChannelType, spectralRange, withSampleMeasurementParameters).Localize()
                : GetLocalizableReferenceResultName(refMeasType, spectralOperationBehavior, spectralChannelType, spectralRange, withSampleMeasurementParameters);
        }

        /// <summary>
        /// Builds the union of mapped behaviours for each requested flag in the order complete,
        /// external, minimum. Duplicates are removed while the first occurrence is kept. Types
        /// without a map entry contribute nothing.
        /// </summary>
        private List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(ReferenceMeasurementType referenceMeasurementType)
        {
            var operationBehaviors = new List<SpectralOperationBehavior>();

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.CompleteReference) &&
                ReferenceResultMap.ContainsKey(ReferenceMeasurementType.CompleteReference))
            {
                operationBehaviors.AddRange(ReferenceResultMap[ReferenceMeasurementType.CompleteReference].GetSpectralOperationBehaviours());
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalReference) &&
                ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalReference))
            {
                operationBehaviors.AddRange(ReferenceResultMap[ReferenceMeasurementType.ExternalReference].GetSpectralOperationBehaviours());
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.MinimumReferenceCorrection) &&
                ReferenceResultMap.ContainsKey(ReferenceMeasurementType.MinimumReferenceCorrection))
            {
                operationBehaviors.AddRange(ReferenceResultMap[ReferenceMeasurementType.MinimumReferenceCorrection].GetSpectralOperationBehaviours());
            }

            return operationBehaviors.Distinct().ToList();
        }

        /// <summary>
        /// Writes the snapshot back to the unit. On accept, it first takes over the unit's current
        /// sample and reference times and averages, and makes the sample values active. On reject,
        /// the snapshot is restored as captured. A null snapshot, for example after an earlier
        /// accept without a new prepare, throws NullReferenceException.
        /// </summary>
        private void PopSpectralUnitParameters(bool acceptReferenceMeasurement = false)
        {
            if (acceptReferenceMeasurement)
            {
                // in reference Measurement the transition from OperationBehaviour Dark to IntegratedReflection sets the reference measurement IntegrationTime
                // we want to keep that for future sample measurements.
                PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs = SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs.ShallowCopy();
                // Sample averages are taken from the unit together with the times, so both stay a
                // matched pair.
                PushedUnitParameters.SampleMeasurementAverages = SpectralMeasurementUnit.SampleMeasurementAverages.ShallowCopy();
                // Reference times and averages come through the external-reference settings
                // interface, which the unit must implement for this cast to succeed.
                PushedUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs = ((ISpectralExternalReferenceMeasurementSettings)SpectralMeasurementUnit).ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy();
                PushedUnitParameters.ReferenceMeasurementAverages = ((ISpectralExternalReferenceMeasurementSettings)SpectralMeasurementUnit).ReferenceMeasurementAverages.ShallowCopy();
                PushedUnitParameters.SetIntegrationTimeAndAverage(PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs, PushedUnitParameters.SampleMeasurementAverages);
            }
            ((IMeasurementUnit)SpectralMeasurementUnit).SetUnitParameter(PushedUnitParameters);
            // These log lines report the snapshot that was just applied, not values read back from
            // the unit.
            Logger.Information(GetLoggingCatecory(), $"Module parameters (sample): IT={string.Join("/", PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs)}, AVG=IT={string.Join("/", PushedUnitParameters.SampleMeasurementAverages)}", ForceLogging);
            Logger.Information(GetLoggingCatecory(), $"Module parameters (reference): IT={string.Join("/", PushedUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs)}, AVG=IT={string.Join("/", PushedUnitParameters.ReferenceMeasurementAverages)}", ForceLogging);
            Logger.Information(GetLoggingCatecory(), $"Module parameters: IT={string.Join("/", PushedUnitParameters.ModuleParameters.Select(mp => mp.IntegrationTime))}, AVG=IT={string.Join("/", PushedUnitParameters.ModuleParameters.Select(mp => mp.Average))}", ForceLogging);

            // Called last, after parameters are restored, on both the accept and the reject path.
            SpectralMeasurementUnit.AntiSolarization();
        }
    }
}
