/*
 * Gives a ComponentCollection of Pattern items the root name PatternList for both data-contract
 * and XML serialization, adding no members.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Toolkit.Product
{
	[CollectionDataContract(Name = "PatternList")]
	[XmlRoot(ElementName = "PatternList")]
	public class PatternList : ComponentCollection<Pattern>
	{
	}
}
