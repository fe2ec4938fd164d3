/*
 * Pairs an x and a y double result in one object, both set by the constructor.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Math.Interpolation;

namespace CALREFEN.Math.Calculation
{
	[DataContract]
	public class XYAggregateResult
	{
		public XYAggregateResult(IDoubleResult xResult, IDoubleResult yResult)
		{
			(XResult, YResult) = (xResult, yResult);
		}

		public IDoubleResult XResult { get; set; }
		public IDoubleResult YResult { get; set; }
	}
}
