/*
 * Fetches polar data by result, run, unit id, unit creation time and point index.
 */
using System;
using CALREFEN.Math;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IPolarViewItemDataSource
    {
        PolarViewItemData GetPolarViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime,
                                               int pointIndex);
    }
}
