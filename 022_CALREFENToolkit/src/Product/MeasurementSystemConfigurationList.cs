/*
 * Collection of measurement system configurations serialized under the fixed name
 * MeasurementSystemConfigurationList by both data contract and XML serialization.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    [CollectionDataContract(Name = "MeasurementSystemConfigurationList")]
    [XmlRoot("MeasurementSystemConfigurationList")]
    public class MeasurementSystemConfigurationList : ComponentCollection<MeasurementSystemConfiguration>
    {
    }
}
