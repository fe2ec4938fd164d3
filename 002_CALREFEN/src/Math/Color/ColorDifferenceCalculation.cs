/*
 * Computes a color difference between the color of an input spectrum and a reference color entered
 * as options, using one of four formulas chosen by Value. OnRefresh registers one spectrum input,
 * a total-difference output and three component outputs named from DeltaPortNames, and keeps only
 * the three reference options of the active formula. OnCalculate checks that the spectrum covers
 * 380 to 780, derives the measured color with the chosen illuminant and observer, runs the
 * matching Calculate_ method and emits one result per enabled output. The results and input fields
 * are set at the start of OnCalculate and read by SetOutputValueIfPossible during that call.
 */
using System;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Color.Algorithms;
using CALREFEN.Math.Color.Constants;

namespace CALREFEN.Math.Color {
    [Calculation("ColorDifference", "Norm")]
    [ReflectionKnownType(typeof(ColorDifferenceValue), typeof(Normlight), typeof(Observer), typeof(ColorRange))]
    public class ColorDifferenceCalculation : CalculationBase {

        #region Property names

        /// <summary>
        /// Category StandardValues groups the reference options added by ManageOption; Color is
        /// used by the four properties.
        /// </summary>
        private static class PropertyCategories {
            public const string StandardValues = "StandardValues";
            public const string Color = "Color";
        }

        private static class PropertyNames {
            public const string Value = "Value";
            public const string NormLight = "Normlight";
            public const string Observer = "Observer";
            public const string TolerateRangeViolation = "TolerateRangeViolation";
        }
        #endregion

        /// <summary>
        /// Selects the formula, and so which reference options exist, which names the component
        /// outputs get and which Calculate_ method OnCalculate runs. Defaults to Delta_E_CIE_Lab.
        /// </summary>
        [Property(PropertyNames.Value, "Color difference value", PropertyCategories.Color, "The difference value that should be calculated.", ColorDifferenceValue.Delta_E_CIE_Lab, SortOrder = 0)]
        public ColorDifferenceValue Value { get; set; }

        /// <summary>
        /// Illuminant passed to ColorCalculator when the measured color is derived; defaults to
        /// D65.
        /// </summary>
        [Property(PropertyNames.NormLight, "Standard illuminant", PropertyCategories.Color, "The standard illuminant of the color calculation.", Normlight.D65, SortOrder = 1)]
        public Normlight Normlight { get; set; }

        /// <summary>
        /// Observer passed to ColorCalculator together with Normlight; defaults to ten degrees.
        /// </summary>
        [Property(PropertyNames.Observer, "Observer", PropertyCategories.Color, "The observer angle of the color calculation.", Observer.TenDegrees, SortOrder = 2)]
        public Observer Observer { get; set; }

        /// <summary>
        /// When false, a spectrum that does not span 380 to 780 disables the outputs and fails the
        /// calculation; when true it is still computed and every result is flagged unsafe.
        /// </summary>
        [Property(PropertyNames.TolerateRangeViolation, "Tolerate range violation", PropertyCategories.Color, "Whether to tolerate wavelength range outside of 380 to 780.", false)]
        public bool TolerateRangeViolation { get; set; }


        /// <summary>
        /// The row is picked by the integer value of a ColorDifferenceValue and the column by
        /// DeltaPortIndex, so the fourth row's second column gives ΔC.
        /// </summary>
        private static readonly string[,] DeltaPortNames = {
            { "ΔL*", "Δa*", "Δb*" },
            { "ΔL", "Δa", "Δb" },
            { "ΔL*", "Δa*", "Δb*" },
            { "ΔL", "ΔC", "ΔH" }
        };
        /// <summary>
        /// Collected during one OnCalculate call; SetOutputValueIfPossible appends to it, so it
        /// must be recreated before any output is set.
        /// </summary>
        private ResultCollection results;
        /// <summary>
        /// Spectrum input of the current calculation; its CreateDoubleResult builds each output
        /// result.
        /// </summary>
        private ISpectrumResult input;
        private const string InputSpectrumInfo = "Spectrum";

