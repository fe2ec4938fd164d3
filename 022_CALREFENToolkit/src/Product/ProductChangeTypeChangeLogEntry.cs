/*
 * A change-log entry for a type change, adding the NewType string to the shared entry fields.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllProjects)]
	public class ProductChangeTypeChangeLogEntry : ProductChangeLogEntry
	{
        [DataMember] public string NewType { get; set; }
	}
}
