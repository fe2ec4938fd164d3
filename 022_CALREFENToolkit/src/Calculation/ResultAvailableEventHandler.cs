namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    /// <summary>
    /// Differs from the same-named delegate in CALREFEN.Toolkit by carrying a bare
    /// ResultCollection.
    /// </summary>
    public delegate void ResultAvailableEventHandler(object sender, ResultCollection results);
}
