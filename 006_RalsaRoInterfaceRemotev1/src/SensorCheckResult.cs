/*
 * Carries the outcome of a sensor check as five pass flags: sensor functionality, wavelength
 * accuracy, and outdated external reference tests for stationary, forage and manure.
 */
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    [DataContract(Name = "SensorCheckResult", Namespace = RalsaRoAPIConstants.Namespace)]
    public class SensorCheckResult
    {
        /// <summary>
        /// All parameters are bools taken by position, so swapping two arguments compiles and
        /// silently mislabels the results; naming the arguments at call sites avoids that.
        /// </summary>
        public SensorCheckResult(
            bool sensorFunctionalityTestSucceeded,
            bool wavelengthAccuracyTestSucceeded,
            bool outdatedExternalReferenceTestStationarySucceeded,
            bool outdatedExternalReferenceTestForageSucceeded,
            bool outdatedExternalReferenceTestManureSucceeded)
        {
            SensorFunctionalityTestSucceeded = sensorFunctionalityTestSucceeded;
            WavelengthAccuracyTestSucceeded = wavelengthAccuracyTestSucceeded;
            OutdatedExternalReferenceTestStationarySucceeded = outdatedExternalReferenceTestStationarySucceeded;
            OutdatedExternalReferenceTestForageSucceeded = outdatedExternalReferenceTestForageSucceeded;
            OutdatedExternalReferenceTestManureSucceeded = outdatedExternalReferenceTestManureSucceeded;
        }

        /// <summary>
        /// Unlike the other response contracts here, these setters are public, so a received result
        /// can be changed after construction or deserialization.
        /// </summary>
        [DataMember(Name = "SensorFunctionalityTestSucceeded")]
        public bool SensorFunctionalityTestSucceeded { get; set; }

        [DataMember(Name = "WavelengthAccuracyTestSucceeded")]
        public bool WavelengthAccuracyTestSucceeded { get; set; }

        [DataMember(Name = "OutdatedExternalReferenceTestStationarySucceeded")]
        public bool OutdatedExternalReferenceTestStationarySucceeded { get; set; }

        [DataMember(Name = "OutdatedExternalReferenceTestForageSucceeded")]
        public bool OutdatedExternalReferenceTestForageSucceeded { get; set; }

        [DataMember(Name = "OutdatedExternalReferenceTestManureSucceeded")]
        public bool OutdatedExternalReferenceTestManureSucceeded { get; set; }
    }
}
