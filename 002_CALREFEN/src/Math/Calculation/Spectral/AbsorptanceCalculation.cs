/*
 * Computes percent absorptance as 100 minus transmittance minus reflectance from two spectra.
 * OnCalculate reads the reflectance and transmittance inputs and checks their types. It then
 * resamples the reflectance onto the transmittance wavelengths by cubic spline. The formula is
 * evaluated only over the index range where the two overlap. The result is trimmed to that range
 * and returned as an AbsorptancePercent spectrum.
 */
using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation.Spectral;

[Calculation("Absorptance-1-R-T", "Spectral")]
public class AbsorptanceCalculation : CalculationBase
{
    private const string InputInfoR = "Spectrum Reflectance";
    private const string InputInfoT = "Spectrum Transmittance";
    private const string ResultInfo = "Absorptance";

    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        AddInput(InputInfoR, ResultType.Spectrum);
        AddInput(InputInfoT, ResultType.Spectrum);
        AddOutput(ResultInfo, ResultType.Spectrum, "Spectra", enabled: true);
        return null;
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs,
        CancellationToken cancellationToken)
    {
        var outputs = new ResultCollection();

        // inputs
        var spectralResultR = GetInput(inputs, Inputs[InputInfoR]) as ISpectrumResult;
        var spectralResultT = GetInput(inputs, Inputs[InputInfoT]) as ISpectrumResult;
        // A missing input yields an empty collection rather than an exception.
        if (spectralResultR == null || spectralResultT == null)
        {
            return outputs;
        }

        var spectrumR = spectralResultR.Value;
        var spectrumT = spectralResultT.Value;

        // && binds tighter than ||, so this throws when reflectance is neither R nor RPercent, or
        // when transmittance is neither T nor TPercent.
        if (spectrumR.Type != SpectrumType.RPercent &&
            spectrumR.Type != SpectrumType.R ||
            spectrumT.Type != SpectrumType.TPercent &&
            spectrumT.Type != SpectrumType.T)
        {
            throw new CalculationException("Input does not contain both expected SpectrumType.TPercent and SpectrumType.RPercent.");
        }

        // adapt wavelength arrays

        int indexMin;
        int indexMax;

        // adapt both spectra to the lambda range of spectrumT (usually the smaller one)
        var lambdaInTArray = (double[])spectrumT.WavelengthArray;
        var wavelengthArrayR = (double[])spectrumR.WavelengthArray;
        var reflectanceR = spectrumR.Data[0];
        var interpolatedR = new double[lambdaInTArray.Length];

        // interpolate r at t wavelength
        CALREFEN.Math.Compensation.AdaptSpectrumToTargetLambdas.CubicSplineFree(lambdaInTArray, interpolatedR, wavelengthArrayR, reflectanceR, true, out indexMin, out indexMax);

        if (indexMin == -1 || indexMax == -1)
        {
            throw new CalculationException("Reflectance and transmission values does not share a common wavelength range.");
        }

        // Fractional spectra are scaled by 100 to percent, and percent spectra keep factor 1.
        // Example: T = 0.30 of type T and R = 20 of type RPercent give 100 - 30 - 20 = 50.
        double factorT = spectrumT.Type == SpectrumType.TPercent ? 1 : 100;
        double factorR = spectrumR.Type == SpectrumType.RPercent ? 1 : 100;

        for (var i = indexMin; i <= indexMax; i++)
        {
            // The interpolated reflectance buffer is overwritten in place with absorptance.
            // Entries outside indexMin..indexMax keep reflectance values and are dropped by the
            // trimming below.
            interpolatedR[i] = 100 - factorT * spectrumT.Data[0][i] - factorR * interpolatedR[i];
        }

        Spectrum spectrum;

        var length = indexMax - indexMin + 1;

        // Trims when only part of the transmittance grid overlaps. Example: 100 points with
        // indexMin 10 and indexMax 89 give length 80, and elements 10 through 89 of both arrays
        // are copied.
        if (length != lambdaInTArray.Length)
        {
            var reducedLambdaInTArray = new double[length];
            var reducedValue = new double[length];

            System.Array.Copy(lambdaInTArray, indexMin, reducedLambdaInTArray, 0, length);
            System.Array.Copy(interpolatedR, indexMin, reducedValue, 0, length);

            spectrum = new Spectrum(reducedValue, reducedLambdaInTArray);
        }
        else
        {
            spectrum = new Spectrum(interpolatedR, lambdaInTArray);
        }

        spectrum.Type = SpectrumType.AbsorptancePercent;
        var spectralResult = GetInputToDeriveResultsFrom(inputs).CreateSpectrumResult(Outputs[ResultInfo].Output.Clone(), spectrum);

        outputs.Add(spectralResult);

        return outputs;
    }
}
