using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// A measurement response that also holds one calculated value per requested calibration.
    /// </summary>
    [DataContract(Name = "CalculationResponse", Namespace = RalsaRoAPIConstants.Namespace)]
    public class CalculationResponse : MeasurementResponse
    {
        public CalculationResponse(IDictionary<Guid, double> calculatedValues,
            IDictionary<SpectralNormalization, MeasurementResult> measuredValues,
            IDictionary<SpectralNormalization, MeasurementResult[]> allMeasuredValues,
            DateTime timestamp,
            SpectralProfile profile,
            RalsaRoUseCase useCase,
            double integrationTime,
            int hardwareAverage,
            int softwareAverage)
            : base(measuredValues, allMeasuredValues, timestamp, profile, useCase, integrationTime, hardwareAverage, softwareAverage)
        {
            CalculatedValues = new ReadOnlyDictionary<Guid, double>(calculatedValues);
        }

        /// <summary>
        /// Keyed by the UniqueID of the calibration that gave the value.
        /// </summary>
        [DataMember(Name = "CalculatedValues")]
        public ReadOnlyDictionary<Guid, double> CalculatedValues { get; private set; }
    }
}
