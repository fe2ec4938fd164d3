/*
 * Collects step results for one Pop of the cascade, in the order the steps add them. A result is
 * found either by step type, where the first result whose source step is that type or derived from
 * it wins, or by the exact step instance. Both lookups return null when nothing matches. The
 * inputs are copied into a private list at construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public class CompensationCascadeHistory : ICompensationCascadeHistory
    {
        #region Fields
        private readonly LinkedList<ICompensationStepResult> _results;
        private readonly List<ICompensationCascadeInput> _inputs;
        #endregion
        
        #region Constructors
        public CompensationCascadeHistory(IEnumerable<ICompensationCascadeInput> inputs)
        {
            _results = new LinkedList<ICompensationStepResult>();
            _inputs = new List<ICompensationCascadeInput>(inputs);
        }
        #endregion

        #region Public Methods
        public IReadOnlyList<ICompensationCascadeInput> Inputs
        {
            get { return _inputs; }
        }

        public TResultType Get<TStepType, TResultType>()
            where TStepType : ICompensationStep
            where TResultType : ICompensationStepResult
        {
            // The cast throws InvalidCastException if the found result is not of TResultType.
            return (TResultType)_results.FirstOrDefault(x => x.SourceStep is TStepType);
        }

        public TResultType Get<TResultType>(ICompensationStep step)
            where TResultType : ICompensationStepResult
        {
            return (TResultType)Get(step);
        }

        public ICompensationStepResult Get(ICompensationStep step)
        {
            // This compares by reference, so only the result added for this very step object is
            // returned.
            return _results.FirstOrDefault(x => x.SourceStep == step);
        }

        public void Add(ICompensationStepResult entry)
        {
            _results.AddLast(entry);
        }

        public IReadOnlyCollection<ICompensationStepResult> List
        {
            get { return _results; }
        }

        public ICompensationStepResult Last
        {
            // Returns null if no step has added a result yet, since Last is null on an empty list.
            get { return _results.Last == null ? null : _results.Last.Value; }
        }
        #endregion
    }
}
