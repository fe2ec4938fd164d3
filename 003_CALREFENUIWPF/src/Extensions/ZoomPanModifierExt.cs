/*
 * Pan modifier that lets mouse down and up events continue to other handlers after its own
 * processing. It also sets IgnoreHomeBoundsChange on the surrounding chart before each pan step.
 */
using System.Windows;
using Abt.Controls.SciChart.ChartModifiers;

namespace CALREFEN.UI.WPF.Extensions;

public class ZoomPanModifierExt : ZoomPanModifier
{
    public override void OnModifierMouseDown(ModifierMouseArgs e)
    {
        base.OnModifierMouseDown(e);
        e.Handled = false;
    }

    public override void OnModifierMouseUp(ModifierMouseArgs e)
    {
        base.OnModifierMouseUp(e);
        e.Handled = false;
    }

    public override void Pan(Point currentPoint, Point lastPoint, Point startPoint)
    {
        ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, true);
        
        base.Pan(currentPoint, lastPoint, startPoint);
    }
}
