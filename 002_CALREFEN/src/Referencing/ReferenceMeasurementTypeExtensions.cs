/*
 * Decides whether a dark measurement goes with an external reference measurement, given the
 * configured DarkOnExternalReferenceBehavior.
 */
using System;
using CALREFEN.Driver;

namespace CALREFEN.Referencing {
    public static class ReferenceMeasurementTypeExtensions {
        public static bool WillPerformDark( this DarkOnExternalReferenceBehavior darkOnExternalReferenceBehavior, ReferenceMeasurementType referenceMeasurementType ) {
            // ExternalMax is checked first, so a type carrying both external flags is judged as a
            // maximum measurement only.
            if ( referenceMeasurementType.HasFlag( ReferenceMeasurementType.ExternalMax ) ) {
                // True for the max-only setting or the combined min-and-max setting.
                return darkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement ||
                    darkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;
            }
            else if ( referenceMeasurementType.HasFlag( ReferenceMeasurementType.ExternalMin ) ) {
                // True for the min-only setting or the combined min-and-max setting.
                return darkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement ||
                    darkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;
            }
            else {
                // Types without either external flag cannot be answered here and throw instead.
                throw new NotSupportedException( $"This method is only valid for external reference measurements!" );
            }
        }
    }
}
