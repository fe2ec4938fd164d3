/*
 * Run of quadratic Bezier curves emitted into GDI+ as cubics, since GraphicsPath takes only cubic
 * Beziers. Points hold control, end pairs; each pair becomes two cubic control points plus its
 * end.
 */
using System.Linq;
using WinPoint = System.Windows.Point;
using Callania.Rendering.Wpf.Base.Extensions;

namespace Callania.Rendering.Wpf.Base.Path;

public class PolyQuadraticBezierSegment : PathSegment
{
    public System.Collections.Generic.IList<WinPoint> Points { get; }

    public PolyQuadraticBezierSegment(System.Collections.Generic.IList<WinPoint> points, bool isStroked = true) : base(
        isStroked)
    {
        Points = points;
    }

    public PolyQuadraticBezierSegment(bool isStroked, params WinPoint[] points) : this(points, isStroked)
    {
    }

    public PolyQuadraticBezierSegment(params WinPoint[] points) : this(points, true)
    {
    }

    public PolyQuadraticBezierSegment(System.Windows.Media.PolyQuadraticBezierSegment wpfPolyQuadraticBezierSegment) :
        this(
            wpfPolyQuadraticBezierSegment.Points, wpfPolyQuadraticBezierSegment.IsStroked)
    {
    }

    public override WinPoint ToGdi(System.Drawing.Drawing2D.GraphicsPath gdiPath, WinPoint startPoint,
        bool skipUnstroked)
    {
        if (IsStroked || !skipUnstroked)
        {
            // One start point plus three per pair: four points give 2 pairs and 2 * 3 + 1 = 7
            // entries.
            var gdiPoints = new System.Drawing.PointF[(Points.Count / 2 * 3) + 1];

            gdiPoints[0] = startPoint.ToGdi();

            for (var i = 0; i < Points.Count / 2; ++i)
            {
                var controlPoint = Points[i * 2];
                var endPoint = Points[(i * 2) + 1];

                // Cubic controls sit two thirds of the way from each end toward the quadratic
                // control: start (0,0), control (3,3), end (6,0) give (2,2) and (4,2).
                gdiPoints[(i * 3) + 1] = (startPoint + ((controlPoint - startPoint) * 2 / 3)).ToGdi();
                gdiPoints[(i * 3) + 2] = (endPoint + ((controlPoint - endPoint) * 2 / 3)).ToGdi();
                gdiPoints[(i * 3) + 3] = endPoint.ToGdi();

                // The next curve begins at this end, reusing the parameter as the running
                // position.
                startPoint = endPoint;
            }

            gdiPath.AddBeziers(gdiPoints);
        }

        return Points.Last();
    }
}
