/*
 * Converts WPF and GDI+ brushes, pens and dash styles into this library's Brush, Pen and DashStyle
 * types, and a GDI+ dash cap into a WPF PenLineCap. Every reference-type overload maps null to
 * null, so optional pens and brushes pass straight through.
 */
using GdiPen = System.Drawing.Pen;
using GdiSolidBrush = System.Drawing.SolidBrush;
using GdiBrush = System.Drawing.Brush;
using GdiDashCap = System.Drawing.Drawing2D.DashCap;
using WinSolidBrush = System.Windows.Media.SolidColorBrush;
using WinDashStyle = System.Windows.Media.DashStyle;
using WinBrush = System.Windows.Media.Brush;
using WinDashCap = System.Windows.Media.PenLineCap;

namespace Callania.Rendering.Wpf.Base.Extensions;

public static class AdtConversionExtensions
{
    public static Brush ToAdt(this WinBrush wpfBrush)
    {
        // Only solid brushes convert; gradient, image and other brushes throw
        // NotSupportedException naming their runtime type.
        return wpfBrush switch
        {
            null => null,
            WinSolidBrush wpfSolidBrush => new SolidBrush(wpfSolidBrush),
            _ => throw new System.NotSupportedException($"Brush type '{wpfBrush.GetType()}' not supported.")
        };
    }

    public static Brush ToAdt(this GdiBrush gdiBrush)
    {
        return gdiBrush switch
        {
            null => null,
            GdiSolidBrush gdiSolidBrush => new SolidBrush(gdiSolidBrush),
            _ => throw new System.NotSupportedException($"Brush type '{gdiBrush.GetType()}' not supported.")
        };
    }

    public static Pen ToAdt(this System.Windows.Media.Pen wpfPen)
    {
        return wpfPen != null ? new Pen(wpfPen) : null;
    }

    public static Pen ToAdt(this GdiPen gdiPen)
    {
        return gdiPen != null ? new Pen(gdiPen) : null;
    }

    public static DashStyle ToAdt(this WinDashStyle wpfDashStyle)
    {
        // A style that is one of WPF's predefined dash styles maps to the matching predefined one
        // here; any other style is wrapped in a new DashStyle.
        return wpfDashStyle switch
        {
            null => null,
            _ when wpfDashStyle == System.Windows.Media.DashStyles.Solid => DashStyles.Solid,
            _ when wpfDashStyle == System.Windows.Media.DashStyles.Dash => DashStyles.Dash,
            _ when wpfDashStyle == System.Windows.Media.DashStyles.DashDot => DashStyles.DashDot,
            _ when wpfDashStyle == System.Windows.Media.DashStyles.DashDotDot => DashStyles.DashDotDot,
            _ when wpfDashStyle == System.Windows.Media.DashStyles.Dot => DashStyles.Dot,
            _ => new DashStyle(wpfDashStyle)
        };
    }

    public static WinDashCap ToAdt(this GdiDashCap gdiDashCap)
    {
        // Casts by number: GDI+ DashCap Flat, Round and Triangle have the same values as the
        // PenLineCap members of those names.
        return (WinDashCap)gdiDashCap;
    }
}
