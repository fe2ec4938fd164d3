/*
 * Serializable set of limits the calculation service offers a client: client count, degree of
 * parallelism and queued requests per client, plus capabilities per calculation.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Calculation
{
    [DataContract]
    [ReflectionKnownType]
    public class XCalculationServiceProductCalculationCapabilities
    {
        [DataMember]
        public Guid ClientId { get; set; }

        [DataMember]
        public int MaxNumberOfClients { get; set; }

        [DataMember]
        public int MaxDegreeOfParallelism { get; set; }

        [DataMember]
        public int MaxNumberOfEnqueuedRequestsPerClient { get; set; }

        /// <summary>
        /// A new instance starts with an empty array rather than null; property initializers do not
        /// run during DataContract deserialization, so data lacking this member leaves it null.
        /// </summary>
        [DataMember]
        public XCalculationServiceCalculationCapability[] CalculationCapabilities { get; set; } = new XCalculationServiceCalculationCapability[0];
    }
}
