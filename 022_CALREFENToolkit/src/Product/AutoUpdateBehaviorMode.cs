namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// When a view refreshes itself on its interval.
    /// </summary>
    public enum AutoUpdateBehaviorMode
    {
        Off,
        On,
        WhenShowingHistoricalData,
    }
}
