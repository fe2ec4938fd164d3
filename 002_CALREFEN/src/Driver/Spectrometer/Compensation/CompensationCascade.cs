/*
 * Runs a chain of compensation steps over spectra from a fixed set of inputs. Steps keep the order
 * they were added in, with at most one step per exact runtime type, and each is bound to the
 * cascade through Assign. Push hands a spectrum to every step in that order. Pop creates a fresh
 * history over the inputs and lets each step process it in turn, so a step can read results
 * recorded by the steps before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public class CompensationCascade : ICompensationCascade
    {
        #region Fields
        private readonly IList<ICompensationCascadeInput> _inputs;
        private readonly IList<ICompensationStep> _steps;
        #endregion

        #region Constructors
        public CompensationCascade(IEnumerable<ICompensationCascadeInput> inputs, ICompensationParameterSource parameter)
        {
            Parameter = parameter;
            _inputs = inputs.ToList();
            _steps = new List<ICompensationStep>();
        }
        #endregion

        #region Public Methods
        public void Add(ICompensationStep step)
        {
            // The type comparison is exact, so a subclass of an already added step type is still
            // accepted.
            if (_steps.Any(x => x.GetType() == step.GetType()))
            {
                throw new Exception(string.Format("A step of type '{0}' is already defined for this cascade!", step.GetType()));
            }

            _steps.Add(step);
            step.Assign(this);
        }

        public void Add<TType>() where TType : ICompensationStep, new()
        {
            Add(new TType());
        }

        public IReadOnlyList<ICompensationCascadeInput> Inputs
        {
            get { return _inputs as IReadOnlyList<ICompensationCascadeInput>; }
        }

        public IReadOnlyList<ICompensationStep> Steps
        {
            get { return _steps as IReadOnlyList<ICompensationStep>; }
        }

        public ICompensationParameterSource Parameter { get; }

        public void SetEnabledAfter<TType>(bool isEnabled) where TType : ICompensationStep
        {
            // The field is typed IList, so Enumerable.Reverse is used and the stored order is left
            // as it is. With steps A, B, C, D, SetEnabledAfter<B>(false) sets D and C, then stops
            // at B. If no step has type TType, every step is set.
            foreach (var step in _steps.Reverse())
            {
                if(step.GetType() == typeof(TType)) return;
                step.IsEnabled = isEnabled;
            }
        }

        public void SetEnabledAfter(ICompensationStep step, bool isEnabled)
        {
            foreach (var currentStep in _steps.Reverse())
            {
                if(step == currentStep) return;
                currentStep.IsEnabled = isEnabled;
            }
        }

        public void Push(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum,
            MeasurementType? measurementType, SignalType signalType)
        {
            foreach (var compensationStep in Steps)
            {
                compensationStep.Push(input, spectrum, measurementType, signalType);
            }
        }

        public void Push(Guid inputID, ICompensationCascadeSpectrum spectrum,
            MeasurementType? measurementType, SignalType signalType)
        {
            // Single throws InvalidOperationException unless exactly one input has this ID.
            Push(Inputs.Single(x => x.ID == inputID), spectrum, measurementType, signalType);
        }

        public ICompensationCascadeHistory Pop()
        {
            var history = new CompensationCascadeHistory(_inputs);
            foreach (var compensationStep in Steps)
            {
                compensationStep.Process(history);
            }

            return history;
        }
        #endregion
    }
}
