using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// A step may add several spectra. SourceStep links them back to the step for the
    /// ICompensationCascadeHistory.Get lookups.
    /// </summary>
    public interface ICompensationStepResult
    {
        /// <summary>
        /// Returns the original compensation step that produced this result.
        /// </summary>
        ICompensationStep SourceStep
        {
            get;
        }

        /// <summary>
        /// Adds a result to the result list. Most compensation step add a single result but specific compensation steps may add multiple results.
        /// </summary>
        void AddResult(ICompensationCascadeSpectrum result);

        /// <summary>
        /// Adds multiple results to the result list.
        /// </summary>
        void AddResults(IEnumerable<ICompensationCascadeSpectrum> results);

        /// <summary>
        /// Returns all results.
        /// </summary>
        IReadOnlyList<ICompensationCascadeSpectrum> Results
        {
            get;
        }
    }
}
