using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A product change log entry describing a simple property has been changed.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductSimplePropertyChangeLogEntry : ProductChangeLogEntry
    {
        /// <summary>
        /// The new value of the property has been changed to.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Number of intermediate steps
        /// </summary>
        [DataMember]
        public int IntermediateSteps { get; set; }
    }
}
