/*
 * Computes a smoothed derivative of a spectrum and scales it to per-wavelength units. OnRefresh
 * registers the input and output and copies the left point count to the right, so the smoothing
 * window is symmetric. OnCalculate needs at least as many points as the window and an equidistant
 * wavelength grid. It then runs SmoothDerivate and divides by the step once per unit of the
 * order's integer value. A failing check disables the output before throwing.
 */
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Math.Derivation;

namespace CALREFEN.Math.Calculation.Spectral;

[Calculation("Derivative", "Spectral")]
[ReflectionKnownType(typeof(DerivativeOrder))]
public class DerivativeCalculation : CalculationBase
{
    public static class PropertyNames
    {
        public const string DerivativeOrder = "DerivativeOrder";
        public const string NumberOfLeftSidePoints = "NumberOfLeftSidePoints";
        public const string NumberOfRightSidePoints = "NumberOfRightSidePoints";
    }

    private const string InputSpectrumName = "Spectrum";
    private const string OutputSpectrumName = "Derivative";

    [Property(
        PropertyNames.DerivativeOrder,
        "Derivative order",
        "Derivative",
        DefaultValue = CALREFEN.Math.Calculation.Spectral.DerivativeOrder.FirstDerivative)]
    public DerivativeOrder DerivativeOrder { get; set; }

    [Property(
        PropertyNames.NumberOfLeftSidePoints,
        "Number of left side points",
        "Derivative",
        DefaultValue = 2,
        AvailableValues = new object[]
        {
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
        })]
    public int NumberOfLeftSidePoints { get; set; }


    [Property(
        PropertyNames.NumberOfRightSidePoints,
        "Number of right side points",
        "Derivative",
        DefaultValue = 2,
        AvailableValues = new object[]
        {
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
        },
        IsVisible = false)]
    public int NumberOfRightSidePoints { get; set; }
    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        AddInput(InputSpectrumName, ResultType.Spectrum);

        // Keeps the hidden right count equal to the left count; with the default 2 the kernel
        // spans 2 + 2 + 1 = 5 points.
        NumberOfRightSidePoints = NumberOfLeftSidePoints;

        AddOutput(OutputSpectrumName, ResultType.Spectrum, "Spectra", enabled: true);

        return null;
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs,
        CancellationToken cancellationToken)
    {
        var outputResult = Outputs[OutputSpectrumName];

        // Once a failed check below has disabled the output, later calls return here with no
        // result until it is enabled again.
        if (outputResult == null || !outputResult.IsEnabled)
        {
            return new ResultCollection();
        }

        var spectralResult = GetInput(inputs, Inputs[InputSpectrumName]) as ISpectrumResult;
        if (spectralResult?.Value == null)
        {
            return new ResultCollection(); // in case previous calculation failed.
        }

        var spectrum = spectralResult.Value.Clone();

        var kernelWidth = NumberOfLeftSidePoints + NumberOfRightSidePoints + 1;

        var wavelengths = spectrum.WavelengthArray.GetLine(0);
        // With left and right counts from the listed values 2 to 12, the kernel is at least 5
        // wide, so passing this check also ensures wavelengths[1] exists for the step below.
        if (wavelengths.Length < kernelWidth)
        {
            outputResult.IsEnabled = false;

            throw new CalculationException(
                "Product_Calculation_Derivative_Error_NotEnoughPoints {0}{1}",
                kernelWidth,
                wavelengths.Length);
        }

        // Every spacing must match the first spacing within 1e-10. Example: 400, 402, 404, 405
        // fails at the last point because a spacing of 1 differs from 2.
        var step = wavelengths[1] - wavelengths[0];
        for (var i = 2; i < wavelengths.Length; i++)
        {
            if (System.Math.Abs(wavelengths[i] - wavelengths[i - 1] - step) > 1e-10)
            {
                outputResult.IsEnabled = false;
                throw new CalculationException("Product_Calculation_Derivative_Error_WavelengthsNotEquidistant");
            }
        }

        // Only the first data row is differentiated. Only the left count is passed, which matches
        // the symmetric window set in OnRefresh.
        spectrum.Data[0] = SmoothDerivate.Calculate(spectrum.Data[0],
            (DerivationMode)DerivativeOrder, NumberOfLeftSidePoints);

        // normalized becomes 1/step raised to the order's integer value. For a step of 2 and a
        // value of 2 it is 1 / 2 / 2 = 0.25.
        var normalized = 1.0;
        for (var i = 0; i < (int)DerivativeOrder; i++)
        {
            normalized /= step;
        }

        spectrum.Scale(normalized, 0);

        spectrum.Type = SpectrumType.SmoothDerivative;

        var derivative = spectralResult.CreateSpectrumResult(outputResult.Output.Clone(), spectrum);

        // build results collection
        return new ResultCollection(derivative);
    }
}
