/*
 * Computes the ISO 9050 / EN 410 integrated values (light, solar direct and UV transmittance or
 * reflectance) from one spectrum. OnCalculate converts the input to R values, or to T values if R
 * fails. It then passes each of five outputs to HandleOutput with its algorithm and its unsafe
 * reason. HandleOutput skips disabled outputs and runs the algorithm. It then either throws on a
 * range problem or adds a double result, marked unsafe when a tolerated violation occurred. Only
 * the light output is enabled by default.
 */
using System;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Math.Calculation.Spectral;

[Calculation("ISO9050EN410", "Norm")]
public class ISO9050EN410Calculation : CalculationBase
{
    public static class PropertyNames
    {
        public const string TolerateRangeViolation = "TolerateRangeViolation";
    }

    private static class PropertyCategories
    {
        public const string Options = "Options";
    }

    private const string Spectrum = "Spectrum";

    private const string Light = "Light transmittance/reflectance (ISO 9050 / EN 410)";
    private const string SolarDirectISO9050 = "Solar direct transmittance/reflectance (ISO 9050)";
    private const string SolarDirectEN410 = "Solar direct transmittance/reflectance (EN 410)";
    private const string UVTransmittanceISO9050 = "UV transmittance (ISO 9050)";
    private const string UVTransmittanceEN410 = "UV transmittance (EN 410)";

    /// <summary>
    /// When true, a result the algorithm reports as not safe is kept and flagged instead of
    /// failing. The same flag is also passed to each algorithm.
    /// </summary>
    [Property(
        PropertyNames.TolerateRangeViolation,
        "Tolerate range violation",
        PropertyCategories.Options,
        "Whether to tolerate wavelength range outside of 380 to 780.",
        false)]
    public bool TolerateRangeViolation { get; set; }

    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        AddInput(Spectrum, ResultType.Spectrum);

        AddOutput(Light, ResultType.Double, "Light transmittance/reflectance", enabled: true);
        AddOutput(SolarDirectISO9050, ResultType.Double, "Solar direct transmittance/reflectance", enabled: false);
        AddOutput(SolarDirectEN410, ResultType.Double, "Solar direct transmittance/reflectance", enabled: false);
        AddOutput(UVTransmittanceISO9050, ResultType.Double, "UV transmittance", enabled: false);
        AddOutput(UVTransmittanceEN410, ResultType.Double, "UV transmittance", enabled: false);

        return null;
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs,
        CancellationToken cancellationToken)
    {
        var results = new ResultCollection();

        var input = GetInput(inputs, Inputs[Spectrum]) as ISpectrumResult;
        if (input == null)
        {
            throw new CalculationException("Input spectrum missing.");
        }

        var spectrumOrg = input.Value;
        // Reflectance is tried first. A spectrum that converts to neither R nor T is rejected
        // below.
        var spectrum = spectrumOrg.TryWithValuesConvertedTo(SpectrumType.R) ??
                       spectrumOrg.TryWithValuesConvertedTo(SpectrumType.T);

        if (spectrum == null)
        {
            throw new CalculationException("Input spectrum type cannot be handled.");
        }

        // Outputs are handled in this fixed order. A throw from any of them ends the calculation,
        // so later outputs are not computed and earlier results are not returned.
        HandleOutput(Outputs[Light], input, InvalidOrUnsafeReasonFromCalculation.Unsafe_ISO9050EN410_Light_ReducedWavelength,
            () =>
            {
                return CALREFEN.Math.Solar.Algorithms.LightAlgorithm.Calculate(spectrum.WavelengthArray, spectrum, TolerateRangeViolation);
            }, results);

        HandleOutput(Outputs[SolarDirectISO9050], input, InvalidOrUnsafeReasonFromCalculation.Unsafe_ISO9050EN410_SolarDirectISO9050_ReducedWavelength,
            () =>
            {
                return CALREFEN.Math.Solar.Algorithms.SolarDirectIso9050Algorithm.Calculate(spectrum.WavelengthArray, spectrum, TolerateRangeViolation);
            }, results);

        HandleOutput(Outputs[SolarDirectEN410], input, InvalidOrUnsafeReasonFromCalculation.Unsafe_ISO9050EN410_SolarDirectEn410_ReducedWavelength,
            () =>
            {
                return CALREFEN.Math.Solar.Algorithms.SolarDirectEn410Algorithm.Calculate(spectrum.WavelengthArray, spectrum, TolerateRangeViolation);
            }, results);

        HandleOutput(Outputs[UVTransmittanceISO9050], input, InvalidOrUnsafeReasonFromCalculation.Unsafe_ISO9050EN410_UVTransmittanceISO9050_ReducedWavelength,
            () =>
            {
                return CALREFEN.Math.Solar.Algorithms.UvTransmittanceIso9050Algorithm.Calculate(spectrum.WavelengthArray, spectrum, TolerateRangeViolation);
            }, results);

        HandleOutput(Outputs[UVTransmittanceEN410], input, InvalidOrUnsafeReasonFromCalculation.Unsafe_ISO9050EN410_UVTransmittanceEN410_ReducedWavelength,
            () =>
            {
                return CALREFEN.Math.Solar.Algorithms.UvTransmittanceEn410Algorithm.Calculate(spectrum.WavelengthArray, spectrum, TolerateRangeViolation);
            }, results);

        return results;
    }

    /// <summary>
    /// output is the definition to fill and input supplies the result the new double result is
    /// created from. The reason is attached only when the result is unsafe.
    /// </summary>
    private void HandleOutput(
        OutputResultDefinition output,
        ISpectrumResult input,
        InvalidOrUnsafeReasonFromCalculation invalidOrUnsafeReasonFromCalculation,
        Func<CALREFEN.Math.Solar.Algorithms.CalculationResult> calcFunc,
        ResultCollection results)
    {
        if (!output.IsEnabled)
        {
            return;
        }

        // The algorithm runs through the delegate, so only enabled outputs evaluate theirs.
        var calcResult = calcFunc();

        // A wavelength out of range fails regardless of TolerateRangeViolation. Disabling the
        // output makes later runs skip it until it is enabled again.
        if (calcResult.WavelengthOutOfRange)
        {
            output.IsEnabled = false;

            throw new CalculationException(
                "Product_Calculation_ISO9050EN410_WavelengthOutOfRange_Error {0} {1} {2}",
                calcResult.RequiredMinWavelength,
                calcResult.RequiredMaxWavelength,
                output.Output.GetResultName());
        }

        // An unsafe result fails only when violations are not tolerated. The message carries the
        // wavelength range the algorithm requires and the output name.
        if (!calcResult.IsSafe && !TolerateRangeViolation)
        {
            output.IsEnabled = false;

            throw new CalculationException(
                "Product_Calculation_ISO9050EN410_TolerateRangeViolation_Error {0} {1} {2}",
                calcResult.RequiredMinWavelength,
                calcResult.RequiredMaxWavelength,
                output.Output.GetResultName());
        }

        var res = input.CreateDoubleResult(output.Output.Clone(), calcResult.Value);

        // IsSafe is false here only when TolerateRangeViolation is true, so the value is kept but
        // tagged with this output's reason.
        if (!calcResult.IsSafe)
        {
            res.InvalidOrUnsafeReason = invalidOrUnsafeReasonFromCalculation;
        }

        results.Add(res);
    }
}
