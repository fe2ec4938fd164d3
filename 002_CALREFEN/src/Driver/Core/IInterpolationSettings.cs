/*
 * Settings for interpolated result wavelengths: an on switch, an auto-detect flag, start, end and
 * step width, a merge wavelength, and a flag to ignore external ranges.
 */
namespace CALREFEN.Driver.Core
{
    public interface IInterpolationSettings
    {
        bool UseInterpolatedResultWavelengths { get; set; }

        bool InterpolatedWaveAutoDetect { get; set; }

        double InterpolatedStartWave { get; set; }

        double InterpolatedEndWave { get; set; }

        double InterpolatedStepWidth { get; set; }

        double MergeWavelength { get; set; }

        bool IgnoreExternalRanges { get; set; }
    }
}
