namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Used to transfer type information about the variables as generated within 
    /// the formula.
    /// </summary>
    public class FormulaCalculatorInfo
    {
        /// <summary>
        /// Gets/sets the calculator.
        /// </summary>
        public IFormulaCalculator Calculator { get; set; }

        /// <summary>
        /// Gets/sets input list.
        /// </summary>
        public FormulaVariableInfoList Inputs { get; set; }

        /// <summary>
        /// Gets/sets output list.
        /// </summary>
        public FormulaVariableInfoList Outputs { get; set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public FormulaCalculatorInfo()
        {
            // Both lists always start non-null, so callers can add to them without checks.
            // Calculator stays null until creation succeeds.
            Inputs = new FormulaVariableInfoList();
            Outputs = new FormulaVariableInfoList();
        }

        /// <summary>
        /// Initializes a new instance using the specified calculator.
        /// </summary>
        public FormulaCalculatorInfo(IFormulaCalculator calculator)
            : this()
        {
            Calculator = calculator;
        }
    }
}
