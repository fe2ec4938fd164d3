using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using System;
using System.Threading;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Provides methods to perform an external reference measurement.
	/// </summary>
	public interface IReferenceMeasurement
	{
		/// <summary>
		/// This is settable so callers can record the last failure of this measurement. Any caller
		/// may read or overwrite it.
		/// </summary>
		Exception LastException { get; set; }

		/// <summary>
		/// Gets the measurement unit to which this external reference instance belongs to.
		/// </summary>
		IMeasurementUnit MeasurementUnit { get; }

		/// <summary>
		/// Gets the tolerance level status of the reference measurement before it was changed with this reference measurement.
		/// </summary>
		ToleranceLevel ReferenceStatusBeforeReferenceMeasurement { get; }

		/// <summary>
		/// Prepares the execution of a reference measurement of the specified <see cref="ReferenceMeasurementType"/>.
		/// </summary>
		/// <param name="referenceMeasurementType">The type of the reference measurement that should be executed.</param>
		void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Performs a reference measurement of the specified <see cref="ReferenceMeasurementType"/>.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="referenceMeasurementType">The type of the reference measurement that should be executed.</param>
		/// <param name="contextFlags">The context flags.</param>
		void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Applies the new reference measurement of the specified <see cref="ReferenceMeasurementType"/>.
		/// </summary>
		/// <param name="referenceMeasurementType">The type of the reference for which the new reference should be accepted.</param>
		void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Declines the new reference measurement.
		/// </summary>
		void RejectReferenceMeasurement();

		/// <summary>
		/// Gets the result of the reference measurement of the specified <see cref="ReferenceMeasurementType"/>.
		/// </summary>
		/// <param name="referenceMeasurementType">The type of the reference measurement result that should be returned.</param>
		/// <returns>The new reference measurement result depending on the <see cref="ReferenceMeasurementType"/></returns>
		ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Gets the result descriptions.
		/// </summary>
		/// <returns></returns>
		ResultDescriptionCollection GetResultDescriptions();
	}
}
