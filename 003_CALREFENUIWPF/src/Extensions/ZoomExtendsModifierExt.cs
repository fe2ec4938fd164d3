/*
 * Replaces the library's zoom-to-extents with an animated return, over 500 ms, to stored home
 * bounds taken from the DataContext view model. A SpectrumChartViewModelExt supplies a rectangle:
 * DeltaHomeBounds for the surface named PART_Chart2 and HomeBounds otherwise. An
 * SCChartViewModelBase supplies an indexed pair of ranges. After animating, IgnoreHomeBoundsChange
 * is cleared, undoing the flag that the pan and zoom modifiers set. The base zoom is never called.
 */
using System;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.Extensions;

public class ZoomExtendsModifierExt : ZoomExtentsModifier
{
    protected override void PerformZoom()
    {
        if (DataContext is SpectrumChartViewModelExt spectrumChart)
        {
            // ReSharper disable once MergeIntoPattern - no!

            if (((FrameworkElement) ParentSurface).Name == "PART_Chart2")
            {
                // Left and Right become the X range, Top and Bottom the Y range; for example Left
                // 0, Right 100, Top 5, Bottom 50 gives X 0–100 and Y 5–50.
                var homeBounds = spectrumChart.DeltaHomeBounds;

                var xAxis = ParentSurface.XAxis;
                // A missing X axis returns before the Y axis is touched and before the flag is
                // cleared, so the flag stays set.
                if (xAxis == null)
                {
                    return;
                }

                xAxis.AnimateVisibleRangeTo(
                    new DoubleRange(homeBounds.Left, homeBounds.Right),
                    TimeSpan.FromMilliseconds(500));

                var yAxis = ParentSurface.YAxis;
                // A missing Y axis also skips clearing the flag, although the X animation has
                // already started.
                if (yAxis == null)
                {
                    return;
                }

                yAxis.AnimateVisibleRangeTo(
                    new DoubleRange(homeBounds.Top, homeBounds.Bottom),
                    TimeSpan.FromMilliseconds(500));
            }
            else
            {
                // Every surface other than PART_Chart2 uses HomeBounds, mapped to the axes in the
                // same way.
                var homeBounds = spectrumChart.HomeBounds;

                var xAxis = ParentSurface.XAxis;
                if (xAxis == null)
                {
                    return;
                }

                xAxis.AnimateVisibleRangeTo(
                    new DoubleRange(homeBounds.Left, homeBounds.Right),
                    TimeSpan.FromMilliseconds(500));

                var yAxis = ParentSurface.YAxis;
                if (yAxis == null)
                {
                    return;
                }

                yAxis.AnimateVisibleRangeTo(
                    new DoubleRange(homeBounds.Top, homeBounds.Bottom),
                    TimeSpan.FromMilliseconds(500));
            }

            // Cleared only after both axes were found; the next pan or zoom sets it again.
            ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, false);
        }
        
        if (DataContext is SCChartViewModelBase scChart)
        {
            // Here HomeBounds is indexed: entry 0 is the X range and entry 1 the Y range. Either
            // entry may be null, and that axis is then left where it is.
            var homeBounds = scChart.HomeBounds;

            // Without stored bounds nothing animates and the flag is not cleared.
            if (homeBounds == null)
            {
                return;
            }

            var xAxis = ParentSurface.XAxis;
            if (xAxis == null)
            {
                return;
            }

            if (homeBounds[0] != null)
            {
                xAxis.AnimateVisibleRangeTo(homeBounds[0], TimeSpan.FromMilliseconds(500));
            }

            var yAxis = ParentSurface.YAxis;
            if (yAxis == null)
            {
                return;
            }

            if (homeBounds[1] != null)
            {
                yAxis.AnimateVisibleRangeTo(homeBounds[1], TimeSpan.FromMilliseconds(500));
            }

            // The flag is cleared even when one of the two ranges was null and skipped.
            ChartModifierUtils.SetIgnoreHomeBoundsChange(ParentSurface, false);
        }
    }
}
