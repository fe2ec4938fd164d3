/*
 * Clears the X, Y, open, high and low columns when the series is cleared, skipping any of the last
 * three that is null.
 */
using System;
using Abt.Controls.SciChart.Model.DataSeries;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class TrendyOhlcDataSeries<TX, TY> : OhlcDataSeries<TX, TY> where TX : IComparable where TY : IComparable
{
    protected override void ClearColumns()
    {
        _xColumn.Clear();
        _yColumn.Clear();
        OpenValues?.Clear();
        HighValues?.Clear();
        LowValues?.Clear();
    }
}
