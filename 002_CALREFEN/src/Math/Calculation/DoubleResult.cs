using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// A result with double value
	/// </summary>
	[DataContract]
	public class DoubleResult : ResultBase<double>, IDoubleResult
	{
		#region Implementation of IDoubleResult
		/// <summary>
		/// This property is hidden from serialization; the data is stored through the base
		/// EvaluationData property.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public new NumericalEvaluationDescription EvaluationData
		{
			// If the stored description is another subtype, this returns null instead of throwing.
			get { return base.EvaluationData as NumericalEvaluationDescription; }
			set { base.EvaluationData = value; }
		}
		#endregion

		/// <summary>
		/// Gets the type of the result
		/// </summary>
		public override ResultType ResultType => ResultType.Double;

		/// <summary>
		/// Creates a new instance of a double result based on the specified value.
		/// </summary>
		/// <param name="value"></param>
		public DoubleResult(double value)
			: base(value)
		{
		}

		/// <summary>
		/// Creates a new instance of a double result based on the specified value and a valid description instance.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="description"></param>
		public DoubleResult(double value, ResultDescription description)
			: base(value, description)
		{
		}

		/// <summary>
		/// Creates a new instance of a double result based on the specified value and error.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="error"></param>
		public DoubleResult(double value, ToleranceLevel error)
			: base(value, error)
		{
		}

		/// <summary>
		/// Creates a new instance of a double result based on the specified value and a valid description instance and an error
		/// </summary>
		/// <param name="value"></param>
		/// <param name="description"></param>
		/// <param name="error"></param>
		public DoubleResult(double value, ResultDescription description, ToleranceLevel error)
			: base(value, description, error)
		{
		}
	}
}
