using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A product change log entry describing a product item has been removed.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductRemoveItemChangeLogEntry : ProductChangeLogEntry
    {
    }
}
