/*
 * Applies revision-pixel compensation to each spectrum whose source input has revision-pixel
 * parameters. OnAssign maps each cascade input to its parameter and skips inputs that return null.
 * OnProcess matches each spectrum of the last history entry to an input by source ID. It corrects
 * matched spectra and passes unmatched ones through unchanged, so the new history entry holds the
 * same number of spectra as the last one.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel
{
    public class RevisionPixelCompensationStep : CompensationStepBase
    {
        private IDictionary<ICompensationCascadeInput, IRevisionPixelParameter> _parameters;

        protected override void OnAssign()
        {
            _parameters = new Dictionary<ICompensationCascadeInput, IRevisionPixelParameter>();
            foreach (var input in Cascade.Inputs)
            {
                var parameter = input.GetRevisionPixelParameter();
                if (parameter != null)
                {
                    // Dictionary.Add throws if the same input object appears twice in
                    // Cascade.Inputs.
                    _parameters.Add(new KeyValuePair<ICompensationCascadeInput, IRevisionPixelParameter>(input, parameter));
                }
            }
        }
        
        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var last = history.Last;
            if (last == null) return;

            var result = new CompensationStepResult(this);

            foreach (var spectrum in last.Results)
            {
                // Spectra carry only a SourceID, so the input is found by a linear search over the
                // keys by ID, not by a dictionary lookup.
                var input = _parameters.Keys.FirstOrDefault(x => x.ID == spectrum.SourceID);
                if (input == null)
                {
                    result.AddResult(spectrum);
                    continue;
                }

                var parameter = _parameters[input];
                var data = RevisionPixelCompensation.Calculate(spectrum.Values, spectrum.Wavelengths, parameter.Pixels);
                
                result.AddResult(spectrum.Clone(spectrum.Wavelengths, data));
            }
            
            history.Add(result);
        }
    }
}
