using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     Class holding all calculation of result settings
	/// </summary>
	[DataContract]
	[ReflectionKnownType(ReflectionScope.Architecture)]
	public class ProductCalculationSetting : ProductPart
	{
		#region Constructor

		/// <summary>
		///     <see cref="ProductCalculationSetting" />-Constructor
		/// </summary>
		public ProductCalculationSetting()
		{
			// Starts empty so GetOutputs works on a new instance without a null check.
			CalculationDescriptions = new CalculationDescriptionCollection();
		}

		/// <summary>
		///     <see cref="ProductCalculationSetting" />-Constructor
		/// </summary>
		/// <param name="descriptions">CalculationDescription-objects to add</param>
		public ProductCalculationSetting(IEnumerable<CalculationDescription> descriptions)
		{
			// The descriptions passed in are handed to the collection constructor; this class does
			// not copy or check them itself.
			CalculationDescriptions = new CalculationDescriptionCollection(descriptions);
		}

		#endregion

		#region Public Properties

		/// <summary>
		///     Gets or sets the list of result definitions for this product
		/// </summary>
		[XmlArray("CalculationDescriptions")]
		[XmlArrayItem("CalculationDescription")]
		[DataMember]
		public CalculationDescriptionCollection CalculationDescriptions { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		///     Gets all result definitions as a list
		/// </summary>
		/// <returns>Returns all result definitions as a list</returns>
		public List<OutputResultDefinition> GetOutputs()
		{
			// Builds a new flattened list on every call, ordered by calculation and then by output
			// order inside each calculation. It throws if CalculationDescriptions has been set to
			// null.
			return CalculationDescriptions.SelectMany(calculation => calculation.Outputs).ToList();
		}

		/// <summary>
		///     Gets the result output by name
		/// </summary>
		/// <param name="resultName">The name of the result</param>
		/// <returns>Returns the result output corresponding to the result name</returns>
		public OutputResultDefinition GetOutputByName(string resultName)
		{
			// Rebuilds the full output list on each lookup. If several outputs share a
			// ResultLabel, the first in GetOutputs order wins; if none matches, the result is
			// null.
			return GetOutputs().FirstOrDefault(o => o.Output.ResultLabel == resultName);
		}

		#endregion
	}
}
