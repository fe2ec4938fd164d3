/*
 * A product part holding the measurement channel and device configuration lists.
 * DeviceConfigurations starts as an empty list through its initializer, while
 * MeasurementChannelConfigurations starts as null, and data-contract deserialization bypasses the
 * initializer.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract(Name="ProductChannelsSetting")]
    [XmlRoot("ProductChannelsSetting")]
    [ReflectionKnownType(ReflectionScope.AllProjects)]
    public class ProductChannelsSetting : ProductPart
    {
        [XmlElement("MeasurementChannelConfigurations")]
        [DataMember]
        public MeasurementChannelConfigurationList MeasurementChannelConfigurations { get; set; }

        [XmlElement("DeviceConfigurations")]
        [DataMember]
        public DeviceConfigurationList DeviceConfigurations { get; set; } = new DeviceConfigurationList();
    }
}
