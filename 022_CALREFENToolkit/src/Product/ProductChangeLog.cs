/*
 * A container for a product's change-log entries. LastChangeId has no DataMember, so data-contract
 * serialization skips it, and Entries stays null until it is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [XmlRoot("ProductChangeLog")]
    [DataContract(Name="ProductChangeLog")]
    [ReflectionKnownType(ReflectionScope.AllProjects)]
	public class ProductChangeLog
	{
	    public long LastChangeId { get; set; }

        [DataMember(Name = "Entries")]
	    [XmlArray("Entries")]
        [XmlArrayItem("Entry")]
        public List<ProductChangeLogEntry> Entries { get; set; }
	}
}
