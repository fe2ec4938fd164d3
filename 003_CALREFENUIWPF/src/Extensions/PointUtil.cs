using System;
using System.Windows;

namespace CALREFEN.UI.WPF.Extensions;

using Math = System.Math;

/// <summary>
/// Provides helper methods for two-dimensional points
/// </summary>
internal static class PointUtil
{
    /// <summary>
    /// Calculate the Euclidean distance between two points.
    /// </summary>
    /// <param name="point1">The source <see cref="Point"/>.</param>
    /// <param name="point2">The target <see cref="Point"/>.</param>
    internal static double Distance(Point point1, Point point2) {
        var dx = point1.X - point2.X;
        var dy = point1.Y - point2.Y;

        // The result is never negative and does not depend on argument order; for example, (0,0)
        // and (3,4) give 5.
        return Math.Sqrt((dx * dx) + (dy * dy));
    }
}
