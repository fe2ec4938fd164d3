/*
 * A change-log entry for an added item, recording a Type string and an Index alongside the shared
 * entry fields.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllProjects)]
	public class ProductAddItemChangeLogEntry : ProductChangeLogEntry
	{
        [DataMember] public string Type { get; set; }
        [DataMember] public int Index { get; set; }
	}
}
