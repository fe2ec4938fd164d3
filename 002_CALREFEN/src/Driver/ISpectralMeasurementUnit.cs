using System.Collections.Generic;
using System;
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using ScanChannel = CALREFEN.Common.Data.ChannelScan;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using UnitParameter = CALREFEN.Driver.Data.UnitParameter;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Top-level driver contract of a spectral measurement unit; it combines the reference,
    /// verification, interpolation and parking settings that are bundled here.
    /// </summary>
    public interface ISpectralMeasurementUnit
        : IMeasurementUnit,
              IInitializableComposable,
              ITimeStampSynchronize,
              IUnitParameter,
              INamedSource,
              IBasicExternalReferenceMeasurementSettings,
              IExternalReferenceVerificationSettings,
              IReferenceMeasurementSettings,
              IInternalReferenceMeasurementSettings,
              IInternalReferenceVerificationSettings,
              ISpectralExternalReferenceMeasurementSettings,
              IReferenceMeasurementVerificationSettings,
              IInterpolationSettings,
              IInternalReferenceMeasurementRefreshTemperatures,
              IRemoveHardwareSpecificData

    {
        /// <summary>
        /// Get or set operation behaviour
        /// </summary>
        SpectralOperationBehavior OperationBehaviour { get; set; }

        /// <summary>
        /// List of all available modes for this detector and their current1stage "state" (enabled / disabled incl. explanations)
        /// </summary>
        OperationBehaviorCollection AvailableOperationBehavior { get; }

        /// <summary>
        /// Get the spectrum source elements
        /// </summary>
        IComposableCollection<ISpectrumSource> SpectrumSources { get; }

        /// <summary>
        /// Get the value input channel elements
        /// </summary>
        IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; }

        /// <summary>
        /// Gets or sets the requested compensations.
        /// Use with the following defaults:
        /// <para>Sample = None</para>
        /// <para>All other = All</para>
        /// </summary>
        ModuleCompensationFlags RequestedCompensations { get; set; }

        /// <summary>
        /// Gets or sets the requested compensations for references.
        /// Use with the following defaults:
        /// <para>Sample = All</para>
        /// <para>All other = All</para>
        /// </summary>
        ModuleCompensationFlags RequestedCompensationsForReferences { get; set; }

        /// <summary>
        /// Activate anti solarization state (Cannot be deactivated. If an instance is disposed the instance reference may be in simulation state afterwards!)
        /// </summary>
        void AntiSolarization();

        /// <summary>
        /// Reset all references (manual and automatic black/white/dark)
        /// </summary>
        void ClearReferences();

        /// <summary>
        /// Load automatic verification device references from user settings folder
        /// </summary>
        /// <returns>true if success</returns>
        bool LoadReferences();
        
        /// <summary>
        /// Load manual references from file
        /// </summary>
        /// <param name="configurationFile">Configuration file</param>
        void LoadReferences(string configurationFile);

        /// <summary>
        /// Save automatic verification device references in user settings folder
        /// </summary>
        /// <returns>true if success</returns>
        bool SaveReferences();

        /// <summary>
        /// Gets all references as spectra [references, channel]
        /// </summary>
        /// <returns></returns>
        Spectrum[,] GetReferencesAsSpectra();

        /// <summary>
        /// Resets the compensation configuration to default.
        /// Requested compensations: SAMPLE -> None; other -> All
        /// RequestedCompensationsForReferences: SAMPLE -> All; other -> All
        /// </summary>
        void ResetCompensationConfiguration();

        /// <summary>
        /// Reference feedback (only in flash mode)
        /// Available for submodules TempComp and CosCorr
        /// </summary>
        Spectrum ReflectionFeedBack { get; }

        /// <summary>
        /// Add a handler of delegate type EventHandler to the ManualLampStateChanged event.
        /// </summary>
        /// <param name="handler">The handler to be added to the event.</param>
        void AddManualLampStateChangedHandler(EventHandler<ManualLampStateChangedEventArgs> handler);
        
        /// <summary>
        /// Remove the matching handler of delegate type EventHandler from the ManualLampStateChanged event.
        /// </summary>
        /// <param name="handler">The handler to be removed from the event.</param>
        void RemoveManualLampStateChangedHandler(EventHandler<ManualLampStateChangedEventArgs> handler);

        /// <summary>
        /// Save automatic high-accuracy verification device references as oscx file
        /// </summary>
        /// <param name="configurationFile">Filename</param>
        void SaveReferences(string configurationFile);

        /// <summary>
        /// Indicates if auto dark reference data exists
        /// </summary>
        bool AutoDarkReference { get; }
        
        /// <summary>
        /// Indicates if auto black reference data exists
        /// </summary>
        bool AutoBlackReference { get; }
        
        /// <summary>
        /// Indicates if auto white reference data exists
        /// </summary>
        bool AutoWhiteReference { get; }

        /// <summary>
        /// Gets or sets the requested result representation.
        /// Use with the following defaults:
        /// <para>Sample = Combination of RawData | TargetValue</para>
        /// <para>All other = Combination of RawData</para>
        /// </summary>
        ModuleResultFlags ResultMode { get; set; }

        /// <summary>
        /// Gets or sets the requested result representation for references.
        /// Use with the following defaults:
        /// <para>Sample = Combination of RawData | TargetValue</para>
        /// <para>All other = Combination of RawData</para>
        /// </summary>
        ModuleResultFlags ResultModeForReferences { get; set; }

        /// <summary>
        /// Returns the type of connection composable primary (config parameter "ConnectionTypeName").
        /// If that is null, use the base type (if "baseType==true")
        /// </summary>
        /// <returns>null if ConnectionTypeName and all base types are null</returns>
        string GetConnectionComposableTypeName(bool baseType);

        /// <summary>
        /// Retrieves the CalrefenComposable, also supporting substructures through type hinting
        /// </summary>
        /// <returns></returns>
        IConnection GetConnectionComposable();

        /// <summary>
        /// Get the current wavelength array
        /// </summary>
        double[] WavelengthArray { get; }

        /// <summary>
        /// Gets the current wavelength array for a specific spectral channel.
        /// </summary>
        /// <param name="type">the type of the spectral channel.</param>
        /// <returns>The wavelength array of the spectral channel or null if the spectral channel doesn't exist.</returns>
        double[] GetWavelengthArray(SpectralMeasurementChannelType type);

        /// <summary>
        /// Gets/sets whether to use wavelength adaption to account for bypass modules (only in CrystalBall).
        /// </summary>
        bool UseAdaptionToBypassWavelengths { get; set; }

        /// <summary>
        /// Returns the default beam state used in each cycle of the internal ref. meas.
        /// </summary>
        MeasuringBeamState DefaultMeasuringBeamState { get; set; }

        /// <summary>
        /// This is a pure hardware (firmware) caused prerequisite given by the titan spectrometer and should not be changed.
        /// </summary>
        bool IsStreamModeAcceleratedByHardware { get; set; }

        /// <summary>
        /// Returns true if all sub module's measurement times are linked to the first, "general" one.
        /// This is the case when DisableMaDur3 is false.
        /// This should not be changed for spectrometer generation xgt1 but may change for xgt2 or xim !!!!
        /// </summary>
        bool CoupledMeasurementTimes { get; }

        /// <summary>
        /// Gets the device serial created by the ctor from its components before initialization
        /// </summary>
        string DeviceSerial { get; }

        /// <summary>
        /// If true CheckSpectrometerProfile() checks for same parameter if selected profile object differ from second selection
        /// </summary>
        bool CheckProfileCompatibility { get; set; }

        /// <summary>
        /// The name of the profile used to configure this device
        /// </summary>
        string ProfileName { get; set; }
        
        /// <summary>
        /// Gets/sets the name of the transmission result channel ('NumericalInputChannel-Component').
        /// </summary>
        string TransmissionResultChannelName { get; set; }
        
        /// <summary>
        /// Gets/sets the name of the reflection result channel ('NumericalInputChannel-Component').
        /// </summary>
        string ReflectionResultChannelName { get; set; }
        
        /// <summary>
        /// Gets/sets a value indicating whether to ignore any certificate errors.
        /// This setting is useful when working with private ESC/EVO instances.
        /// It should never be enabled when connecting to a public instance (i.e. not string.IsNullOrWhiteSpace(ServiceUrlOverride) == false).
        /// </summary>
        bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        /// Gets the profile set of the device from hardware 
        /// </summary>
        ISpectrometerDevice GetDeviceFromConfigStoredOnHardware();

        /// <summary>
        /// The list of actual times for internal reference measurements.
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Rosetta" })]
        IReadOnlyList<double> ReferenceMeasurementModuleIntegrationTimesMs { get; }

        /// <summary>
        /// The averages for the internal reference measurement.
        /// </summary>
        IReadOnlyList<uint> ReferenceMeasurementAverages { get; }

        /// <summary>
        /// Gets or sets a flag indicating whether preventing wavelength tolerance check in this module.
        /// <para>null means don't touch the preventing flag of the higher checking module.</para>
        /// </summary>
        bool? DetectWaveTrace { get; }

        /// <summary>
        /// Indicates whether the device is simulated.
        /// </summary>
        bool IsSimulated { get; }

        /// <summary>
        /// Turns a raw integer into compensation flags, for example from stored configuration.
        /// </summary>
        ModuleCompensationFlags Int2ModuleCompensationFlags(int value);
    
        /// <summary>
        /// True when the given behaviour already has reference values, or does not need any, for a
        /// sample measurement with the requested compensations.
        /// </summary>
        bool HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior behaviour, ModuleCompensationFlags requestedCompensations,
            UnitParameter unitParameter = null);

        /// <summary>
        /// Missing behaviours are added to the list given by the caller, so pass an empty list to
        /// get only this call's findings.
        /// </summary>
        bool CheckNormalizationCanBeDone(List<SpectralOperationBehavior> missingBehaviours,
            ModuleCompensationFlags requestedCompensations, UnitParameter unitParameter = null);

        /// <summary>
        /// Checks the references against each other; missing, unsafe and invalid behaviours are
        /// written into the given collections.
        /// </summary>
        bool CheckReferencesAreConsistent(List<SpectralOperationBehavior> missingBehaviours,
            KeyedSpectralStatusFlagCollection unsafeBehaviours,
            KeyedSpectralStatusFlagCollection invalidBehaviours);

        /// <summary>
        /// Returns an int, not a bool, for the given spectral channel type.
        /// </summary>
        int SupportResultValuesFor(SpectralMeasurementChannelType type);
        /// <summary>
        /// Wavelengths for one spectral channel type, separate from the unit-wide WavelengthArray.
        /// </summary>
        double[] Wavelengths(SpectralMeasurementChannelType type);
        
        /// <summary>
        /// True if during the last Load() a missmatch within the number of channels was detected
        /// so the references are incompatible with the current setup/device
        /// and thus were silently ignored.
        /// </summary>
        bool NonMatchingReferenceDuringLastLoad { get; }

        /// <summary>
        /// Both values are passed by ref: they come in from the caller and are overwritten with the
        /// values of the reference at the given index.
        /// </summary>
        void GetIntegTimeAverageFromReference(ref double integ, ref uint average, int index);

        /// <summary>
        /// Gets the timestamp of the Reference Spectrum which is oldest (w.r.t. the current time) of all references in this module.
        /// </summary>
        /// <param name="referenceBehaviors">The specific reference behaviors to use. The timestamps of the specified
        /// behaviors might be irrelevant since no reference spectrum might exist with those behaviors. If a null value (or an empty array)
        /// is passed, the timestamps of all relevant reference spectra are considered.
        /// Relevant means that the reference spectrum full-filles the current compensation flags and result mode flags of this module object.</param>
        /// <returns>the timestamp of the oldest reference spectrum in the UTC timezone if at least one reference spectrum is saved and null if no reference spectrum is saved</returns>
        DateTime? GetOldestReferenceTime(params SpectralOperationBehavior[] referenceBehaviors);

        /// <summary>
        /// The optimum and tolerance are percentages and fVielfaches is the step width; isModified
        /// reports whether the parameters were changed.
        /// </summary>
        int DetermineIntegrationTime(SpectralMeasurementChannelType spectralType,
            double fOptimalePercent,
            double fTolerancePercent,
            double fVielfaches,
            long timeoutInSeconds,
            out bool isModified,
            bool reapplyOldPara,
            bool isSampleMeasurement = false);

        /// <summary>
        /// Short overload without the out flag and without reapplying the old parameters.
        /// </summary>
        int DetermineIntegrationTime(SpectralMeasurementChannelType spectralType,
            double fOptimalePercent,
            double fTolerancePercent,
            double fVielfaches,
            long timeoutInSeconds);

        /// <summary>
        /// With exactRangeType false, a source of a different range can be returned when none
        /// matches the requested range exactly.
        /// </summary>
        ISpectrumSource GetSpectrumSource(
               SpectralMeasurementChannelType spectralType,
               SpectralRange rangeType,
               bool exactRangeType = false);

        /// <summary>
        /// Tells whether the given continuous lamp is one that this unit switches.
        /// </summary>
        bool IsSwitchingLamp(ISpectralContinuousLampControl lamp);

        /// <summary>
        /// Configuration properties for verification measurements (with EVO >= 2.9.7, this replaces
        /// <see cref="IReferenceMeasurementVerificationSettings"/>)
        /// </summary>
        ReferenceMeasurementSettings ReferenceVerification { get; }

        /// <summary>
        /// Sets/gets whether to force all module measurements to be starting and only contained in the same clock tick.
        /// </summary>
        bool SynchronizeMeasurements { get; set; }

        /// <summary>
        /// Sets/gets whether to use manual int. times during the sample measurement.
        /// </summary>
        bool SampleMeasurementUseManualIntegrationTime { get; set; }

        /// <summary>
        /// Sets/gets when to start the measurement of the sample.
        /// </summary>
        double SampleMeasurementMeasuringTimeMs { get; set; }

        /// <summary>
        /// Sets/gets the updated measurement intervals for sample measurements.
        /// </summary>
        double[] SampleMeasurementIntegrationTimeFactors { get; }

        /// <summary>
        /// The list of actual times for samples measurements
        /// </summary>
        IReadOnlyList<double> SampleMeasurementModuleIntegrationTimesMs { get; }

        /// <summary>
        /// The list of cross-calculated averages for samples measurements
        /// </summary>
        IReadOnlyList<uint> SampleMeasurementAverages { get; }

        /// <summary>
        /// Return if external references can be used
        /// </summary>
        bool AllowExternalReferencing { get; }

        /// <summary>
        /// Both arguments are optional; null uses the unit's current parameters and sample
        /// averages.
        /// </summary>
        double GetMeasureDuration(SpectralUnitParameter sup = null, uint[] sampleAveragesOverride = null);

        #region References Required Checks

        /// <summary>
        /// The status flags and the unsafe and invalid collections are passed by ref and updated;
        /// the time has to be in UTC.
        /// </summary>
        bool CheckInternalReferenceMeasurementRequired(DateTime currentTimeAsUtc,
                                                       ref ReferenceStatusFlags refStatFlags,
                                                       ref KeyedSpectralStatusFlagCollection unsafeFlags,
                                                       ref KeyedSpectralStatusFlagCollection invalidFlags,
                                                       bool ignoreDefermentPeriodForApplicationOfUncertaintyFlags);

        /// <summary>
        /// Checks only the age of external references, relative to the given UTC time.
        /// </summary>
        bool CheckExternalReferenceMeasurementRequiredBecauseTimestampIsTooOld(IEnumerable<SpectralOperationBehavior> referencingBehaviors,
                                                                    DateTime currentTimeAsUtc,
                                                                    ref KeyedSpectralStatusFlagCollection unsafeFlags,
                                                                    ref KeyedSpectralStatusFlagCollection invalidFlags,
                                                                    bool ignoreDefermentPeriodForApplicationOfUncertaintyFlags);

        /// <summary>
        /// The unsafe and invalid collections are out parameters, created by the call.
        /// </summary>
        bool CheckIfReferenceMeasurementIsUnsafeOrInvalid(IEnumerable<SpectralOperationBehavior> referencingBehaviors,
                                                             IEnumerable<SpectralOperationBehavior> missingBehaviours,
                                                             DateTime currentTimeAsUtc,
                                                             out KeyedSpectralStatusFlagCollection unsafeFlags,
                                                             out KeyedSpectralStatusFlagCollection invalidFlags);
        #endregion

        /// <summary>
        /// Clears the "reference measurement required" state that the checks above report.
        /// </summary>
        void ResetReferenceMeasurementIsRequired();

        /// <summary>
        /// Park and unpark are passed on to the device; see ISpectrometerDevice for what the return
        /// values mean.
        /// </summary>
        bool ParkDevices();
        bool UnparkDevices();
        bool IsParked { get; }
        bool IsParkingSupported { get; }
    }
}
