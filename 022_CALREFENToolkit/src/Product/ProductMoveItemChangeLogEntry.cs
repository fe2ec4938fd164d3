using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A product change log entry describing a product item has been moved within an item list.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductMoveItemChangeLogEntry : ProductChangeLogEntry
    {
        /// <summary>
        /// The index where the item has been moved to.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// A parameterless constructor is kept for serializers that create the entry before filling
        /// in its members.
        /// </summary>
        public ProductMoveItemChangeLogEntry()
        {
        }
    }
}
