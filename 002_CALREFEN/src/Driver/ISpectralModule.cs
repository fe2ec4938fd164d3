using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Data;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Driver contract of one spectral module; the measurement lifecycle below is driven by the
    /// parent measurement unit and identified by caller ids.
    /// </summary>
    public interface ISpectralModule
        : IInitializable,
              IParameterizable, IComposable,
              ITimeStampSynchronize,
              ITriggerInfo,
              IRemoveHardwareSpecificData
    {
        /// <summary>
        /// Get or set the value which represents the IntegrationTime in ms of this module with EVO 4 range
        /// </summary>
        IntegrationTime IntegrationTimeMsWithRange { get; set; }

        /// <summary>
        /// Get or set the value which represents the average of this module with EVO 4 range
        /// </summary>
        Average AverageWithRange { get; set; }

        /// <summary>
        /// Get or set the mode for triggering the measurement
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Rosetta", "TriggerMode" })]
        TriggerMode TriggerMode { get; set; }

        /// <summary>
        /// The list of all available modes for this detector and their current state
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Rosetta", "TriggerMode" })]
        TriggerModeCollection AvailableTriggerModes { get; }

        /// <summary>
        /// Int to add and to remove behaviour bit-wise
        /// </summary>
        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN", "Rosetta", "PartialCalibration" })]
        SpectralOperationBehavior OperationBehavior { get; set; }

        /// <summary>
        /// Status flags of the module; they can be set as well as read.
        /// </summary>
        SpectralStatusFlags StatusFlags { get; set; }

        /// <summary>
        /// The mode how the measurement result is read
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Rosetta", "AdvancedMeasurementTimes" })]
        ReadMode ReadMode { get; set; }

        /// <summary>
        /// Specifies the number of measuring cycles for a SpectrumStream (or DataStream)
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim | UsageDomains.Atomic | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "Rosetta", "AdvancedMeasurementTimes" })]
        uint StreamCycleCount { get; set; }
        
        /// <summary>
        /// Specifies the pause time in ms between two measurement starts for a SpectrumStream (or DataStream)
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim | UsageDomains.Atomic | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "Rosetta", "AdvancedMeasurementTimes" })]
        uint StreamCycleIntervalMs { get; set; }

        /// <summary>
        /// Specifies the delay in ms between the time the measurements were started and the actual measurement process starts.
        /// This setting enables the definition of a minimum time, e.g. required for synchronizing several spectra.
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Rosetta", "AdvancedMeasurementTimes" })]
        uint MeasurementDelayMs { get; set; }

        /// <summary>
        /// This is a pure hardware (firmware) caused prerequisite given by the titan spectrometer and should not be changed.
        /// </summary>
        bool StreamIsAcceleratedByHw { get; set; }

        /// <summary>
        /// Is this module creating at least one plc place holder
        /// </summary>
        bool SupportsGarmerioCommands { get; }

        /// <summary>
        /// Is this module created as a master place holder
        /// </summary>
        bool SupportsMasterModuleCommands { get; }

        /// <summary>
        /// Is this module contained in average mode
        /// </summary>
        bool SupportsOptoAverageModeCommands { get; }

        /// <summary>
        /// Is this module contained in reflection mode
        /// </summary>
        bool SupportsOptoReflectionModeCommands { get; }

        /// <summary>
        /// Is this module supporting measurement delay
        /// </summary>
        bool SupportsMeasDelayCommands { get; }

        /// <summary>
        /// Gets/sets the optional array of wavelengths for the measure results.
        /// <remarks>This includes maybe necessary modification after a wavelength shift for channel1</remarks>
        /// </summary>
        double[] WavelengthArray { get; }

        /// <summary>
        /// Return false if min value of measure result is equal or greater than adc overflow
        /// </summary>
        double AdcMin { get; }

        /// <summary>
        /// Return true if max value of measure result is equal or greater than adc overflow
        /// </summary>
        double AdcMax { get; }

        /// <summary>
        /// true if behind this module at least one other is configured in CALREFEN
        /// </summary>
        bool ReversedOrder { get; }

        /// <summary>
        /// The module serial (maybe supplemented by axis number)
        /// </summary>
        string ModuleSerial { get; }

        /// <summary>
        /// The serial number of the device this module is complemented to
        /// </summary>
        string DeviceSerial { get; }

        /// <summary>
        /// The temperature (in degree Celsius) on the module
        /// </summary>
        float? Temperature { [Usage(UsageDomains.Evo | UsageDomains.Xim | UsageDomains.Esc9000 | UsageDomains.Xt1, Tags = new[] { "CALREFEN", "Rosetta" })] get; }

        /// <summary>
        /// The distance to target in mm or null if value is unknown
        /// </summary>
        int? DistanceInMm { get; }

        /// <summary>
        /// Gets compensation info with compensation flags and flashlamp spectrum index
        /// </summary>
        ModuleCompensationInfo CompensationInfo { get; }

        /// <summary>
        /// Sets/gets the content of the EEPROM of the compensation motherboard.
        /// </summary>
        NamedByteData CompensationInfoData { get; set; }
        
        /// <summary>
        /// Gets the content of the EEPROM of the compensation motherboard as it lies on the device (at distributed moment)
        /// The value of CompensationInfoData might be modified
        /// </summary>
        NamedByteData CompensationInfoDataOnDevice { get; set; }

        /// <summary>
        /// Gets/sets the content of the EEPROM of the temperature compensation motherboard.
        /// </summary>
        NamedByteData CompensationMatrixData { get; set; }

        /// <summary>
        /// Gets the content of the EEPROM of the temperature compensation motherboard as it lies on the device (at distributed moment)
        /// The value of CompensationMatrixData might be modified
        /// </summary>
        NamedByteData CompensationMatrixOnDevice { get; set; }

        /// <summary>
        /// Sets/gets the content of the EEPROM of a spectral sensitivity mother board
        /// </summary>
        NamedByteData SpectralSensitivityInfoData { get; set; }

        /// <summary>
        /// Gets the content of the EEPROM of a spectral sensitivity mother board as it lies on the device (at distributed moment)
        /// The value of SpectralSensitivityInfoData might be modified
        /// </summary>
        NamedByteData SpectralSensitivityInfoOnDevice { get; set; }
        
        /// <summary>
        /// Indicates if flashlamp spectrum module IS BYPASS
        /// </summary>
        bool IsBypass { get; }

        /// <summary>
        /// Indicating is the flag given by the module 
        /// </summary>
        bool IsCooledNir { get; }

        /// <summary>
        /// Current range of spectral module
        /// </summary>
        [Usage(UsageDomains.Evo | UsageDomains.Xim | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "Rosetta" })]
        SpectralRange SpectralRange { get; set; }

        /// <summary>
        /// Gets/sets the type of measurement channel that this submodule supports
        /// </summary>
        SpectralMeasurementChannelType SpectralType { get; set; }

        /// <summary>
        /// Gets the value which represent an calibration parameter of this module. Just use it to calc special params for references.
        /// </summary>
        PropertyCollection CalibrationParameter { get; }

        /// <summary>
        /// Reads digital counter value
        /// </summary>
        /// <returns>counter ref: index 0 = digin1, 1 = digin2, 2 = digin3</returns>
        uint?[] DigInCounter { get; }

        
        /// <summary>
        /// Gets the cycleId for a measurement cycle
        /// </summary>
        /// <returns>the cycle id. If null a previous devices was returned cycle id is not supported</returns> 
        int? CycleId { get; }

        /// <summary>
        /// Gets if this module require that his dependent module have identical measurement settings
        /// </summary>
        bool RequireIdenticalMeasParaForDependentModule { get; }

        /// <summary>
        /// Return the number of channels of the measurement result
        /// </summary>
        int ResultRows { get; }

        /// <summary>
        /// Gets or sets a flag indicating whether preventing wavelength tolerance check in this module.
        /// <para>null means don't touch the preventing flag of the higher checking module.</para>
        /// </summary>
        bool? DetectWaveTrace { [Usage(UsageDomains.All, Tags = new[] { "CALREFEN", "Rosetta" })]get; [Usage(UsageDomains.All, Tags = new[] { "CALREFEN", "Rosetta" })]set; }

        /// <summary>
        /// Gets or sets a flag indicating whether this module does support the Wavelength tolerance check.
        /// </summary>
        bool SupportsWaveTrace { get; }

        /// <summary>
        /// The maximum allowed wavelength shift when comparing against factory settings
        /// </summary>
        double MaxAllowedWavelengthShift { get; }

        /// <summary>
        /// Gets the maximum allowed wavelength extrapolation
        /// </summary>
        double MaxAllowedWavelengthExtrapolation { get; }

        /// <summary>
        /// To get the wavelength tolerance body information
        /// </summary>
        double? CheckWavelengthToleranceOrig { get; }

        /// <summary>
        /// Requests to reset the measurement.
        /// </summary>
        /// <param name="callerIdMu">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
        /// <param name="callerIdParent">The process ID of the parent module (<see cref="ISpectralModule"/>) or <see cref="Guid.Empty"/> if no parent module exists.</param>
		void ResetMeasurement(Guid callerIdMu, Guid callerIdParent);

        /// <summary>
        /// Request to prepare the measurement once in advance to some or even all other modules.
        /// This is a kind of "dry-run" to only prepare certain/all types of hardware if that can be done in advance.
        /// The correct preparing of a module is sometimes only possible if several (all) modules are sharing the same
        /// hardware and thus have to negotiate their settings and ressources with each other.
        /// This method is only to be called within a module or range group.
        /// </summary>
        void PrepareHardware();

        /// <summary>
        /// Measurement preparation
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
        /// <param name="parameter">The additional measurement parameter name/value</param>
        /// <remarks>Will be called automatically by the higher module, should not be called externally.</remarks>
        void PrepareMeasurement(Guid callerId, PropertyCollection parameter);

        /// <summary>
        /// Requests to start the measurement.
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
		void StartMeasurement(Guid callerId);

        /// <summary>
        /// Requests to reset the measurement of the module.
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
		void StopMeasurement(Guid callerId);

        /// <summary>
        /// Send request to check state if the parent module have to check for measuring and get
        /// result of own spectrometer
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
		void CheckMeasuringAndCreateResult(Guid callerId);

        /// <summary>
        /// Get the runtime state of the spectral module
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
        /// <returns>The runtime state of the spectral module</returns>
        SpectralModuleRuntimeState GetRuntimeState(Guid callerId);

        /// <summary>
        /// Returns the result of a measurement
        /// </summary>
        /// <param name="callerId">The process ID of the spectral measurement unit (<see cref="ISpectralMeasurementUnit"/>).</param>
        /// <returns>The measured spectrum</returns>
        Spectrum GetResult(Guid callerId);

        /// <summary>
        /// Drop buffered result after HW trigger
        /// </summary>
        void DropHwTriggerResult();

        /// <summary>
        /// Indicates if the datasize represented by comparer module is dependent from this module
        /// </summary>
        /// <param name="comparer">The module to be compared</param>
        /// <returns>true if the datasize of comparer module is dependent of this module</returns>
        bool IsDependentFrom(ISpectralModule comparer);

        /// <summary>
        /// Gets the sollist for syncro mode between array of received spectrum elements
        /// (set by each spectralunit in CALREFEN thread after createing spectrum sources)
        /// </summary>
        IList<ISpectralModule> ListModulesInActionGroup { get; set; }

        /// <summary>
        /// Reset parameter to default
        /// </summary>
        /// <returns>false if setting failed</returns>
        bool SetDefaultPara();

        /// <summary>
        /// As each module supports certain operation behaviors also keep information about additional properties this module hides for those
        /// operation behaviors. E.g. CosCorrOn (which is not part of the operation behaviors) might be necessary (or do not allow) for a
        /// certain operation behavior.
        /// </summary>
        /// <param name="info"></param>
        void AddAdditionalPropertiesFromModule(ModuleInformation info);

        /// <summary>
        /// Perform a check for parameter. Checked parameter should be set to default if necessary.
        /// </summary>
        /// <param name="parameter"></param>
        void CheckParameter(PropertyCollection parameter);
    }
}
