using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     Class holding all renderer settings = measurement channels
	/// </summary>
	[DataContract(Name = "ProductChannelsSetting")]
	[XmlRoot("ProductChannelsSetting")]
	[ReflectionKnownType(ReflectionScope.Architecture)]
	public class ProductChannelsSetting : ProductPart
	{
		#region Public Properties

		/// <summary>
		///     Gets or sets the list of measurement channels this product holds
		/// </summary>
		[XmlElement("MeasurementChannelConfigurations")]
		[DataMember]
		public MeasurementChannelConfigurationList MeasurementChannelConfigurations { get; set; }

		#endregion
	}
}
