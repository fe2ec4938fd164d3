using System;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// A measurement request that also names the calibrations whose values are calculated from the
    /// measured spectra.
    /// </summary>
    [DataContract(Name = "CalculationRequest", Namespace = RalsaRoAPIConstants.Namespace)]
    public class CalculationRequest : MeasurementRequest
    {
        public CalculationRequest(TimeSpan duration, SpectralProfile profile, RalsaRoUseCase useCase, bool persist, Guid[] calibrations)
            : base(duration, profile, useCase, persist)
        {
            Calibrations = calibrations;
        }

        /// <summary>
        /// The UniqueID of each calibration to calculate.
        /// </summary>
        [DataMember(Name = "Calibrations")]
        public Guid[] Calibrations { get; private set; }
    }
}
