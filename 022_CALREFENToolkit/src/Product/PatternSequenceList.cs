/*
 * Gives a ComponentCollection of PatternSequence items the root name PatternSequenceList for both
 * data-contract and XML serialization, adding no members.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Toolkit.Product
{
	[CollectionDataContract(Name = "PatternSequenceList")]
	[XmlRoot(ElementName = "PatternSequenceList")]
	public class PatternSequenceList : ComponentCollection<PatternSequence>
	{
	}
}
