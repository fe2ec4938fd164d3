using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A product change log entry describing a product item has been renamed.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductRenameItemChangeLogEntry : ProductChangeLogEntry
    {
        /// <summary>
        /// Gets or sets the new name.
        /// </summary>
        [DataMember]
        public string NewName { get; set; }
    }
}
