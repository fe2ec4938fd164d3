using System.Threading;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Provides methods to perform the single steps of an external reference measurement.
	/// </summary>
	public interface IExternalReferenceMeasurement : IReferenceMeasurement
	{
		/// <summary>
		/// Gets a value indicating if an external maximum reference step is required.
		/// </summary>
		bool ExternalMaximumReferenceStep { get; }

		/// <summary>
		/// Gets a value indicating if an external minimum reference step is required.
		/// </summary>
		bool ExternalMinimumReferenceStep { get; }

		/// <summary>
		/// Performs the external maximum reference step.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="contextFlags">The context flags.</param>
		void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Performs the external minimum reference step.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="contextFlags">The context flags.</param>
		void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);
	}
}
