/*
 * WCF contract that returns the newest value for a view item and result, narrowed by a
 * TrendFilter.
 */
using System;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// The known-type attribute asks ReflectionCache.GetKnownTypes for extra types the serializer
    /// must accept.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IDoubleViewItemLiveDataSource : IViewItemLiveDataSource
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DoubleViewItemData GetNewestDoubleViewItemData(Guid viewItemId, Guid resultId, TrendFilter filter);
    }
}
