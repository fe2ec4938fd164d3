namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// A data source that delivers the newest data of a view item while measuring.
    /// </summary>
    public interface IViewItemLiveDataSource
    {
    }
}
