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
        /// Whether data arrived for the view item since the last ResetHasNewLiveData.
        /// </summary>
        bool HasNewLiveData(System.Guid viewItemInstanceId);

        /// <summary>
        /// Marks the data of every view item as seen.
        /// </summary>
        void ResetHasNewLiveData();

        /// <summary>
        /// Stops delivering data to the view item with this instance id.
        /// </summary>
        [OperationContract]
        void DetachViewItem(Guid viewItemInstanceId);
    }
}
