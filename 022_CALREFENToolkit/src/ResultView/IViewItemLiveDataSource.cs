using System;
using System.ServiceModel;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// A data source that delivers the newest data of a view item while measuring.
    /// </summary>
    [ServiceContract]
    public interface IViewItemLiveDataSource
    {
        /// <summary>
        /// Stops delivering data to the view item with this instance id.
        /// </summary>
        [OperationContract]
        void DetachViewItem(Guid viewItemInstanceId);
    }
}
