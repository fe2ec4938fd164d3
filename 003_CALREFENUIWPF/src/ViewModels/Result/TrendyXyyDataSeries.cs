/*
 * Works like the XY version with an extra Y column: clearing and RemoveAllBeforeX act on X, Y and
 * Y1 alike, keeping the three columns the same length.
 */
using System;
using Abt.Controls.SciChart.Model.DataSeries;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class TrendyXyyDataSeries<TX, TY> : XyyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
{
    protected override void ClearColumns()
    {
        _xColumn.Clear();
        _yColumn.Clear();
        Y1Values.Clear();
    }

    public void RemoveAllBeforeX(TX x)
    {
        var nRemove = 0;
        var xVals = _xColumn;
        // Only the leading run below x is removed.
        while ((nRemove < xVals.Count) && (xVals[nRemove].CompareTo(x) < 0))
            nRemove++;
        if (nRemove <= 0)
            return;
        _xColumn.RemoveRange(0, nRemove);
        _yColumn.RemoveRange(0, nRemove);
        ((ISeriesColumn<TY>)Y1Values).RemoveRange(0, nRemove);
    }
}
