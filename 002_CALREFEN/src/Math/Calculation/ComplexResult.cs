using System;
using System.Numerics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// A result with complex value
	/// </summary>
	[DataContract()]
	public class ComplexResult : ResultBase<Complex>, IComplexResult
	{
		#region Implementation of IComplexResult
		/// <summary>
		/// This property is hidden from serialization; the data is stored through the base
		/// EvaluationData property.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public new ComplexEvaluationDescription EvaluationData
		{
			// If the stored description is not a ComplexEvaluationDescription, this returns null
			// instead of throwing.
			get { return base.EvaluationData as ComplexEvaluationDescription; }
			set { base.EvaluationData = value; }
		}
		#endregion

		/// <summary>
		/// Gets the type of the result
		/// </summary>
		public override ResultType ResultType => ResultType.Complex;

		/// <summary>
		/// Creates a new instance of a <see cref="Complex"/> result based on the specified value.
		/// </summary>
		/// <param name="value"></param>
		public ComplexResult(Complex value)
			: base(value)
		{
		}

		/// <summary>
		/// Creates a new instance of a <see cref="Complex"/> result based on the specified value and a valid description instance.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="description"></param>
		public ComplexResult(Complex value, ResultDescription description)
			: base(value, description)
		{
		}

		/// <summary>
		/// Creates a new instance of a <see cref="Complex"/> result based on the specified value and error.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="error"></param>
		public ComplexResult(Complex value, ToleranceLevel error)
			: base(value, error)
		{
		}

		/// <summary>
		/// Creates a new instance of a <see cref="Complex"/> result based on the specified value and a valid description instance and an error
		/// </summary>
		/// <param name="value"></param>
		/// <param name="description"></param>
		/// <param name="error"></param>
		public ComplexResult(Complex value, ResultDescription description, ToleranceLevel error)
			: base(value, description, error)
		{
		}
	}
}
