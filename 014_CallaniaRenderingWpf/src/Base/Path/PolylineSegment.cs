/*
 * Run of straight lines from the current point. ToGdi prepends the start point and passes all to
 * AddLines: start (0,0) with (1,0), (1,1) draws two connected lines. The final point is returned
 * whether or not lines were added, so later segments stay anchored.
 */
using System.Linq;
using WinPoint = System.Windows.Point;
using Callania.Rendering.Wpf.Base.Extensions;

namespace Callania.Rendering.Wpf.Base.Path;

public class PolylineSegment : PathSegment
{
    public System.Collections.Generic.IList<WinPoint> Points { get; }

    public PolylineSegment(System.Collections.Generic.IList<WinPoint> points, bool isStroked = true) : base(isStroked)
    {
        Points = points;
    }

    public PolylineSegment(bool isStroked, params WinPoint[] points) : this(points, isStroked)
    {
    }

    public PolylineSegment(params WinPoint[] points) : this(points, true)
    {
    }

    public PolylineSegment(System.Windows.Media.PolyLineSegment wpfPolyLineSegment) : this(
        wpfPolyLineSegment.Points, wpfPolyLineSegment.IsStroked)
    {
    }

    public override WinPoint ToGdi(System.Drawing.Drawing2D.GraphicsPath gdiPath, WinPoint startPoint,
        bool skipUnstroked)
    {
        if (IsStroked || !skipUnstroked)
        {
            gdiPath.AddLines(Points.ToGdi(startPoint));
        }

        return Points.Last();
    }
}
