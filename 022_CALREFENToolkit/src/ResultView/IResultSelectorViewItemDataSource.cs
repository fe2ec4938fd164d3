/*
 * Cancellable fetch of result descriptions for a selector by one of three overloads: at a time,
 * for a run, or over a DateTimeRange. The time and range overloads take optional product names,
 * and all three cap descriptions at 10000 by default.
 */
using System;
using System.Collections.Generic;

using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IResultSelectorViewItemDataSource : ICancellableDataSource
    {
        ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, DateTime time, List<string> productNames = null, int maxResultDescriptionsCount = 10000);
        ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, Guid runId, int maxResultDescriptionsCount = 10000);
        ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, DateTimeRange timeRange, List<string> productNames = null, int maxResultDescriptionsCount = 10000);

        /// <summary>
        /// Details for one result over a range, with a default resolution of 50 and at most 1000000
        /// considered units.
        /// </summary>
        ResultSelectorViewItemResultDetailsData GetResultSelectorViewItemResultDetailsData(Guid requestId, Guid resultId, DateTimeRange timeRange, List<string> productNames = null, int resolution = 50, int maxConsideredUnitsCount = 1000000);
    }
}
