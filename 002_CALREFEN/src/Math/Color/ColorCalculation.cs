/*
 * Computes color values from one spectrum input and publishes each as an output: one double output
 * per ColorValue member, plus a complex output that combines C* and h*. OnRefresh declares the
 * input and the outputs, and it has to run before OnCalculate can look the input up. OnCalculate
 * pairs the enabled double outputs with enum members by position and checks that the spectrum
 * covers 380 to 780. It then throws, returns nothing, or computes the values through a new
 * ColorCalculator and tags each result with a range reason. The output pairing is cached in fields
 * and cleared on every refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Color.Constants;
using Complex = System.Numerics.Complex;

namespace CALREFEN.Math.Color
{
    [Calculation(PropertyCategories.Color, "Norm")]
    [ReflectionKnownType(typeof(Normlight), typeof(Observer), typeof(ColorRange))]
    public class ColorCalculation : CalculationBase
    {
        #region Property accessors

        [Property(PropertyNames.NormLight, "Standard illuminant", PropertyCategories.Color,
            "The standard illuminant of the color calculation.", Normlight.D65)]
        public Normlight Normlight { get; set; }

        [Property(PropertyNames.Observer, "Observer", PropertyCategories.Color,
            "The observer angle of the color calculation.", Observer.TenDegrees)]
        public Observer Observer { get; set; }

        /// <summary>
        /// When true, a spectrum that does not cover 380–780 is still computed, but every result is
        /// marked Unsafe_Color_ReducedWavelength; when false, such a spectrum makes OnCalculate
        /// throw or return nothing.
        /// </summary>
        [Property(PropertyNames.TolerateRangeViolation, "Tolerate range violation", PropertyCategories.Color,
            "Whether to tolerate wavelength range outside of 380 to 780.", false)]
        public bool TolerateRangeViolation { get; set; }
        #endregion

        #region Constants

        private static class PropertyCategories
        {
            public const string Color = "Color";
        }

        public static class PropertyNames
        {
            public const string NormLight = "Normlight";
            public const string Observer = "Observer";
            public const string TolerateRangeViolation = "TolerateRangeViolation";
        }

        private static class ResultLabels
        {
            public const string Ch = "Ch";
        }

        /// <summary>
        /// Used both to declare the input in OnRefresh and to find it in Inputs during OnCalculate.
        /// </summary>
        private const string InputSpectrumInfo = "Spectrum";


        #endregion

        #region Properties

		/// <summary>
		/// Enabled double outputs paired with the ColorValue at the same position; null means the
		/// pairing is stale and is rebuilt on the next OnCalculate.
		/// </summary>
		private List<Tuple<OutputResultDefinition, ColorValue>> _outputsToCalculate;
		/// <summary>
		/// First enabled complex output, or null if there is none.
		/// </summary>
		private OutputResultDefinition _hCOutput;

        #endregion

        #region Overrides of CalculationBase

        protected override bool OnInit()
		{
			return true;
		}



		protected override void OnDeInit()
		{
			// empty
		}


		protected override ModelCheckResult[] OnRefresh()
		{
			AddInput(InputSpectrumInfo, ResultType.Spectrum);

            // Double outputs are added in enum order, and OnCalculate relies on that order to pair
            // them with ColorValue members by index.
            foreach (var colorValue in Enum.GetValues(typeof(ColorValue)).OfType<ColorValue>())
            {
                var colorName = colorValue.ToDescription();

                AddOutput(colorName, ResultType.Double, colorValue.ToCategory().ToLocalizableText(), false, null);

                // The complex output goes in right after h*; because its type is Complex, the
                // index pairing over Double outputs does not shift.
                if (colorValue == ColorValue.CIE_LCh_h_star)
                {
                    AddOutput(ResultLabels.Ch, ResultType.Complex, colorValue.ToCategory().ToLocalizableText(),
                        new ResultTypeComplexExtendedInfo
                        {
                            RealLabel = ColorValue.CIE_Lab_a_star.ToDescription(),
                            ImaginaryLabel = ColorValue.CIE_Lab_b_star.ToDescription(),
                            MagnitudeLabel = ColorValue.CIE_LCh_C_star.ToDescription(),
                            PhaseLabel = ColorValue.CIE_LCh_h_star.ToDescription(),
                            IsPrimarilyPolar = true
                        }, false, ResultSourceType.ProcessController);
                }
            }

            // Forces the pairing to be rebuilt against the outputs just declared.
            this._outputsToCalculate = null;
            return null;
		}



		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
            var result = new ResultCollection();

            var spectrumInput = GetInput(inputs, Inputs[InputSpectrumInfo]) as ISpectrumResult;
            // A missing input, or one that is not a spectrum, yields an empty collection rather
            // than an error.
            if (spectrumInput == null)
            {
                return result;
            }

			double startWavelength = spectrumInput.Value.StartWavelength;
			double endWavelength = spectrumInput.Value.EndWavelength;

            // A new calculator per call, so memoized values from one spectrum never reach another.
            var colorCalculator = new ColorCalculator(Normlight, Observer, spectrumInput.Value.WavelengthArray, spectrumInput.Value);

            if (this._outputsToCalculate == null)
            {
                var colorValues = Enum.GetValues(typeof (ColorValue)).OfType<ColorValue>().ToList();

                // The Select index counts Double outputs only, so the third double output maps to
                // the third enum member. The IsEnabled filter comes after pairing, so disabled
                // outputs do not shift the indices.
                this._outputsToCalculate = Outputs
                    .Where(x => x.OutputType == ResultType.Double)
                    .Select((x, i) => new Tuple<OutputResultDefinition, ColorValue>(x, colorValues[i]))
                    .Where(x => x.Item1.IsEnabled)
                    .ToList();

                this._hCOutput = Outputs.FirstOrDefault(x => x.OutputType == ResultType.Complex && x.IsEnabled);
            }

            var rangeReason = InvalidOrUnsafeReasonFromCalculation.Unknown;

            // Example: a spectrum from 400 to 700 fails because 400 > 380, and one from 380 to 760
            // fails because 760 < 780.
            if (startWavelength > 380 || endWavelength < 780)  // we want at least an equidistant array from 380 to 780 for wavelength, either normally or falsified
            {
                if (!TolerateRangeViolation)
                {
                    // Every output is disabled before the throw, so a later call with the same
                    // short range finds nothing enabled and returns empty instead of throwing
                    // again.
                    if (this._outputsToCalculate.Any(x => x.Item1.IsEnabled) || (this._hCOutput != null && this._hCOutput.IsEnabled))
                    {
                        foreach (var pair in this._outputsToCalculate)
                        {
                            pair.Item1.IsEnabled = false;
                        }

                        if (this._hCOutput != null)
                        {
                            this._hCOutput.IsEnabled = false;
                        }

                        throw new CalculationException("Product_Calculation_ColorProperties_TolerateRangeViolation_Error", startWavelength, endWavelength);
                    }

                    return result;   // return empty result, to make calculation appear as if their outputs have not been calculated at all
                }
                
                rangeReason = InvalidOrUnsafeReasonFromCalculation.Unsafe_Color_ReducedWavelength;
            }

            foreach (var pair in this._outputsToCalculate)
            {
                // Each value is computed on its own, so one failure gives NaN for that output
                // alone.
                result.Add(CalculateAndReturnNANOnException(colorCalculator, pair.Item2, spectrumInput, pair.Item1));
            }

            if (this._hCOutput != null && this._hCOutput.IsEnabled)
            {
                // Stays NaN + NaN·i if either value fails.
                Complex hCResult = new Complex(double.NaN, double.NaN);

                try
                {
                    double c = colorCalculator.Calculate(ColorValue.CIE_LCh_C_star);
                    double h = colorCalculator.Calculate(ColorValue.CIE_LCh_h_star);
                    // h is divided by 180 and multiplied by π, so it is read as degrees: with C =
                    // 10 and h = 90 the phase is π/2 and the result is 0 + 10i.
                    hCResult = Complex.FromPolarCoordinates(c, (h / 180d) * System.Math.PI);
                }
                catch (Exception e)
                {
                    Logger.Information($"Could not calculate valid color value for {this._hCOutput.Output.ResultLabel}: {e.Message}", false);
                }

                result.Add(spectrumInput.CreateComplexResult(this._hCOutput.Output.Clone(), hCResult));
            }

            // Every result gets the same reason, which stays Unknown when the range check passed.
            foreach (var r in result)
            {
                r.InvalidOrUnsafeReason = rangeReason;
            }
            
            return result;
		}

        #endregion


        #region Private methods

        /// <summary>
        /// Returns a double result holding NaN instead of passing the exception on, and logs the
        /// message. The result is built from a clone of the output definition.
        /// </summary>
        private static IResult CalculateAndReturnNANOnException(ColorCalculator color, ColorValue colorValue, ISpectrumResult input, OutputResultDefinition output)
        {
            double value = double.NaN;

            try
            {
                value = color.Calculate(colorValue);
            }
            catch (Exception e)
            {
                Logger.Information($"Could not calculate valid color value for {colorValue}: {e.Message}", false);
            }

            return input.CreateDoubleResult(output.Output.Clone(), value);
        }

        #endregion
    }
}
