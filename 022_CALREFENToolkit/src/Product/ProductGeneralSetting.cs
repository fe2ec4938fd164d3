using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// The general settings part of a product.
    /// </summary>
    [DataContract(Name = "ProductGeneralSetting")]
    [XmlRoot("ProductGeneralSetting")]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductGeneralSetting : ProductPart
    {
        /// <summary>
        /// Gets or sets the measurement system configurations.
        /// </summary>
        /// <value>The measurement system configurations.</value>
        [XmlElement("MeasurementSystemConfigurations")]
        [DataMember]
        public MeasurementSystemConfigurationList MeasurementSystemConfigurations { get; set; }
    }
}
