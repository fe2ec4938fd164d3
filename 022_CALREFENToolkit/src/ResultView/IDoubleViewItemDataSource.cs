/*
 * Fetches one value by result, run, unit id, unit creation time and point index.
 */
using System;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IDoubleViewItemDataSource
    {
        DoubleViewItemData GetDoubleViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex);
    }
}
