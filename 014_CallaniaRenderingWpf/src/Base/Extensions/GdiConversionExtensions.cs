/*
 * Converts WPF colors, rectangles, points, matrices, text alignment, pen settings, fill rules and
 * text-rendering modes into their GDI+ counterparts for drawing with System.Drawing. Coordinates
 * are narrowed from double to float. Enums either pass through a numeric cast where both sets
 * share values, or go through a switch that throws NotSupportedException for values with no
 * counterpart.
 */
using System;
using GdiColor = System.Drawing.Color;
using GdiRectangleF = System.Drawing.RectangleF;
using GdiPoint = System.Drawing.Point;
using GdiPointF = System.Drawing.PointF;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;
using GdiStringAlignment = System.Drawing.StringAlignment;
using GdiLineCap = System.Drawing.Drawing2D.LineCap;
using GdiDashCap = System.Drawing.Drawing2D.DashCap;
using GdiLineJoin = System.Drawing.Drawing2D.LineJoin;
using GdiFillMode = System.Drawing.Drawing2D.FillMode;
using GdiTextRenderingHint = System.Drawing.Text.TextRenderingHint;
using WinColor = System.Windows.Media.Color;
using WinRectangleF = System.Windows.Rect;
using WinPoint = System.Windows.Point;
using WinMatrix = System.Windows.Media.Matrix;
using WinTextAlignment = System.Windows.TextAlignment;
using WinFlowDirection = System.Windows.FlowDirection;
using WinDashCap = System.Windows.Media.PenLineCap;
using WinLineCap = System.Windows.Media.PenLineCap;
using WinLineJoin = System.Windows.Media.PenLineJoin;
using WinFillMode = System.Windows.Media.FillRule;
using WinTextRenderingMode = System.Windows.Media.TextRenderingMode;

namespace Callania.Rendering.Wpf.Base.Extensions;

public static class GdiConversionExtensions
{
    /// <summary>
    /// Alpha is scaled by opacity, rounded and clamped to 0..255, while RGB is kept. Example: A =
    /// 200 with opacity 0.5 gives 100; opacity 2 gives 400, clamped to 255.
    /// </summary>
    public static GdiColor ToGdi(this WinColor m, double opacity = 1.0)
    {
        return GdiColor.FromArgb(
            Math.Max(
                0,
                Math.Min(255, (int)Math.Round(opacity * m.A))),
            m.R,
            m.G,
            m.B
        );
    }

    public static GdiRectangleF ToGdi(this WinRectangleF m)
    {
        return new GdiRectangleF(
            (float)m.X,
            (float)m.Y,
            (float)m.Width,
            (float)m.Height
        );
    }

    public static GdiPointF ToGdi(this WinPoint m)
    {
        return new GdiPointF(
            x: (float)m.X,
            y: (float)m.Y
        );
    }

    /// <summary>
    /// Builds a new array of the same length; an empty list gives an empty array.
    /// </summary>
    public static GdiPointF[] ToGdi(this System.Collections.Generic.IList<WinPoint> m)
    {
        var n = m.Count;
        var gdiPoints = new GdiPointF[n];
        for (var i = 0; i < n; ++i)
        {
            var point = m[i];
            gdiPoints[i] = new GdiPointF(x: (float)point.X, y: (float)point.Y);
        }

        return gdiPoints;
    }

    /// <summary>
    /// Puts startPoint first, so n points yield n + 1, the form GDI+ AddLines and AddBeziers take
    /// when a segment continues from the current point. Example: three Bezier points plus the start
    /// give four, one cubic curve.
    /// </summary>
    public static GdiPointF[] ToGdi(this System.Collections.Generic.IList<WinPoint> m, WinPoint startPoint)
    {
        var n = m.Count;
        var gdiPoints = new GdiPointF[n + 1];
        gdiPoints[0] = new GdiPointF(x: (float)startPoint.X, y: (float)startPoint.Y);
        for (var i = 0; i < n; ++i)
        {
            var point = m[i];
            gdiPoints[i + 1] = new GdiPointF(x: (float)point.X, y: (float)point.Y);
        }

        return gdiPoints;
    }

    public static GdiMatrix ToGdi(this WinMatrix m)
    {
        return new GdiMatrix(
            (float)m.M11,
            (float)m.M12,
            (float)m.M21,
            (float)m.M22,
            (float)m.OffsetX,
            (float)m.OffsetY
        );
    }

    /// <summary>
    /// Left becomes Near only with left-to-right flow and Right becomes Near only with
    /// right-to-left flow; otherwise each becomes Far. Justify has no case and throws.
    /// </summary>
    public static GdiStringAlignment ToGdi(this WinTextAlignment m, WinFlowDirection flowDirection)
    {
        return m switch
        {
            WinTextAlignment.Left => flowDirection == WinFlowDirection.LeftToRight
                ? GdiStringAlignment.Near
                : GdiStringAlignment.Far,
            WinTextAlignment.Right => flowDirection == WinFlowDirection.RightToLeft
                ? GdiStringAlignment.Near
                : GdiStringAlignment.Far,
            WinTextAlignment.Center => GdiStringAlignment.Center,
            _ => throw new System.NotSupportedException($"TextAlignment '{m}' not supported.")
        };
    }

    /// <summary>
    /// Numeric cast: Flat, Square, Round and Triangle are 0 to 3 in both enums.
    /// </summary>
    public static GdiLineCap ToGdi(this WinLineCap m)
    {
        return (GdiLineCap)m;
    }

    /// <summary>
    /// GDI+ DashCap has no member with Square's value, so Square is rejected; Flat, Round and
    /// Triangle cast by number.
    /// </summary>
    public static GdiDashCap ToGdiDashCap(this WinDashCap m)
    {
        return m switch
        {
            WinDashCap.Square => throw new System.NotSupportedException($"PenLineCap '{m}' not supported."),
            _ => (GdiDashCap)m
        };
    }

    public static GdiLineJoin ToGdi(this WinLineJoin m)
    {
        return (GdiLineJoin)m;
    }

    /// <summary>
    /// The numeric cast maps EvenOdd to Alternate and Nonzero to Winding.
    /// </summary>
    public static GdiFillMode ToGdi(this WinFillMode m)
    {
        return (GdiFillMode)m;
    }

    /// <summary>
    /// ClearType maps to the grid-fitted hint, Aliased and Grayscale to the non-grid-fitted ones.
    /// </summary>
    public static GdiTextRenderingHint ToGdi(this WinTextRenderingMode m)
    {
        return m switch
        {
            WinTextRenderingMode.Auto => GdiTextRenderingHint.SystemDefault,
            WinTextRenderingMode.Aliased => GdiTextRenderingHint.SingleBitPerPixel,
            WinTextRenderingMode.Grayscale => GdiTextRenderingHint.AntiAlias,
            WinTextRenderingMode.ClearType => GdiTextRenderingHint.ClearTypeGridFit,
            _ => throw new System.NotSupportedException($"TextRenderingMode '{m}' not supported.")
        };
    }
}
