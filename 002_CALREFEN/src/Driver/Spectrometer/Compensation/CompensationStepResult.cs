/*
 * Holds the spectra that one step produced during processing, tagged with that step so the history
 * can look it up by step instance or type.
 */
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public class CompensationStepResult : ICompensationStepResult
    {
        #region Fields
        private readonly List<ICompensationCascadeSpectrum> _results;
        #endregion

        #region Constructors
        public CompensationStepResult(ICompensationStep sourceStep)
        {
            SourceStep = sourceStep;
            _results = new List<ICompensationCascadeSpectrum>();
        }
        #endregion

        #region Public Methods
        public ICompensationStep SourceStep { get; }

        public void AddResult(ICompensationCascadeSpectrum result)
        {
            _results.Add(result);
        }

        public void AddResults(IEnumerable<ICompensationCascadeSpectrum> results)
        {
            // List.AddRange throws ArgumentNullException on null; an empty sequence adds nothing.
            _results.AddRange(results);
        }

        public IReadOnlyList<ICompensationCascadeSpectrum> Results
        {
            // Returns the live list, so later AddResult calls show through it.
            get { return _results; }
        }
        #endregion
    }
}
