/*
 * An empty Control subclass that adds no members or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.ResultView
{
    public class TrendChartView : Control
    {
    }
}
