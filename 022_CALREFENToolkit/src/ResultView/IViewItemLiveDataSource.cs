using System;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// A data source that delivers the newest data of a view item while measuring.
    /// </summary>
    public interface IViewItemLiveDataSource
    {
        /// <summary>
        /// Stops delivering data to the view item with this instance id.
        /// </summary>
        void DetachViewItem(Guid viewItemInstanceId);
    }
}
