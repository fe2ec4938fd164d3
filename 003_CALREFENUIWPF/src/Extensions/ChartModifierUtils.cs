/*
 * Looks up an IIgnoreHomeBoundsChangeSupport ancestor of a chart surface through FirstAncestor and
 * sets its IgnoreHomeBoundsChange flag; with no such ancestor nothing happens.
 */
using System.Windows;
using Abt.Controls.SciChart.Visuals;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ResultView;

namespace CALREFEN.UI.WPF.Extensions;

public static class ChartModifierUtils
{
    public static void SetIgnoreHomeBoundsChange(ISciChartSurface surface, bool value)
    {
        var bases = ((DependencyObject) surface).FirstAncestor<IIgnoreHomeBoundsChangeSupport>();

        if (bases != null)
        {
            bases.IgnoreHomeBoundsChange = value;
        }
    }
}
