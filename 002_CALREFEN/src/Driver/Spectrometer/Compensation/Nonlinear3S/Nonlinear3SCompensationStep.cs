/*
 * Applies the nonlinearity correction to each spectrum whose source input has nonlinear
 * parameters. OnAssign collects those parameters per cascade input. OnProcess then corrects each
 * matching spectrum of the previous result and copies every other spectrum unchanged into the new
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S
{
    public class Nonlinear3SCompensationStep : CompensationStepBase
    {
        private IDictionary<ICompensationCascadeInput, INonlinear3SParameter> _parameters;

        protected override void OnAssign()
        {
            // The dictionary is rebuilt on every assignment, and inputs without a parameter get no
            // entry.
            _parameters = new Dictionary<ICompensationCascadeInput, INonlinear3SParameter>();

            foreach (var input in Cascade.Inputs)
            {
                var parameter = input.GetNonlinear3SParameter();

                if (parameter != null)
                {
                    _parameters.Add(input, parameter);
                }
            }
        }

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var lastStepResults = history.Last;

            if (lastStepResults is null)
            {
                return;
            }

            var newSourceStepResults = new CompensationStepResult(this);

            foreach (var spectrum in lastStepResults.Results)
            {
                // The spectrum is matched to its input by ID through a linear search. The
                // reference caches stamp SourceID with the input ID, which makes this lookup work.
                var input = _parameters.Keys.FirstOrDefault(x => x.ID == spectrum.SourceID);

                if (input is null)
                {
                    // Passing the same spectrum object along keeps spectra without parameters in
                    // the result, in their original order.
                    newSourceStepResults.AddResult(spectrum);
                    continue;
                }

                var parameter    = _parameters[input];
                var compensation = Nonlinear3SCompensation.Calculate(spectrum.Values, parameter.Coefficients, parameter.Degree, true);

                // The corrected values are combined with the spectrum's existing wavelengths to
                // form the new spectrum.
                newSourceStepResults.AddResult(spectrum.Clone(spectrum.Wavelengths, compensation));
            }

            history.Add(newSourceStepResults);
        }
    }
}
