using System;
using CALREFEN.Common.Constants;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// A base class for calculation statistics (statistics of a calculation result object e.g DezResult, BSRResult etc.)
	/// </summary>
	/// <typeparam name="TValue">Represents the type of the base calculation</typeparam>
	[Obsolete("jdoe: Wird offensichtlich nicht verwendet?")]
	public abstract class CalculationStatistic<TValue> : IResultStatistic<TValue>
	{
		/// <summary>
		/// Overriden: Create a new instance of a calculation statistics
		/// </summary>
		/// <param name="type"></param>
		protected CalculationStatistic(CalculationType type)
		{
			// Type can only be set here; it is fixed for the object's lifetime.
			Type = type;
		}

		/// <summary>
		/// Create a new instance of a calculation statistic with preselected values
		/// </summary>
		/// <param name="type"></param>
		/// <param name="meanValue"></param>
		/// <param name="varianceValue"></param>
		protected CalculationStatistic(CalculationType type, TValue meanValue, TValue varianceValue)
			: this(type)
		{
			MeanValue = meanValue;
			VarianceValue = varianceValue;
		}

		/// <summary>
		/// Create a new instance of a calculation statistic with preselected values
		/// </summary>
		/// <param name="type"></param>
		/// <param name="meanValue"></param>
		/// <param name="varianceValue"></param>
		/// <param name="error"></param>
		protected CalculationStatistic(CalculationType type, TValue meanValue, TValue varianceValue,
			ToleranceLevel error)
			: this(type, meanValue, varianceValue)
		{
			// Without this overload Error keeps the default value of ToleranceLevel.
			Error = error;
		}

		#region Implementation of IResultStatistic

		/// <summary>
		/// Gets or sets an instance of the base class that represents the variance of the collected values
		/// </summary>
		public TValue VarianceValue { get; set; }

		/// <summary>
		/// Gets or sets an instance of the base class that represents the mean of the collected values
		/// </summary>
		public TValue MeanValue { get; set; }

		/// <summary>
		/// Gets or sets the statistics error
		/// </summary>
		public ToleranceLevel Error { get; set; }

		/// <summary>
		/// Gets the type of teh statistics 
		/// </summary>
		public CalculationType Type { get; private set; }


		/// <summary>
		/// The untyped interface members box the typed values, so callers that do not know TValue
		/// can still read them.
		/// </summary>
		object IResultStatistic.MeanValue => MeanValue;

		object IResultStatistic.VarianceValue => VarianceValue;

		#endregion
	}
}
