using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using System.Threading;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Main service for referencing.
    /// </summary>
    public interface IReferencingService : IDisposable, IInitializable, IIsInitialized
    {
        /// <summary>
        /// Gets the reference history service.
        /// </summary>
        IReferenceHistoryServiceV2 ReferenceHistoryService { get; }
        
        /// <summary>
        /// Gets the current references
        /// </summary>
        /// <returns>An enumerable containing a collection of references</returns>
        IEnumerable<ReferenceMeasurementResultBase> GetReferences();

        /// <summary>
        /// Gets the current references for the given <see cref="IMeasurementUnit"/>
        /// </summary>
        /// <returns>An enumerable containing a collection of references</returns>
        IEnumerable<ReferenceMeasurementResultBase> GetReferences(string measurementUnitName);

        /// <summary>
        /// Gets the current result descriptions. The collection contains all results that might be created by all known <see cref="IReferenceMeasurement"/>.
        /// </summary>
        /// <returns>An enumerable containing a collection of result descriptions</returns>
        IEnumerable<ResultDescription> GetResultDescriptions();

        /// <summary>
        /// Gets the current result descriptions. The collection contains results that might be created by all known <see cref="IReferenceMeasurement"/>
        /// which belong to the given measurement unit name.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurement unit.</param>
        /// <returns>An enumerable containing a collection of result descriptions</returns>
        IEnumerable<ResultDescription> GetResultDescriptions(string measurementUnitName);

        /// <summary>
        /// Gets the result descriptions for all result which have the given source ID.
        /// </summary>
        /// <param name="sourceId">The source ID.</param>
        /// <returns>An enumerable containing a collection of result descriptions</returns>
        IEnumerable<ResultDescription> GetResultDescriptions(Guid sourceId);

        /// <summary>
        /// Gets the measurement operations for which the requested <see cref="ReferenceMeasurementType">reference measurement type</see> can be created with the given <see cref="ISpectralMeasurementUnit">measurement unit</see>.
        /// </summary>
        /// <param name="spectralMeasurementUnit">The <see cref="ISpectralMeasurementUnit">measurement unit</see> for which reference measurements should be created.</param>
        /// <param name="referenceMeasurementType">The <see cref="ReferenceMeasurementType">type</see> of reference measurement which is requested.</param>
        /// <returns>The <see cref="SpectralOperationBehavior">operation behaviors</see> which should be used to create the requested type of reference measurements.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="spectralMeasurementUnit"/> is <c>null</c></exception>
        /// <exception cref="ArgumentException">Thrown if the reference measurement type cannot be created with the given
        /// <see cref="ISpectralMeasurementUnit"/>, e.g. if the requested type is <see cref="ReferenceMeasurementType.Black"/>
        /// but the instrument does not have a black standard.</exception>
        List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(ISpectralMeasurementUnit spectralMeasurementUnit, ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Performs an external reference. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        ReferenceMeasurementResultBase[] ExternalReference();

        /// <summary>
        /// Performs an external reference for the given <see cref="IMeasurementUnit">measurement unit</see>. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurementUnit.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference.</returns>
        ReferenceMeasurementResultBase ExternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an external reference for the given <see cref="IMeasurementUnit">measurement units</see>. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitNames">collection of the measurementUnit names.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference collection.</returns>
        ReferenceMeasurementResultBase[] ExternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an external maximum reference. This method must be called when the maximum standard is attached to the instrument.
        /// </summary>
        ReferenceMeasurementResultBase[] ExternalMaximumReference();

        /// <summary>
        /// Performs an external maximum reference for the given <see cref="IMeasurementUnit">measurement unit</see>. This method must be called when the maximum standard is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurementUnit.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference.</returns>
        ReferenceMeasurementResultBase ExternalMaximumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an external maximum reference for the given <see cref="IMeasurementUnit">measurement units</see>. This method must be called when the maximum standard is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitNames">collection of the measurementUnit names.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference collection.</returns>
        ReferenceMeasurementResultBase[] ExternalMaximumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an external minimum reference. This method must be called when the minimum standard is attached to the instrument.
        /// </summary>
        ReferenceMeasurementResultBase[] ExternalMinimumReference();

        /// <summary>
        /// Performs an external minimum reference for the given <see cref="IMeasurementUnit">measurement unit</see>. This method must be called when the minimum standard is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurementUnit.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference.</returns>
        ReferenceMeasurementResultBase ExternalMinimumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an external minimum reference for the given <see cref="IMeasurementUnit">measurement units</see>. This method must be called when the minimum standard is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitNames">collection of the measurementUnit names.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference collection.</returns>
        ReferenceMeasurementResultBase[] ExternalMinimumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an internal reference for all registered heads. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        ReferenceMeasurementResultBase[] InternalReference();

        /// <summary>
        /// Performs an internal reference for the given <see cref="IMeasurementUnit">measurement unit</see>. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurementUnit.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference.</returns>
        ReferenceMeasurementResultBase InternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs an internal reference for the given <see cref="IMeasurementUnit">measurement units</see>. This method must be called when the white nosecup is attached to the instrument.
        /// </summary>
        /// <param name="measurementUnitNames">collection of the measurementUnit names.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference collection.</returns>
        ReferenceMeasurementResultBase[] InternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Runs a reference for the given measurement units and for the given condition type (definitions can be combined).
        /// </summary>
        /// <param name="measurementUnits">collection of the measurementUnit names.</param>
        /// <param name="referenceConditionType">Reference condition type.</param>
        /// <param name="contextFlags">Control parameter.</param>
        /// <returns>The computed reference collection.</returns>
        ReferenceMeasurementResultBase[] ReferenceForCondition(string[] measurementUnits, ReferenceConditionType referenceConditionType, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Updates the temperatures of all references.
        /// </summary>
        void UpdateTemperatures();

        /// <summary>
        /// Cancels all reference measurements, including the current one.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Waits until all pending reference measurements are completed.
        /// </summary>
        /// <param name="timeoutMs">Timeout in milliseconds.</param>
        /// <returns>true, if the referencing service is no longer busy.</returns>
        bool WaitUntilOperationCompleted(int timeoutMs);

        /// <summary>
        /// Computes an integration time for the specified measurement unit for automatic sessions.
        /// </summary>
        /// <param name="measurementUnit">Name of the measurement unit.</param>
        /// <param name="resetIntegrationTimes">Indicates, whether all integration times should be reset to default before and after units are filtered</param>
        void DetermineIntegrationTime(string measurementUnit, bool resetIntegrationTimes);

        /// <summary>
        /// Computes an integration time for the specified measurement unit for automatic sessions.
        /// </summary>
        /// <param name="measurementUnit">Name of the measurement unit.</param>
        /// <param name="resetIntegrationTimes">Indicates, whether all integration times should be reset to default before and after units are filtered</param>
        /// <param name="contextFlags">Control flags.</param>
        void DetermineIntegrationTime(string measurementUnit, bool resetIntegrationTimes, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Loads reference information from the given <see cref="SpectralReferenceMeasurementResult">result object</see> for a specific spectral <see cref="CALREFEN.Driver.IMeasurementUnit"/> without performing a real reference.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit for which the current reference should be replaced.</param>
        /// <param name="spectralReferenceMeasurementResult">The result object which contains the spectral reference information and might contain additional meta data or calibration information.</param>
        void LoadReference(string measurementUnitName, SpectralReferenceMeasurementResult spectralReferenceMeasurementResult);

        /// <summary>
        /// Performs an update of the system status, that is required for rma on mobile devices. Will be removed in feature releases.
        /// </summary>
        void Update();

        /// <summary>
        /// Gets the latest information of the lamps of the measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <returns>Information about lamps for the specified measurement unit.</returns>
        /// <exception cref="ArgumentNullException">Thrown if argument <paramref name="measurementUnitName"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if no measurement unit with name <paramref name="measurementUnitName"/> is registered.</exception>
        IEnumerable<LampInformation> GetLampInformation(string measurementUnitName);

        /// <summary>
        /// Gets the lamp information trends.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <returns>Trend information about lamps for the specified measurement unit.</returns>
        /// <exception cref="ArgumentNullException">Thrown if argument <paramref name="measurementUnitName"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if no measurement unit with name <paramref name="measurementUnitName"/> is registered.</exception>
        IEnumerable<LampInfoTrend> GetLampInfoTrends(string measurementUnitName);

        /// <summary>
        /// Check if the specified unit supports and needs automatic referencing.
        /// </summary>
        /// <param name="measurementUnitName">Name of the unit.</param>
        /// <param name="referenceMeasurementType">The reference measurement type.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="measurementUnitName"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="measurementUnitName"/> does not denote a measurement unit.</exception>
        bool CheckIfAutomaticReferencingIsSupported(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Checks if the specified measurement unit needs a reference measurement.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="detailedReferenceFlags">Resulting flag.</param>
        /// <returns>True if <paramref name="measurementUnitName" /> needs a reference measurement, otherwise false.</returns>
        bool CheckIfMeasurementUnitNeedsReferenceMeasurement(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags);

        /// <summary>
        /// Gets supported reference measurement types for all registered measurement units.
        /// </summary>
        /// <returns>The supported/registered reference measurement types.</returns>
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes();

        /// <summary>
        /// Gets the supported reference measurement types for a specific measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <returns>Supported reference measurement types for specified measurement unit.</returns>
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string measurementUnit);

        /// <summary>
        /// Gets the supported reference measurement types for the specified measurement units.
        /// </summary>
        /// <param name="measurementUnits">The measurement units.</param>
        /// <returns>Supported reference measurement types for all given measurement units.</returns>
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string[] measurementUnits);

        /// <summary>
        /// Gets supported reference measurement types for a given source ID.
        /// </summary>
        /// <param name="sourceId">The source ID.</param>
        /// <returns>Supported reference measurement types.</returns>
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(Guid sourceId);

        /// <summary>
        /// Gets the name of this referencing service.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has a valid reference.s
        /// </summary>
        bool HasValidReferences { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is busy by reference measurement.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Gets a value indicating whether this instance creates interlinked reference spectra.
        /// </summary>
        bool CreateInterlinkedReferenceSpectra { get; }

        /// <summary>
        /// Gets a value indicating whether this instance adds localized resource names to the variables of result data.
        /// </summary>
        /// <value>
        /// <c>true</c> if the resource names are localized; otherwise, <c>false</c>.
        /// </value>
        bool CreateLocalizedResultNames { get; }

        /// <summary>
        /// Gets or sets the interaction timeout in seconds.
        /// </summary>The timeout after a user interaction is aborted. Default: 5 seconds.
        /// <value>
        /// The interaction timeout in seconds.
        /// </value>
        TimeSpan UserInteractionTimeout { get; set; }

        /// <summary>
        /// Occurs when a intergration time/interleaing was filtered.
        /// </summary>
        event EventHandler<AutoIntegrationTimeUpdateEventArgs> AutoIntegrationTimeUpdate;

        /// <summary>
        /// Occurs when a reference measurement has finished.
        /// </summary>
        event EventHandler<ReferenceUpdatedEventArgs> ReferenceUpdated;

        /// <summary>
        /// Occurs when a reference measurement has finished.
        /// </summary>
        event EventHandler<ReferenceMeasurementFinishedEventArgs> ReferenceMeasurementFinished;

        /// <summary>
        /// Occurs when an automatic computation of an integration time has fnished.
        /// </summary>
        event EventHandler<AutoIntegrationTimeFinishedEventArgs> AutoIntegrationTimeFinished;
    }

    /// <summary>
    /// Specifies conditions to check for when retrieving a reference from a photometer with hardware buttons.
    /// </summary>
    /// <seealso cref="IReferenceConditionProvider"/>
    [DataContract(Name = "ReferenceConditionType")]
    [Flags]
    public enum ReferenceConditionType
    {
        /// <summary>
        /// An external reference condition (shutter to black/blank).
        /// </summary>
        [EnumMember(Value = "ExternalBlankOrBlack")]
        ExternalBlankOrBlack = 0b0001,

        /// <summary>
        /// An external reference condition (shutter to white).
        /// </summary>
        [EnumMember(Value = "ExternalWhite")]
        ExternalWhite = 0b0010,

        /// <summary>
        /// An internal reference condition.
        /// </summary>
        [EnumMember(Value = "Internal")]
        Internal = 0b0100,

        /// <summary>
        /// All external conditions (including minimum and maximum reference).
        /// </summary>
        [EnumMember(Value = "ExternalAll")]
        ExternalAll = ExternalBlankOrBlack | ExternalWhite,

        /// <summary>
        /// All conditions.
        /// </summary>
        [EnumMember(Value = "All")]
        All = ExternalBlankOrBlack | ExternalWhite | Internal,

        // Names the programs and views use for the members above.
        ExternalMinimum = ExternalBlankOrBlack,
        Minimum = ExternalBlankOrBlack,
        MinimumCondition = ExternalBlankOrBlack,
        ReflectionBlack = ExternalBlankOrBlack,
        ExternalMaximum = ExternalWhite,
        Maximum = ExternalWhite,
        MaximumCondition = ExternalWhite,
        ReflectionWhite = ExternalWhite,
        DarkInSpectrometer = Internal,
        Both = ExternalAll,
    }
}
