/*
 * Reduces a spectrum input to its mean value, the wavelengths and values of its maximum and
 * minimum, and the differences between them. It can first resample the spectrum onto whole-number
 * wavelengths with Akima interpolation. OnCalculate fetches the spectrum, interpolates it if
 * InterpolateSpectrum is set, then passes the same spectrum to MeanCalculation and
 * MinMaxCalculation, each of which appends results for its enabled outputs. Every output starts
 * disabled, and value outputs take their unit label from the spectrum type.
 */
using System;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Interpolation;
using static CALREFEN.Math.Calculation.Statistic.StatisticCalculation.PropertyNames;

namespace CALREFEN.Math.Calculation.Statistic
{
	[Calculation("Statistic", "Spectral")]
	public class StatisticCalculation : CalculationBase
	{

		#region Properties

		/// <summary>
		/// Gets or sets InterpolateSpectrum.
		/// </summary>
		[Property("InterpolateSpectrum", "Interpolate Spectrum", "General", "If checked, the results will be calculated on an 1 nm interpolated spectrum.", false)]
		public bool InterpolateSpectrum { get; set; }

		#endregion

		private const string InputInfo = "Spectrum";
		private const string OutputMeanInfo = "Mean";
		private const string OutputMaxWavelengthInfo = "MaxWavelength";
		private const string OutputMaxValueInfo = "MaxValue";
		private const string OutputMinWavelengthInfo = "MinWavelength";
		private const string OutputMinValueInfo = "MinValue";
		private const string OutputMinMaxWavelengthDeltaInfo = "MinMaxWavelengthDelta";
		private const string OutputMinMaxValueDeltaInfo = "MinMaxValueDelta";

		protected override bool OnInit()
		{
			return true;
		}

		protected override void OnDeInit()
		{
		}

		protected override ModelCheckResult[] OnRefresh()
		{
			// Inputs and outputs are keyed by the plain names, and OnRefresh returns null rather
			// than an array of check results.
			AddInput(InputInfo, ResultType.Spectrum);

			AddOutput(OutputMeanInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMaxWavelengthInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMaxValueInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMinWavelengthInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMinValueInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMinMaxWavelengthDeltaInfo, ResultType.Double, string.Empty, enabled: false);
			AddOutput(OutputMinMaxValueDeltaInfo, ResultType.Double, string.Empty, enabled: false);
			return null;
		}

		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			var results = new ResultCollection();

			ISpectrumResult spectralResult = GetInput(inputs, Inputs[InputInfo]) as ISpectrumResult;
			// A missing or non-spectrum input yields an empty collection.
			if (spectralResult == null)
			{
				return results;
			}

			var spectrum = spectralResult.Value;
			if (InterpolateSpectrum)
			{
				// Convert.ToUInt32 rounds each end to the nearest integer (ties to even) and
				// throws OverflowException for negative values. Ends at 400.4 and 402.6 become 400
				// and 403, which gives the grid 400, 401, 402, 403.
				var start = Convert.ToUInt32(spectrum.StartWavelength);
				var end = Convert.ToUInt32(spectrum.EndWavelength);

				// A descending range is swapped so the grid always ascends.
				if (start > end)
				{
					var temp = start;
					start = end;
					end = temp;
				}

				var array = new double[(end - start) + 1];
				var i = 0;
				for (uint j = start; j <= end; j++)
				{
					array[i++] = j;
				}

				// From here on the interpolated spectrum replaces the original for all statistics,
				// while spectralResult still creates the results.
				spectrum = AkimaInterpolation.Calculate(spectrum, array);
			}

			MeanCalculation(spectralResult, results, spectrum);
			MinMaxCalculation(spectralResult, results, spectrum);

			return results;
		}

		private void MeanCalculation(ISpectrumResult spectralResult, ResultCollection results, Common.Data.Spectrum spectrum)
		{
			// Skips the summing when the mean output is disabled.
			if (!IsEnabled(OutputMeanInfo))
			{
				return;
			}

			var sumOfValues = 0.0d;
			var countOfValues = 0;
			// Averages every value of every row of Data; with no values the result stays 0.
			foreach (var line in spectrum.Data)
			{
				foreach (var data in line)
				{
					sumOfValues += data;
					++countOfValues;
				}
			}

			if (countOfValues > 0)
			{
				sumOfValues /= countOfValues;
			}

			var description = this.Outputs[OutputMeanInfo].Output.Clone();
			description.UnitLabel = spectrum.Type.GetUnitLabel();
			var result = spectralResult.CreateDoubleResult(description, sumOfValues);
			results.Add(result);
		}

