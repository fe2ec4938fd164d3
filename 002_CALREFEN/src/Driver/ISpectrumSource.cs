using CALREFEN.Common;
using System.Collections.Generic;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Attributes;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver
{
    /// <summary>
    /// One measurable spectrum of a unit; its settings go to the module behind it, and its
    /// multiplexers and lamps have to be set before it can measure.
    /// </summary>
    public interface ISpectrumSource
        : IParameterizable, IComposable,
              ITimeStampSynchronize, IIsInitialized
    {
        /// <summary>
        /// Gets the result of a measurement
        /// </summary>
        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN" })]
        SpectralChannelData Result { get; }

        /// <summary>
        /// Set or returns the value which represents the integration time in milliseconds
        /// </summary>
        double IntegrationTimeMs { get; set; }

        /// <summary>
        /// Set or returns the value which represents the integration time in milliseconds of this module with EVO 4 range
        /// </summary>
        IntegrationTime IntegrationTimeMsWithRange { get; }

        /// <summary>
        /// Gets the theoretical duration of one measurement
        /// </summary>
        double MeasurementDurationMs { get; }

        /// <summary>
        /// Return the average count of spectrum source
        /// </summary>
        uint Average { get; set; }

        /// <summary>
        /// Return the index in numbering of spectrum sources of this spectrometer (with modules)
        /// </summary>
        int? OrderIndex { get; }
        
        /// <summary>
        /// Compensation info with compensation flags and flashlamp spectrum index
        /// </summary>
        SpectrumSourceCompensation SourceCompensation { get; }
        
        /// <summary>
        /// Return the average count of spectrum source
        /// </summary>
        Average AverageWithRange { get; }

        /// <summary>
        /// Gets the mode for triggering the measurement
        /// </summary>
        TriggerMode TriggerMode { get; set; }

        /// <summary>
        /// The list of all available modes for this detector and their current state
        /// </summary>
        TriggerModeCollection AvailableTriggerModes { get; }

        /// <summary>
        /// Gets or sets flag which spectral channel represent
        /// </summary>
        SpectralOperationBehavior OperationBehaviour { get; set; }

        /// <summary>
        /// The mode how the measurement result is read
        /// </summary>
        ReadMode ReadMode { get; set; }

        /// <summary>
        /// If ReadMode is set to Stream, this value specifies the amount of measurement cycles which must be completed before a measurement is considered finished.
        /// In case a value of 0 is specified the stream never finishes and has to be terminated by calling StopMeasurement.
        /// It can be read out and whenever the parameter channel (see MeasurementChannelId) specified in CalibrationParameterId has a value of 1, the Parameter channel
        /// (see MeasurementParameterChannelId) specified in CalibrationParameterId will contain the valid calibration vector.
        /// </summary>
        [Usage(UsageDomains.Esc2000 | UsageDomains.Evo, Tags = new[] { "CALREFEN", "Flexible", "AdvancedMeasurementTimes" })]
        uint StreamCycleCount { get; set; }

        /// <summary>
        /// If SetStreamCycleCount is used this property defines the pause time, in ms, between two measurement cycles.
        /// </summary>
        [Usage(UsageDomains.Esc2000 | UsageDomains.Evo, Tags = new[] { "CALREFEN", "Flexible", "AdvancedMeasurementTimes" })]
        uint StreamCycleIntervalMs { get; set; }

        /// <summary>
        /// This setting enables the definition of a minimum time, e.g. required for synchronizing several spectra.
        /// </summary>
        [Usage(UsageDomains.Esc2000 | UsageDomains.Evo, Tags = new[] { "CALREFEN", "Flexible", "AdvancedMeasurementTimes" })]
        uint MeasurementDelayMs { get; set; }

        /// <summary>
        /// This is a pure hardware (firmware) caused prerequisite given by the titan spectrometer and should not be changed.
        /// </summary>
        bool StreamIsAcceleratedByHw { get; set; }
    
        /// <summary>
        /// Gets/sets the type of measurement channel that this module supports
        /// </summary>
        SpectralMeasurementChannelType SpectralType { get; set; }

        /// <summary>
        /// The reference data stored to device if it is a module with this capability
        /// </summary>
        /// <exception cref="CALREFEN.Driver.Exceptions.ConnectionException">Not successfully connected</exception>
        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN" })]
        NamedByteData ReferenceData { get; set; }

        /// <summary>
        /// The list of all available modes for this detector and their current state
        /// </summary>
        OperationBehaviorCollection AvailableOperationBehavior { get; }

        /// <summary>
        /// Determines the specific representation of spectral behaviors to be applied
        /// </summary>
        OperationBehaviourMapping OperationBehaviourMapping { get; }
        
        /// <summary>
        /// Gets compensation info with compensation flags and flashlamp spectrum index
        /// </summary>
        ModuleCompensationInfo CompensationInfo { get; }

        /// <summary>
        /// Return the number of channels of the result
        /// </summary>
        int ResultRows { get; }

        /// <summary>
        /// Configuration properties for verification measurements (with EVO >= 2.9.7, this replaces RefStandard)
        /// </summary>
        ReferenceMeasurementSettings ReferenceVerification { get; set; }

        /// <summary>
        /// Axis range (VIS, NIR or SWIR)
        /// </summary>
        SpectralRange SpectralRange { get; }

        /// <summary>
        /// Return false if min value of measure result is equal or greater than adc overflow
        /// </summary>
        double AdcMin { get; }

        /// <summary>
        /// Return true if max value of measure result is equal or greater than adc overflow
        /// </summary>
        double AdcMax { get; }

        /// <summary>
        /// return the wavelength array (1-based, if available)
        /// </summary>
        SpectralArgument WavelengthArray { get; }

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
        /// The parent Mu for this module
        /// </summary>
        ISpectralModule Module { get; set; }

        /// <summary>
        /// the id inside CALREFEN
        /// </summary>
        System.Guid ModuleId { get; }

        /// <summary>
        /// The list of all composed ESC modules, e.g. for debugging purposes.
        /// </summary>
        IComposableCollection<ISpectralModule> Modules { get; set; }

        /// <summary>
        /// From these it is accessible to determine, which multiplexers are necessary 
        /// to set first on order to be able to measure with this SS/Mu combination.
        /// The collection contains spectral multiplexer controls only.
        /// </summary>
        IComposableCollection<ISpectralMultiplexerControl> Multiplexers { get; set; }

        /// <summary>
        /// From these it is accessible to determine, which continuous lamps are necessary 
        /// to set first on order to be able to measure with this SS/Mu combination.
        /// </summary>
        IComposableCollection<ISpectralContinuousLampControl> ContinuousLamps { get; set; }

        /// <summary>
        /// From these it is accessible to determine, which flash lamps are necessary 
        /// to set first on order to be able to measure with this SS/Mu combination.
        /// </summary>
        IComposableCollection<ISpectralFlashLampControl> FlashLamps { get; set; }


        /// <summary>
        /// Returns an object which holds the specific parameter for this ss (e.g. for sample extra parameters)
        /// </summary>
        SpectrumSourceParameter GetModuleParameter();

        /// <summary>
        /// Specifies a value in milliseconds by which the timestamp of this spectrum result is advanced 
        /// compared to the timestamp of all other non-streaming spectrum results
        /// which are synchronized with this spectrum result.
        /// <para>Defaults to +20ms</para>
        /// <para>Functions correctly as of uxcommanddotnet-vs2017 version 77016 and benchmark3.0.1 commit 506fe0</para>
        /// </summary>
        System.TimeSpan TimeOffset4SynchronizingResults { get; set; }

        /// <summary>
        /// Sets the specific parameter for this ss
        /// </summary>
        /// <param name="moduleParameter">The module parameter to use</param>
        void SetModuleParameter(SpectrumSourceParameter moduleParameter);

        /// <summary>
        /// Drop buffered result after HW trigger
        /// </summary>
        void DropHwTriggerResult();

        /// <summary>
        /// Indicates if the given spectrum source is dependent from this spectrum source
        /// </summary>
        /// <param name="comparer">The spectrum source to be compared</param>
        bool IsDependentFrom(ISpectrumSource comparer);

        /// <summary>
        /// Gets a value of AutoDark if module supports auto-dark-reference (FlackLine flash)
        /// </summary>
        bool AutoDark { get; }

        /// <summary>
        /// Adds the action commands of this source's modules to the given list; the list is the
        /// caller's and is filled in place.
        /// </summary>
        void PopulateModulCommands(IList<ISpectrumSourceActionCommand> listSs);

        /// <summary>
        /// Timestamp of the current result input; it is moved by TimeOffset4SynchronizingResults
        /// when results are synchronized.
        /// </summary>
        System.DateTime TimeStampOfResultInput { get; }

        /// <summary>
        /// Gets the modules actual measuring time for an internal reference measurement with the value of <see cref="IntegrationTimeMs"/>.
        /// This property is only for debugging purposes and allows the verification of the spectrum timestamp.
        /// </summary>
        double? ReferenceMeasurementModuleIntegrationTimeMs { get; set; }
        /// <summary>
        /// Gets the module's averages with the value of <see cref="Average"/> for an internal reference measurement.
        /// This property is only for debugging purposes and allows the verification of the spectrum timestamp.
        /// </summary>
        uint? ReferenceMeasurementAverage { get; set; }
        /// <summary>
        /// Gets the modules actual measuring time for a sample measurement with the value of <see cref="IntegrationTimeMs"/>.
        /// This property is only for debugging purposes and allows the verification of the spectrum timestamp.
        /// </summary>
        double? SampleMeasurementModuleIntegrationTimeMs { get; set; }
        /// <summary>
        /// Gets the module's averages with the value of <see cref="Average"/> for a sample measurement.
        /// This property is only for debugging purposes and allows the verification of the spectrum timestamp.
        /// </summary>
        uint? SampleMeasurementAverage { get; set; }
    }
}
