namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Which cluster of the clustered results a statistics table shows. The settings only store it
    /// and hand it on to the data source; a new table keeps the default, the current cluster.
    /// </summary>
    public enum ClusterNumber
    {
        Current = 0
    }
}