		private void MinMaxCalculation(ISpectrumResult spectralResult, ResultCollection results, Common.Data.Spectrum spectrum)
		{
			var minWavelength = double.NaN;
			var maxWavelength = double.NaN;
			var minValue = double.NaN;
			var maxValue = double.NaN;

			// Position 1 of each index array is used as the column, and only row 0 of the
			// wavelength and value arrays is read. When an index is null or has fewer than two
			// entries, the matching wavelength and value stay NaN, and so do any deltas built from
			// them.
			var maxIndex = spectrum.GetMaxIndex();
			if (maxIndex != null && maxIndex.Length >= 2)
			{
				var wavelengthIndex = maxIndex[1];

				if (spectrum.WavelengthArray.Data[0].Length > wavelengthIndex)
				{
					maxWavelength = spectrum.WavelengthArray.Data[0][wavelengthIndex];
				}

				if (spectrum.Data[0].Length >= wavelengthIndex)
				{
					maxValue = spectrum.Data[0][wavelengthIndex];
				}
			}

			var minIndex = spectrum.GetMinIndex();
			if (minIndex != null && minIndex.Length >= 2)
			{
				var wavelengthIndex = minIndex[1];

				if (spectrum.WavelengthArray.Data[0].Length > wavelengthIndex)
				{
					minWavelength = spectrum.WavelengthArray.Data[0][wavelengthIndex];
				}

				if (spectrum.Data[0].Length >= wavelengthIndex)
				{
					minValue = spectrum.Data[0][wavelengthIndex];
				}
			}

			// Wavelength outputs keep the definition's label, while value outputs get the
			// spectrum's unit label.
			if (IsEnabled(OutputMaxWavelengthInfo))
			{
				var result = spectralResult.CreateDoubleResult(Outputs[OutputMaxWavelengthInfo].Output.Clone(), maxWavelength);
				results.Add(result);
			}

			if (IsEnabled(OutputMaxValueInfo))
			{
				var description = Outputs[OutputMaxValueInfo].Output.Clone();
				description.UnitLabel = spectrum.Type.GetUnitLabel();
				var result = spectralResult.CreateDoubleResult(description, maxValue);
				results.Add(result);
			}

			if (IsEnabled(OutputMinWavelengthInfo))
			{
				var result = spectralResult.CreateDoubleResult(Outputs[OutputMinWavelengthInfo].Output.Clone(), minWavelength);
				results.Add(result);
			}

			if (IsEnabled(OutputMinValueInfo))
			{
				var description = Outputs[OutputMinValueInfo].Output.Clone();
				description.UnitLabel = spectrum.Type.GetUnitLabel();
				var result = spectralResult.CreateDoubleResult(description, minValue);
				results.Add(result);
			}

			// The wavelength delta is made non-negative: a maximum at 450 and a minimum at 520
			// give 70.
			if (IsEnabled(OutputMinMaxWavelengthDeltaInfo))
			{
				var delta = maxWavelength - minWavelength;
				if (delta < 0)
				{
					delta *= -1;
				}

				var result = spectralResult.CreateDoubleResult(Outputs[OutputMinMaxWavelengthDeltaInfo].Output.Clone(), delta);
				results.Add(result);
			}

			if (IsEnabled(OutputMinMaxValueDeltaInfo))
			{
				var description = Outputs[OutputMinMaxValueDeltaInfo].Output.Clone();
				description.UnitLabel = spectrum.Type.GetUnitLabel();
				var result = spectralResult.CreateDoubleResult(description, maxValue - minValue);
				results.Add(result);
			}
		}

		public static class PropertyNames
		{
			/// <summary>
			/// nameof yields "InterpolateSpectrum", which matches the property name.
			/// </summary>
			public const string InterpolateSpectrum = nameof(InterpolateSpectrum);
		}
	}
}
