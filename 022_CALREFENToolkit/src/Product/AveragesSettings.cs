/*
 * Holds a uint array serialized as "Averages" for both DataContract and XML.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product {
	[DataContract]
	public class AveragesSettings {
		[DataMember(Name = "Averages")]
		[XmlAttribute("Averages")]
		public uint[] Averages { get; set; }
	}
}
