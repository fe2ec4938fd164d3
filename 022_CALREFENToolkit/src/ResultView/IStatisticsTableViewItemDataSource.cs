using System;
using System.Collections.Generic;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IStatisticsTableViewItemDataSource : ICancellableDataSource
    {
        /// <summary>
        /// Statistics up to the point given by run, unit id, unit creation time and point index.
        /// </summary>
        StatisticsTableViewItemData GetStatisticsTableViewItemData(Guid requestId, List<Guid> resultIds, TrendClustering clustering, ClusterNumber clusterNumber, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex);
    }
}
