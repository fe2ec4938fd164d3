namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Ordered levels: Unfinished is -1 and Run is int.MaxValue, above all others.
    /// </summary>
    public enum XCycleLevel
    {
        Unfinished = -1,
        Cycle = 0,
        SuperCycle = 1,
        Run = int.MaxValue
    }
}
