/*
 * Adds trimming to an XY series: RemoveAllBeforeX drops the leading points whose X is below a
 * cutoff from both columns at once.
 */
using System;
using Abt.Controls.SciChart.Model.DataSeries;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class TrendyXyDataSeries<TX, TY> : XyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
{
    protected override void ClearColumns()
    {
        _xColumn.Clear();
        _yColumn.Clear();
    }

    public void RemoveAllBeforeX(TX x)
    {
        var nRemove = 0;
        var xVals = _xColumn;
        // Stops at the first X not below x, so later smaller X values stay.
        while ((nRemove < xVals.Count) && (xVals[nRemove].CompareTo(x) < 0))
            nRemove++;
        if (nRemove == 0)
            return;
        _xColumn.RemoveRange(0, nRemove);
        _yColumn.RemoveRange(0, nRemove);
    }
}
