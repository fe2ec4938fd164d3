/*
 * Names four operation behaviours as string constants and wraps one chosen name in State.
 */
namespace CALREFEN.Driver.Data
{
    public class OperationBehaviourString
    {
        public const string SampleMeasurementBehaviour = "SampleMeasurementBehaviour";
        public const string DarkMeasurementBehaviour = "DarkMeasurementBehaviour";
        public const string MinimumReferenceMeasurementBehaviour = "MinimumReferenceMeasurementBehaviour";
        public const string MaximumReferenceMeasurementBehaviour = "MaximumReferenceMeasurementBehaviour";

        public OperationBehaviourString()
        {
            // Without an argument, State defaults to the sample measurement behaviour.
            State = OperationBehaviourString.SampleMeasurementBehaviour;
        }

        public OperationBehaviourString(string state)
        {
            // Any string is accepted; nothing checks it against Supported.
            State = state;
        }

        public string State { get; set; }
        public static readonly string[] Supported = new[] { SampleMeasurementBehaviour, DarkMeasurementBehaviour, MinimumReferenceMeasurementBehaviour, MaximumReferenceMeasurementBehaviour };
        /// <summary>
        /// Holds Supported minus SampleMeasurementBehaviour. Both arrays are readonly references,
        /// but their elements can still be replaced.
        /// </summary>
        public static readonly string[] References = new[] { DarkMeasurementBehaviour, MinimumReferenceMeasurementBehaviour, MaximumReferenceMeasurementBehaviour };
    }
}
