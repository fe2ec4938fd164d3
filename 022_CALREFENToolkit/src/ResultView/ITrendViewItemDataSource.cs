using System;
using System.Collections.Generic;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface ITrendViewItemDataSource : ICancellableDataSource
    {
        /// <summary>
        /// Trend data of one result for the duration ending at time; cancellable by requestId.
        /// </summary>
        TrendViewItemData GetTrendViewItemData(Guid requestId, Guid resultId, DateTime time, TrendDuration duration, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000);

        TrendViewItemData GetTrendViewItemData(Guid requestId, Guid resultId, DateTimeRange timeRange, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000);
    }
}
