/*
 * Request naming duration, SpectralProfile, RalsaRoUseCase and whether to persist, settable only
 * through the constructor or serialization.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// Peers match the contract by this Name string as written, not by the class name, so the
    /// string must stay identical on both sides.
    /// </summary>
    [DataContract(Name = "MeausementRequest", Namespace = RalsaRoAPIConstants.Namespace)]
    public class MeasurementRequest
    {
        public MeasurementRequest(TimeSpan duration, SpectralProfile profile, RalsaRoUseCase useCase, bool persist)
        {
            Duration = duration;
            Profile = profile;
            UseCase = useCase;
            Persist = persist;
        }

        /// <summary>
        /// The Api initializer runs first, and the constructor then always overwrites it with its
        /// argument.
        /// </summary>
        [DataMember(Name = "UseCase")]
        public RalsaRoUseCase UseCase { get; private set; } = RalsaRoUseCase.Api;

        [DataMember(Name = "Duration")]
        public TimeSpan Duration { get; private set; }

        [DataMember(Name = "Profile")]
        public SpectralProfile Profile { get; private set; }

        [DataMember(Name = "Persist")]
        public bool Persist { get; private set; }
    }
}
