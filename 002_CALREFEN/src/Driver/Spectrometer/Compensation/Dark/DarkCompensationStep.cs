/*
 * Subtracts dark spectra from bright ones. Each bright spectrum in the previous result is paired
 * with the dark spectrum of the same SourceID and MeasurementType. Only the differences go into
 * the new result, so dark spectra and any other signal types are dropped.
 */
using System;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation.Dark
{
    public class DarkCompensationStep : CompensationStepBase
    {
        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var lastStepResult = history.Last;

            if (lastStepResult is null)
            {
                return;
            }

            var newStepResult = new CompensationStepResult(this);

            // If there are no bright spectra, an empty result is still added to the history.
            var brightSpectra = lastStepResult.Results.Where(x => x.SignalType is SignalType.Bright).ToArray();
            for (var i = 0; i < brightSpectra.Length; i++)
            {
                var brightSpectrum = brightSpectra[i];
                // The first match wins if several dark spectra share the same source and
                // measurement type.
                var darkSpectrum = lastStepResult.Results.FirstOrDefault(x => x.SignalType == SignalType.Dark
                                                                              && x.SourceID    == brightSpectrum.SourceID
                                                                              && x.MeasurementType == brightSpectrum.MeasurementType);

                if (darkSpectrum == null)
                {
                    // A bright spectrum with no matching dark one aborts the whole step, and no
                    // result is added.
                    throw new Exception();
                }

                newStepResult.AddResult(brightSpectrum.SubstractBy(darkSpectrum));
            }

            history.Add(newStepResult);
        }
    }
}
