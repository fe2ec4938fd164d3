/*
 * Gets the newest clustered trend data for a view item and result. It caps clusters at 100 by
 * default and derives from no other data source interface.
 */
using System;

using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IClusteredTrendViewItemLiveDataSource
    {
        ClusteredTrendViewItemData GetNewestClusteredTrendViewItemData(Guid viewItemId, Guid resultId,
            TrendClustering clustering, ClusteredTrendDataPointKind mainData, int maxClusterCount = 100);
    }
}
