/*
 * Cancellable trend fetch for several results, either back from a time by a TrendDuration or over
 * a DateTimeRange with no duration. Both overloads take a filter and optional product names, and
 * cap results at 100000 by default.
 */
using System;
using System.Collections.Generic;

using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IMultiTrendViewItemDataSource : ICancellableDataSource
    {
        MultiTrendViewItemData GetMultiTrendViewItemData(Guid requestId,
            List<Guid> resultIds, DateTime time, TrendDuration duration, TrendFilter filter,
            List<string> productNames = null, int maxResultsCount = 100000);

        MultiTrendViewItemData GetMultiTrendViewItemData(Guid requestId, List<Guid> resultIds,
            DateTimeRange timeRange, TrendFilter filter, List<string> productNames = null,
            int maxResultsCount = 100000);
    }
}
