/*
 * Serializable settings for automatic external reference measurement and its verification:
 * grouping index, integration-time determination, dark handling, refresh and deferment times,
 * measuring time, and per-module integration times and averages. One instance serves both
 * interfaces, and the data contract fixes every stored member name.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Core
{
    [Serializable]
    [DataContract(Name = "SpectralExternalReferenceSettings")]
    public class SpectralExternalReferenceSettings :
        ISpectralExternalReferenceMeasurementSettings,
        IExternalReferenceVerificationSettings
    {
        [DataMember(Name = "AutomaticExternalReferenceMeasurement")]
        public bool AutomaticExternalReferenceMeasurement { get; set; }
        [DataMember(Name = "ExternalReferenceMeasurementGroupingIndex")]
        public int ExternalReferenceMeasurementGroupingIndex { get; set; }
        [DataMember(Name = "DetermineIntegrationTimeOnExternalReference")]
        public bool DetermineIntegrationTimeOnExternalReference { get; set; }
        [DataMember(Name = "IgnoresMinimumReferenceForNormalization")]
        public bool IgnoresMinimumReferenceForNormalization { get; set; }
        [DataMember(Name = "DarkOnExternalReferenceBehavior")]
        public Driver.DarkOnExternalReferenceBehavior DarkOnExternalReferenceBehavior { get; set; }
        [DataMember(Name = "MaxRefreshTimeInSecondsForExternalReference")]
        public int MaxRefreshTimeInSecondsForExternalReference { get; set; }
        /// <summary>
        /// Stored under the KarenzTime key while the property has another name; changing the string
        /// stops existing data from mapping onto this property.
        /// </summary>
        [DataMember(Name = "KarenzTimeInSecondsForExternalReference")]
        public int DefermentPeriodForExternalReference { get; set; }
        [DataMember(Name = "ReferenceMeasurementMeasuringTimeMs")]
        public double ReferenceMeasurementMeasuringTimeMs { get; set; }
        /// <summary>
        /// Nothing here ties the length of this array to ReferenceMeasurementAverages; a member
        /// absent from stored data leaves the property null.
        /// </summary>
        [DataMember(Name = "ReferenceMeasurementModuleIntegrationTimesMs")]
        public double[] ReferenceMeasurementModuleIntegrationTimesMs { get; set; }
        [DataMember(Name = "ReferenceMeasurementAverages")]
        public uint[] ReferenceMeasurementAverages { get; set; }
    }
}
