/*
 * A plain container for summary statistics: minimum, maximum, average, median, variance, first and
 * last value, and count. These sit alongside an evaluation description and a tolerance level, and
 * the container computes none of them itself.
 */
using System;
using CALREFEN.Common;
using ToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel;

namespace CALREFEN.Math.Calculation {
	public class ScalarStatisticsData {
		public NumericalEvaluationDescription EvaluationData { get; set; }
		public ToleranceLevel Error { get; set; }
		public Double Minimum { get; set; }
		public Double Maximum { get; set; }
		public Double Average { get; set; }
		public Double Median { get; set; }
		public Double Variance { get; set; }
		public Double First { get; set; }
		public Double Last { get; set; }
		public Int32 Count { get; set; }
	}
}
