/*
 * Contract for running a script on input results: Init takes the output definitions, Calculate
 * maps inputs to results, and DeInit releases the setup.
 */
using System;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Calculates results from a script.
    /// </summary>
    public interface IScriptCalculator
    {
        OutputResultDefinitionCollection Outputs { get; }

        bool IsInitialized { get; }

        void Init(OutputResultDefinitionCollection outputs);

        void DeInit();

        ResultCollection Calculate(ResultCollection inputs);
    }
}
