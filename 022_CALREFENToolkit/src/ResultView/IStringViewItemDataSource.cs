/*
 * Gets the string data of one result at a given run, unit and point.
 */
using System;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IStringViewItemDataSource
    {
        StringViewItemData GetStringViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex);
    }
}
