using System;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Calculates results from a formula.
    /// </summary>
    public interface IFormulaCalculator
    {
        /// <summary>
        /// Code holds the formula text that Calculate evaluates against the input results.
        /// </summary>
        CalculationDescription Description { get; set; }

        string Code { get; set; }

        ResultCollection Calculate(ResultCollection input);
    }
}
