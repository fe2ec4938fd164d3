/*
 * Serializable record of what the calculation service offers for one calculation index: whether it
 * may run concurrently, how many instances are available, and its estimated cost.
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
