using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Provides methods to perform external reference measurements.
	/// </summary>
	public interface IReferencingService : IDisposable, IInitializable, IIsInitialized
	{
		/// <summary>
		/// Gives access to the reference history that this service keeps.
		/// </summary>
		IReferenceHistoryService ReferenceHistoryService { get; }

		/// <summary>
		/// Gets the references of all registered measurement units.
		/// </summary>
		/// <returns>A collection of reference measurement results.</returns>
		IEnumerable<ReferenceMeasurementResultBase> GetReferences();

		/// <summary>
		/// Gets the result reference of the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit for which the reference information should be returned.</param>
		/// <returns>The reference measurement result.</returns>
		IEnumerable<ReferenceMeasurementResultBase> GetReferences(string measurementUnitName);

		/// <summary>
		/// Gets the result description of all registered measurement units.
		/// </summary>
		/// <returns>A collection of reference measurement results.</returns>
		IEnumerable<ResultDescription> GetResultDescriptions();

		/// <summary>
		/// Gets the result description of a specific measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit for which the reference information should be returned.</param>
		/// <returns>The result description</returns>
		IEnumerable<ResultDescription> GetResultDescriptions(string measurementUnitName);

		/// <summary>
		/// Gets list of currently supported <see cref="ReferenceMeasurementType"/>.
		/// </summary>
		/// <returns></returns>
		List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(ISpectralMeasurementUnit spectralMeasurementUnit, ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Executes an external reference measurement for all active measurement units.
		/// </summary>
		/// <returns>An array of reference measurement results of all active measurement units.</returns>
		ReferenceMeasurementResultBase[] ExternalReference();

		/// <summary>
		/// Executes an external reference measurement for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit that should perform a reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase ExternalReference(string measurementUnitName, Referencing.ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an external reference measurement of all specified measurement units.
		/// </summary>
		/// <param name="measurementUnitNames">The array of names for the measurement units that should perform the reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase[] ExternalReference(string[] measurementUnitNames, Referencing.ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an external "maximum" reference measurement for all active measurement units.
		/// </summary>
		/// <returns>An array of reference measurement results of all active measurement units.</returns>
		ReferenceMeasurementResultBase[] ExternalMaximumReference();

		/// <summary>
		/// Executes an external "maximum" reference measurement for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit that should perform a reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase ExternalMaximumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an external "maximum" reference measurement of all specified measurement units.
		/// </summary>
		/// <param name="measurementUnitNames">The array of name for the measurement units that should perform the reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase[] ExternalMaximumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an external "minimum" reference measurement for all active measurement units.
		/// </summary>
		/// <returns>An array of reference measurement results of all active measurement units.</returns>
		ReferenceMeasurementResultBase[] ExternalMinimumReference();

		/// <summary>
		/// Executes an external "minimum" reference measurement for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit that should perform a reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase ExternalMinimumReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an external "minimum" reference measurement of all specified measurement units.
		/// </summary>
		/// <param name="measurementUnitNames">The array of names for the measurement units that should perform the reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase[] ExternalMinimumReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);
		
		/// <summary>
		/// Executes an internal reference measurement for all active measurement units.
		/// </summary>
		/// <returns>An array of reference measurement results of all active measurement units.</returns>
		ReferenceMeasurementResultBase[] InternalReference();

		/// <summary>
		/// Executes an internal reference measurement for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit that should perform a reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase InternalReference(string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Executes an internal reference measurement of all specified measurement units.
		/// </summary>
		/// <param name="measurementUnitNames">The array of name for the measurement units that should perform the reference measurement.</param>
		/// <param name="contextFlags">The context flags.</param>
		/// <returns>The computed reference measurement result.</returns>
		ReferenceMeasurementResultBase[] InternalReference(string[] measurementUnitNames, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Refreshes the temperature values this service holds.
		/// </summary>
		void UpdateTemperatures();

		/// <summary>
		/// Cancels any active reference measurement or auto integration time operation.
		/// </summary>
		void Cancel();

		/// <summary>
		/// Wait until all running reference measurements or auto integration times are completed.
		/// </summary>
		/// <param name="timeoutMs"></param>
		/// <returns><c>true</c> if not reference measurement or auto integration time were running, else <c>false</c>.</returns>
		bool WaitUntilOperationCompleted(Int32 timeoutMs);

		/// <summary>
		/// Executes a spectral auto integration time for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnit">The name of the measurement unit that should perform a spectral auto integration time.</param>
		void DetermineIntegrationTime(String measurementUnit, Boolean resetIntegrationTimes);

		/// <summary>
		/// Executes a spectral auto integration time for the specified measurement unit.
		/// </summary>
		/// <param name="measurementUnit">The name of the measurement unit that should perform a spectral auto integration time.</param>
		void DetermineIntegrationTime(String measurementUnit, Boolean resetIntegrationTimes, Referencing.ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Loads a given spectral reference measurement result 
		/// for the given measurement unit.
		/// </summary>
		/// <param name="measurementUnitName"></param>
		/// <param name="spectralReferenceMeasurementResult"></param>
		void LoadReference(String measurementUnitName, SpectralReferenceMeasurementResult spectralReferenceMeasurementResult);

		/// <summary>
		/// Loads the last valid reference from the reference history for the specified
		/// measurement unit.
		/// </summary>
		/// <param name="measurementUnitName"></param>
		/// <returns><c>true</c> if the last valid reference measurement was loaded, else <c>false</c>.</returns>
		bool LoadLastValidReference(String measurementUnitName);
		
		/// <summary>
		/// Updates the *Target* reference internal lamp information.
		/// </summary>
		void Update();

		/// <summary>
		/// Gets the current lamp information.
		/// </summary>
		/// <param name="measurementUnitName">The name of the measurement unit that should perform a reference measurement.</param>
		/// <returns></returns>
		IEnumerable<LampInformation> GetLampInformation(String measurementUnitName);

		/// <summary>
		/// Gets the lamp information trends of all registered measurement units.
		/// </summary>
		/// <returns>A collection of lamp information trends.</returns>
		IEnumerable<LampInfoTrend> GetLampInfoTrends(String measurementUnitName);

		/// <summary>
		/// Checks if the automatic referencing is supported for the given measurement unit by
		/// checking the the registration of the required data driver commands.
		/// </summary>
		/// <param name="measurementUnitName">The measurement unit name.</param>
		/// <returns></returns>
		Boolean CheckIfAutomaticReferencingIsSupported(String measurementUnitName, ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Checks if automatic referencing for the given measurement unit is required at all. This is true
		/// when an internal reference is required or it supports external reference measurements.
		/// </summary>
		/// <param name="measurementUnitName">The measurement unit name.</param>
		/// <param name="detailedReferenceFlags">The reference status flags of the measurement unit with the most critical status.</param>
		/// <returns></returns>
		Boolean CheckIfMeasurementUnitNeedsReferenceMeasurement(String measurementUnitName, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags);

		/// <summary>
		/// Gets a collection of reference measurement informations about all the reference measurements that can be performed.
		/// </summary>
		/// <returns> A collection of reference measurement informations about all the registered measurement units.</returns>
		IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes();

		/// <summary>
		/// Gets a collection of reference measurement informations about all the reference measurements that can be performed of the given measurement unit.
		/// </summary>
		/// <returns> A collection of reference measurement informations about the given measurement unit.</returns>
		IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string measurementUnit);

		/// <summary>
		/// Gets a nested collection of reference measurement informations about all the reference measurements 
		/// that can be performed for each of the given measurement units in the given order.
		/// </summary>
		/// <returns>A collection of reference measurement informations about all the given measurement units.</returns>
		IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string[] measurementUnits);


		/// <summary>
		/// Gets the name of this device instance.
		/// </summary>
		String Name { get; }

		/// <summary>
		/// Gets a value indicating if this referencing service has (internal and/or external) valid reference measurements.
		/// </summary>
		Boolean HasValidReferences { get; }

		/// <summary>
		/// Gets a value indicating if the referencing service is currently executing a reference or auto integration time measurement or not.
		/// </summary>
		Boolean IsBusy { get; }

		/// <summary>
		/// Gets a value indicating if the reference result for spectral measurement units should yet contain linked spectra for all transformations.
		/// </summary>
		Boolean CreateInterlinkedReferenceSpectra { get; }

		/// <summary>
		/// Controls whether result names are created in localized form.
		/// </summary>
		Boolean CreateLocalizedResultNames { get; }

		/// <summary>
		/// The timeout interval after which an ongoing user interaction is canceled
		/// if not finished by then, the request is cancelled automatically.
		/// </summary>
		TimeSpan UserInteractionTimeout { get; set; }

		/// <summary>
		/// Raised while an automatic integration time determination is running.
		/// </summary>
		event EventHandler<AutoIntegrationTimeUpdateEventArgs> AutoIntegrationTimeUpdate;

		/// <summary>
		/// Raised when a reference of a measurement unit has been updated.
		/// </summary>
		event EventHandler<ReferenceUpdatedEventArgs> ReferenceUpdated;

		/// <summary>
		/// Raised when a reference measurement has finished.
		/// </summary>
		event EventHandler<ReferenceMeasurementFinishedEventArgs> ReferenceMeasurementFinished;

		/// <summary>
		/// Raised when an automatic integration time determination has finished.
		/// </summary>
		event EventHandler<AutoIntegrationTimeFinishedEventArgs> AutoIntegrationTimeFinished;
	}
}
