/*
 * Converts a spectrum, or every spectrum in a spectrum array, to absorbance values. One input
 * accepts either kind, and there is one output. OnCalculate looks for a single spectrum first,
 * then for an array, and throws when it finds neither. Each spectrum becomes AbsorbancePercent
 * when it can be converted that way, otherwise Absorbance.
 */
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation.Spectral;

[Calculation("Absorbance", "Spectral")]
public class AbsorbanceCalculation : CalculationBase
{
    private const string InputInfo = "Spectrum";
    private const string ResultInfo = "Spectrum";

    protected override bool OnInit()
    {
        return true;
    }

    protected override void OnDeInit()
    {
    }

    protected override ModelCheckResult[] OnRefresh()
    {
        // The one input slot accepts both a single spectrum and a spectrum array, so OnCalculate
        // searches the collection by interface rather than by input name.
        AddInput(InputInfo, ResultType.Spectrum, ResultType.SpectrumArray);
        AddOutput(ResultInfo, ResultType.Spectrum, "Spectra", enabled: true);
        return null;
    }

    protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
    {
        // single spectrum
        var spectralResult = inputs.OfType<ISpectrumResult>().FirstOrDefault();
        // A single spectrum takes precedence; if the collection holds both kinds, the array is
        // ignored.
        if (spectralResult != null)
        {
            var inSpectrum = spectralResult.Value;
            var newSpectrumType = inSpectrum.CanConvertValuesTo(SpectrumType.AbsorbancePercent) ? SpectrumType.AbsorbancePercent : SpectrumType.Absorbance;
            var abSpectrum = inSpectrum.WithValuesConvertedTo(newSpectrumType);
            var result = spectralResult.CreateSpectrumResult(Outputs[ResultInfo].Output.Clone(), abSpectrum);
            return new ResultCollection(result);
        }

        // spectrum array
        var spectraResult = inputs.OfType<ISpectrumArrayResult>().FirstOrDefault();
        if (spectraResult != null)
        {
            // The percent check is made per spectrum, so spectra in one array may end up with
            // different types.
            var abSpectraCollection = new SpectrumCollection();
            foreach (var spectrum in spectraResult.Value)
            {
                var newSpectrumType = spectrum.CanConvertValuesTo(SpectrumType.AbsorbancePercent) ? SpectrumType.AbsorbancePercent : SpectrumType.Absorbance;
                abSpectraCollection.Add(spectrum.WithValuesConvertedTo(newSpectrumType));
            }
            var result = spectraResult.CreateSpectrumArrayResult(Outputs[ResultInfo].Output.Clone(), abSpectraCollection);
            return new ResultCollection(result);
        }

        // Reached only when the inputs contain neither a spectrum result nor a spectrum array
        // result.
        throw new CalculationException("Input does not contain a compatible result.");
    }
}
