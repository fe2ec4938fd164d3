/*
 * Keeps a rolling window of double inputs and reports minimum, maximum, average, sample variance,
 * standard deviation, median, first, last and count over it. OnCalculate takes the first double
 * input, appends it with its cycle timestamp and flags to a StatisticsCalculationResultBuffer,
 * trims the oldest entries down to ItemCountCustom and hands off to Calculate, which builds the
 * enabled outputs. The buffer, the latest input and the aggregated flags are fields shared by
 * OnCalculate, Calculate and Reset, so both entry points lock the buffer's SyncRoot. OnInit must
 * create the buffer before any calculation or reset, and OnDeInit disposes it.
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
using static CALREFEN.Math.Calculation.Statistic.AccumulatingStatisticsCalculation.PropertyNames;
using CALREFEN.Math.Calculation;


namespace CALREFEN.Math.Calculation.Statistic
{
	[Calculation("AccumulatingStatistics", "Other")]
	[ReflectionKnownType(typeof(CalculationMoments))]
	public class AccumulatingStatisticsCalculation : CalculationBase, ICalculationReset
	{
		#region Properties

		#region CalculationMoment
		/// <summary>
		/// Gets or sets CalculationMoment. Sets when calculations are performed.
		/// </summary>
		[Property("CalculationMoment", "Sets the moment for the calculation", "General", "...", CalculationMoments.EndOfCycle)]
		public CalculationMoments CalculationMoment { get; set; }
		#endregion

		#region ItemCountCustom
		/// <summary>
		/// Gets or sets N (ItemCountCustom). CustomItemCount
		/// </summary>
		[Property("ItemCountCustom", "Number of elements", "General", "The number of elements to use for the average calculation.", 50)]
		public int ItemCountCustom { get; set; }
		#endregion

		/// <summary>
		/// Fixed at true, and the setter discards assignments; OnCalculate has its own branch for
		/// NaN and NotEnoughData input.
		/// </summary>
		public override bool MayCalculateResultFromInvalidInput
		{
			get => true;
			set { }
		}

		/// <summary>
		/// True because OnCalculate and Calculate call ApplyInputResultFlags on their results
		/// themselves.
		/// </summary>
		protected override bool AssignsInputResultFlagsInOnCalculate => true;

		#endregion

		/// <summary>
		/// Window of accepted values with parallel timestamps and flags; created in OnInit, emptied
		/// by Reset, disposed in OnDeInit.
		/// </summary>
		private StatisticsCalculationResultBuffer _buffer;
		/// <summary>
		/// Most recent double input; Calculate uses it to create every output result, also when
		/// Reset calls Calculate.
		/// </summary>
		private IDoubleResult _doubleInput;
		/// <summary>
		/// OR of all buffered input flags, already masked and shifted; applied to the statistics
		/// outputs in Calculate.
		/// </summary>
		private ResultFlags _latestFlags;

		/// <summary>
		/// Upper bound checked in OnRefresh: values above it are reported, and 100000 itself is
		/// accepted.
		/// </summary>
		private const int MaxCount = 100000;
		private const int DefaultCount = 50;

		/// <summary>
		/// Input flags are cut to their low byte and moved up one byte before being applied to
		/// outputs, so input flags 0x05 become 0x0500 and bits above 0xFF are dropped.
		/// </summary>
		private const ResultFlags InputFlagsMask = (ResultFlags)0xFF;
		private const int InputFlagsOffset = 8;

		#region RESULTNAMES
		public const string InputInfo = "Value";

		public const string MinResult = "Minimum";
		public const string MaxResult = "Maximum";
		public const string AvgResult = "Average";
		public const string VarResult = "Variance";
		public const string StdDevResult = "StandardDeviation";
		public const string MedResult = "Median";
		public const string FirstResult = "First";
		public const string LastResult = "Last";
		public const string CountResult = "Product_Calculation_AccumulatingStatisticsResultCount";
		#endregion

		#region public methods

		protected override bool OnInit()
		{
			_buffer = StatisticsCalculationResultBuffer.Create();
			return true;
		}

		protected override void OnDeInit()
		{
			_buffer?.Dispose();
			_buffer = null;
			_doubleInput = null;
			_latestFlags = ResultFlags.None;
		}

		protected override ModelCheckResult[] OnRefresh()
		{
			List<ModelCheckResult> refreshResults = new List<ModelCheckResult>();
			// Invalid counts are only reported as model check results; the inputs and outputs are
			// still declared below.
			if (ItemCountCustom <= 0)
			{
				refreshResults.Add(this.CreateRefreshResult("Number of elements must be higher than zero.".Localize(), "ItemCountCustom"));
			}
			if (ItemCountCustom > MaxCount)
			{
				refreshResults.Add(this.CreateRefreshResult(string.Format("Number of elements must be lesser than {0}.", MaxCount).Localize(), "ItemCountCustom"));
			}

			AddInput(InputInfo.ToLocalizableText(), ResultType.Double);

			AddOutput(MinResult.ToLocalizableText(), ResultType.Double, "General");
			AddOutput(MaxResult.ToLocalizableText(), ResultType.Double, "General");
			AddOutput(AvgResult.ToLocalizableText(), ResultType.Double, "General");
			// Variance, standard deviation, median, first and last start disabled; minimum,
			// maximum, average and count start enabled.
			AddOutput(VarResult.ToLocalizableText(), ResultType.Double, "General", enabled: false);
			AddOutput(StdDevResult.ToLocalizableText(), ResultType.Double, "General", enabled: false);
			AddOutput(MedResult.ToLocalizableText(), ResultType.Double, "General", enabled: false);
			AddOutput(FirstResult.ToLocalizableText(), ResultType.Double, "General", enabled: false);
			AddOutput(LastResult.ToLocalizableText(), ResultType.Double, "General", enabled: false);
			AddOutput(CountResult.ToLocalizableText(), ResultType.Double, "General");

			return refreshResults.ToArray();
		}

		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			// Read once so that trimming and the full-window test below use the same value within
			// this call.
			var maxCount = ItemCountCustom;

			_doubleInput = inputs.OfType<IDoubleResult>().FirstOrDefault();
			if (_doubleInput == null)
			{
				// Without a double input nothing is produced.
				return null;
			}


			// Invalid input is never added to the buffer, so it neither displaces valid values nor
			// counts toward a full window.
			if (_doubleInput.Error == ToleranceLevel.NotEnoughData || double.IsNaN(_doubleInput.Value))
			{
				// Under the enum's default moment no result is returned. Any other moment returns
				// NaN with NotEnoughData for every enabled output, flagged with the current
				// input's shifted flags.
				if (CalculationMoment != default(CalculationMoments))
				{
					// Do not calculate statistics (_buffer.Apply(...).Calculate()) 
					// but output invalid data.
					var invalidOutputResults = new ResultCollection();
					foreach (var enabledOuput in Outputs.Where(x => x.IsEnabled))
					{
						var invalidResult = inputs[0].CreateDoubleResult(enabledOuput.Output.Clone(), double.NaN);
						invalidResult.Error = ToleranceLevel.NotEnoughData;
						ApplyInputResultFlags(invalidResult, (ResultFlags)((int)(_doubleInput.ResultFlags & InputFlagsMask) << InputFlagsOffset));
						invalidOutputResults.Add(invalidResult);
					}
					return invalidOutputResults;
				}
				else
				{
					return null; // no outputs (outputs are updated only when an output is produced)
				}
			}

			lock (_buffer.SyncRoot)
			{
				// Reads the timestamp by reflection: the cycle's TimeStamp if the input has a
				// non-null CycleInformation carrying one, otherwise the input's own TimeStamp.
				// RemoveCycleFromBuffers later matches against this stored value.
				var cycleInformation = ReflectionHelper.GetPropertyValue(_doubleInput, "CycleInformation");
				var cycleTimestamp = (DateTime)((cycleInformation != null ? ReflectionHelper.GetPropertyValue(cycleInformation, "TimeStamp") : null) ?? _doubleInput.TimeStamp);

				_buffer.AddResult(cycleTimestamp, _doubleInput.Value, _doubleInput.ResultFlags);
				// Drops the oldest entries so the window holds at most maxCount values; after
				// ItemCountCustom is lowered, several entries go at once.
				while (_buffer.Count > maxCount)
				{
					_buffer.RemoveFirstResult();
				}
				_latestFlags = (ResultFlags)((int)(_buffer.Flags.Aggregate(ResultFlags.None, (x, a) => x | a) & InputFlagsMask) << InputFlagsOffset);
				// Outputs are produced on every call under Always, otherwise only when the window
				// is exactly full. With ItemCountCustom 3, the first two valid inputs give an
				// empty collection, and the third and every later one give outputs, since trimming
				// keeps the count at 3.
				return Calculate(CalculationMoment == CalculationMoments.Always || _buffer.Count == maxCount);
			}
		}

		/// <summary>
		/// Builds the enabled statistics from the buffer, so callers must hold SyncRoot. With
		/// outputsEnabled false nothing is added and an empty collection comes back.
		/// </summary>
		private ResultCollection Calculate(bool outputsEnabled)
		{
			var outputResults = new ResultCollection();

			var count = _buffer.Count;
			// An empty buffer, for example on a Reset right after another Reset, yields an empty
			// collection.
			if (count == 0)
			{
				return outputResults;
			}

			var minOutputDefinition = Outputs[MinResult.ToLocalizableText()];
			var maxOutputDefinition = Outputs[MaxResult.ToLocalizableText()];
			var medOutputDefinition = Outputs[MedResult.ToLocalizableText()];

			var values = _buffer.Values;
			var flags = _buffer.Flags;

			// MinMaxMedian runs only when at least one of its three outputs is enabled.
			if (outputsEnabled && (medOutputDefinition.IsEnabled || minOutputDefinition.IsEnabled || maxOutputDefinition.IsEnabled))
			{
				StatisticsExtensions.MinMaxMedian(values, out double minValue, out double maxValue, out double medValue);

				if (medOutputDefinition.IsEnabled)
				{
					outputResults.Add(_doubleInput.CreateDoubleResult(medOutputDefinition.Output, medValue));
				}

				if (minOutputDefinition.IsEnabled)
				{
					outputResults.Add(_doubleInput.CreateDoubleResult(minOutputDefinition.Output, minValue));
				}

				if (maxOutputDefinition.IsEnabled)
				{
					outputResults.Add(_doubleInput.CreateDoubleResult(maxOutputDefinition.Output, maxValue));
				}
			}


			// Average and sample variance over the window: values 2, 4 and 6 give average 4,
			// variance (4 + 0 + 4) / 2 = 4 and standard deviation 2. A single value gives variance
			// 0.
			var avg = values.Sum() / values.Count;
			var avgOutputDefinition = Outputs[AvgResult.ToLocalizableText()];
			if (outputsEnabled && avgOutputDefinition.IsEnabled)
			{
				outputResults.Add(_doubleInput.CreateDoubleResult(avgOutputDefinition.Output, avg));
			}

			var variance = values.Count > 1 ? values.Sum(elem => System.Math.Pow(elem - avg, 2)) / (values.Count - 1) : 0;
			var varOutputDefinition = Outputs[VarResult.ToLocalizableText()];
			if (outputsEnabled && varOutputDefinition.IsEnabled)
			{
				outputResults.Add(_doubleInput.CreateDoubleResult(varOutputDefinition.Output, variance));
			}

			var stdDev = System.Math.Sqrt(variance);
			var stdDevOutputDefinition = Outputs[StdDevResult.ToLocalizableText()];
			if (outputsEnabled && stdDevOutputDefinition.IsEnabled)
			{
				outputResults.Add(_doubleInput.CreateDoubleResult(stdDevOutputDefinition.Output, stdDev));
			}

			// Only the results added so far get the aggregated flags: median, minimum, maximum,
			// average, variance and standard deviation. First, last and count are added
			// afterwards.
			if (outputResults.Any())
			{
				// Apply flags from inputs to all (!) outputs. Actually the flags from each calculated result should be used.
				foreach (var r in outputResults)
				{
					ApplyInputResultFlags(r, _latestFlags);
				}
			}

			var firstOutputDefinition = Outputs[FirstResult.ToLocalizableText()];
			if (outputsEnabled && firstOutputDefinition.IsEnabled)
			{
				outputResults.Add(_doubleInput.CreateDoubleResult(firstOutputDefinition.Output, values.First()));
				// First and last outputs carry the flags of their own buffer entry, masked and
				// shifted the same way.
				var firstFlags = (ResultFlags)((int)(flags.First() & InputFlagsMask) << InputFlagsOffset);
				ApplyInputResultFlags(outputResults.Last(), firstFlags);
			}

			var lastOutputDefinition = Outputs[LastResult.ToLocalizableText()];
			if (outputsEnabled && lastOutputDefinition.IsEnabled)
			{
				outputResults.Add(_doubleInput.CreateDoubleResult(lastOutputDefinition.Output, values.Last()));
				var lastFlags = (ResultFlags)((int)(flags.Last() & InputFlagsMask) << InputFlagsOffset);
				ApplyInputResultFlags(outputResults.Last(), lastFlags);
			}

			var countOutputDefinition = Outputs[CountResult.ToLocalizableText()];
			if (outputsEnabled && countOutputDefinition.IsEnabled)
			{
				// Count is added after the flag loop, so no input flags are applied to it here.
				outputResults.Add(_doubleInput.CreateDoubleResult(countOutputDefinition.Output, values.Count));
			}

			return outputResults;
		}

		/// <summary>
		/// Emits the statistics of the current window regardless of CalculationMoment or fill
		/// level, then empties the buffer so the next window starts fresh. Both steps run under one
		/// lock, so no input can land between them.
		/// </summary>
		public ResultCollection Reset()
		{
			lock (_buffer.SyncRoot)
			{
				var previousResults = Calculate(true);
				_buffer.Clear();
				return previousResults;
			}
		}

		#endregion

		/// <summary>
		/// Property name strings, imported statically at the top of the file.
		/// </summary>
		public static class PropertyNames
		{
			public const string CalculationMomentPropertyName = "CalculationMoment";
			public const string ItemCountCustomName = "ItemCountCustom";
		}
	}
}
