/*
 * Cancellable fetch of products within a DateTimeRange, capped at 10000 by default.
 */
using System;

using CALREFEN.Math;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IProductSelectorViewItemDataSource : ICancellableDataSource
    {
        ProductSelectorViewItemData GetProductSelectorViewItemData(Guid requestId, DateTimeRange timeRange, int maxProductsCount = 10000);
    }
}
