using System;
using System.Collections.Generic;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Constants;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Interface definition for a reference measurement for a specific <see cref="CALREFEN.Driver.IMeasurementUnit"/>. Includes all information needed for the user interface.
    /// </summary>
    public interface IReferenceMeasurement
    {
        /// <summary>
        /// Provides a mechanism for retrieving references from photometers with hardware buttons.
        /// </summary>
        IReferenceConditionProvider ReferenceConditionProvider { get; set; }

        /// <summary>
        /// Gets or sets the last exception.
        /// </summary>
        /// <value>
        /// The last exception.
        /// </value>
        Exception LastException { get; set; }

        /// <summary>
        /// Gets the type of the reference measurement.
        /// </summary>
        ReferenceMeasurementType ReferenceMeasurementType { get; }

        /// <summary>
        /// The <see cref="IMeasurementUnit"/> the reference measurement was created for
        /// </summary>
        IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// Gets the reference status before the reference measurement which creates this reference.
        /// </summary>
        /// <value>
        /// The reference status before the reference measurement.
        /// </value>
        ToleranceLevel ReferenceStatusBeforeReferenceMeasurement { get; }

        /// <summary>
        /// Alerts the measurement unit interface and the reference measurement that a reference is desired.
        /// </summary>
        void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Performs all steps of reference measurement that are required.
        /// </summary>
        /// <param name="contextFlags">Context flags which describe the execution context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Declares the reference measurement as accepted and makes it available to the system.
        /// </summary>
        void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Rejects a reference measurement.
        /// </summary>
        void RejectReferenceMeasurement();

        /// <summary>
        /// Gets the reference measurement result object which contains the references.
        /// </summary>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="exceptions">A enumerable collection of occurred exceptions</param>
        /// <returns>An object which contains references</returns>
        ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType, IEnumerable<Exception> exceptions);

        /// <summary>
        /// Gets the reference measurement result object which contains the references.
        /// </summary>
        /// <param name="exceptions">A enumerable collection of occurred exceptions</param>
        /// <returns>An object which contains references</returns>
        ReferenceMeasurementResultBase GetReferenceMeasurementResult(IEnumerable<Exception> exceptions);

        /// <summary>
        /// Provides the result descriptions for all result types that might be created by this reference measurement.
        /// </summary>
        /// <returns>A <see cref="ResultDescriptionCollection"/> that contains all possible result descriptions for this reference measurement</returns>
        ResultDescriptionCollection GetResultDescriptions();

        /// <summary>
        /// Provides the result descriptions for all results of the given type that might be created by this reference measurement.
        /// </summary>
        /// <param name="referenceMeasurementType">Type of the reference measurement for which the result descriptions should be provided.</param>
        /// <returns>A <see cref="ResultDescriptionCollection"/> that contains all possible result descriptions for the given type</returns>
        /// <exception cref="NotSupportedException">Will be thrown if the reference measurement cannot produce the requested type.</exception>
        ResultDescriptionCollection GetResultDescriptions(ReferenceMeasurementType referenceMeasurementType);
    }

    /// <summary>
    /// Extension for a reference measurement which is performed by the measurement unit itself.
    /// </summary>
    public interface IInternalReferenceMeasurement : IReferenceMeasurement
    {
        /// <summary>
        /// Performs an internal reference step.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="contextFlags">Context flags which describe the execution context.</param>
        void PerformInternalReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Gets the integration times for sample measurements.
        /// </summary>
        /// <returns>The integration times for sample measurements in seconds.</returns>
        double[] GetIntegrationTimesForSampleMeasurement();
    }

    /// <summary>
    /// Extension for a reference measurement which requires an external step.
    /// </summary>
    public interface IExternalReferenceMeasurement : IReferenceMeasurement
    {
        /// <summary>
        /// Gets a value indicating whether this instance is able is a maximum supporting external reference measurement.
        /// </summary>
        bool ExternalMaximumReferenceStep { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is able is a minimum supporting external reference measurement.
        /// </summary>
        bool ExternalMinimumReferenceStep { get; }

        /// <summary>
        /// Performs the required external step to create a reference for maximum intensity.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="contextFlags">Context flags which describe the execution context.</param>
        void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// Performs the required external step to create a reference for minimum intensity.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="contextFlags">Context flags which describe the execution context.</param>
        void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);
    }
}
