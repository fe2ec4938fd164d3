/*
 * Run of cubic Bezier curves whose Points hold control, control, end for each curve. ToGdi
 * prepends the start point so AddBeziers gets 1 + 3k points: six points plus the start give seven,
 * two curves.
 */
using System.Linq;
using WinPoint = System.Windows.Point;
using Callania.Rendering.Wpf.Base.Extensions;

namespace Callania.Rendering.Wpf.Base.Path;

public class PolyBezierSegment : PathSegment
{
    public System.Collections.Generic.IList<WinPoint> Points { get; }

    public PolyBezierSegment(System.Collections.Generic.IList<WinPoint> points, bool isStroked = true) : base(
        isStroked)
    {
        Points = points;
    }

    public PolyBezierSegment(bool isStroked, params WinPoint[] points) : this(points, isStroked)
    {
    }

    public PolyBezierSegment(params WinPoint[] points) : this(points, true)
    {
    }

    public PolyBezierSegment(System.Windows.Media.PolyBezierSegment wpfPolyBezierSegment) : this(
        wpfPolyBezierSegment.Points, wpfPolyBezierSegment.IsStroked)
    {
    }

    public override WinPoint ToGdi(System.Drawing.Drawing2D.GraphicsPath gdiPath, WinPoint startPoint,
        bool skipUnstroked)
    {
        if (IsStroked || !skipUnstroked)
        {
            gdiPath.AddBeziers(Points.ToGdi(startPoint));
        }

        // The last point is returned even when nothing was added, so the next segment starts
        // there; Last throws on an empty list.
        return Points.Last();
    }
}
