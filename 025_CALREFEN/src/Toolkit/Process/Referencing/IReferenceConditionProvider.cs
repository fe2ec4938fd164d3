using CALREFEN.Driver;
using System.Collections.Generic;
using System.Threading;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Provides methods to determine if a reference condition is currently met or not.
	/// </summary>
	public interface IReferenceConditionProvider
	{
		/// <summary>
		/// Determines if white transmission reference can be provided for the supplied <see cref="ISpectralMeasurementUnit"/>.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit for which the white transmission condition should be checked.</param>
		/// <returns>A value indicating if the white transmission reference can be provided or not.</returns>
		bool CanProvideTransmissionWhiteCondition(ISpectralMeasurementUnit measurementUnit);

		/// <summary>
		/// Determines if white reflection reference can be provided for the supplied <see cref="ISpectralMeasurementUnit"/>.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit for which the white reflection condition should be checked.</param>
		/// <returns>A value indicating if the white reflection reference can be provided or not.</returns>
		bool CanProvideReflectionWhiteCondition(ISpectralMeasurementUnit measurementUnit);

		/// <summary>
		/// Determines if black reference can be provided for the supplied <see cref="ISpectralMeasurementUnit"/>.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit for which the black condition should be checked.</param>
		/// <returns>A value indicating if the black reference can be provided or not.</returns>
		bool CanProvideBlackCondition(ISpectralMeasurementUnit measurementUnit);

		/// <summary>
		/// Determines if dark reference can be provided for the supplied <see cref="ISpectralMeasurementUnit"/>.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit for which the dark condition should be checked.</param>
		/// <returns>A value indicating if the dark reference can be provided or not.</returns>
		bool CanProvideDarkCondition(ISpectralMeasurementUnit measurementUnit);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> into external maximum reference condition.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForExternalMaximumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> list into external maximum reference condition.
		/// </summary>
		/// <param name="measurementUnits">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForExternalMaximumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> into external minimum reference condition.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForExternalMinimumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> list into external minimum reference condition.
		/// </summary>
		/// <param name="measurementUnits">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForExternalMinimumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> into internal reference condition.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForInternalCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> list into internal reference condition.
		/// </summary>
		/// <param name="measurementUnits">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForInternalCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> into lamp off or shuttered condition.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForLampOffOrShuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> list into lamp off or shuttered condition.
		/// </summary>
		/// <param name="measurementUnits">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForLampOffOrShuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> into lamp on or unshuttered condition.
		/// </summary>
		/// <param name="measurementUnit">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForLampOnOrUnshuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Tries to set the supplied <see cref="IMeasurementUnit"/> list into lamp on or unshuttered condition.
		/// </summary>
		/// <param name="measurementUnits">The measurement unit.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		void WaitForLampOnOrUnshuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

		/// <summary>
		/// Resets the reference condition provider to its initial state, w/o remembering any condition state.
		/// </summary>
		void Reset();
	}
}
