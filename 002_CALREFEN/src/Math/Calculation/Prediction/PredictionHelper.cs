using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation.Prediction.Constants;
using CALREFEN.Math.Interpolation;
using System;

namespace CALREFEN.Math.Calculation.Prediction
{
	/// <summary>
	/// Helpers for prediction-algorithms.
	/// </summary>
	public static class PredictionHelper
	{
		/// <summary>
		/// Adapts a spectrum's wavelength to interpolation bounds and normalizes it.
		/// </summary>
		/// <param name="input">The raw input-spectrum.</param>
		/// <param name="normalization">The normalization-mode.</param>
		/// <param name="interpolationStart">The start of the interpolation-range in nm.</param>
		/// <param name="interpolationEnd">The end of the interpolation-range in nm.</param>
		/// <param name="interpolationStep">The distance of two bins.</param>
		/// <returns>The adapted spectrum.</returns>
		public static Spectrum AdaptSpectrum(Spectrum input, GramsType normalization, double interpolationStart, double interpolationEnd, double interpolationStep)
		{
			// The spectrum is cloned first because Normalize changes the data in place, and the
			// caller's input must stay unchanged.
			var normalized = input.Clone();
			Normalize(normalized, normalization);
			var adaptedSpectrumAlgo = new PrepareSpectrumAlgorithm(normalized, interpolationStart, interpolationEnd, interpolationStep, InterpolationType.Cubic);
			adaptedSpectrumAlgo.Calculate();
			// The result takes the normalized spectrum's Type, so the Type tag reflects the
			// converted scale.
			return new Spectrum(adaptedSpectrumAlgo.OutputSpectrum, adaptedSpectrumAlgo.OutputWavelengthArray)
			{
				Type = normalized.Type
			};
		}

		/// <summary>
		/// Adapts a spectrum's wavelength to interpolation bounds.
		/// </summary>
		/// <param name="input">The raw input-spectrum.</param>
		/// <param name="interpolationStart">The start of the interpolation-range in nm.</param>
		/// <param name="interpolationEnd">The end of the interpolation-range in nm.</param>
		/// <param name="interpolationStep">The distance of two bins.</param>
		/// <returns>The adapted spectrum.</returns>
		public static Spectrum AdaptSpectrum(Spectrum input, double interpolationStart, double interpolationEnd, double interpolationStep)
		{
			// Resamples only, with no normalization step. The clone keeps the algorithm from
			// touching the caller's spectrum.
			var adaptedSpectrumAlgo = new PrepareSpectrumAlgorithm(input.Clone(), interpolationStart, interpolationEnd, interpolationStep, InterpolationType.Cubic);
			adaptedSpectrumAlgo.Calculate();
			return new Spectrum(adaptedSpectrumAlgo.OutputSpectrum, adaptedSpectrumAlgo.OutputWavelengthArray)
			{
				Type = input.Type
			};
		}

		/// <summary>
		/// Adapts a spectrum's wavelengths to target wavelenghts and normalizes it.
		/// </summary>
		/// <param name="input">The raw input-spectrum.</param>
		/// <param name="normalization">The spectrum-normalization-type.</param>
		/// <param name="wavelengths">The target-wavelengths for interpolation.</param>
		/// <returns>The adapted spectrum.</returns>
		public static Spectrum AdaptSpectrum(Spectrum input, SpectrumType normalization, double[] wavelengths)
		{

			var normalized = input.Clone();
			GramsType gramsNormalization;

			// Only Abs, E, Log1R, R and T map to a target normalization. Any other type is
			// rejected before the data is touched.
			switch (normalization)
			{
				case SpectrumType.Absorbance:
					gramsNormalization = GramsType.Absorbance;
					break;
				case SpectrumType.Emission:
					gramsNormalization = GramsType.Energy;
					break;
				case SpectrumType.Log1R:
					gramsNormalization = GramsType.Log1R;
					break;
				case SpectrumType.R:
					gramsNormalization = GramsType.Reflectance;
					break;
				case SpectrumType.T:
					gramsNormalization = GramsType.Transmission;
					break;
				default:
					throw new ArgumentException("Output spectrum type is not supported.", nameof(input));
			}

			Normalize(normalized, gramsNormalization);

			// The grid is taken as uniform from the first two wavelengths. It needs at least two
			// entries, and any uneven spacing after them is ignored.
			var adaptedSpectrumAlgo = new PrepareSpectrumAlgorithm(normalized, wavelengths[0], wavelengths[wavelengths.Length-1], wavelengths[1]-wavelengths[0] , InterpolationType.Cubic);
			adaptedSpectrumAlgo.Calculate();
			return new Spectrum(adaptedSpectrumAlgo.OutputSpectrum, adaptedSpectrumAlgo.OutputWavelengthArray)
			{
				Type = normalized.Type
			};
		}

