using System.Windows;

namespace CALREFEN.UI.WPF.Extensions;

/// <summary>
/// Defines extensions methods which return or clip rects
/// </summary>
internal static class RectExtensions
{
    /// <summary>
    /// Clips a point to be within the bounds of the rectangle
    /// </summary>
    /// <param name="rect">The rectangle</param>
    /// <param name="point">The point to clip</param>
    internal static Point ClipToBounds(this Rect rect, Point point)
    {
        var right = rect.Right;
        var left = rect.Left;
        var top = rect.Top;
        var bottom = rect.Bottom;

        // Each axis is clamped on its own; for example, rect (0,0,10,10) and point (15,-3) give
        // (10,0).
        point.X = point.X > right ? right : point.X;
        point.X = point.X < left ? left : point.X;
        point.Y = point.Y > bottom ? bottom : point.Y;
        point.Y = point.Y < top ? top : point.Y;

        // Point is a struct, so the caller's point is not modified.
        return point;
    }
}
