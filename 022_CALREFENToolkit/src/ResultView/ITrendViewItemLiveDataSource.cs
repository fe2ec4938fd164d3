using System;
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// Live trend data of one result for a trend view item.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface ITrendViewItemLiveDataSource : IViewItemLiveDataSource
    {
        /// <summary>
        /// With complete set the whole duration is returned, otherwise only what is new since the last call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        TrendViewItemData GetNewestTrendViewItemData(Guid viewItemId, Guid resultId, TrendDuration duration, TrendFilter filter, bool complete, int maxResultsCount = 100000);
    }
}
