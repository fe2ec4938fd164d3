/*
 * Exposes the spectral measurement unit's settings and state as properties, and adds two helpers:
 * one for the measurement duration and one that checks whether normalization can be done. The
 * wave-trace properties pass through to the module of the first spectrum source whose range is VIS
 * and whose type is Result; when no such source exists they read false or 0, and writes are
 * dropped. The verification percentages are kept in backing fields and clamped as they are set.
 * The result channel names are filled in from Name the first time they are read, and in
 * triple-beam mode they are kept apart from each other. The simulation flag, the device name and
 * the device profiles are cached, each under its own condition.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer.Common;
using CALREFEN.Driver.Spectrometer.Modules.Illumination;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Modules;
using CALREFEN.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit, ITimeStampSynchronize
    {
        #region public props
        public int? MaxRefreshTimeInSecondsForInternalReferenceOverride { get; set; }

        [Property("KarenzTimeInSecondsForInternalReference",
                nameof(DefermentPeriodForInternalReference),
                "InternalReferenceCategory",
                "DefermentPeriodForInternalReference_Description",
                120,
                SortOrder = 204,
                IsVisible = true)]
        public int DefermentPeriodForInternalReference { get; set; }

        #region wave trace
        /// <summary>
        /// When no VIS Result source exists, the getter returns false rather than null, and the
        /// setter does nothing. Otherwise both read and write the module's own value.
        /// </summary>
        public bool? DetectWaveTrace
        {
            get
            {
                // FirstOrDefault takes the first match in SpectrumSources order, so any later VIS
                // Result sources are never consulted by these properties.
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                return spectrumSource == null ? false : spectrumSource.Module.DetectWaveTrace;
            }
            set
            {
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                if (spectrumSource != null)
                    spectrumSource.Module.DetectWaveTrace = value;
            }
        }

        /// <summary>
        /// Reads false when no VIS Result source exists. ApplyWaveTrace relies on this to refuse
        /// wave tracing on such units.
        /// </summary>
        public bool SupportsWaveTrace
        {
            get
            {
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                return spectrumSource?.Module.SupportsWaveTrace ?? false;
            }
        }

        /// <summary>
        /// A false value is always stored as given. A true value survives only if every gate below
        /// passes. The stored value is not re-evaluated afterwards, so a later change to
        /// UseInterpolatedResultWavelengths or to the module does not update it until the property
        /// is set again.
        /// </summary>
        public bool ApplyWaveTrace
        {
            get { return _applyWaveTrace; }
            set
            {
                // First gate: the VIS Result module must be a SpectralModuleBase with a non-null
                // CheckWavelengthOrig. For example, a unit with no VIS Result source turns true
                // into false here.
                if (value)
                    value = SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Result
                            && x.SpectralRange == SpectralRange.VIS)?.Module is SpectralModuleBase vis
                        && vis.CheckWavelengthOrig != null;

                // Second gate: interpolated result wavelengths must be in use and the module must
                // report wave-trace support.
                if (value)
                {
                    value = this.UseInterpolatedResultWavelengths && SupportsWaveTrace;
                }
                _applyWaveTrace = value;
            }
        }

        /// <summary>
        /// This and the two read-only values below it pass through from the VIS Result module. Each
        /// falls back to 0 when there is no such source, so a 0 cannot be told apart from a module
        /// that actually reports 0.
        /// </summary>
        public double MaxAllowedWavelengthShift
        {
            get
            {
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                return spectrumSource?.Module.MaxAllowedWavelengthShift ?? 0;
            }
        }

        public double MaxAllowedWavelengthExtrapolation
        {
            get
            {
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                return spectrumSource?.Module.MaxAllowedWavelengthExtrapolation ?? 0;
            }
        }

        public double CheckWavelengthToleranceOrig
        {
            get
            {
                var spectrumSource = SpectrumSources
                    .FirstOrDefault(x => x.SpectralRange == SpectralRange.VIS && x.SpectralType == SpectralMeasurementChannelType.Result);
                return spectrumSource?.Module.CheckWavelengthToleranceOrig ?? 0;
            }
        }
        #endregion

        #region verification settings
        [Property("VerifyIntegrationTime", "VerifyIntegrationTime", "VerificationReferenceCategory",
            "VerifyIntegrationTime_Description", true, SortOrder = 410, MayAffectOtherProperties = true)]
        public bool VerifyIntegrationTime
        {
            get { return _verifyIntegrationTime; }
            set { _verifyIntegrationTime = value; }
        }

        [Property("CriticalIntegrationTime", "CriticalIntegrationTime", "VerificationReferenceCategory",
            "CriticalIntegrationTime_Description", 100, SortOrder = 411)]
        public double CriticalIntegrationTime
        {
            get { return _criticalIntegrationTime; }
            // Zero and negative values are ignored, so the previous value stays. Setting -5 leaves
            // the field unchanged.
            set
            {
                if (value > 0)
                    _criticalIntegrationTime = value;
            }
        }

        [Property("VerifyDarkLevel", "VerifyDarkLevel", "VerificationReferenceCategory",
            "VerifyDarkLevel_Description", true, SortOrder = 420, MayAffectOtherProperties = true)]
        public bool VerifyDarkLevel { get; set; } = true;

        [Property("CriticalDarkLevelPercent", "CriticalDarkLevelPercent", "VerificationReferenceCategory",
            "CriticalDarkLevelPercent_Description", 15, SortOrder = 421)]
        public double CriticalDarkLevelPercent
        {
            get { return _criticalDarkLevelPercent; }
            // Clamps into the range 0 to 100. Setting 120 stores 100 and setting -3 stores 0. A
            // NaN passes through unchanged, because Math.Min and Math.Max return NaN when either
            // argument is NaN.
            set { _criticalDarkLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("VerifySignalLevel", "VerifySignalLevel", "VerificationReferenceCategory",
            "VerifySignalLevel_Description", true, SortOrder = 430, MayAffectOtherProperties = true)]
        public bool VerifySignalLevel { get; set; } = true;

        /// <summary>
        /// The four signal-level thresholds below are each clamped to 0..100 on their own. Nothing
        /// here forces the error minimum to stay below the warning minimum, or the warning maximum
        /// to stay below the error maximum.
        /// </summary>
        [Property("ErrorMaxSignalLevelPercent", "ErrorMaxSignalLevelPercent", "VerificationReferenceCategory",
            "ErrorMaxSignalLevelPercent_Description", 100, SortOrder = 431)]
        public double ErrorMaxSignalLevelPercent
        {
            get { return _errorMaxSignalLevelPercent; }
            set { _errorMaxSignalLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("WarningMaxSignalLevelPercent", "WarningMaxSignalLevelPercent", "VerificationReferenceCategory",
            "WarningMaxSignalLevelPercent_Description", 95, SortOrder = 432)]
        public double WarningMaxSignalLevelPercent
        {
            get { return _warningMaxSignalLevelPercent; }
            set { _warningMaxSignalLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("WarningMinSignalLevelPercent", "WarningMinSignalLevelPercent", "VerificationReferenceCategory",
            "WarningMinSignalLevelPercent_Description", 85, SortOrder = 433)]
        public double WarningMinSignalLevelPercent 
        {
            get { return _warningMinSignalLevelPercent; }
            set { _warningMinSignalLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("ErrorMinSignalLevelPercent", "ErrorMinSignalLevelPercent", "VerificationReferenceCategory",
            "ErrorMinSignalLevelPercent_Description", 50, SortOrder = 434)]
        public double ErrorMinSignalLevelPercent
        {
            get { return _errorMinSignalLevelPercent; }
            set { _errorMinSignalLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("VerifyNettoSignalLevel", "VerifyNettoSignalLevel", "VerificationReferenceCategory",
            "VerifyNettoSignalLevel_Description", true, SortOrder = 440, MayAffectOtherProperties = true)]
        public bool VerifyNettoSignalLevel { get; set; } = true;

        [Property("CriticalNettoSignalAtMaxLevelPercent", "CriticalNettoSignalAtMaxLevelPercent", "VerificationReferenceCategory",
            "CriticalNettoSignalAtMaxLevelPercent_Description", 50, SortOrder = 441)]
        public double CriticalNettoSignalAtMaxLevelPercent
        {
            get { return _criticalNettoSignalAtMaxLevelPercent; }
            set { _criticalNettoSignalAtMaxLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("CriticalNettoSignalInInterpolRangeLevelPercent", "CriticalNettoSignalInInterpolRangeLevelPercent", "VerificationReferenceCategory",
            "CriticalNettoSignalInInterpolRangeLevelPercent_Description", 1, SortOrder = 442)]
        public double CriticalNettoSignalInInterpolRangeLevelPercent
        {
            get { return _criticalNettoSignalInInterpolRangeLevelPercent; }
            set { _criticalNettoSignalInInterpolRangeLevelPercent = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        [Property("VerifyBlackLevel", "VerifyBlackLevel", "VerificationReferenceCategory",
            "VerifyBlackLevel_Description", true, SortOrder = 450, MayAffectOtherProperties = true)]
        public bool VerifyBlackLevel { get; set; } = true;

        /// <summary>
        /// Unlike the other percentages in this region, this value has no setter logic, so any
        /// double is stored without clamping.
        /// </summary>
        [Property("CriticalBlackLevelPercent", "CriticalBlackLevelPercent", "VerificationReferenceCategory",
            "CriticalBlackLevelPercent_Description", 0.12, SortOrder = 451)]
        public double CriticalBlackLevelPercent { get; set; } = 0.12;

        [Property("VerifyExtendedLampSwitchTime", "VerifyExtendedLampSwitchTime", "VerificationReferenceCategory",
            "VerifyExtendedLampSwitchTime_Description", true, SortOrder = 460)]
        public bool VerifyExtendedLampSwitchTime { get; set; } = true;

        #endregion

        #region FAT props
        [Property("FatDeviceType", "FAT_DeviceType_Name", "FAT_CategoryName", "FAT_DeviceType_Description", SortOrder = 50)]
        public string FatDeviceType { get; set; }

        [Property("Orientation", "FAT_Orientation_Name", "FAT_CategoryName", "FAT_Orientation_Description", SortOrder = 51)]
        public MeasurementUnitOrientation Orientation { get; set; } = MeasurementUnitOrientation.Top;
        #endregion

        #region SpectralMeasurementUnit properties
        [Property("TransmissionResultChannelName", "Transmission Result Channel Name", "General", "The name of the result channel for transmission spectra.", SortOrder = 6)]
        public string TransmissionResultChannelName
        {
            // Reading the name has a side effect. A null, empty or whitespace value is replaced by
            // a default and stored. With Name "Unit1" in triple-beam mode the stored value becomes
            // "Unit1 Transmission"; otherwise it becomes just "Unit1". Once stored, the value does
            // not follow later changes to Name or to the beam mode.
            get
            {
                if (string.IsNullOrWhiteSpace(_transmissionResultChannelName))
                    _transmissionResultChannelName = IsTripleBeam() ? Name + " Transmission" : Name;

                return _transmissionResultChannelName;
            }
            // Reading ReflectionResultChannelName for the comparison may itself store that name's
            // default. Assigning blank is allowed, and the next read then regenerates the default.
            set
            {
                // In triple-beam mode, a name equal to the reflection name is ignored so the two
                // channels keep distinct names.
                if (!IsTripleBeam() || value != ReflectionResultChannelName)
                    _transmissionResultChannelName = value;
            }
        }

        [Property("ReflectionResultChannelName", "Reflection Result Channel Name", "General", "CALREFEN.DRIVER.SPECTRALMEASUREMENTUNIT.ReflectionChannelDescription", SortOrder = 5)]
        public string ReflectionResultChannelName
        {
            get
            {
                // Mirrors the transmission name: a blank value defaults to Name plus " Reflection"
                // in triple-beam mode, otherwise to Name alone, and the result is stored.
                if (string.IsNullOrWhiteSpace(_reflectionResultChannelName))
                    _reflectionResultChannelName = IsTripleBeam() ? Name + " Reflection" : Name;

                return _reflectionResultChannelName;
            }
            set
            {
                // In triple-beam mode a value equal to the transmission name is silently dropped.
                // The string comparison is ordinal and case-sensitive, so "unit1" and "Unit1"
                // count as different.
                if (!IsTripleBeam() || value != TransmissionResultChannelName)
                    _reflectionResultChannelName = value;
            }
        }

        [Property("EmissionResultChannelName", "Emission Result Channel Name", "General", "The name of the result channel for emission spectra.", SortOrder = 6)]
        public string EmissionResultChannelName
        {
            get
            {
                // The emission name defaults to Name in every mode, and its setter accepts any
                // value, including one that equals another channel's name.
                if (string.IsNullOrWhiteSpace(_emissionResultChannelName))
                    _emissionResultChannelName = Name;
                return _emissionResultChannelName;
            }
            set
            {
                _emissionResultChannelName = value;
            }
        }
        #endregion

        #region FlipReflectionAndTransmissionDataProp

        [Property("FlipResultChannels", "FlipResultChannels_Name", "General", "FlipResultChannels_Description", SortOrder = 7, MayAffectOtherProperties = true)]
        public bool FlipResultChannels { get; set; }

        #endregion

        #endregion

        #region public properties

        /// <summary>
        /// Hands out the same lock object used for internal reading, so callers that lock on
        /// SyncRoot are serialized with that reading.
        /// </summary>
        public object SyncRoot => ExecuteReadingInternalLockObject;

        /// <summary>
        /// The name is fetched once and then cached. If GetDeviceName returns null, nothing is
        /// cached and the next read calls it again. DeviceProfiles caches the same way.
        /// </summary>
        public string DeviceName => _deviceName ?? (_deviceName = GetDeviceName());

        protected string[] DeviceProfiles => _deviceProfiles ?? (_deviceProfiles = GetAvailableDeviceProfiles());
        /// <summary>
        /// Not cached: every read calls GetCurrentDeviceProfile again.
        /// </summary>
        protected string CurrentDeviceProfile => GetCurrentDeviceProfile();

        /// <summary>
        /// The getter reports only the first action group, and First throws when the collection is
        /// empty. The setter writes every group, so after a set all groups agree. If groups are
        /// changed one by one, only the first group's flag is reported.
        /// </summary>
        public bool ActionGroupsAbortFlag
        {
            get { return _actionGroups.First().Abort; }
            set { foreach (var actionGroup in _actionGroups) actionGroup.Abort = value; }
        }

        public virtual NamedByteData RfbCertificateData { get; set; }

        [Property("RfbCertificateDataOnDevice",
                  "Rfb certificate on device",
                  "Compensation",
                  "RfbCertificate_Description",
                   null,
                   EditorType = EditorType.FileName,
                   FileExtensions = new[] { "Spectral Files", "dat;csv" },
                   SortOrder = 134,
                   IsReadonly = true,
                   IsVisible = false)]
        public virtual NamedByteData RfbCertificateDataOnDevice { get; set; }

        public virtual NamedByteData AdditionalCorrectionDataR { get; set; }

        [Property("AdditionalCorrectionDataROnDevice",
                  "Additional correction (R) on device",
                  "Compensation",
                  "AdditionalCorrection_DescriptionR",
                  null,
                  EditorType = EditorType.FileName,
                  FileExtensions = new[] { "Spectral Files", "dat;csv" },
                  SortOrder = 144,
                  IsReadonly = true,
                  IsVisible = false)]
        public virtual NamedByteData AdditionalCorrectionDataROnDevice { get; set; }

        [Property("AdditionalCorrectionDataT",
                  "Additional correction (T)",
                  "Compensation",
                  "AdditionalCorrection_DescriptionT",
                  null,
                  EditorType = EditorType.FileName,
                  FileExtensions = new[] { "Spectral Files", "dat;csv" },
                  SortOrder = 14,
                  IsVisible = true)]
        public virtual NamedByteData AdditionalCorrectionDataT { get; set; }

        [Property("AdditionalCorrectionDataTOnDevice",
                  "Additional correction (T) on device",
                  "Compensation",
                  "AdditionalCorrection_DescriptionT",
                  null,
                  EditorType = EditorType.FileName,
                  FileExtensions = new[] { "Spectral Files", "dat;csv" },
                  SortOrder = 154,
                  IsReadonly = true,
                  IsVisible = false)]
        public virtual NamedByteData AdditionalCorrectionDataTOnDevice { get; set; }

        /// <summary>
        /// These spectra have private setters, so only code of this class can assign them.
        /// </summary>
        public Spectrum ReflectionMinimumReferenceStandard { get; private set; }

        public Spectrum ReflectionMaximumReferenceStandard { get; private set; }

        public Spectrum ReflectionFeedBack { get; private set; }

        public Spectrum AdditionalCorrectionR { get; private set; }

        public Spectrum AdditionalCorrectionT { get; private set; }

        /// <summary>
        /// The <see cref="Swivel"/> that is configured for this unit to use for black reference measurements.
        /// </summary>
        private Swivel BlackSwivel { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.HasSwivelingBlackReference"/>
        public virtual bool HasSwivelingBlackReference { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.BlackReferenceDelayMs"/>
        public virtual int BlackReferenceDelayMs { get; set; } = 0;

        /// <inheritdoc cref="IMeasurementUnit.BlackReferenceBitConfiguration"/>
        public virtual DigitalOutConfiguration BlackReferenceBitConfiguration { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.BlackReferenceFeedbackBitConfiguration"/>
        public virtual DigitalInConfiguration BlackReferenceFeedbackBitConfiguration { get; set; }


        /// <summary>
        /// The <see cref="Swivel"/> that is configured for this unit to use for white reference measurements.
        /// </summary>
        private Swivel WhiteSwivel { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.HasSwivelingWhiteReference"/>
        public virtual bool HasSwivelingWhiteReference { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.WhiteReferenceDelayMs"/>
        public virtual int WhiteReferenceDelayMs { get; set; } = 0;

        /// <inheritdoc cref="IMeasurementUnit.WhiteReferenceBitConfiguration"/>
        public virtual DigitalOutConfiguration WhiteReferenceBitConfiguration { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.WhiteReferenceFeedbackBitConfiguration"/>
        public virtual DigitalInConfiguration WhiteReferenceFeedbackBitConfiguration { get; set; }


        /// <summary>
        /// The <see cref="Swivel"/> that is configured for this unit to use for blue LED measurements.
        /// </summary>
        protected Swivel BlueSwivel { get; set; }

        /// <inheritdoc cref="IMeasurementUnit.HasBlueLed"/>
        public virtual bool HasBlueLed { get; set; } = false;


        /// <summary>
        /// All returns true for an empty SpectrumSources, so a unit without sources reports
        /// automatic dark reference.
        /// </summary>
        public bool AutoDarkReference => SpectrumSources.All(ss => ss.AutoDark);

        /// <summary>
        /// True exactly when a black swivel is configured for this unit.
        /// </summary>
        public bool AutoBlackReference => BlackSwivel != null;

        /// <summary>
        /// Also true for units that implement IOfrA10Reflection, even when no white swivel is
        /// configured.
        /// </summary>
        public bool AutoWhiteReference => WhiteSwivel != null || this is IOfrA10Reflection;

        #endregion

        public bool HasSharedModule { get; private set; }

        #region ITimeStampSynchronize implementation

        /// <summary>
        /// The getter reports only the first source's setting, and returns true when there are no
        /// sources. The setter applies the value to every source, so after a set the first source
        /// stands for all of them.
        /// </summary>
        public bool UseLocalTime
        {
            get 
            {
                // With no sources the setter has nothing to write, so the getter keeps returning
                // true whatever was assigned.
                if (SpectrumSources.Count == 0)
                    return true;
                return SpectrumSources[0].UseLocalTime; 
            }
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.UseLocalTime = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The result is cached only once the unit is initialized. Before that it is recomputed on
        /// every read. Once cached, it is kept for as long as the field holds a value, even if
        /// IsInitialized later changes.
        /// </summary>
        public bool IsSimulated
        {
            get
            {
                if (_isSimulated.HasValue)
                    return _isSimulated.Value;

                var spectralModules = AllComposables().OfType<ISpectralModule>().ToArray();
                // Any keeps a unit with no spectral modules from counting as simulated, since All
                // alone would return true for an empty set. A single module that is neither
                // SimSpectrometerModule nor SpectraFileModule makes the result false.
                var result = spectralModules.Any() && spectralModules.All(m => m is SimSpectrometerModule || m is SpectraFileModule);

                if (IsInitialized)
                    _isSimulated = result;

                return result;
            }
        }

        #region IInitializable

        /// <summary>
        /// Each assignment calls InvokeInitChangedEvent after the base value is stored, including
        /// an assignment of the value already held.
        /// </summary>
        public override bool IsInitialized
        {
            get { return base.IsInitialized; }
            protected set
            {
                base.IsInitialized = value;
                InvokeInitChangedEvent();
            }
        }

        #endregion

        #region ISource

        /// <summary>
        /// Satisfies the source identity by reusing the unit's UniqueID and Name.
        /// </summary>
        public Guid SourceID => UniqueID;

        public string SourceName => Name;

        #endregion
        /// <summary>
        /// Calls GetMeasureDuration with no arguments, so only the unit's own averages and
        /// integration times are used.
        /// </summary>
        public double MeasurementDurationMs=> GetMeasureDuration();

        /// <summary>
        /// Gets the measure duration in ms.
        /// </summary>
        public double GetMeasureDuration(SpectralUnitParameter sup = null, uint[] sampleAveragesOverride = null)
        {
            // The parameter set's integration times are used only when the averages (the override
            // if given, otherwise those of sup) have the same length. If the lengths differ, or
            // sup or its times are null, control falls through to the unit's own settings.
            if(sup?.SampleMeasurementModuleIntegrationTimesMs!=null&& (sampleAveragesOverride ??sup.SampleMeasurementAverages)?.Length== sup.SampleMeasurementModuleIntegrationTimesMs?.Length)
            {
                // Each module's averages are multiplied by its integration time, and the largest
                // product is the duration. Averages [10, 4] with times [5, 20] give products [50,
                // 80], so the result is 80 ms. DefaultIfEmpty makes empty arrays return 0 instead
                // of letting Max throw.
                return (sampleAveragesOverride ?? sup.SampleMeasurementAverages).Zip(sup.SampleMeasurementModuleIntegrationTimesMs, (avg, intTime) => avg * intTime).DefaultIfEmpty().Max();
            }
            // The same rule is applied to the unit's own settings. When these counts do not match
            // either, the method falls through and returns 0.
            if (SampleMeasurementModuleIntegrationTimesMs != null && (sampleAveragesOverride ?? SampleMeasurementAverages)?.Count == SampleMeasurementModuleIntegrationTimesMs.Count)
            {
                return (sampleAveragesOverride ?? SampleMeasurementAverages).Zip(SampleMeasurementModuleIntegrationTimesMs, (avg, intTime) => avg * intTime).DefaultIfEmpty().Max();
            }
            return 0;
        }

        public bool RequiresInternalMaximumReference {get; protected set;}

        /// <summary>
        /// Check if normalization can be done, ignoring references that are not needed for the current sample measurement.
        /// Synchronizes with _referenceCheckLock.
        /// </summary>
        /// <param name="requestedCompensations">Which compensations are used for the calibration.</param>
        public bool CheckNormalizationCanBeDone(List<SpectralOperationBehavior> missingBehaviours, ModuleCompensationFlags requestedCompensations, UnitParameter unitParameter)
        {
            // The lock serializes this check with other code that locks _referenceCheckLock.
            lock (_referenceCheckLock)
            {
                // Returning here happens before the list is cleared, so a caller's list keeps
                // whatever it held from an earlier call.
                if (!IsInitialized) return false;
                // If no list is passed, a local one collects the results and is discarded, leaving
                // only the boolean result.
                var missing = missingBehaviours ?? new List<SpectralOperationBehavior>();
                missing.Clear();
                // Distinct makes sure an enum value shared by two names is checked only once, so
                // it is never added to the list twice.
                foreach (SpectralOperationBehavior chb in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    // did perform sample measurement?
                    if (!HasValuesForOrDoNotNeedAny4SampleMeasurement(chb, requestedCompensations, unitParameter))
                        missing.Add(chb);
                }

                // True only when every behaviour either has its sample-measurement values or needs
                // none for the requested compensations and unit parameter.
                return missing.Count == 0;
            }
        }
    }
}
