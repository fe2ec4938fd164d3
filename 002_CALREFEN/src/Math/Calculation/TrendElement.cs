/*
 * Serializable trend samples. A base holds the timestamp, tolerance, flags and an untyped
 * evaluation description and payload; a generic layer types the payload; and a double variant is
 * built from an IDoubleResult and adds Label and PositionMm.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
	[DataContract]
	[KnownType(typeof(DoubleTrendElement))]
	public abstract class TrendElement
	{

		#region Timestamp
		[DataMember]
		public DateTime Timestamp { get; set; }
		#endregion

		#region Tolerance
		[DataMember]
		public Common.Constants.ToleranceLevel Tolerance { get; set; }
		#endregion

		#region ResultFlags
		[DataMember]
		public ResultFlags ResultFlags { get; set; }
		#endregion

		#region EvaluationData
		/// <summary>
		/// Not serialized here; DoubleTrendElement exposes it typed with its own DataMember.
		/// </summary>
		[IgnoreDataMember]
		public EvaluationDescription EvaluationData { get; set; }
		#endregion

		#region Data
		[IgnoreDataMember]
		public Object Data { get; set; }
		#endregion

	}

	[DataContract]
	public abstract class TrendElement<TType> : TrendElement
	{
		#region Data
		/// <summary>
		/// Hides the base Data with a typed, serialized view over the same stored object.
		/// </summary>
		[DataMember]
		public new TType Data
		{
			get { return (TType)base.Data; }
			set { base.Data = value; }
		}
		#endregion
	}

	[DataContract]
	public class DoubleTrendElement : TrendElement<Double>
	{
		public DoubleTrendElement()
		{

		}
		/// <summary>
		/// Copies the timestamp, error, evaluation data, value and flags; Label and PositionMm keep
		/// their defaults.
		/// </summary>
		public DoubleTrendElement(IDoubleResult result)
		{
			Timestamp = result.TimeStamp;
			Tolerance = result.Error;
			EvaluationData = result.EvaluationData;
			Data = result.Value;
			this.ResultFlags = result.ResultFlags;
		}

		#region EvaluationData
		[DataMember]
		public new NumericalEvaluationDescription EvaluationData
		{
			get { return base.EvaluationData as NumericalEvaluationDescription; }
			set { base.EvaluationData = value; }
		}
		#endregion

		#region Label
		[DataMember]
		public String Label { get; set; }
		#endregion

		#region PositionMm
		[DataMember]
		public Double PositionMm { get; set; }
		#endregion
	}
}
