using System;
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IStatusViewItemLiveDataSource : IViewItemLiveDataSource
    {
        /// <summary>
        /// The newest status of a channel of the named process controller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        StatusViewItemData GetNewestStatusViewItemData(Guid viewItemId, string processControllerName, StatusChannel channel);
    }
}
