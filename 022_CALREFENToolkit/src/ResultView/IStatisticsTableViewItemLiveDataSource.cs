/*
 * WCF contract for the newest statistics of a statistics table view item.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IStatisticsTableViewItemLiveDataSource : IViewItemLiveDataSource
    {
        /// <summary>
        /// Unlike IStatisticsTableViewItemDataSource, this takes no run, unit or point index, only
        /// the results and the clustering.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        StatisticsTableViewItemData GetNewestStatisticsTableViewItemData(Guid viewItemId, List<Guid> resultIds, TrendClustering clustering, ClusterNumber clusterNumber);
    }
}
