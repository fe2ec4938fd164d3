/*
 * Rubber-band zoom that sets IgnoreHomeBoundsChange on the surrounding chart before each per-axis
 * zoom, in both the rectangle and the coordinate overloads. The flag stays set until
 * ZoomExtendsModifierExt clears it.
 */
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Extensions;

public class RubberBandXyZoomModifierExt : RubberBandXyZoomModifier
{
    protected override IRange PerformZoomOnAxis(IAxis axis, Rect zoomRect)
    {
        ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, true);
        
        return base.PerformZoomOnAxis(axis, zoomRect);
    }
    
    /// <summary>
    /// Same flag, for a zoom given as two coordinates along one axis.
    /// </summary>
    protected override IRange PerformZoomOnAxis(IAxis axis, double fromCoord, double toCoord)
    {
        ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, true);

        return base.PerformZoomOnAxis(axis, fromCoord, toCoord);
    }
}
