/*
 * Treats only DoubleTrend as a trend type and maps it to its scalar form, Double. Every other type
 * maps to Unknown.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
	public static class ResultTypeExtensions
	{
		public static Boolean IsTrendResultType(this ResultType resultType)
			=> resultType == ResultType.DoubleTrend;

		public static ResultType GetScalarType(this ResultType trendResultType)
			 => trendResultType == ResultType.DoubleTrend
				 ? ResultType.Double
				 : ResultType.Unknown;
	}
}
