/*
 * Adds a compensation step that divides the reflection spectrum by the bypass spectrum for each
 * measurement type. Both spectra are taken from the last step in the history, and the quotients
 * are appended as a new step result. Nothing is added when the history has no previous result.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using System;
using System.Linq;


namespace CALREFEN.Driver.Spectrometer.Compensation.BypassDivision
{
    public class BypassDivisionCompensationStep : CompensationStepBase
    {
        #region public

        #endregion
        #region protected

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var lastStepResult = history.Last;
            if (lastStepResult == null)
                return;

            var compStepResult = new CompensationStepResult(this);

            // Single throws unless the cascade has exactly one bypass input and exactly one
            // reflection input.
            var bypassID = Cascade.Inputs.Single(x => x.Type == SpectralType.Bypass).ID;
            var reflectionID = Cascade.Inputs.Single(x => x.Type == SpectralType.Reflection).ID;

            foreach(MeasurementType measurementType in Enum.GetValues(typeof(MeasurementType)))
            {
                // Every value of MeasurementType is visited; SingleOrDefault gives null when none
                // matches and throws when several match.
                var bypassSpectrum = lastStepResult.Results.SingleOrDefault(x => x.SourceID == bypassID && x.MeasurementType.Value == measurementType);
                var reflectionSpectrum = lastStepResult.Results.SingleOrDefault(x => x.SourceID == reflectionID && x.MeasurementType.Value == measurementType);
                compStepResult.AddResult(reflectionSpectrum.DivideBy(bypassSpectrum));
            }

            history.Add(compStepResult);
        }

        #endregion
    }
}
