/*
 * Computes the arithmetic mean of a spectrum sampled on an equidistant wavelength grid. OnRefresh
 * validates the start, end and step properties and reports every problem found, while still
 * registering the output. OnCalculate takes the first spectrum in the inputs and resamples it by
 * cubic interpolation onto the grid from LambdaBegin to LambdaStop in LambdaSteps increments. It
 * then averages the resampled values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Math.Compensation;
using static System.Math;

namespace CALREFEN.Math.Calculation.Spectral;

[Calculation("MeanReflectionCoefficientCalculationName", "Spectral")]
public class IntegralAverageCalculation : CalculationBase
{
    public IntegralAverageCalculation()
    {
    }

    private const string InputInfo = "Spectrum";
    private const string ResultInfo = "Value";

    [Property(
        PropertyNames.LambdaBegin,
        "wavelength interval start",
        "General",
        "start of interval for MRC calculation",
         400)]
    public double LambdaBegin { set; get; }

    [Property(
     PropertyNames.LambdaStop,
     "wavelength interval end",
     "General",
     "end of interval for MRC calculation",
      700)]
    public double LambdaStop { set; get; }

    [Property(
     PropertyNames.LambdaSteps,
     "wavelength interval steps increment",
     "General",
     "steps increment of interval for MRC calculation",
      5)]
    public double LambdaSteps { set; get; }

    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        var results = new List<ModelCheckResult>();

        AddInput(InputInfo, ResultType.Spectrum);

        // Problems are collected rather than returned at the first hit, so one refresh can report
        // every invalid property.
        if (LambdaBegin <= 0)
        {
            results.Add(CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationStartInvalid", nameof(LambdaBegin)));
        }

        if (LambdaStop <= LambdaBegin)
        {
            results.Add(CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationEndInvalid", nameof(LambdaStop)));
        }

        // The span is rounded to 8 decimals and must be an exact multiple of the step. Example:
        // 400 to 700 with step 5 gives 300 - 60 * 5 = 0, which is valid; step 7 gives 300 - 42 * 7
        // = 6, which is invalid.
        var deltaLambda = Round(LambdaStop - LambdaBegin, 8);
        if (LambdaSteps <= 0 || deltaLambda - Floor(deltaLambda / LambdaSteps) * LambdaSteps != 0)
        {
            results.Add(CreateRefreshResult("Product_Calculation_PredictionProperties_InterpolationStepInvalid", nameof(LambdaSteps)));
        }

        AddOutput(ResultInfo, ResultType.Double, ResultInfo, enabled: true);

        return results.ToArray();
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs,
        CancellationToken cancellationToken)
    {
        // The first spectrum in the collection is used, not the result looked up by input name.
        var spectralResult = inputs.OfType<ISpectrumResult>().FirstOrDefault();
        if (spectralResult is null)
        {
            throw new CalculationException("Input does not contain a spectrum result.");
        }
        var spectrum = spectralResult.Value;
        var algo = new CALREFEN.Math.Interpolation.PrepareSpectrumAlgorithm(spectrum, LambdaBegin, LambdaStop, LambdaSteps, CALREFEN.Math.Interpolation.InterpolationType.Cubic);

        var outLambdas = WavelengthArrayCreator.CreateEquidistantWavelengthArray(LambdaBegin, LambdaStop, LambdaSteps);
        // Values are resampled at outLambdas from the first wavelength row of the input spectrum.
        var intstensities = AdaptSpectrumToTargetLambdas.CalculateCubic(spectrum, spectrum.WavelengthArray.Data[0], outLambdas, true);

        // A plain mean with equal weight per grid point. An empty array would give 0.0 / 0, which
        // is NaN rather than an exception.
        var mrc = intstensities.Sum() / intstensities.Length;
        var result = spectralResult.CreateDoubleResult(Outputs[ResultInfo].Output.Clone(), mrc);

        return new ResultCollection(result);
    }

    public static class PropertyNames
    {
        public const string LambdaBegin = "LambdaBegin";
        public const string LambdaStop = "LambdaStop";
        public const string LambdaSteps = "LambdaSteps";
    }
}
