/*
 * Holds one outcome of an automatic integration time run: the integration time in milliseconds
 * found for one measurement channel type and spectral range, as a serializable data contract.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract(Name = "AutoIntegrationTimeAtomicResult")]
    [ReflectionKnownType]
    public class AutoIntegrationTimeAtomicResult
    {
        [DataMember] public SpectralMeasurementChannelType ChannelType { get; set; }
        [DataMember] public SpectralRange Range { get; set; }
        [DataMember] public double IntegrationTimeMs { get; set; }

        public AutoIntegrationTimeAtomicResult() { }
    }
}
