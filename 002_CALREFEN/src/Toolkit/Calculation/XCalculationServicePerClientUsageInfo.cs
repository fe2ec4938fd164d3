/*
 * Serializable snapshot of one client's load on the calculation service: the client name, how many
 * requests it has queued, and their queued cost.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Calculation
{
    [DataContract]
    [ReflectionKnownType]
    public class XCalculationServicePerClientUsageInfo
    {
        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public int NumberOfEnqueuedRequests { get; set; }

        [DataMember]
        public long QueuedCost { get; set; }
    }
}
