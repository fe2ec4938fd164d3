using System;
using System.Collections.Generic;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface ITimeRangeSelectorViewItemDataSource : ICancellableDataSource
    {
        /// <summary>
        /// Runs and units in the time range, cancellable by requestId.
        /// </summary>
        TimeRangeSelectorViewItemData GetTimeRangeSelectorViewItemData(Guid requestId, SelectorTimeRange timeRange, DateTime? cursorTime, List<string> productNames = null, int maxRunsCount = 10000, int maxUnitsCount = 1000000);

        /// <summary>
        /// Units whose text matches searchText.
        /// </summary>
        TimeRangeSelectorViewItemSearchPopupData GetTimeRangeSelectorViewItemSearchPopupData(Guid requestId, string searchText, DateTimeRange timeRange, List<string> productNames = null, int maxUnitsCount = 10);
    }
}
