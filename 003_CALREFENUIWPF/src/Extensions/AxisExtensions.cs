/*
 * Moves an axis to a new visible range, returning false without any change when the axis
 * auto-ranges always or reports the range as invalid.
 */
using System;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Extensions;

internal static class AxisExtensions
{
    internal static bool TrySetOrAnimateVisibleRange(this IAxis axis, IRange newRange, TimeSpan duration)
    {
        if (axis.AutoRange != AutoRange.Always && axis.IsValidRange(newRange))
        {
            // A zero duration assigns the range at once; any other duration animates to it.
            if (duration.IsZero())
            {
                axis.VisibleRange = newRange;
            }
            else
            {
                axis.AnimateVisibleRangeTo(newRange, duration);
            }

            return true;
        }

        return false;
    }
}
