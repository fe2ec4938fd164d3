/*
 * Resamples a spectrum onto an equidistant wavelength grid by cubic interpolation. OnRefresh
 * registers the input and validates start, end and step, returning the first failure found. It
 * registers the output only when all three pass. OnCalculate returns nothing when the output is
 * missing or disabled or the input has no spectrum. Otherwise it runs PrepareSpectrumAlgorithm and
 * wraps its output arrays in a new spectrum carrying the input's timestamp, type and extended
 * info.
 */
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using static System.Math;

namespace CALREFEN.Math.Calculation.Spectral;

/// <summary>
/// This calculation represents the Product calculation 'Interpolation'.
/// Performs a cubic spline interpolation of the input spectrum with defined step size between
/// start and end wavelength.
/// </summary>
[Calculation("Interpolation", "Spectral")]
public class InterpolationCalculation : CalculationBase
{
    public static class PropertyCategories
    {
        public const string Normalization = "Normalization";
    }

    public static class PropertyNames
    {
        public const string ModelFile = "ModelFile";
        public const string Experiment = nameof(Experiment);
        public const string Normalization = nameof(Normalization);
        public const string InterpolationStart = nameof(InterpolationStart);
        public const string InterpolationEnd = nameof(InterpolationEnd);
        public const string InterpolationStep = nameof(InterpolationStep);
    }

    /// <summary>
    /// Input and output share the name "Spectrum" but live in the separate Inputs and Outputs
    /// collections.
    /// </summary>
    private const string InputSpectrumInfo = "Spectrum";
    private const string OutputSpectrumInfo = "Spectrum";

    [Property(
        PropertyNames.InterpolationStart,
        "Interpolation start",
        PropertyCategories.Normalization,
        "The start wavelength of the model input spectrum.",
        950d)]
    public double InterpolationStart { get; set; }

    [Property(
        PropertyNames.InterpolationEnd,
        "Interpolation end",
        PropertyCategories.Normalization,
        "The start wavelength of the model input spectrum.",
        1650d)]
    public double InterpolationEnd { get; set; }

    [Property(
        PropertyNames.InterpolationStep,
        "Interpolation step",
        PropertyCategories.Normalization,
        "The equidistant wavelength step of the model input spectrum between start and end wavelength.",
        2d)]
    public double InterpolationStep { get; set; }

    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        AddInput(InputSpectrumInfo, ResultType.Spectrum);

        //Product_Calculation_PredictionProperties_InterpolationStartInvalid
        if (InterpolationStart <= 0)
        {
            return new[] { CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationStartInvalid", nameof(InterpolationStart)) };
        }

        //Product_Calculation_PredictionProperties_InterpolationEndInvalid
        if (InterpolationEnd <= InterpolationStart)
        {
            return new[] { CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationEndInvalid", nameof(InterpolationEnd)) };
        }

        // Product_Calculation_PredictionProperties_InterpolationStepInvalid
        var deltaLambda = Round(InterpolationEnd - InterpolationStart, 8);
        if (InterpolationStep <= 0 || deltaLambda - Floor(deltaLambda / InterpolationStep) * InterpolationStep != 0)
        {
            return new[] { CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationStepInvalid", nameof(InterpolationStep)) };
        }

        // This literal matches OutputSpectrumInfo, which OnCalculate uses to look the output up.
        AddOutput("Spectrum", ResultType.Spectrum, "Spectra", enabled: true);

        return null;
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
    {
        var outputResult = Outputs[OutputSpectrumInfo];

        // An output that was never registered, as after a failed refresh, or one that is disabled
        // yields an empty collection.
        if (outputResult == null || !outputResult.IsEnabled)
        {
            return new ResultCollection();
        }

        var spectralResult = GetInput(inputs, Inputs[InputSpectrumInfo]) as ISpectrumResult;
        // A missing input, or one without a spectrum value, also yields an empty collection
        // instead of an exception.
        if (spectralResult?.Value == null)
        {
            return new ResultCollection();
        }

        var spectrum = spectralResult.Value;

        var interpolationAlgo = new CALREFEN.Math.Interpolation.PrepareSpectrumAlgorithm(spectrum,
                InterpolationStart,
                InterpolationEnd,
                InterpolationStep,
                CALREFEN.Math.Interpolation.InterpolationType.Cubic);

        // Runs the interpolation before its output arrays are read below.
        interpolationAlgo.Calculate();

        // The timestamp comes from the result wrapper, not from the spectrum. ExtendedInfo is
        // cloned only when present and stays null otherwise.
        var outSpectrum = new Spectrum(interpolationAlgo.OutputSpectrum, interpolationAlgo.OutputWavelengthArray)
        {
            // Copy the meta data from the original spectrum to the interpolated spectrum.
            TimeStamp = spectralResult.TimeStamp,
            Type = spectrum.Type,
            ExtendedInfo = spectrum.ExtendedInfo?.Clone(),
        };

        var interpolatedResult = spectralResult.CreateSpectrumResult(outputResult.Output.Clone(), outSpectrum);

        // build results collection
        return new ResultCollection(interpolatedResult);
    }
}
