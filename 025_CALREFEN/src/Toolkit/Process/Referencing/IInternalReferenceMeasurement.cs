using System.Threading;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Provides methods to perform an internal reference measurement.
	/// </summary>
	public interface IInternalReferenceMeasurement : IReferenceMeasurement
	{
		/// <summary>
		/// Performs the internal reference step.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="contextFlags">The context flags.</param>
		void PerformInternalReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);
	}
}