		/// <summary>
		/// Converts the spectrum's normalization.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="normalization">The normalization.</param>
		/// <exception cref="ArgumentException">Unrecoverable normalization-mismatch.</exception>
		private static void Normalize(Spectrum input, GramsType normalization)
		{
			// Maps the spectrum's own type to the same naming used for the target, so the two can
			// be compared directly.
			GramsType inputNormalization;

			switch (input.Type)
			{
				case SpectrumType.Absorbance:
					inputNormalization = GramsType.Absorbance;
					break;
				case SpectrumType.Emission:
					inputNormalization = GramsType.Energy;
					break;
				case SpectrumType.Log1R:
					inputNormalization = GramsType.Log1R;
					break;
				case SpectrumType.R:
					inputNormalization = GramsType.Reflectance;
					break;
				case SpectrumType.T:
					inputNormalization = GramsType.Transmission;
					break;
				default:
					throw new ArgumentException("SpectrumType of input-spectrum is not supported.", nameof(input));
			}

			// When the normalization already matches, nothing changes. This also covers Energy,
			// which has no conversion path.
			if (inputNormalization == normalization)
			{
				return;
			}

			// Only the pairs T↔Abs and R↔Log1R can be converted. Every other combination throws.
			switch (normalization)
			{
				case GramsType.Absorbance:
					if (inputNormalization == GramsType.Transmission)
						PercentToLog(input);
					else
						ThrowMismatchException(inputNormalization, normalization);
					break;
				case GramsType.Log1R:
					if (inputNormalization == GramsType.Reflectance)
						PercentToLog(input);
					else
						ThrowMismatchException(inputNormalization, normalization);
					break;
				case GramsType.Transmission:
					if (inputNormalization == GramsType.Absorbance)
						LogToPercent(input);
					else
						ThrowMismatchException(inputNormalization, normalization);
					break;
				case GramsType.Reflectance:
					if (inputNormalization == GramsType.Log1R)
						LogToPercent(input);
					else
						ThrowMismatchException(inputNormalization, normalization);
					break;
				default:
					ThrowMismatchException(inputNormalization, normalization);
					break;
			}
			input.Type = normalization == GramsType.Absorbance ? SpectrumType.Absorbance : normalization == GramsType.Log1R ? SpectrumType.Log1R : normalization == GramsType.Transmission ? SpectrumType.T : SpectrumType.R;
		}

		private static void PercentToLog(Spectrum spectrum)
		{
			for (int i = 0; i < spectrum.Data[0].Length; i++)
			{
				// Zero or negative percent has no logarithm, so 8 is stored in its place.
				if (spectrum.Data[0][i] <= 0)
				{
					spectrum.Data[0][i] = 8;
				}
				else
				{
					// Input is in percent. For example, 10 % gives -log10(0.1) = 1, and 100 %
					// gives 0.
					spectrum.Data[0][i] = -System.Math.Log10(spectrum.Data[0][i] / 100);
					// The result is clamped to [-10, 10]. NaN fails both comparisons, so it is
					// checked last and also mapped to 8.
					if (spectrum.Data[0][i] < -10)
						spectrum.Data[0][i] = -10;
					else if (spectrum.Data[0][i] > 10)
						spectrum.Data[0][i] = 10;
					else if (double.IsNaN(spectrum.Data[0][i]))
						spectrum.Data[0][i] = 8;
				}
			}
		}

		private static void LogToPercent(Spectrum spectrum)
		{
			for (int i = 0; i < spectrum.Data[0].Length; i++)
			{
				// This is the inverse of PercentToLog. For example, 1 gives 10^-1·100 = 10 %.
				// Clamped or placeholder values are not restored.
				spectrum.Data[0][i] = System.Math.Pow(10, -spectrum.Data[0][i]) * 100.0;
			}
		}

		private static void ThrowMismatchException(GramsType inputType, GramsType outputType)
		{
			throw new ArgumentException($"The Normalization of model and spectrum do not match " +
				$"(expected: {outputType.ToDescription()} / actual: {inputType.ToDescription()}).");
		}
	}
}
