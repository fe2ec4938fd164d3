/*
 * Newest selector data, found by the view item's Guid alone.
 */
using System;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IResultSelectorViewItemLiveDataSource : IViewItemLiveDataSource
    {
        ResultSelectorViewItemData GetNewestResultSelectorViewItemData(Guid viewItemId);
    }
}
