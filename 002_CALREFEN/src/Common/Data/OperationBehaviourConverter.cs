/*
 * Converts between SpectralOperationBehavior values and their member names, in both directions,
 * for the sample, dark, minimum reference and maximum reference behaviours. Both static methods
 * test these four cases in a fixed order and fall back to the sample behaviour, so GetString
 * followed by GetEnum gives back the same value only for those four.
 */
using CALREFEN.Common.Constants;

namespace CALREFEN.Common.Data
{
    public class OperationBehaviourConverter
    {
        /// <summary>
        /// Each branch returns the exact member name, so the output is text that GetEnum accepts.
        /// </summary>
        public static string GetString(SpectralOperationBehavior operationBehaviour)
        {
            if (operationBehaviour.Equals(SpectralOperationBehavior.SampleMeasurementBehaviour))
            {
                return "SampleMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.DarkMeasurementBehaviour))
            {
                return "DarkMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
            {
                return "MinimumReferenceMeasurementBehaviour";
            }

            if (operationBehaviour.Equals(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
            {
                return "MaximumReferenceMeasurementBehaviour";
            }
            // Any other value, such as one cast from an undefined integer, is reported as sample
            // behaviour.
            return "SampleMeasurementBehaviour";
        }


        public static SpectralOperationBehavior GetEnum(string operationBehaviour)
        {
            // Equals is called on the argument, so a null string throws NullReferenceException;
            // the comparison is ordinal and case-sensitive.
            if (operationBehaviour.Equals("SampleMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.SampleMeasurementBehaviour;
            }

            if (operationBehaviour.Equals("DarkMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.DarkMeasurementBehaviour;
            }

            if (operationBehaviour.Equals("MinimumReferenceMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
            }

            if (operationBehaviour.Equals("MaximumReferenceMeasurementBehaviour"))
            {
                return SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
            }
            // Unknown or differently cased text silently becomes SampleMeasurementBehaviour.
            return SpectralOperationBehavior.SampleMeasurementBehaviour;
        }
    }
}
