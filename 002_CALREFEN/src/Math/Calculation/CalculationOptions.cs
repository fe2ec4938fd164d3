using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// A description of available calculation options for a calculation. e.g: LogK simple calc can be switch between two different calculation modes: 1. A+B 2. A-B
	/// </summary>
	[CollectionDataContract(Name = "CalculationOptions", ItemName = "Option")]
	[XmlRoot("CalculationOptions")]
	public class CalculationOptions : PropertyCollection, ICloneable<CalculationOptions>
	{
		/// <summary>
		/// Creates a new deep copy of the instance.
		/// </summary>
		/// <returns></returns>
		public CalculationOptions Clone()
		{
			// Each property is cloned, so changing the copy leaves the original options untouched.
			var result = new CalculationOptions();

			foreach (var property in this)
			{
				result.Add(property.Clone());
			}

			return result;
		}

		/// <summary>
		/// The explicit implementation routes the untyped ICloneable call to the typed deep copy.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
