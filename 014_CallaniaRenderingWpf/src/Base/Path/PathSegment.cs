/*
 * Base for path segments that mirror WPF's segment types and replay themselves into a GDI+
 * GraphicsPath. FromWpfPathSegment chooses the subclass by the WPF segment's runtime type. Callers
 * chain ToGdi: each call starts at the previous segment's end point and returns its own end, which
 * becomes the next startPoint; the subclasses shown still return that end when skipUnstroked drops
 * an unstroked segment.
 */
using WinPoint = System.Windows.Point;

namespace Callania.Rendering.Wpf.Base.Path;

public abstract class PathSegment
{
    public bool IsStroked { get; }

    protected PathSegment(bool isStroked)
    {
        IsStroked = isStroked;
    }

    public static PathSegment FromWpfPathSegment(System.Windows.Media.PathSegment wpfPathSegment)
    {
        switch (wpfPathSegment)
        {
            case System.Windows.Media.LineSegment wpfLineSegment:
                return new LineSegment(wpfLineSegment);
            case System.Windows.Media.PolyLineSegment wpfPolyLineSegment:
                return new PolylineSegment(wpfPolyLineSegment);
            case System.Windows.Media.ArcSegment wpfArcSegment:
                return new ArcSegment(wpfArcSegment);
            case System.Windows.Media.BezierSegment wpfBezierSegment:
                return new BezierSegment(wpfBezierSegment);
            case System.Windows.Media.PolyBezierSegment wpfPolyBezierSegment:
                return new PolyBezierSegment(wpfPolyBezierSegment);
            case System.Windows.Media.QuadraticBezierSegment wpfQuadraticBezierSegment:
                return new QuadraticBezierSegment(wpfQuadraticBezierSegment);
            case System.Windows.Media.PolyQuadraticBezierSegment wpfPolyQuadraticBezierSegment:
                return new PolyQuadraticBezierSegment(wpfPolyQuadraticBezierSegment);
            default:
                // Types outside these seven throw NotSupportedException.
                throw new System.NotSupportedException($"Segment type '{wpfPathSegment.GetType()}' not supported.");
        }
    }

    public abstract WinPoint ToGdi(System.Drawing.Drawing2D.GraphicsPath gdiPath, WinPoint startPoint, bool skipUnstroked);
}
