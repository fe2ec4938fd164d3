/*
 * Newest trend data for a view item's results, by duration and filter. The complete flag is passed
 * through, and the default cap is 100000.
 */
using System;
using System.Collections.Generic;

using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IMultiTrendViewItemLiveDataSource : IViewItemLiveDataSource
    {
        MultiTrendViewItemData GetNewestMultiTrendViewItemData(Guid viewItemId, List<Guid> resultIds,
            TrendDuration duration, TrendFilter filter, bool complete, int maxResultsCount = 100000);
    }
}
