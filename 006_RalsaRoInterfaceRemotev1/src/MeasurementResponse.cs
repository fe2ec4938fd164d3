/*
 * Result of a measurement: spectra keyed by SpectralNormalization, plus the timestamp, profile,
 * use case, integration time and hardware and software average counts that accompany them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    [DataContract(Name = "MeasurementResponse", Namespace = RalsaRoAPIConstants.Namespace)]
    public class MeasurementResponse
    {
        public MeasurementResponse(IDictionary<SpectralNormalization, MeasurementResult> measuredValues,
            IDictionary<SpectralNormalization, MeasurementResult[]> allMeasuredValues,
            DateTime timestamp,
            SpectralProfile profile,
            RalsaRoUseCase useCase,
            double integrationTime,
            int hardwareAverage,
            int softwareAverage)
        {
            // ReadOnlyDictionary wraps the passed dictionary without copying, so later changes the
            // caller makes to that dictionary show through, and a null argument throws
            // ArgumentNullException.
            MeasuredValues = new ReadOnlyDictionary<SpectralNormalization, MeasurementResult>(measuredValues);
            // Only the dictionary is read-only: the MeasurementResult arrays in it, and the double
            // arrays inside each result, can still be modified.
            AllMeasuredValues = new ReadOnlyDictionary<SpectralNormalization, MeasurementResult[]>(allMeasuredValues);
            Timestamp = timestamp;
            Profile = profile;
            UseCase = useCase;
            IntegrationTime = integrationTime;
            HardwareAverage = hardwareAverage;
            SoftwareAverage = softwareAverage;
        }

        /// <summary>
        /// MeasuredValues holds one result per normalization key and AllMeasuredValues holds an
        /// array of results per key; a key present in one need not be present in the other.
        /// </summary>
        [DataMember(Name = "MeasuredValues")]
        public ReadOnlyDictionary<SpectralNormalization, MeasurementResult> MeasuredValues { get; private set; }

        [DataMember(Name = "AllMeasuredValues")]
        public ReadOnlyDictionary<SpectralNormalization, MeasurementResult[]> AllMeasuredValues { get; private set; }

        [DataMember(Name = "Timestamp")]
        public DateTime Timestamp { get; private set; }

        [DataMember(Name = "Profile")]
        public SpectralProfile Profile { get; private set; }

        [DataMember(Name = "UseCase")]
        public RalsaRoUseCase UseCase { get; private set; }

        [DataMember(Name = "IntegrationTime")]
        public double IntegrationTime { get; private set; }

        [DataMember(Name = "HardwareAverage")]
        public int HardwareAverage { get; private set; }

        [DataMember(Name = "SoftwareAverage")]
        public int SoftwareAverage { get; private set; }
    }
}