        /// <summary>
        /// Option keys for the reference values; each formula owns three, and ManageOption keeps
        /// only the active formula's set.
        /// </summary>
        private const string Option_CIE_Lab_L = "CIE_Lab_L";
        private const string Option_CIE_Lab_a = "CIE_Lab_a";
        private const string Option_CIE_Lab_b = "CIE_Lab_b";
        private const string Option_Hunter_Lab_L = "Hunter_Lab_L";
        private const string Option_Hunter_Lab_a = "Hunter_Lab_a";
        private const string Option_Hunter_Lab_b = "Hunter_Lab_b";
        private const string Option_CIE94_L = "CIE94_L";
        private const string Option_CIE94_C = "CIE94_a";
        private const string Option_CIE94_h = "CIE94_b";
        private const string Option_CMC_L = "CMC_L";
        private const string Option_CMC_C = "CMC_C";
        private const string Option_CMC_h = "CMC_h";
        /// <summary>
        /// C and H share indices 1 and 2 with A and B, so the CMC components go to the same second
        /// and third ports that carry Δa and Δb for the other formulas.
        /// </summary>
        private enum DeltaPortIndex {
            L = 0,
            A = 1,
            B = 2,
            C = 1,
            H = 2,
        }

        protected override bool OnInit() {
            return true;
        }

        protected override void OnDeInit() {
        }

        /// <summary>
        /// Rebuilds ports and options from the current Value; the total-difference output is
        /// labelled by Value itself and the three component outputs by GetOutputName.
        /// </summary>
        protected override ModelCheckResult[] OnRefresh() {
            AddInput(InputSpectrumInfo, ResultType.Spectrum);
            AddOutput(Value.ToLocalizableText(), ResultType.Double, Value.ToCategory(), true);
            if (Value == ColorDifferenceValue.Delta_E_CMC) {
                AddOutput(GetOutputName(Value, DeltaPortIndex.L), ResultType.Double, Value.ToCategory(), false);
                AddOutput(GetOutputName(Value, DeltaPortIndex.A), ResultType.Double, Value.ToCategory(), false);
                AddOutput(GetOutputName(Value, DeltaPortIndex.B), ResultType.Double, Value.ToCategory(), false);
            }
            else {
                AddOutput(GetOutputName(Value, DeltaPortIndex.L), ResultType.Double, Value.ToCategory(), false);
                AddOutput(GetOutputName(Value, DeltaPortIndex.A), ResultType.Double, Value.ToCategory(), false);
                AddOutput(GetOutputName(Value, DeltaPortIndex.B), ResultType.Double, Value.ToCategory(), false);
            }
            // All twelve options are handled on each refresh, so switching Value removes the
            // previous formula's reference values and adds the new formula's with a default of 0.
            ManageOption(Option_CIE_Lab_L, 0d, ColorDifferenceValue.Delta_E_CIE_Lab);
            ManageOption(Option_CIE_Lab_a, 0d, ColorDifferenceValue.Delta_E_CIE_Lab);
            ManageOption(Option_CIE_Lab_b, 0d, ColorDifferenceValue.Delta_E_CIE_Lab);
            ManageOption(Option_Hunter_Lab_L, 0d, ColorDifferenceValue.Delta_E_Hunter_Lab);
            ManageOption(Option_Hunter_Lab_a, 0d, ColorDifferenceValue.Delta_E_Hunter_Lab);
            ManageOption(Option_Hunter_Lab_b, 0d, ColorDifferenceValue.Delta_E_Hunter_Lab);
            ManageOption(Option_CIE94_L, 0d, ColorDifferenceValue.Delta_E_CIE94);
            ManageOption(Option_CIE94_C, 0d, ColorDifferenceValue.Delta_E_CIE94);
            ManageOption(Option_CIE94_h, 0d, ColorDifferenceValue.Delta_E_CIE94);
            ManageOption(Option_CMC_L, 0d, ColorDifferenceValue.Delta_E_CMC);
            ManageOption(Option_CMC_C, 0d, ColorDifferenceValue.Delta_E_CMC);
            ManageOption(Option_CMC_h, 0d, ColorDifferenceValue.Delta_E_CMC);
            return null;
        }

        /// <summary>
        /// Adds the option under StandardValues when the given formula is active, otherwise removes
        /// it.
        /// </summary>
        private void ManageOption(string propertyName, double value, ColorDifferenceValue dependant) {
            if (Value == dependant) {
                // ReSharper disable All
                AddOption(propertyName, value, ColorDifferenceCalculation.PropertyCategories.StandardValues);
                // ReSharper restore All
            }
            else {
                RemoveOption(propertyName);
            }
        }

