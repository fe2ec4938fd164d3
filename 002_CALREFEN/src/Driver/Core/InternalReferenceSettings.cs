/*
 * Holds the settings for automatic internal reference measurement and its temperature-delta check
 * as plain auto-properties, serialized by data contract under fixed member names; one instance
 * serves both implemented interfaces.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Core
{
    [Serializable]
    [DataContract(Name = "InternalReferenceSettings")]
    public class InternalReferenceSettings :
        IInternalReferenceMeasurementSettings,
        IInternalReferenceVerificationSettings
    {
        [DataMember(Name = "AutomaticInternalReferenceMeasurement")]
        public bool AutomaticInternalReferenceMeasurement { get; set; }
        [DataMember(Name = "VerifyDeltaTemperature")]
        public bool VerifyDeltaTemperature { get; set; }
        [DataMember(Name = "DeltaTemperatureInGrad")]
        public double DeltaTemperatureInGrad { get; set; }
        [DataMember(Name = "MaxRefreshTimeInSecondsForInternalReference")]
        public int MaxRefreshTimeInSecondsForInternalReference { get; set; }
        /// <summary>
        /// The contract name differs from the property name, so stored data keeps the KarenzTime
        /// key while code uses the other name; changing the string stops existing data from mapping
        /// onto this property.
        /// </summary>
        [DataMember(Name = "KarenzTimeInSecondsForInternalReference")]
        public int DefermentPeriodForInternalReference { get; set; }
    }
}
