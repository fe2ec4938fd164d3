/*
 * Holds the product's measurement system configurations and is serialized under the
 * ProductGeneralSetting name for both DataContract and XML.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract(Name = "ProductGeneralSetting")]
    [XmlRoot("ProductGeneralSetting")]
    [ReflectionKnownType(Common.Reflection.ReflectionScope.Global)]
    public class ProductGeneralSetting : ProductPart
    {
        [XmlElement("MeasurementSystemConfigurations")]
        [DataMember]
        public MeasurementSystemConfigurationList MeasurementSystemConfigurations { get; set; }
    }
}
