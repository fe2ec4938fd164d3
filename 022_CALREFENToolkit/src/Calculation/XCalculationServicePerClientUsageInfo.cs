/*
 * Serializable data contract reporting one client's queue usage: its name, its number of enqueued
 * requests and their queued cost.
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
