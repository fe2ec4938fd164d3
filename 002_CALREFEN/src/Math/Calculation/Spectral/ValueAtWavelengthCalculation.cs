/*
 * Reads one spectrum input and outputs its value at the configured wavelength as a single number.
 * OnRefresh declares the spectrum input and one double output. OnCalculate checks that the
 * wavelength lies within the spectrum and then either takes the stored value or interpolates it
 * cubically.
 */
using CALREFEN.Common.Data;
using System;
using System.Threading;

namespace CALREFEN.Math.Calculation.Spectral
{
	[CalculationAttribute("ValueAtWavelength", "Other")]
	public class ValueAtWavelengthCalculation : CalculationBase
	{
		private const string InputInfoSpectrum = "Spectrum";

		public static class PropertyNames
		{
			public const string Wavelength = "Wavelength";
		}

		[CALREFEN.Composables.Property("Wavelength", "Wavelength in nm", "General", DefaultValue = 900)]
		public double Wavelength { get; set; }

		public const string ResultInfo = "Value";

		protected override bool OnInit() => true;

		protected override void OnDeInit()
		{ }

		protected override ModelCheckResult[] OnRefresh()
		{
			this.AddInput(InputInfoSpectrum, ResultType.Spectrum);

			this.AddOutput(ResultInfo, ResultType.Double, ResultInfo, new ResultTypeScalarExtendedInfo { SpectrumAnnotation = SpectrumAnnotationFlags.Value | SpectrumAnnotationFlags.OnInput }, true, ResultSourceType.ProcessController);

			return null;
		}

		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			var argument = GetInput(inputs, this.Inputs[InputInfoSpectrum]) as ISpectrumResult;

			if (argument == null)
			{
				throw new CalculationException("Input does not contain a spectrum.");
			}

			// Both bounds are inclusive: for a spectrum from 400 to 1000 nm, 1000 passes and
			// 1000.5 throws.
			if(Wavelength < argument.Value.StartWavelength || Wavelength  > argument.Value.EndWavelength)
			{
				throw new CalculationException("Input wavelenght is out of spectrum wavelength interval.");
			}

			double lambda = Wavelength;
			double tau;

			// BinarySearch needs the wavelength array in ascending order. It returns a negative
			// value when there is no exact match, so 905 in [890, 900, 910] goes to interpolation
			// while 900 returns index 1.
			var index = Array.BinarySearch(argument.Value.WavelengthArray.Data[0], lambda);

			if (index >= 0)
			{
				// without interpolation
				tau = argument.Value.Data[0][index];
			}
			else
			{
				// with interpolation
				var arrayLambda_New = new[] { Wavelength };

				// Interpolation is requested for a single target wavelength, so only element 0 of
				// the result is used.
				tau = CALREFEN.Math.Compensation.AdaptSpectrumToTargetLambdas.CalculateCubic(argument.Value.Data[0], argument.Value.WavelengthArray,
																						 arrayLambda_New, true)[0];
			}

			var results = new ResultCollection();

			results.Add(argument.CreateDoubleResult(Outputs[ResultInfo].Output, tau));

			return results;
		}
	}
}
