namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    /// <summary>
    /// Event signature reporting one calculation together with its input and output result
    /// collections.
    /// </summary>
    public delegate void CalculationCalculatedEventHandler(object sender, ICalculation calculation, ResultCollection inputs, ResultCollection outputs);
}
