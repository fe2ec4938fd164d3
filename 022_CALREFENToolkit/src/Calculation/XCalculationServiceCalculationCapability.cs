/*
 * Serializable data contract describing the calculation at CalculationIndex: whether it can run
 * concurrently, how many instances are available, and its estimated cost. It carries the
 * ReflectionKnownType attribute.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Calculation
{
   [DataContract]
   [ReflectionKnownType]
	public class XCalculationServiceCalculationCapability
	{
		[DataMember]
		public int CalculationIndex { get; set; }

      [DataMember]
      public bool CanExecuteConcurrently { get; set; }

      [DataMember]
      public int NumberOfInstancesAvailable { get; set; }

      [DataMember]
      public int EstimatedCost { get; set; }
   }
}
