/*
 * Collection of channel configurations whose serialized name is fixed to
 * MeasurementChannelConfigurationList for both data contract and XML serialization.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    [CollectionDataContract(Name = "MeasurementChannelConfigurationList")]
    [XmlRoot("MeasurementChannelConfigurationList")]
    public class MeasurementChannelConfigurationList : ComponentCollection<MeasurementChannelConfiguration>
    {
    }
}
