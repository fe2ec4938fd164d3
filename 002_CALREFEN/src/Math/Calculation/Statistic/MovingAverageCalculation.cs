/*
 * Keeps a window of the last ElementCount valid double inputs and outputs their average and sample
 * standard deviation on every accepted input. OnCalculate appends to a
 * StatisticsCalculationResultBuffer under its SyncRoot, trims the oldest entries and recomputes
 * over the whole window. It then stores the OR of the buffered flags in _latestFlags, which
 * GetInputResultFlags adds to the base flags. OnInit must create the buffer first, and OnDeInit
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Collections;
using CALREFEN.Common.Reflection;
using CALREFEN.Babel;
using CALREFEN.Composables;
using static CALREFEN.Math.Calculation.Statistic.MovingAverageCalculation.PropertyNames;
using CALREFEN.Math.Calculation;


namespace CALREFEN.Math.Calculation.Statistic
{
	/// <summary>
	/// Calculates a mean (average) over the last N inputs.
	/// </summary>
	[Calculation("MovingAverage", "Other")]
	public class MovingAverageCalculation : CalculationBase
	{

		#region Properties

		#region ElementCount
		/// <summary>
		/// Gets or sets N (ElementCount). Number of elements for the average calculation
		/// </summary>
		[Property("ElementCount", "Number of elements", "General", "The number of elements to use for the average calculation.", 50)]
		public int ElementCount { get; set; }
		#endregion

		/// <summary>
		/// Reports that it cannot execute concurrently; each call changes the buffer and
		/// _latestFlags.
		/// </summary>
		public override bool CanExecuteConcurrently => false;
		#endregion

		#region RESULT NAMES
		private const string InputInfo = "Value";
		private const string AverageResult = "Average";
		private const string StandardDeviationResult = "StandardDeviation";

		#endregion

		private StatisticsCalculationResultBuffer _buffer;
		private ResultFlags _latestFlags;

		protected override bool OnInit()
		{
			_buffer = StatisticsCalculationResultBuffer.Create();
			return true;
		}

		protected override void OnDeInit()
		{
			_buffer?.Dispose();
			_buffer = null;
			_latestFlags = ResultFlags.None;
		}

		protected override ModelCheckResult[] OnRefresh()
		{
			List<ModelCheckResult> refreshResults = new List<ModelCheckResult>();
			// Only reported. With a count of zero or less, OnCalculate trims the buffer empty,
			// which gives an average of NaN (0 / 0) and a standard deviation of 0.
			if (ElementCount <= 0)
			{
				refreshResults.Add(this.CreateRefreshResult("Number of elements to average must be higher than zero.".Localize(), "ElementCount"));
			}

			AddInput(InputInfo.ToLocalizableText(), ResultType.Double);

			AddOutput(AverageResult.ToLocalizableText(), ResultType.Double, AverageResult.ToLocalizableText());
			// Standard deviation starts disabled; both outputs are grouped under the Average
			// label.
			AddOutput(StandardDeviationResult.ToLocalizableText(), ResultType.Double, AverageResult.ToLocalizableText(), enabled: false);
			return refreshResults.ToArray();
		}

		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			var outputResults = new ResultCollection();

			var doubleInput = inputs.OfType<IDoubleResult>().FirstOrDefault();
			// Missing, NotEnoughData or NaN input returns an empty collection and leaves the
			// buffer and _latestFlags unchanged.
			if (doubleInput == null || doubleInput.Error == ToleranceLevel.NotEnoughData || double.IsNaN(doubleInput.Value))
			{
				return outputResults;
			}

			lock (_buffer.SyncRoot)
			{
				var cycleInformation = ReflectionHelper.GetPropertyValue(doubleInput, "CycleInformation");
				var cycleTimestamp = (DateTime)((cycleInformation != null ? ReflectionHelper.GetPropertyValue(cycleInformation, "TimeStamp") : null) ?? doubleInput.TimeStamp);
				
				_buffer.AddResult(cycleTimestamp, doubleInput.Value, doubleInput.ResultFlags);
				while (_buffer.Count > ElementCount)
				{
					_buffer.RemoveFirstResult();
				}

				var values = _buffer.Values;
				var count = (double)values.Count;
				var average = values.Sum() / count;
				// Sample variance divides by n - 1: values 1 and 3 give average 2, variance (1 +
				// 1) / 1 = 2 and standard deviation about 1.414.
				var variance = count > 1 ? values.Sum(elem => System.Math.Pow(elem - average, 2)) / (count - 1) : 0;
				var stdDev = System.Math.Sqrt(variance);

				var avgOutput = Outputs[AverageResult.ToLocalizableText()];
				var stdDevOutput = Outputs[StandardDeviationResult.ToLocalizableText()];

				if (avgOutput.IsEnabled)
				{
					outputResults.Add(doubleInput.CreateDoubleResult(avgOutput.Output, average));
				}

				if (stdDevOutput.IsEnabled)
				{
					outputResults.Add(doubleInput.CreateDoubleResult(stdDevOutput.Output, stdDev));
				}

				// The buffered flags are ORed as they are, without the masking and shifting used
				// by the accumulating calculation.
				_latestFlags = _buffer.Flags.Aggregate(ResultFlags.None, (x, a) => x | a);

				return outputResults;
			}
		}

		protected override ResultFlags GetInputResultFlags(ResultCollection inputs)
		{
			// Adds the window's flags to the flags the base derives from the inputs.
			return base.GetInputResultFlags(inputs) | _latestFlags;
		}

		public static class PropertyNames
		{
			public const string ElementCountName = "ElementCount";
		}
	}
}