        private static string GetOutputName(ColorDifferenceValue dependant, DeltaPortIndex channel) {
            // Looks up the display name by the integer values of both enums.
            return DeltaPortNames[(int)dependant, (int)channel];
        }

        /// <summary>
        /// Skips channels whose output is not registered or is disabled, so results hold only
        /// enabled outputs; relies on results and input set by OnCalculate.
        /// </summary>
        private void SetOutputValueIfPossible(DeltaPortIndex channel, ColorDifferenceValue dependant, double value) {
            var name = GetOutputName(dependant, channel);
            var output = Outputs[name];
            if (output == null) {
                return;
            }
            if (output.IsEnabled == false) {
                return;
            }
            results.Add(input.CreateDoubleResult(Outputs[name].Output.Clone(), value));
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken) {
            // A fresh collection per run keeps results from a previous spectrum out of this one.
            results = new ResultCollection();
            input = GetInput(inputs, Inputs[InputSpectrumInfo]) as ISpectrumResult;
            // Without a spectrum input nothing is calculated and an empty collection is returned.
            if (input == null)
                return results;
            var startWl = input.Value.StartWavelength;
            var endWl = input.Value.EndWavelength;

            var reason = InvalidOrUnsafeReasonFromCalculation.Unknown;
            // The spectrum must start at or below 380 and end at or above 780; a 400 to 700
            // spectrum fails both tests.
            if (startWl > 380d || endWl < 780d) {
                if (TolerateRangeViolation == false) {
                    // When outputs are enabled, all are switched off before throwing, so a later
                    // run with the same spectrum finds none enabled and returns an empty
                    // collection instead of throwing again, unless outputs are enabled in between.
                    var isAnyEnabled = Outputs.Any(x => x.IsEnabled);
                    if (isAnyEnabled == true) {
                        foreach (var output in Outputs) {
                            output.IsEnabled = false;
                        }
                        throw new CalculationException("Product_Calculation_ColorProperties_TolerateRangeViolation_Error", startWl, endWl);
                    }
                    return results;
                }
                // A tolerated violation is still computed, but the reason marks every result as
                // unsafe because of the reduced wavelength range.
                reason = InvalidOrUnsafeReasonFromCalculation.Unsafe_Color_ReducedWavelength;
            }

            // Derives the measured color of the input spectrum under the chosen illuminant and
            // observer; each Calculate_ method reads its coordinates from it.
            var color = new ColorCalculator(Normlight, Observer, input.Value.WavelengthArray, input.Value);
            ColorDifferenceAlgorithmResult result = null;
            // Exceptions from the formula are logged and leave result null, which yields an empty
            // collection; the range exception above is thrown before this block and is not caught
            // here.
            try {
                switch (Value) {
                    case ColorDifferenceValue.Delta_E_CIE_Lab:
                        result = Calculate_CIE_Lab_DeltaE(color);
                        break;
                    case ColorDifferenceValue.Delta_E_Hunter_Lab:
                        result = Calculate_Hunter_Lab_DeltaE(color);
                        break;
                    case ColorDifferenceValue.Delta_E_CIE94:
                        result = Calculate_CIE94_DeltaE(color);
                        break;
                    case ColorDifferenceValue.Delta_E_CMC:
                        result = Calculate_CMC_DeltaE(color);
                        break;
                }
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
            
            if (result == null) {
                return results;
            }
            // Index 0 is read as the total difference, the first output OnRefresh adds.
            if (Outputs[0].IsEnabled == true) {
                results.Add(input.CreateDoubleResult(Outputs[0].Output.Clone(), result.dE));
            }

            SetOutputValueIfPossible(DeltaPortIndex.L, Value, result.deltaL);
            // For CMC the second and third ports receive the chroma and hue differences, otherwise
            // the a and b differences.
            if (Value == ColorDifferenceValue.Delta_E_CMC) {
                SetOutputValueIfPossible(DeltaPortIndex.A, Value, result.deltaC);
                SetOutputValueIfPossible(DeltaPortIndex.B, Value, result.deltaH);
            }
            else {
                SetOutputValueIfPossible(DeltaPortIndex.A, Value, result.deltaA);
                SetOutputValueIfPossible(DeltaPortIndex.B, Value, result.deltaB);
            }
            // Every result gets the reason, which stays Unknown when the full range is covered.
            foreach (var colorResult in results) {
                colorResult.InvalidOrUnsafeReason = reason;
            }
            return results;
        }

        /// <summary>
        /// Reference L*, a*, b* come from the options and the measured ones from the spectrum; the
        /// casts need the options that OnRefresh adds for the current Value.
        /// </summary>
        private ColorDifferenceAlgorithmResult Calculate_CIE_Lab_DeltaE(ColorCalculator color) {
            var L1 = (double)Options[Option_CIE_Lab_L].Value;
            var a1 = (double)Options[Option_CIE_Lab_a].Value;
            var b1 = (double)Options[Option_CIE_Lab_b].Value;

            var L0 = color.Calculate(ColorValue.CIE_Lab_L_star);
            var a0 = color.Calculate(ColorValue.CIE_Lab_a_star);
            var b0 = color.Calculate(ColorValue.CIE_Lab_b_star);

            return ColorDifferenceAlgorithm.Calculate_CIELab_DeltaE(L1, a1, b1, L0, a0, b0);
        }

        /// <summary>
        /// Same pattern as CIE Lab, but both the reference options and the measured values use
        /// Hunter Lab coordinates.
        /// </summary>
        private ColorDifferenceAlgorithmResult Calculate_Hunter_Lab_DeltaE(ColorCalculator color) {
            var L1 = (double)Options[Option_Hunter_Lab_L].Value;
            var a1 = (double)Options[Option_Hunter_Lab_a].Value;
            var b1 = (double)Options[Option_Hunter_Lab_b].Value;

            var L0 = color.Calculate(ColorValue.Hunter_Lab_L);
            var a0 = color.Calculate(ColorValue.Hunter_Lab_a);
            var b0 = color.Calculate(ColorValue.Hunter_Lab_b);

            return ColorDifferenceAlgorithm.Calculate_HunterLab_DeltaE(L1, a1, b1, L0, a0, b0);
        }


        /// <summary>
        /// The reference is entered as L, C and h; C and h are converted to a and b so the formula
        /// gets both forms, while the measured side supplies L*, a*, b* and C*. The three trailing
        /// numbers are fixed here rather than taken from options.
        /// </summary>
        private ColorDifferenceAlgorithmResult Calculate_CIE94_DeltaE(ColorCalculator color) {
            var L1 = (double)Options[Option_CIE94_L].Value;
            var C1 = (double)Options[Option_CIE94_C].Value;
            var h1 = (double)Options[Option_CIE94_h].Value;
            CIELChAlgorithm.Calculate(C1, h1, out var a1, out var b1);

            var L0 = color.Calculate(ColorValue.CIE_Lab_L_star);
            var a0 = color.Calculate(ColorValue.CIE_Lab_a_star);
            var b0 = color.Calculate(ColorValue.CIE_Lab_b_star);
            var C0 = color.Calculate(ColorValue.CIE_LCh_C_star);

            return ColorDifferenceAlgorithm.Calculate_CIE94_DeltaE(L1, C1, h1, a1, L0, a0, b0, C0, 2.0, 0.048, 0.014);
        }
        /// <summary>
        /// CMC also takes a reference L, C and h, converts C and h to a and b, and passes the fixed
        /// pair 2.0 and 1.0.
        /// </summary>
        private ColorDifferenceAlgorithmResult Calculate_CMC_DeltaE(ColorCalculator color) {
            var L1 = (double)Options[Option_CMC_L].Value;
            var C1 = (double)Options[Option_CMC_C].Value;
            var h1 = (double)Options[Option_CMC_h].Value;
            CIELabAlgorithm.Calculate(C1, h1, out var a1, out var b1);

            var L0 = color.Calculate(ColorValue.CIE_Lab_L_star);
            var a0 = color.Calculate(ColorValue.CIE_Lab_a_star);
            var b0 = color.Calculate(ColorValue.CIE_Lab_b_star);

            return ColorDifferenceAlgorithm.Calculate_CMC_DeltaE(L1, a1, b1, L0, a0, b0, 2.0, 1.0);
        }
    }
}
