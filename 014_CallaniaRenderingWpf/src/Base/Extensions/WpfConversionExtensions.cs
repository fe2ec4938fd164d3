/*
 * Converts GDI+ colors, sizes, line caps, line joins, fill modes and text-rendering hints back
 * into WPF types. Caps, joins and hints go through switches that throw NotSupportedException for
 * values WPF lacks; fill mode is a numeric cast.
 */
using GdiColor = System.Drawing.Color;
using GdiSizeF = System.Drawing.SizeF;
using GdiLineCap = System.Drawing.Drawing2D.LineCap;
using GdiLineJoin = System.Drawing.Drawing2D.LineJoin;
using GdiFillMode = System.Drawing.Drawing2D.FillMode;
using GdiTextRenderingHint = System.Drawing.Text.TextRenderingHint;
using WinColor = System.Windows.Media.Color;
using WinSize = System.Windows.Size;
using WinLineCap = System.Windows.Media.PenLineCap;
using WinLineJoin = System.Windows.Media.PenLineJoin;
using WinFillMode = System.Windows.Media.FillRule;
using WinTextRenderingMode = System.Windows.Media.TextRenderingMode;

namespace Callania.Rendering.Wpf.Base.Extensions;

public static class WpfConversionExtensions
{
    /// <summary>
    /// Copies alpha unchanged; there is no opacity factor as in the WPF-to-GDI+ direction.
    /// </summary>
    public static WinColor ToWpf(this GdiColor m)
    {
        return WinColor.FromArgb(
            m.A,
            m.R,
            m.G,
            m.B
        );
    }

    /// <summary>
    /// Widens the float width and height to double.
    /// </summary>
    public static WinSize ToWpf(this GdiSizeF m)
    {
        return new WinSize(
            m.Width,
            m.Height
        );
    }

    /// <summary>
    /// Anchor, arrow and custom GDI+ caps have no PenLineCap and throw.
    /// </summary>
    public static WinLineCap ToWpf(this GdiLineCap m)
    {
        return m switch
        {
            GdiLineCap.Flat => WinLineCap.Flat,
            GdiLineCap.Square => WinLineCap.Square,
            GdiLineCap.Round => WinLineCap.Round,
            GdiLineCap.Triangle => WinLineCap.Triangle,
            _ => throw new System.NotSupportedException($"LineCap '{m}' not supported.")
        };
    }

    /// <summary>
    /// MiterClipped has no PenLineJoin and throws.
    /// </summary>
    public static WinLineJoin ToWpf(this GdiLineJoin m)
    {
        return m switch
        {
            GdiLineJoin.Miter => WinLineJoin.Miter,
            GdiLineJoin.Bevel => WinLineJoin.Bevel,
            GdiLineJoin.Round => WinLineJoin.Round,
            _ => throw new System.NotSupportedException($"LineJoin '{m}' not supported.")
        };
    }

    /// <summary>
    /// Alternate maps to EvenOdd and Winding to Nonzero by their shared numbers.
    /// </summary>
    public static WinFillMode ToWpf(this GdiFillMode m)
    {
        return (WinFillMode)m;
    }

    /// <summary>
    /// Grid-fitted and plain variants collapse into one WPF mode, so a round trip through ToGdi can
    /// change the hint: SingleBitPerPixelGridFit becomes Aliased, then SingleBitPerPixel. Values
    /// outside these six throw.
    /// </summary>
    public static WinTextRenderingMode ToWpf(this GdiTextRenderingHint m)
    {
        return m switch
        {
            GdiTextRenderingHint.SystemDefault => WinTextRenderingMode.Auto,
            GdiTextRenderingHint.SingleBitPerPixelGridFit => WinTextRenderingMode.Aliased,
            GdiTextRenderingHint.SingleBitPerPixel => WinTextRenderingMode.Aliased,
            GdiTextRenderingHint.AntiAliasGridFit => WinTextRenderingMode.Grayscale,
            GdiTextRenderingHint.AntiAlias => WinTextRenderingMode.Grayscale,
            GdiTextRenderingHint.ClearTypeGridFit => WinTextRenderingMode.ClearType,
            _ => throw new System.NotSupportedException($"TextRenderingHint '{m}' not supported.")
        };
    }
}
