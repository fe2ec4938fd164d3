/*
 * Contract that answers, for each spectral measurement unit, whether a white, black or dark
 * condition can be provided, and that blocks until a named condition is reached for one unit or a
 * set of units. Every wait takes a CancellationToken and context flags, and
 * WaitForReferenceCondition selects the condition through a ReferenceConditionType together with a
 * group index.
 */
using System.Collections.Generic;
using System.Threading;
using CALREFEN.Driver;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Provides and waits for the conditions required for reference measurements.
    /// </summary>
    public interface IReferenceConditionProvider
    {
        /// <summary>
        /// The four Can checks take ISpectralMeasurementUnit, while every wait takes the broader
        /// IMeasurementUnit.
        /// </summary>
        bool CanProvideTransmissionWhiteCondition(ISpectralMeasurementUnit measurementUnit);

        bool CanProvideReflectionWhiteCondition(ISpectralMeasurementUnit measurementUnit);

        bool CanProvideBlackCondition(ISpectralMeasurementUnit measurementUnit);

        bool CanProvideDarkCondition(ISpectralMeasurementUnit measurementUnit);

        /// <summary>
        /// Each wait comes as a pair, for one unit or for an enumerable of units, with the same
        /// token and flags.
        /// </summary>
        void WaitForExternalMaximumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForExternalMaximumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForExternalMinimumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForExternalMinimumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForInternalCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForInternalCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForLampOffOrShuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForLampOffOrShuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForLampOnOrUnshuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        void WaitForLampOnOrUnshuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);

        /// <summary>
        /// It takes no arguments, so it acts on the provider as a whole rather than on a single
        /// unit.
        /// </summary>
        void Reset();

        /// <summary>
        /// ReferenceConditionType is a flags enum, so one call may name several conditions; for
        /// example, ExternalAll = ExternalBlankOrBlack | ExternalWhite = 0b0011.
        /// </summary>
        void WaitForReferenceCondition(ReferenceConditionType conditionType, int groupIndex, IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags);
    }
}
