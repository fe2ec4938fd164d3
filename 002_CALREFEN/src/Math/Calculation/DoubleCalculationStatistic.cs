using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Provides an implementation of the base <see cref="CalculationStatistic{TValue}"/> provided for <see cref="double"/>
	/// </summary>
	[Obsolete("jdoe: Wird offensichtlich nicht verwendet?")]
	public class DoubleCalculationStatistic : CalculationStatistic<double>
	{
		/// <summary>
		/// Create a new instance of a calculation statistic
		/// </summary>
		/// <param name="type"></param>
		public DoubleCalculationStatistic(CalculationType type) : base(type)
		{
			
		}

		/// <summary>
		/// Create a new instance of a calculation statistic and define preselected mean and variance
		/// </summary>
		/// <param name="type"></param>
		/// <param name="meanValue"></param>
		/// <param name="varianceValue"></param>
		public DoubleCalculationStatistic(CalculationType type, double meanValue, double varianceValue) : base(type, meanValue, varianceValue)
		{
		}

		/// <summary>
		/// Create a new instance of a calculation statistic and define preselected mean and variance, error
		/// </summary>
		/// <param name="type"></param>
		/// <param name="meanValue"></param>
		/// <param name="varianceValue"></param>
		/// <param name="error"></param>
		public DoubleCalculationStatistic(CalculationType type, double meanValue, double varianceValue, ToleranceLevel error) : base(type, meanValue, varianceValue, error)
		{
		}
	}
}
