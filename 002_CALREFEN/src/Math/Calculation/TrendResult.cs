/*
 * Wraps a Trend value as a result whose ResultType is DoubleTrend; the four constructors pass the
 * value, description and tolerance level through to ResultBase.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
	[DataContract]
	[ReflectionKnownType]
	public class TrendResult : ResultBase<Trend>, ITrendResult
	{

		public TrendResult(Trend value) : base(value) {}
		public TrendResult(Trend value, ResultDescription description) : base(value, description){}
		public TrendResult(Trend value, ToleranceLevel error) : base(value, error) {}
		public TrendResult(Trend value, ResultDescription description, ToleranceLevel error) : base(value, description, error) {}


		public override ResultType ResultType { get { return ResultType.DoubleTrend; } }
	}
}
