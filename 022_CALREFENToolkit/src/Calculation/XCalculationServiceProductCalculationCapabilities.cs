/*
 * Serializable data contract giving a client ID and limits on clients, parallelism and enqueued
 * requests per client, plus one capability entry per calculation.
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
      /// Defaults to an empty array, so a freshly constructed instance has a non-null array to
      /// iterate.
      /// </summary>
      [DataMember]
      public XCalculationServiceCalculationCapability[] CalculationCapabilities { get; set; } = new XCalculationServiceCalculationCapability[0];
   }
}
