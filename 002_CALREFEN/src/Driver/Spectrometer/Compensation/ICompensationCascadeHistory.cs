using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Holds the results of the last pushed data only. Get by step type suits steps added once. Get
    /// with a step instance picks the exact step when a type occurs more than once.
    /// </summary>
    public interface ICompensationCascadeHistory
    {
        /// <summary>
        /// Returns all current inputs from ICompensationCascade.
        /// </summary>
        IReadOnlyList<ICompensationCascadeInput> Inputs
        {
            get;
        }

        /// <summary>
        /// Returns a compensation step result by step type.
        /// </summary>
        TResultType Get<TStepType, TResultType>() where TStepType : ICompensationStep where TResultType : ICompensationStepResult;

        /// <summary>
        /// Returns a compensation step result by step.
        /// </summary>
        TResultType Get<TResultType>(ICompensationStep step) where TResultType : ICompensationStepResult;

        /// <summary>
        /// Returns a compensation step result by step.
        /// </summary>
        ICompensationStepResult Get(ICompensationStep step);

        /// <summary>
        /// Adds a compensation step result.
        /// </summary>
        void Add(ICompensationStepResult entry);

        /// <summary>
        /// Returns the complete list of all compensation step results.
        /// </summary>
        IReadOnlyCollection<ICompensationStepResult> List
        {
            get;
        }

        /// <summary>
        /// Returns last item from list of all compensation step results.
        /// </summary>
        ICompensationStepResult Last
        {
            // The most recently added result.
            get;
        }
    }
}
