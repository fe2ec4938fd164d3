using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Represents a info object to describe the content of a result that is part of a calculation result description.
	/// Describes the characteristics of a constant value
	/// </summary>
	[DataContract]
	[KnownType(typeof(NamedByteData))]
	[XmlInclude(typeof(NamedByteData))]
	public class ConstantResultDescription : ResultDescription
	{
		/// <summary>
		/// Gets or sets the labal of the value
		/// </summary>
		[DataMember(Name = "Data")]
		[XmlElement("Data")]
		public object Data { get; set; }

		/// <summary>
		/// Create a new instance of teh result description
		/// </summary>
		public ConstantResultDescription()
		{
			// Each new description gets a fresh id; Clone copies this id back, so a clone refers
			// to the same result.
			ResultID = Guid.NewGuid();
		}

		/// <summary>
		/// Create a deep copy of the instance
		/// </summary>
		/// <returns></returns>
		public override ResultDescription Clone()
		{
			// Data and the Guid values are copied by reference. Inputs gets its own list, and a
			// null Inputs becomes an empty list in the copy.
			return new ConstantResultDescription()
			{
				CalculationName = CalculationName,
				CustomLabel = CustomLabel,
				Data = Data,
				ResultCategory = ResultCategory,
				ResultID = ResultID,
				ResultType = ResultType,
				ResultLabel = ResultLabel,
				TrendID = TrendID,
				UnitLabel = UnitLabel,
				GlobalResultId = GlobalResultId,
				Inputs = Inputs == null ? new List<Guid>() : new List<Guid>(Inputs),
				ResultTypeExtendedInfo = ResultTypeExtendedInfo != null ? ResultTypeExtendedInfo.Clone() : null
			};
		}
	}
}
