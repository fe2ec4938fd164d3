/*
 * Fetches clustered trend data for one result, either at a point in time or over a DateTimeRange.
 * Both overloads take a clustering, the statistic to show, an optional product name list and a
 * cluster cap.
 */
using System;
using System.Collections.Generic;

using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IClusteredTrendViewItemDataSource : ICancellableDataSource
    {
        /// <summary>
        /// Default parameter values come from the type a call is made through, so a call through an
        /// implementing class uses that class's defaults, not 10000.
        /// </summary>
        ClusteredTrendViewItemData GetClusteredTrendViewItemData(Guid requestId, Guid resultId,
            DateTime time, TrendClustering clustering, ClusteredTrendDataPointKind mainData,
            List<string> productNames = null, int maxClusterCount = 10000);

        ClusteredTrendViewItemData GetClusteredTrendViewItemData(Guid requestId, Guid resultId,
            DateTimeRange timeRange, TrendClustering clustering, ClusteredTrendDataPointKind mainData,
            List<string> productNames = null, int maxClusterCount = 10000);
    }
}
