/*
 * Holds the settings of a spectral measuring unit on top of the shared unit parameters. These are
 * the per-module source parameters, the operation and reference behaviour, the compensation and
 * result flags, and the integration times and averages for sample and reference measurements. Each
 * read of ChannelParameters first runs UpdateModules on every spectral result channel against
 * ModuleParameters. SpectralChannelParameters, IsComplete and ToString read it too, so they also
 * keep channel entries in step with the module list. SetIntegrationTimeAndAverage and
 * GetIntegrationTimes both work by index over ModuleParameters, so array positions match the order
 * of the module list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Data
{
    [Serializable]
    [DataContract]
    public class SpectralUnitParameter : UnitParameter
    {
        /// <summary>
        /// The setter stores the value as given; only the getter brings the spectral channels up to
        /// date, so the update happens on read, not on assignment.
        /// </summary>
        private ResultChannelParameterList _channelParameters;

        [DataMember(Name = "ResultChannelParameters")]
        public override ResultChannelParameterList ChannelParameters
        {
            get {
                // Each read can add or replace source entries in the channels, so this getter has
                // side effects.
                UpdateResultChannelParameter();
                return _channelParameters;
            }
            set => _channelParameters = value;
        }

        public SpectralResultChannelParameterList SpectralChannelParameters
        {
            get
            {
                // A new list is built on every read, so adding to or removing from it does not
                // change ChannelParameters, although the items themselves are the same objects.
                var list = new SpectralResultChannelParameterList();
                list.AddRange(ChannelParameters.OfType<SpectralResultChannelParameter>());
                return list;
            }
        }

        [DataMember(Name = nameof(ModuleParameters))]
        public SpectrumSourceParameterList ModuleParameters { get; set; }

        [DataMember(Name = nameof(OperationBehaviour))]
        public SpectralOperationBehavior OperationBehaviour { get; set; }

        [DataMember(Name = nameof(MeasuringBeamState))]
        public MeasuringBeamState MeasuringBeamState { get; set; }

        [DataMember(Name = nameof(AvailableOperationBehaviours))]
        public OperationBehaviorCollection AvailableOperationBehaviours { get; private set; }

        [DataMember(Name = nameof(DeviceSerial))]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// This property and PossibleResultSteps have no DataMember attribute, so the data contract
        /// serializer neither writes nor restores them.
        /// </summary>
        public ModuleCompensationFlags[] ExpectedResultSteps { get; set; }

        public ModuleCompensationFlags[] PossibleResultSteps { get; set; }

        [DataMember(Name = nameof(Compensations))]
        public ModuleCompensationFlags Compensations { get; set; }

        [DataMember(Name = nameof(CompensationsForReferences))]
        public ModuleCompensationFlags CompensationsForReferences { get; set; }

        [DataMember(Name = nameof(ResultMode))]
        public ModuleResultFlags ResultMode { get; set; }

        [DataMember(Name = nameof(ResultModeForReferences))]
        public ModuleResultFlags ResultModeForReferences { get; set; }

        [DataMember(Name = nameof(RequiresMinimumReferenceForNormalization))]
        public bool RequiresMinimumReferenceForNormalization { get; set; }

        /// <summary>
        /// Serialized under the key SupportsReferenceRefreshing, and
        /// AutomaticInternalReferenceMeasurement under UseReferenceRefreshing, so stored data must
        /// use those keys.
        /// </summary>
        [DataMember(Name = "SupportsReferenceRefreshing")]
        public bool SupportsTemperatureMeasurement { get; set; }

        [DataMember(Name = nameof(SynchronizeMeasurements))]
        public bool SynchronizeMeasurements { get; set; }

        [DataMember(Name = nameof(SampleMeasurementUseManualIntegrationTime))]
        public bool SampleMeasurementUseManualIntegrationTime { get; set; }

        [DataMember(Name = nameof(SampleMeasurementMeasuringTimeMs))]
        public double SampleMeasurementMeasuringTimeMs { get; set; }

        [DataMember(Name = nameof(SampleMeasurementIntegrationTimeFactors))]
        public double[] SampleMeasurementIntegrationTimeFactors { get; set; }

        [DataMember(Name = nameof(SampleMeasurementModuleIntegrationTimesMs))]
        public double[] SampleMeasurementModuleIntegrationTimesMs { get; set; }

        [DataMember(Name = nameof(SampleMeasurementAverages))]
        public uint[] SampleMeasurementAverages { get; set; }

        [DataMember(Name = nameof(ReferenceMeasurementMeasuringTimeMs))]
        public double ReferenceMeasurementMeasuringTimeMs { get; set; }
        
        [DataMember(Name = nameof(ReferenceMeasurementModuleIntegrationTimesMs))]
        public double[] ReferenceMeasurementModuleIntegrationTimesMs { get; set; }

        [DataMember(Name = nameof(ReferenceMeasurementAverages))]
        public uint[] ReferenceMeasurementAverages { get; set; }

        [DataMember(Name = nameof(AutomaticExternalReferenceMeasurement))]
        public bool AutomaticExternalReferenceMeasurement { get; set; }

        [DataMember(Name = nameof(MaxRefreshTimeInSecondsForExternalReferenceOverride))]
        public int? MaxRefreshTimeInSecondsForExternalReferenceOverride { get; set; }

        [DataMember(Name = "UseReferenceRefreshing")]
        public bool AutomaticInternalReferenceMeasurement { get; set; }

        [DataMember(Name = nameof(MaxRefreshTimeInSecondsForInternalReferenceOverride))]
        public int? MaxRefreshTimeInSecondsForInternalReferenceOverride { get; set; }

        [DataMember(Name = nameof(DetermineIntegrationTimeOnExternalReference))]
        public bool DetermineIntegrationTimeOnExternalReference { get; set; }

        [DataMember(Name = nameof(AllowExternalReferencing))]
        public bool AllowExternalReferencing { get; set; }

        [DataMember(Name = nameof(SupportsWaveTrace))]
        public bool SupportsWaveTrace { get; set; }

        [DataMember(Name = nameof(DetectWaveTrace))]
        public bool? DetectWaveTrace { get; set; }

        /// <summary>
        /// Empty id and name, no trigger modes with TriggerMode.None, and Manual as the only
        /// operation behaviour. The unit is initialized and enabled, with zero durations and stream
        /// values, empty time and average arrays, and external referencing allowed.
        /// </summary>
        public SpectralUnitParameter() : this(Guid.Empty, string.Empty, new TriggerModeCollection(new List<TriggerMode>()), TriggerMode.None,
            new OperationBehaviorCollection(new List<SpectralOperationBehavior> {SpectralOperationBehavior.Manual}), true, true, 0, 0, false, 0, 0, 0, false, false, 0, new double[0], new double[0], new uint[0], 0,new double[0], new uint[0], true)
        {
        }

        public SpectralUnitParameter(Guid unitId, string name, TriggerModeCollection availableTriggerModes,
            TriggerMode triggerMode, OperationBehaviorCollection availableOperationBehaviours, bool isInitialized,
            bool isEnabled, double measurementDurationMs, double durationBetweenMeasurementsMs,
            bool isStreamModeAcceleratedByHardware, uint streamDelayMs, uint streamIntervalMs, uint streamCycleCount,
            bool synchronizeMeasurements, bool sampleMeasurementUseManualIntegrationTime, double sampleMeasurementMeasuringTimeMs, double[] sampleMeasurementIntegrationTimeFactors, double[] sampleMeasurementModuleIntegrationTimesMs, uint[] sampleMeasurementAverages, double referenceMeasurementMeasuringTimeMs, double[] referenceMeasurementModuleIntegrationTimesMs, uint[] referenceMeasurementAverages, bool allowExternalReferencing)
            : base(unitId, name, availableTriggerModes, triggerMode, isInitialized, isEnabled,
                isStreamModeAcceleratedByHardware, streamDelayMs, streamIntervalMs, streamCycleCount)
        {
            // Whatever the arguments, the unit starts with an empty module list, Manual operation,
            // NettoSignal compensation, Pb result mode and
            // RequiresMinimumReferenceForNormalization set.
            ModuleParameters = new SpectrumSourceParameterList();
            OperationBehaviour = SpectralOperationBehavior.Manual;
            Compensations = ModuleCompensationFlags.NettoSignal;
            ResultMode = ModuleResultFlags.Pb;
            // These two inherited durations are set here rather than passed to the base
            // constructor.
            MeasurementDurationMs = measurementDurationMs;
            DurationBetweenMeasurementsMs = durationBetweenMeasurementsMs;
            AvailableOperationBehaviours = availableOperationBehaviours;
            RequiresMinimumReferenceForNormalization = true;
            SynchronizeMeasurements = synchronizeMeasurements;
            SampleMeasurementUseManualIntegrationTime = sampleMeasurementUseManualIntegrationTime;
            SampleMeasurementMeasuringTimeMs = sampleMeasurementMeasuringTimeMs;
            // Each array argument goes through ShallowCopy when it is non-null; a null argument
            // leaves the property null.
            SampleMeasurementIntegrationTimeFactors = sampleMeasurementIntegrationTimeFactors != null ?
                sampleMeasurementIntegrationTimeFactors.ShallowCopy() : null;
            SampleMeasurementModuleIntegrationTimesMs = sampleMeasurementModuleIntegrationTimesMs != null ? 
                sampleMeasurementModuleIntegrationTimesMs.ShallowCopy() : null;
            SampleMeasurementAverages = sampleMeasurementAverages != null ?
                sampleMeasurementAverages.ShallowCopy() : null;
            ReferenceMeasurementMeasuringTimeMs = referenceMeasurementMeasuringTimeMs;
            ReferenceMeasurementModuleIntegrationTimesMs = referenceMeasurementModuleIntegrationTimesMs != null ?
                referenceMeasurementModuleIntegrationTimesMs.ShallowCopy() : null;
            ReferenceMeasurementAverages = referenceMeasurementAverages != null ?
                referenceMeasurementAverages.ShallowCopy() : null;
            AllowExternalReferencing = allowExternalReferencing;
        }

        private void UpdateResultChannelParameter()
        {
            // The data contract serializer does not run constructors, so after deserialization
            // either list can be null if the data lacks it; the update is then skipped.
            if (_channelParameters == null || ModuleParameters == null)
            {
                return;
            }

            // Reads the field, not the property, so the update does not call itself. The as-cast
            // skips non-spectral channels. Because null is passed for the spectrum sources, a
            // missing entry can only be filled from ModuleParameters; no default entry is built.
            foreach (var rcp in _channelParameters)
            {
                (rcp as SpectralResultChannelParameter)?.UpdateModules(ModuleParameters, null);
            }
        }

        public override string ToString()
        {
            var retVal = base.ToString();
            retVal += "\r\n";

            // Reading ChannelParameters here runs the module update first, so printing can change
            // the channels.
            foreach (var resultChannelParameter in ChannelParameters)
            {
                retVal += resultChannelParameter;
            }

            return retVal;
        }

        /// <summary>
        /// True only if some spectral channel has a source entry with a non-empty ModuleId.
        /// Channels that hold only empty-ModuleId placeholders, or a unit with no spectral
        /// channels, give false. Reading it also runs the module update through
        /// SpectralChannelParameters.
        /// </summary>
        public override bool IsComplete =>
            SpectralChannelParameters?.Exists(x => x != null && x.SpectrumSourceParameters.Any(y => y.ModuleId != Guid.Empty)) ?? false;

        /// <summary>
        /// Writes moduleIntegrationTimes[i] and moduleAverages[i] into the i-th module entry, one
        /// module at a time. A null array skips that value, and array entries beyond the module
        /// count are ignored.
        /// </summary>
        public void SetIntegrationTimeAndAverage(double[] moduleIntegrationTimes, uint[] moduleAverages)
        {
            for (var i = 0; i < ModuleParameters.Count; i++)
            {
                if (moduleIntegrationTimes != null)
                {
                    try
                    {
                        // Example: with three modules and a two-element times array, modules 0 and
                        // 1 get both values. Index 2 then throws here before its average is set,
                        // and the values already written stay in place.
                        ModuleParameters[i].IntegrationTime.Value = moduleIntegrationTimes[i];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // The IndexOutOfRangeException becomes a LocalizableException that carries
                        // the message key and SourceName, and the loop stops.
                        throw new LocalizableException($@"No integration time available to set for spectrum source at index {i}, check device settings!", null, @"ERR_NO_INTEGRATION_TIME_{0}",
                            SourceName);                    
                    }
                }

                if (moduleAverages != null)
                {
                    try
                    {
                        ModuleParameters[i].Average.Value = moduleAverages[i];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // Same conversion for an averages array that is too short, with its own
                        // message key.
                        throw new LocalizableException($@"No average available to set for spectrum source at index {i}, check device settings!", null, @"ERR_NO_AVARAGE_{0}",
                            SourceName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one value per module in ModuleParameters order, the order
        /// SetIntegrationTimeAndAverage indexes, so the result can be passed back to it as
        /// moduleIntegrationTimes.
        /// </summary>
        public double[] GetIntegrationTimes()
        {
            return ModuleParameters.Select(mp => mp.IntegrationTime.Value).ToArray();
        }
    }
}
