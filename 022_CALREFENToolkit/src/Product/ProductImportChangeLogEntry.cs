using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A product change log entry describing a product has been imported.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductImportChangeLogEntry : ProductChangeLogEntry
    {
        /// <summary>
        /// What has been imported.
        /// </summary>
        [DataMember]
        public string What { get; set; }
    }
}
