using CALREFEN.Common.Constants;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Maps behaviours to names and back; both directions fall back to SampleMeasurement for
    /// anything unknown, so a round trip never fails but can lose the value.
    /// </summary>
    public class OperationBehaviourConverter
    {
        public static string GetString(SpectralOperationBehavior operationBehaviour)
        {
            // Any value outside the four listed, including undefined enum values, returns the
            // sample name.
            if (operationBehaviour.Equals(SpectralOperationBehavior.SampleMeasurement))
            {
                return "SampleMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.DarkMeasurement))
            {
                return "DarkMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.MinimumReferenceMeasurement))
            {
                return "MinimumReferenceMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.MaximumReferenceMeasurement))
            {
                return "MaximumReferenceMeasurementBehaviour";
            }
            return "SampleMeasurementBehaviour";
        }


        /// <summary>
        /// Match is exact and case-sensitive; a null argument throws NullReferenceException.
        /// </summary>
        public static SpectralOperationBehavior GetEnum(string operationBehaviour)
        {
            if (operationBehaviour.Equals("SampleMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.SampleMeasurement;
            }

            if (operationBehaviour.Equals("DarkMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.DarkMeasurement;
            }

            if (operationBehaviour.Equals("MinimumReferenceMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.MinimumReferenceMeasurement;
            }

            if (operationBehaviour.Equals("MaximumReferenceMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.MaximumReferenceMeasurement;
            }
            // Unknown or differently cased text silently becomes SampleMeasurement.
            return SpectralOperationBehavior.SampleMeasurement;
        }
    }
}
