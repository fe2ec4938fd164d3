/*
 * Holds the persisted settings and per-source state of a spectral measurement unit, exposing them
 * through Property-attributed members that carry defaults, ranges and sort order. Averages and
 * integration times for sample and reference measurements are kept both on each spectrum source
 * and in four fallback arrays indexed like SpectrumSources. The fallback getters first copy
 * current source values into those arrays, while the read-only views first copy stored fallback
 * values back into sources that lack one and then return a fresh snapshot, or null if any source
 * still has no value. ParentDevice is resolved lazily and cached, and ReferenceVerification either
 * reads the compensation info or builds new settings and shares them with four channel groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using CALREFEN;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.PluginManagement;
using CALREFEN.Composables;
using CALREFEN.Composables.Design;
using CALREFEN.Composables.Extensions;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Device;
using CALREFEN.Driver.Spectrometer.Common;
using CALREFEN.Driver.Spectrometer.UnitTest;
using CALREFEN.Driver.Spectrometer.UnitTest.Script;
using CALREFEN.DynamicDriver;
using CALREFEN.Extensions;
using CALREFEN.Services.Tools.Extensions;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit, ITimeStampSynchronize
    {
        private string _deviceName;
        private string[] _deviceProfiles;
        protected TriggerModeCollection _availableTriggerModes;
        private ActionGroupList _actionGroups;

        public DistanceCompensationInfo InfoDistanceCompensation { get; protected set; }

        private NormalizationChannel _transmissionResultChannel;
        private StatusValueDescription _transmissionResultChannelStatusValueDescription;
        private NormalizationChannel _reflectionResultChannel;
        private StatusValueDescription _reflectionResultChannelStatusValueDescription;
        private NormalizationChannel _emissionResultChannel;
        private StatusValueDescription _emissionResultChannelStatusValueDescription;
        protected bool _useAdaptionToBypassWavelengths;
        protected bool _ignoresMinimumReference4Normalization;
        private OperationBehaviorCollection _availableOperationBehavior;
        protected string _displayName;
        protected PushPopReferenceData _references;
        protected AdditionalNumericalResultProvider AdditionalNumericalResultProvider;
        private Random _random;

        private SpectrometerDeviceBase _parentDevice;

        /// <summary>
        /// Resolves the topmost parent device on first access and caches it. If that device is not
        /// a SpectrometerDeviceBase, the cast gives null, nothing is cached, and GetTopParentDevice
        /// runs again on the next access.
        /// </summary>
        public SpectrometerDeviceBase ParentDevice => _parentDevice ?? (_parentDevice = GetTopParentDevice() as SpectrometerDeviceBase);

        [ComposableLink(ComposableKind.SpectrumSource, 0, 1, 6)]
        public IComposableCollection<ISpectrumSource> SpectrumSources { get; protected set; }
        [ComposableLink(ComposableKind.NumericalInputChannel, 1, 0, 10)]
        public IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }
        public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }
        public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        protected bool _ignoreT;
        protected bool _ignoreR;
        protected bool _ignoreBypass;
        protected bool _ignoreE;

        protected bool _useBypassForTransmission;
        protected bool _useBypassForReflection;

        public bool CalcSquareRootOfTransmission;
        private uint[] _referenceMeasurementAveragesFallback;
        private double[] _referenceMeasurementModuleIntegrationTimesMsFallback;
        private double[] _sampleMeasurementModuleIntegrationTimesMsFallback;
        private BackgroundWorker _readBw;

        public bool CheckProfileCompatibility { get; set; }

        /// <summary>
        /// Attribute arguments, in order: persisted key, label, category, description key;
        /// SortOrder sets the position among the displayed properties.
        /// </summary>
        [Property("DisplayName", "Profile_Name", "General", "Profile_Name_Description", SortOrder = 3)]
        public virtual string ProfileName
        {
            get
            {
                // A null or empty stored name falls back to Name. Setting ProfileName to "" or
                // null therefore shows Name again, while any non-empty value, for example "Line
                // A", is returned as is.
                if (string.IsNullOrEmpty(_displayName))
                {
                    return Name;
                }
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        public virtual bool IgnoreCertificateErrors { get; set; }

        [Property("IsEnabled", "Enabled", "General", "MU_IsEnabled_Description", true, SortOrder = 4)]
        public override bool IsEnabled { get; set; }

        /// <summary>
        /// The last positional argument is the default value, here MeasuringBeamState.Off.
        /// </summary>
        [Property("DefaultMeasuringBeamState", "Default state of measuring beam", "Advanced Settings", "DefaultMeasuringBeamState_Description", CALREFEN.Common.Constants.MeasuringBeamState.Off, SortOrder = 1000)]
        public CALREFEN.Common.Constants.MeasuringBeamState DefaultMeasuringBeamState { get; set; }

        /// <summary>
        /// Defaults to 500 ms for synchronized starts, against 100 ms for the other start points
        /// below.
        /// </summary>
        [Property("AllowedSyncStartDiffInMs", "Allowed difference of start points in ms (start)", "Advanced Settings", "AllowedSyncStartDiffInMs_Description", 500, SortOrder = 1003)]
        public int AllowedSyncStartDiffInMs { get; set; }

        [Property("AllowedStartDiffInMs", "Allowed difference of start points in ms (others)", "Advanced Settings", "AllowedStartDiffInMs_Description", 100, SortOrder = 1004)]
        public int AllowedStartDiffInMs { get; set; }

        [Property("CoupledMeasurementTimes", "Coupled measurement times", "Advanced Settings", "CoupledMeasurementTimes_Description", true, SortOrder = 1005)]
        public virtual bool CoupledMeasurementTimes { get; protected set; }

        /// <summary>
        /// IsVisible = false keeps this and the other hidden settings out of the displayed property
        /// list, while still declaring a default.
        /// </summary>
        [Property("StreamIsAcceleratedByHw", "Streaming accelerated", "Advanced Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 1006, IsVisible = false)]
        public virtual bool IsStreamModeAcceleratedByHardware { get; set; }

        [Property("DurationBetweenMeasurementsMs", "DurationBetweenMeasurementsMs", "Advanced Settings", "DurationBetweenMeasurementsMs_Description", 25.0, SortOrder = 1003, IsVisible = false)]
        public virtual double DurationBetweenMeasurementsMs { get; set; }

        /// <summary>
        /// MayAffectOtherProperties marks a setting whose change can alter other properties, here
        /// the derived VerifyDistanceRange.
        /// </summary>
        [Property("UseFixedDistanceMm", "Use fixed distance", "Advanced Settings", "Use fixed distance of measuring head", false, SortOrder = 1007, IsVisible = false, MayAffectOtherProperties = true)]
        public virtual bool UseFixedDistance { get; set; }

        /// <summary>
        /// Derived solely from UseFixedDistance: the range check is on exactly when no fixed
        /// distance is used. The setter discards its value, so assigning this property changes
        /// nothing unless a subclass overrides it.
        /// </summary>
        public virtual bool VerifyDistanceRange
        {
            get { return !UseFixedDistance; }
            set { }
        }

        [Property("FixedDistanceMm", "Fixed distance in mm", "Advanced Settings", "Fixed distance of measuring head in millimeter", 0, SortOrder = 1008, IsVisible = false)]
        public virtual int FixedDistanceInMm { get; set; }

        /// <summary>
        /// With the defaults, an accepted head distance lies between 100 mm and 590 mm.
        /// </summary>
        [Property("AllowedMinDistanceMm", "Minimum distance in mm", "Advanced Settings", "Allowed minimum distance of measuring head in millimeter", 100, SortOrder = 1009, IsVisible = false)]
        public virtual int AllowedMinDistanceMm { get; set; }

        [Property("AllowedMaxDistanceMm", "Maximum distance in mm", "Advanced Settings", "Allowed maximum distance of measuring head in millimeter", 590, SortOrder = 1010, IsVisible = false)]
        public virtual int AllowedMaxDistanceMm { get; set; }

        [Property("UseNewestReferences", "Use newest reference", "Advanced Settings", "UseNewestReferences_Description", true, SortOrder = 1020, IsVisible = true)]
        public virtual bool UseNewestReferences { get; set; }

        private readonly object _referenceCheckLock = new object();


        /// <summary>
        /// Default 20 entries, limited by the attribute to 0 through 1000.
        /// </summary>
        [Property("SampleMeasurementHistorySize", "SampleMeasurementHistorySize", "Advanced Settings",
            "SampleMeasurementHistorySize_Description", 20, MinValue = 0, MaxValue = 1000, SortOrder = 1030)]
        public int SampleMeasurementHistorySize { get; set; }

        [Property("DefaultBehaviourMapping", "Default Behaviour Mapping", "Advanced Settings", "Mapping for each default behaviour", null, EditorType = CALREFEN.Common.Constants.EditorType.DefaultBehaviourMap, SortOrder = 1200)]
        public DefaultBehaviourMapping DefaultBehaviourMapping { get; set; }

        private readonly object _opBehMapLock = new object();


        [Property("SaveRawDataWithReferences", "SaveRawDataWithReferences", "Advanced Settings", "SaveRawDataWithReferences_Description", false, SortOrder = 1250, IsVisible = false)]
        public virtual bool SaveRawDataWithReferences { get; set; }

        /// <summary>
        /// Turning interpolation on or off may change other properties, as marked by
        /// MayAffectOtherProperties; start, end and step width below describe the resulting
        /// wavelength grid.
        /// </summary>
        [Property("InterpolatedWaveUsage", "Use interpolation", "Wavelength settings", "UseInterpolation_Description", true, IsVisible = true, SortOrder = 501, MayAffectOtherProperties = true)]
        public bool UseInterpolatedResultWavelengths { get; set; }

        [Property("InterpolatedWaveAutoDetect", "AutoDetect", "Wavelength settings", "AutoDetect_Description", true, IsVisible = true, SortOrder = 502, MayAffectOtherProperties = true)]
        public bool InterpolatedWaveAutoDetect { get; set; }

        [Property("InterpolatedWaveStart", "Start wavelength", "Wavelength settings", "StartWavelength_Description", 320, 100, 5000, IsVisible = true, SortOrder = 503)]
        public double InterpolatedStartWave { get; set; }

        [Property("InterpolatedWaveEnd", "End wavelength", "Wavelength settings", "EndWavelength_Description", 800, 100, 5000, IsVisible = true, SortOrder = 504)]
        public double InterpolatedEndWave { get; set; }

        /// <summary>
        /// With the defaults 320 to 800 at step 1, the grid has 481 points, both ends included.
        /// </summary>
        [Property("InterpolatedStepWidth", "Step width", "Wavelength settings", "InterpolatedStepWidth_Description", 1, 0.1, 100, IsVisible = true, SortOrder = 505)]
        public double InterpolatedStepWidth { get; set; }

        [Property("widerangemergelambda", "First Cross Fade Wavelength (nm)", "Wavelength settings", "MergeWavelengthStart_Description", 950.0, 100.0, 2500.0, SortOrder = 506)]
        public double MergeWavelength { get; set; }

        [Property("IgnoreExternalRanges", "IgnoreExternalRanges", "Wavelength settings", "IgnoreExternalRanges_Description", false, IsVisible = true, SortOrder = 507)]
        public bool IgnoreExternalRanges { get; set; }

        public bool SwitchExternalMinAndMaxRefForTransmission { get; set; }

        protected MeasurementUnitCompensationInfo _compensationInfo;
        /// <summary>
        /// Once compensation info exists and the unit is initialized, its stored settings are
        /// returned unchanged. Otherwise every access builds a new instance from this unit's
        /// current properties.
        /// </summary>
        public ReferenceMeasurementSettings ReferenceVerification
        {
            get
            {
                if (_compensationInfo != null && IsInitialized)
                {
                    return _compensationInfo.ReferenceVerification;
                }
                // The same new instance is assigned to the reflection, transmission, bypass and
                // emission channel groups, so all four share one settings object; each
                // uninitialized access replaces it again.
                var r = ReferenceMeasurementSettings.CreateFrom(this);
                ReflectionChannels.ReferenceVerification = r;
                TransmissionChannels.ReferenceVerification = r;
                BypassChannels.ReferenceVerification = r;
                EmissionChannels.ReferenceVerification = r;
                return r;
            }
        }

        [Property("SynchronizeMeasurements", "SynchronizeMeasurements", "SampleMeasurementCategory", "SynchronizeMeasurementsDescription", false, SortOrder = 200)]
        public bool SynchronizeMeasurements { get; set; }

        [Property("SampleMeasurementUseManualIntegrationTime", "SampleMeasurementUseManualIntegrationTime", "SampleMeasurementCategory", "SampleMeasurementUseManualIntegrationTimeDescription", false, SortOrder = 201, MayAffectOtherProperties = true)]
        public bool SampleMeasurementUseManualIntegrationTime { get; set; }

        [Property("SampleMeasurementMeasuringTimeMs", "SampleMeasurementMeasuringTimeMs", "SampleMeasurementCategory", "SampleMeasurementIntegrationTimesDescription", 0.0, IsVisible = false, SortOrder = 202)]
        public double SampleMeasurementMeasuringTimeMs { get; set; }

        /// <summary>
        /// Declared with an empty array as default, so a fresh configuration has no factors.
        /// </summary>
        [Property("SampleMeasurementIntegrationTimeFactors", "SampleMeasurementIntegrationTimeFactors", "SampleMeasurementCategory", "SampleMeasurementIntegrationTimeFactorsDescription", new double[] { }, SortOrder = 203)]
        public double[] SampleMeasurementIntegrationTimeFactors { get; set; }

        /// <summary>
        /// Persisted, hidden and read-only copy of the per-source sample integration times. The
        /// getter first refreshes the array from the sources, so the stored value follows the
        /// sources whenever all of them have a time, and keeps the last stored values otherwise.
        /// </summary>
        [Property("SampleMeasurementModuleIntegrationTimesMs", "SampleMeasurementModuleIntegrationTimesMs", "SampleMeasurementCategory", "", new double[] { }, IsVisible = false, IsReadonly = true)]
        public double[] SampleMeasurementModuleIntegrationTimesMsFallback
        {
            get
            {
                UpdateFallbackAveragesAndIntegrationTimesMs();
                // Returns the field's array reference itself, so changes to the returned array
                // change the stored fallback.
                return _sampleMeasurementModuleIntegrationTimesMsFallback;
            }
            set { _sampleMeasurementModuleIntegrationTimesMsFallback = value; }
        }

        /// <summary>
        /// Not persisted: a live view built from the spectrum sources.
        /// </summary>
        [Property("SampleMeasurementModuleIntegrationTimesMsReadOnly", "SampleMeasurementModuleIntegrationTimesMs", "SampleMeasurementCategory", "SampleMeasurementModuleIntegrationTimesMsDescription", new double[] { }, SortOrder = 204, IsReadonly = true, IsPersisted = false)]
        public IReadOnlyList<double> SampleMeasurementModuleIntegrationTimesMs
        {
            get
            {
                // Gaps in the sources are filled from the stored fallback before reading, so
                // values loaded from persistence reach sources that have not been set yet.
                CheckFallbackAveragesAndIntegrationTimesMs();
                // If any source still lacks a time after the fill, no partial list is returned;
                // the result is null. A new array is built on each call.
                if (!SpectrumSources.All(x => x.SampleMeasurementModuleIntegrationTimeMs.HasValue))
                {
                    return null;
                }
                return SpectrumSources.Select(x => x.SampleMeasurementModuleIntegrationTimeMs.Value).ToArray();
            }
        }

        /// <summary>
        /// Persisted counterpart for the per-source sample averages, refreshed from the sources in
        /// the same way before it is returned.
        /// </summary>
        [Property("SampleMeasurementAverages", "SampleMeasurementAverages", "SampleMeasurementCategory", "", new uint[] { }, IsVisible = false, IsReadonly = true)]
        public uint[] SampleMeasurementAveragesFallback
        {
            get
            {
                UpdateFallbackAveragesAndIntegrationTimesMs();
                return _SampleMeasurementAveragesFallback;
            }
            set { _SampleMeasurementAveragesFallback = value; }
        }

        /// <summary>
        /// Read-only view of the sample averages, with the same fill-then-check sequence: a stored
        /// fallback is applied first, and null is returned when any source still has no average.
        /// </summary>
        [Property("SampleMeasurementAveragesReadOnly", "SampleMeasurementAverages", "SampleMeasurementCategory", "SampleMeasurementAveragesDescription", new uint[] { }, SortOrder = 205, IsReadonly = true, IsPersisted = false)]
        public IReadOnlyList<uint> SampleMeasurementAverages
        {
            get
            {
                CheckFallbackAveragesAndIntegrationTimesMs();
                if (!SpectrumSources.All(x => x.SampleMeasurementAverage.HasValue))
                {
                    return null;
                }
                return SpectrumSources.Select(x => x.SampleMeasurementAverage.Value).ToArray();
            }
        }

        /// <summary>
        /// Sample averages fallback, one entry per spectrum source in SpectrumSources order, or
        /// null before anything is copied or loaded.
        /// </summary>
        private uint[] _SampleMeasurementAveragesFallback;
        /// <summary>
        /// Copies the four per-source quantities from the sources into their fallback arrays. Each
        /// quantity is handled on its own and only when every source has a value; if one source
        /// lacks it, that array is left as it was. Example: three sources with sample averages 10,
        /// 20 and 30 give [10, 20, 30], while the same sources with the second average unset leave
        /// the stored array untouched.
        /// </summary>
        private void UpdateFallbackAveragesAndIntegrationTimesMs()
        {
            if (SpectrumSources.All(ss => ss.SampleMeasurementAverage.HasValue))
            {
                // A null array is counted as length -1, so it is always reallocated, even for zero
                // sources, where All is true and an empty array results. An existing array of the
                // right length is reused and overwritten in place, so earlier references to it see
                // the new values.
                if ((_SampleMeasurementAveragesFallback?.Length ?? -1) != SpectrumSources.Count)
                {
                    _SampleMeasurementAveragesFallback = new uint[SpectrumSources.Count];
                }
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    _SampleMeasurementAveragesFallback[x] = SpectrumSources[x].SampleMeasurementAverage.Value;
                }
            }
            // Same copy for the reference averages.
            if (SpectrumSources.All(ss => ss.ReferenceMeasurementAverage.HasValue))
            {
                if ((_referenceMeasurementAveragesFallback?.Length ?? -1) != SpectrumSources.Count)
                {
                    _referenceMeasurementAveragesFallback = new uint[SpectrumSources.Count];
                }
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    _referenceMeasurementAveragesFallback[x] = SpectrumSources[x].ReferenceMeasurementAverage.Value;
                }
            }
            // Same copy for the sample integration times in milliseconds.
            if (SpectrumSources.All(ss => ss.SampleMeasurementModuleIntegrationTimeMs.HasValue))
            {
                if ((_sampleMeasurementModuleIntegrationTimesMsFallback?.Length ?? -1) != SpectrumSources.Count)
                {
                    _sampleMeasurementModuleIntegrationTimesMsFallback = new double[SpectrumSources.Count];
                }
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    _sampleMeasurementModuleIntegrationTimesMsFallback[x] = SpectrumSources[x].SampleMeasurementModuleIntegrationTimeMs.Value;
                }
            }
            // Same copy for the reference integration times in milliseconds.
            if (SpectrumSources.All(ss => ss.ReferenceMeasurementModuleIntegrationTimeMs.HasValue))
            {
                if ((_referenceMeasurementModuleIntegrationTimesMsFallback?.Length ?? -1) != SpectrumSources.Count)
                {
                    _referenceMeasurementModuleIntegrationTimesMsFallback = new double[SpectrumSources.Count];
                }
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    _referenceMeasurementModuleIntegrationTimesMsFallback[x] = SpectrumSources[x].ReferenceMeasurementModuleIntegrationTimeMs.Value;
                }
            }
        }
        /// <summary>
        /// Reverse direction of UpdateFallbackAveragesAndIntegrationTimesMs: stored fallback values
        /// are written into sources that have no value of their own. Values already on a source
        /// always win and are never overwritten.
        /// </summary>
        private void CheckFallbackAveragesAndIntegrationTimesMs()
        {
            // A null array counts as length 0, which only matches when there are no sources, and
            // then the loop does nothing. An array whose length differs from the source count, for
            // example two stored entries with three sources now, is skipped entirely, because the
            // index mapping would not line up.
            if ((_sampleMeasurementModuleIntegrationTimesMsFallback?.Length ?? 0) == SpectrumSources.Count)
            {
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    if (!SpectrumSources[x].SampleMeasurementModuleIntegrationTimeMs.HasValue)
                    {
                        SpectrumSources[x].SampleMeasurementModuleIntegrationTimeMs = _sampleMeasurementModuleIntegrationTimesMsFallback[x];
                    }
                }
            }
            // Same fill for the sample averages.
            if ((_SampleMeasurementAveragesFallback?.Length ?? 0) == SpectrumSources.Count)
            {
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    if (!SpectrumSources[x].SampleMeasurementAverage.HasValue)
                    {
                        SpectrumSources[x].SampleMeasurementAverage = _SampleMeasurementAveragesFallback[x];
                    }
                }
            }
            // Same fill for the reference integration times.
            if ((_referenceMeasurementModuleIntegrationTimesMsFallback?.Length ?? 0) == SpectrumSources.Count)
            {
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    if (!SpectrumSources[x].ReferenceMeasurementModuleIntegrationTimeMs.HasValue)
                    {
                        SpectrumSources[x].ReferenceMeasurementModuleIntegrationTimeMs = _referenceMeasurementModuleIntegrationTimesMsFallback[x];
                    }
                }
            }
            // Same fill for the reference averages.
            if ((_referenceMeasurementAveragesFallback?.Length ?? 0) == SpectrumSources.Count)
            {
                for (var x = 0; x < SpectrumSources.Count; x++)
                {
                    if (!SpectrumSources[x].ReferenceMeasurementAverage.HasValue)
                    {
                        SpectrumSources[x].ReferenceMeasurementAverage = _referenceMeasurementAveragesFallback[x];
                    }
                }
            }
        }


        [Property("AutomaticExternalReferenceMeasurement", "AutomaticExternalReferenceMeasurement", "ExternalReferenceCategory", "AutomaticExternalReferenceMeasurementDescription", false, SortOrder = 300)]
        public bool AutomaticExternalReferenceMeasurement { get; set; }

        /// <summary>
        /// The attribute default is -1.
        /// </summary>
        [Property("ExternalReferenceMeasurementGroupingIndex", "ReferenceMeasurementGroupingIndex", "ExternalReferenceCategory", "ReferenceMeasurementGroupingIndexDescription", -1, SortOrder = 310)]
        public virtual int ExternalReferenceMeasurementGroupingIndex { get; set; }

        [Property("DetermineIntegrationTimeOnExternalReference", "DetermineIntegrationTimeOnExternalReference", "ExternalReferenceCategory", "DetermineIntegrationTimeOnExternalReferenceDescription", true, SortOrder = 301)]
        public bool DetermineIntegrationTimeOnExternalReference { get; set; }

        [Property("ReferenceMeasurementMeasuringTimeMs", "ReferenceMeasurementMeasuringTimeMs", "ExternalReferenceCategory", "ReferenceMeasurementMeasuringTimeMsDescription", 0.0, SortOrder = 302, IsVisible = false)]
        public double ReferenceMeasurementMeasuringTimeMs { get; set; }

        /// <summary>
        /// Persisted fallback for the reference integration times, refreshed from the sources
        /// before it is returned, like its sample counterpart.
        /// </summary>
        [Property("ReferenceMeasurementModuleIntegrationTimesMs", "ReferenceMeasurementModuleIntegrationTimesMs", "ExternalReferenceCategory", "", new double[] { }, IsVisible = false, IsReadonly = true)]
        public double[] ReferenceMeasurementModuleIntegrationTimesMsFallback
        {
            get
            {
                UpdateFallbackAveragesAndIntegrationTimesMs();
                return _referenceMeasurementModuleIntegrationTimesMsFallback;
            }
            set { _referenceMeasurementModuleIntegrationTimesMsFallback = value; }
        }

        /// <summary>
        /// Live, non-persisted view of the reference integration times: gaps are filled from the
        /// fallback first, and null is returned unless every source has a value.
        /// </summary>
        [Property("ReferenceMeasurementModuleIntegrationTimesMsReadOnly", "ReferenceMeasurementModuleIntegrationTimesMs", "ExternalReferenceCategory", "ReferenceMeasurementModuleIntegrationTimesMsDescription", new double[] { }, SortOrder = 303, IsReadonly = true, IsPersisted = false)]
        public IReadOnlyList<double> ReferenceMeasurementModuleIntegrationTimesMs
        {
            get
            {
                CheckFallbackAveragesAndIntegrationTimesMs();
                if (!SpectrumSources.All(x => x.ReferenceMeasurementModuleIntegrationTimeMs.HasValue))
                {
                    return null;
                }
                return SpectrumSources.Select(x => x.ReferenceMeasurementModuleIntegrationTimeMs.Value).ToArray();
            }
        }

        /// <summary>
        /// Persisted fallback for the reference averages, refreshed from the sources when all of
        /// them carry one.
        /// </summary>
        [Property("ReferenceMeasurementAverages", "ReferenceMeasurementAverages", "ExternalReferenceCategory", "", new uint[] { }, IsVisible = false, IsReadonly = true)]
        public uint[] ReferenceMeasurementAveragesFallback
        {
            get
            {
                UpdateFallbackAveragesAndIntegrationTimesMs();
                return _referenceMeasurementAveragesFallback;
            }
            set { _referenceMeasurementAveragesFallback = value; }
        }

        /// <summary>
        /// Live view of the reference averages with the same fill-then-null-check behaviour as the
        /// other read-only lists.
        /// </summary>
        [Property("ReferenceMeasurementAveragesReadOnly", "ReferenceMeasurementAverages", "ExternalReferenceCategory", "ReferenceMeasurementAveragesDescription", new uint[] { }, SortOrder = 304, IsReadonly = true, IsPersisted = false)]
        public IReadOnlyList<uint> ReferenceMeasurementAverages
        {
            get
            {
                CheckFallbackAveragesAndIntegrationTimesMs();
                if (!SpectrumSources.All(x => x.ReferenceMeasurementAverage.HasValue))
                {
                    return null;
                }
                return SpectrumSources.Select(x => x.ReferenceMeasurementAverage.Value).ToArray();
            }
        }

        [Property("DarkOnExternalReferenceBehavior", "DarkOnExternalReferenceBehavior", "ExternalReferenceCategory", "DarkOnExternalReferenceBehaviorDescription", Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement, SortOrder = 320)]
        public DarkOnExternalReferenceBehavior DarkOnExternalReferenceBehavior { get; set; }

        /// <summary>
        /// The default of 86400 seconds equals one day.
        /// </summary>
        [Property("MaxRefreshTimeInSecondsForExternalReference", "MaxRefreshTimeInSecondsForExternalReference", "ExternalReferenceCategory", "MaxRefreshTimeInSecondsForExternalReferenceDescription", 86400, SortOrder = 330)]
        public int MaxRefreshTimeInSecondsForExternalReference { get; set; }

        public int? MaxRefreshTimeInSecondsForExternalReferenceOverride { get; set; }

        /// <summary>
        /// The persisted key differs from the property name, so stored configurations are looked up
        /// by the key, not by DefermentPeriodForExternalReference. Default 120 seconds, limited to
        /// 60 through 86400.
        /// </summary>
        [Property("KarenzTimeInSecondsForExternalReference", "DefermentPeriodForExternalReference", "ExternalReferenceCategory", "DefermentPeriodForExternalReference_Description", 120, MinValue = 60, MaxValue = 86400, SortOrder = 335)]
        public int DefermentPeriodForExternalReference { get; set; }

        public virtual NamedByteData MinimumCertificateData { get; set; }

        /// <summary>
        /// Shown with the binary editor and the file extensions dat and csv, but read-only and
        /// hidden.
        /// </summary>
        [Property("MinimumCertificateDataOnDevice", "Minimum certificate on device", "ExternalReferenceCategory", "MinimumCertificate_Description", null, EditorType = CALREFEN.Common.Constants.EditorType.Binary, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 395, IsReadonly = true, IsVisible = false)]
        public virtual NamedByteData MinimumCertificateDataOnDevice { get; set; }

        public virtual NamedByteData MaximumCertificateData { get; set; }

        /// <summary>
        /// Same attribute settings as the minimum certificate on the device, for the maximum
        /// certificate.
        /// </summary>
        [Property("MaximumCertificateDataOnDevice", "Maximum certificate on device", "ExternalReferenceCategory", "MaximumCertificate_Description", null, EditorType = CALREFEN.Common.Constants.EditorType.Binary, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 396, IsReadonly = true, IsVisible = false)]
        public virtual NamedByteData MaximumCertificateDataOnDevice { get; set; }

        /// <summary>
        /// The persisted key UseReferenceRefreshing differs from the property name
        /// AutomaticInternalReferenceMeasurement; stored settings are matched by the key.
        /// </summary>
        [Property("UseReferenceRefreshing", "Use Reference Refreshing", "InternalReferenceCategory", "UseReferenceRefreshingDescription", true, SortOrder = 200)]
        public bool AutomaticInternalReferenceMeasurement { get; set; }

        [Property("VerifyDeltaTemperature", "VerifyDeltaTemperature", "InternalReferenceCategory", "VerifyDeltaTemperature_Description", true, SortOrder = 201, MayAffectOtherProperties = true)]
        public bool VerifyDeltaTemperature { get; set; }

        /// <summary>
        /// Default 2, and the attribute sets MinValue to 2 as well, so the default is the smallest
        /// accepted value.
        /// </summary>
        [Property("DeltaTemperatureInGrad", "DeltaTemperatureInGrad", "InternalReferenceCategory", "DeltaTemperatureInGradDescription", 2, MinValue = 2, SortOrder = 202)]
        public double DeltaTemperatureInGrad { get; set; }

        /// <summary>
        /// The default of 1800 seconds equals 30 minutes, a much shorter limit than the one-day
        /// default for external references.
        /// </summary>
        [Property("MaxRefreshTimeInSeconds", "MaxRefreshTimeInSeconds", "InternalReferenceCategory", "MaxRefreshTimeInSecondsDescription", 1800, SortOrder = 203)]
        public int MaxRefreshTimeInSecondsForInternalReference { get; set; }

        protected MeasurementUnitCompensationInfo.DistanceCompensationSetting CompensationSetting;

        private bool _applyWaveTrace;
        private bool _verifyIntegrationTime;
        private double _criticalIntegrationTime;
        private double _criticalDarkLevelPercent;
        private double _errorMaxSignalLevelPercent;
        private double _warningMaxSignalLevelPercent;
        private double _warningMinSignalLevelPercent;
        private double _errorMinSignalLevelPercent;
        private double _criticalNettoSignalAtMaxLevelPercent;
        private double _criticalNettoSignalInInterpolRangeLevelPercent;
        private string _transmissionResultChannelName;
        private string _reflectionResultChannelName;
        private string _emissionResultChannelName;

        private bool? _isSimulated;
        private DateTime? _lastSynchronizeTimeUtc;
    }
}
