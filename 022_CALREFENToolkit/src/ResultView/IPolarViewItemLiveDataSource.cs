/*
 * WCF contract for the newest polar data of a view item and result. Unlike the value and meta info
 * live sources, it takes no TrendFilter.
 */
using System;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;

namespace CALREFEN.Toolkit.ResultView
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IPolarViewItemLiveDataSource : IViewItemLiveDataSource
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        PolarViewItemData GetNewestPolarViewItemData(Guid viewItemId, Guid resultId);
    }
}
