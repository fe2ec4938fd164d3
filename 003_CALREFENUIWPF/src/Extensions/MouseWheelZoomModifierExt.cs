/*
 * Mouse-wheel zoom that sets IgnoreHomeBoundsChange on the surrounding chart before zooming;
 * ZoomExtendsModifierExt clears the flag again.
 */
using System.Windows;
using Abt.Controls.SciChart.ChartModifiers;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Extensions;

public class MouseWheelZoomModifierExt : MouseWheelZoomModifier
{
    protected override void PerformZoom(Point mousePoint, double xValue, double yValue)
    {
        ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, true);
        
        base.PerformZoom(mousePoint, xValue, yValue);
    }
}
