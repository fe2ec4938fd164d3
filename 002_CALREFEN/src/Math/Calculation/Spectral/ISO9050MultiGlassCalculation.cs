/*
 * Combines the spectra of two or three glass panes into the transmittance, outward reflectance and
 * inward reflectance spectra of the whole glazing. OnRefresh declares three inputs per pane and
 * three outputs, choosing the double or triple names from Panes. OnCalculate reads the same names,
 * so both depend on Panes being unchanged between refresh and calculation. Every input spectrum is
 * checked against the first pane's transmittance wavelengths and converted to transmission or
 * reflectance. The pane values then go to one algorithm per enabled output.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Solar.Algorithms;
using System;
using System.Threading;

namespace CALREFEN.Math.Calculation.Spectral
{
	[CalculationAttribute("ISO9050MultiGlass", "Norm,Spectral")]
	[ReflectionKnownType(typeof(PaneMode))]
	public class ISO9050MultiGlassCalculation : CalculationBase
	{
		/// <summary>
		/// Input labels double as lookup keys into Inputs, so OnRefresh and OnCalculate must use
		/// the same constants; the second pane has separate double and triple names.
		/// </summary>
		private const string InputT1 = "Outside Pane: T1";
		private const string InputR11 = "Outside Pane: R1 (facing out)";
		private const string InputR12 = "Outside Pane: R'1 (facing in)";

		private const string InputDoubleGlazingT2 = "Inside Pane: T2";
		private const string InputDoubleGlazingR21 = "Inside Pane: R2 (facing out)";
		private const string InputDoubleGlazingR22 = "Inside Pane: R'2 (facing in)";

		private const string InputTripleGlazingT2 = "Center Pane: T2";
		private const string InputTripleGlazingR21 = "Center Pane: R2 (facing out)";
		private const string InputTripleGlazingR22 = "Center Pane: R'2 (facing in)";

		private const string InputT3= "Inside Pane: T3";
		private const string InputR31 = "Inside Pane: R3 (facing out)";
		private const string InputR32 = "Inside Pane: R'3 (facing in)";

		/// <summary>
		/// Output labels are also the keys OnCalculate uses to look up each output and check
		/// whether it is enabled.
		/// </summary>
		private const string ResultDoubleGlazingTransmittance = "Double glazing: T";
		private const string ResultDoubleGlazingReflectanceExt = "Double glazing: Ro (facing out)";
		private const string ResultDoubleGlazingReflectanceInt = "Double glazing: Ri (facing in)";

		private const string ResultTripleGlazingTransmittance = "Triple glazing: T";
		private const string ResultTripleGlazingReflectanceExt = "Triple glazing: Ro (facing out)";
		private const string ResultTripleGlazingReflectanceInt = "Triple glazing: Ri (facing in)";

		public static class PropertyNames
		{
			public const string PaneMode = "PaneMode";
		}
		
		[CALREFEN.Composables.Property("PaneMode", "Pane mode", "General", "Used panes for calculation.", PaneMode.DoublePane)]
		public PaneMode Panes { get; set; }

		/// <inheritdoc />
		protected override bool OnInit()
		{
			return true;
		}

		/// <inheritdoc />
		protected override void OnDeInit()
		{}

		/// <inheritdoc />
		protected override ModelCheckResult[] OnRefresh()
		{
			// The outside pane inputs are added in every mode; only the remaining panes depend on
			// Panes.
			AddInput(InputT1, ResultType.Spectrum);
			AddInput(InputR11, ResultType.Spectrum);
			AddInput(InputR12, ResultType.Spectrum);

			if (Panes == PaneMode.DoublePane)
			{
				AddInput(InputDoubleGlazingT2, ResultType.Spectrum);
				AddInput(InputDoubleGlazingR21, ResultType.Spectrum);
				AddInput(InputDoubleGlazingR22, ResultType.Spectrum);

				AddOutput(ResultDoubleGlazingTransmittance, ResultType.Spectrum, "Spectrum");
				AddOutput(ResultDoubleGlazingReflectanceExt, ResultType.Spectrum, "Spectrum");
				AddOutput(ResultDoubleGlazingReflectanceInt, ResultType.Spectrum, "Spectrum");
			}
			else
			{
				// Any mode other than DoublePane takes this branch and declares a center and an
				// inside pane, which is six more inputs.
				AddInput(InputTripleGlazingT2, ResultType.Spectrum);
				AddInput(InputTripleGlazingR21, ResultType.Spectrum);
				AddInput(InputTripleGlazingR22, ResultType.Spectrum);
				AddInput(InputT3, ResultType.Spectrum);
				AddInput(InputR31, ResultType.Spectrum);
				AddInput(InputR32, ResultType.Spectrum);
				
				AddOutput(ResultTripleGlazingTransmittance, ResultType.Spectrum, "Spectrum");
				AddOutput(ResultTripleGlazingReflectanceExt, ResultType.Spectrum, "Spectrum");
				AddOutput(ResultTripleGlazingReflectanceInt, ResultType.Spectrum, "Spectrum");
			}
			
			return null;
		}

		/// <exception cref="CalculationException">Input values and settings not valid.</exception>
		private Spectrum GetInputSpectrum(ResultCollection inputs, string inputName, SpectrumType targetType, Spectrum tau1)
		{
			// The input is found by label to get its result ID, and the result is then cast to
			// ISpectrumResult; a result of another kind makes the cast throw.
			var spectrum = ((ISpectrumResult) inputs[Inputs[inputName].Output.ResultID]).Value;

			// For the first pane tau1 is null, so the null-conditional yields null, which is not
			// equal to false, and the check is skipped; every later input is compared against that
			// first spectrum's wavelengths.
			if (tau1?.WavelengthArray.Equals(spectrum.WavelengthArray, 0) == false)
			{
				throw new CalculationException("All input spectra must have the same wavelengths. '{0}' has different wavelengths as '{1}'.", inputName, InputT1);
			}
			
			// Checking before converting turns an unsupported conversion into a
			// CalculationException that names the input and both types.
			if (!spectrum.CanConvertValuesTo(targetType))
			{
				throw new CalculationException("Cannot convert input spectrum '{0}' of type '{1}' to type '{2}'.", inputName, spectrum.Type.ToDescription(), targetType.ToDescription());
			}

			spectrum = spectrum.WithValuesConvertedTo(targetType);

			return spectrum;
		}

		/// <inheritdoc />
		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			var inputResult = GetInputToDeriveResultsFrom(inputs);

			// tau1 is read first with no reference and then serves as the wavelength reference for
			// all other inputs, so this order must stay.
			var tau1 = GetInputSpectrum(inputs, InputT1, SpectrumType.T, null);
			var rho11 = GetInputSpectrum(inputs, InputR11, SpectrumType.R, tau1);
			var rho12 = GetInputSpectrum(inputs, InputR12, SpectrumType.R, tau1);

			// The second pane is read under the double or the triple name, depending on Panes.
			var tau2 = GetInputSpectrum(inputs, Panes == PaneMode.DoublePane ? InputDoubleGlazingT2 : InputTripleGlazingT2, SpectrumType.T, tau1);
			var rho21 = GetInputSpectrum(inputs, Panes == PaneMode.DoublePane ? InputDoubleGlazingR21 : InputTripleGlazingR21, SpectrumType.R, tau1);
			var rho22 = GetInputSpectrum(inputs, Panes == PaneMode.DoublePane ? InputDoubleGlazingR22 : InputTripleGlazingR22, SpectrumType.R, tau1);

			// In double mode the third pane stays null and is passed as null to each algorithm.
			var tau3 = Panes == PaneMode.TriplePane ? GetInputSpectrum(inputs, InputT3, SpectrumType.T, tau1) : null;
			var rho31 = Panes == PaneMode.TriplePane ? GetInputSpectrum(inputs, InputR31, SpectrumType.R, tau1) : null;
			var rho32 = Panes == PaneMode.TriplePane ? GetInputSpectrum(inputs, InputR32, SpectrumType.R, tau1) : null;

			var results = new ResultCollection();

			// Each output is looked up by the current mode's label and computed only when enabled,
			// so a disabled output is simply absent from the returned collection.
			var trans = Outputs[Panes == PaneMode.DoublePane ? ResultDoubleGlazingTransmittance : ResultTripleGlazingTransmittance];

			if (trans.IsEnabled)
			{
				var multiGlassTrans = new MultiGlassTransmittance
				{
					Tau1  = tau1,
					Rho11 = rho11,
					Rho12 = rho12,
					Tau2  = tau2,
					Rho21 = rho21,
					Rho22 = rho22,
					Tau3  = tau3,
					Rho31 = rho31,
					Rho32 = rho32
				};
				multiGlassTrans.Calculate();

				// The algorithm result is converted to transmission values before it is wrapped,
				// and the output descriptor is cloned for the new result.
				multiGlassTrans.Result.ConvertValuesTo(SpectrumType.T);
				results.Add(inputResult.CreateSpectrumResult(trans.Output.Clone(), multiGlassTrans.Result));
			}

			var refExt = Outputs[Panes == PaneMode.DoublePane ? ResultDoubleGlazingReflectanceExt : ResultTripleGlazingReflectanceExt];

			if (refExt.IsEnabled)
			{
				var multiGlassRefExt = new MultiGlassReflectanceExt
				{
					Tau1  = tau1,
					Rho11 = rho11,
					Rho12 = rho12,
					Tau2  = tau2,
					Rho21 = rho21,
					Rho22 = rho22,
					Tau3  = tau3,
					Rho31 = rho31,
					Rho32 = rho32
				};
				multiGlassRefExt.Calculate();

				// Same pattern as the transmittance, but both reflectance results are converted to
				// reflectance values.
				multiGlassRefExt.Result.ConvertValuesTo(SpectrumType.R);
				results.Add(inputResult.CreateSpectrumResult(refExt.Output.Clone(), multiGlassRefExt.Result));
			}

			var refInt = Outputs[Panes == PaneMode.DoublePane ? ResultDoubleGlazingReflectanceInt : ResultTripleGlazingReflectanceInt];

			if (refInt.IsEnabled)
			{
				var multiGlassRefInt = new MultiGlassReflectanceInt
				{
					Tau1  = tau1,
					Rho11 = rho11,
					Rho12 = rho12,
					Tau2  = tau2,
					Rho21 = rho21,
					Rho22 = rho22,
					Tau3  = tau3,
					Rho31 = rho31,
					Rho32 = rho32
				};
				multiGlassRefInt.Calculate();

				multiGlassRefInt.Result.ConvertValuesTo(SpectrumType.R);
				results.Add(inputResult.CreateSpectrumResult(refInt.Output.Clone(), multiGlassRefInt.Result));
			}

			return results;
		}
	}
}
