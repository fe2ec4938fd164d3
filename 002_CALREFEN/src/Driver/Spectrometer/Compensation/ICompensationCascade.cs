using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Use order: add steps, Push one spectrum, then Pop the history. Push returns only after every
    /// step has run, so it blocks for the whole cascade. Push with a Guid throws if no configured
    /// input has that ID. Add ignores null, and Add&lt;TType&gt; adds nothing for a missing type.
    /// </summary>
    public interface ICompensationCascade
    {
        /// <summary>
        /// Adds a compensation step.
        /// Steps will be executed in the order in which they were added. Each compensation step must be valid interface, step will not be added if it is null.
        /// </summary>
        void Add(ICompensationStep step);

        /// <summary>
        /// Adds compensation step by type.
        /// Steps will be executed in the order in which they were added. Compensation step type must exist, step wont be added if it is missing. This is prefered over .Add(step) when compensation step will be added once.
        /// </summary>
        void Add<TType>() where TType : ICompensationStep, new();

        /// <summary>
        /// Returns all inputs to the current cascade configuration.
        /// </summary>
        IReadOnlyList<ICompensationCascadeInput> Inputs
        {
            get;
        }

        /// <summary>
        /// Returns all compensation steps that where added to the cascade.
        /// </summary>
        IReadOnlyList<ICompensationStep> Steps
        {
            // Lists every added step. SetEnabledAfter toggles IsEnabled and leaves the entries in
            // place.
            get;
        }

        /// <summary>
        /// Returns the parameter source for steps.
        /// </summary>
        ICompensationParameterSource Parameter
        {
            // One parameter source serves all steps. Per-input parameters come from
            // ICompensationCascadeInput instead.
            get;
        }

        /// <summary>
        /// Sets enable state after given compensation step type.
        /// This actually searches for the given type and sets IsEnabled of it accordingly.
        /// </summary>
        void SetEnabledAfter<TType>(bool isEnabled) where TType : ICompensationStep;

        /// <summary>
        /// Sets enable state after given compensation step and the desired state. Searched for the given step and enables after it.
        /// </summary>
        void SetEnabledAfter(ICompensationStep step, bool isEnabled);

        /// <summary>
        /// Pushes pure data with additional optional information to cascade which will be passed to first compensation step.
        /// Returns after all compensation steps were executed in the order in which they were added.
        /// </summary>
        void Push(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType, SignalType signalType);

        /// <summary>
        /// Pushes pure data with additional optional information to cascade which will be passed to first compensation step.
        /// Returns after all compensation steps were executed in the order in which they were added. Input is searched in configured inputs. Exception will be thrown if input cannot be found.
        /// </summary>
        void Push(Guid inputID, ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType, SignalType signalType);

        /// <summary>
        /// Returns all compensation step results of last pushed data by cascade.
        /// </summary>
        ICompensationCascadeHistory Pop();
    }
}
