/*
 * Base for result definitions that holds the ResultDescription both serializers store as Output.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract(Name = "ResultDefinition")]
    [XmlRoot("ResultDefinition")]
    public abstract class ResultDefinitionBase
    {
        [DataMember(Name = "Output")]
        [XmlElement("Output")]
        public ResultDescription Output { get; set; }
    }
}
