/*
 * A product part holding a collection of calculation descriptions, with lookup of their output
 * result definitions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product
{
	[DataContract]
    [ReflectionKnownType(ReflectionScope.AllProjects)]
    public class ProductCalculationSetting : ProductPart
	{
		public ProductCalculationSetting() {
			CalculationDescriptions = new CalculationDescriptionCollection();
		}
		public ProductCalculationSetting(IEnumerable<CalculationDescription> descriptions) {
			CalculationDescriptions = new CalculationDescriptionCollection(descriptions);
		}

		[DataMember]
        [XmlArray("CalculationDescriptions")]
        [XmlArrayItem("CalculationDescription")]
        public CalculationDescriptionCollection CalculationDescriptions { get; set; }

        /// <summary>
        /// Flattens the outputs of every description, in collection order, into a new list on each
        /// call.
        /// </summary>
        public List<OutputResultDefinition> GetOutputs() {
            return CalculationDescriptions.SelectMany(calculation => calculation.Outputs).ToList();
        }
        /// <summary>
        /// Returns the first output whose ResultLabel exactly equals resultName, or null if none
        /// does; it rebuilds the full list through GetOutputs on every call.
        /// </summary>
        public OutputResultDefinition GetOutputByName(string resultName) {
            return GetOutputs().FirstOrDefault(o => o.Output.ResultLabel == resultName);
        }
	}
}
