/*
 * Single quadratic Bezier from WPF's Point1 as control and Point2 as end, emitted into GDI+ as the
 * equivalent cubic.
 */
using WinPoint = System.Windows.Point;
using Callania.Rendering.Wpf.Base.Extensions;

namespace Callania.Rendering.Wpf.Base.Path;

public class QuadraticBezierSegment : PathSegment
{
    public WinPoint ControlPoint { get; }
    public WinPoint EndPoint { get; }

    public QuadraticBezierSegment(WinPoint controlPoint, WinPoint endPoint, bool isStroked = true) : base(isStroked)
    {
        ControlPoint = controlPoint;
        EndPoint = endPoint;
    }

    public QuadraticBezierSegment(System.Windows.Media.QuadraticBezierSegment wpfQuadraticBezierSegment) : this(
        wpfQuadraticBezierSegment.Point1, wpfQuadraticBezierSegment.Point2, wpfQuadraticBezierSegment.IsStroked)
    {
    }

    public override WinPoint ToGdi(System.Drawing.Drawing2D.GraphicsPath gdiPath, WinPoint startPoint,
        bool skipUnstroked)
    {
        if (IsStroked || !skipUnstroked)
        {
            // Each cubic control lies two thirds of the way from an end toward the control point:
            // start (0,0), control (3,0), end (3,3) give (2,0) and (3,1).
            gdiPath.AddBezier(
                startPoint.ToGdi(),
                (startPoint + ((ControlPoint - startPoint) * 2 / 3)).ToGdi(),
                (EndPoint + ((ControlPoint - EndPoint) * 2 / 3)).ToGdi(),
                EndPoint.ToGdi()
            );
        }

        // Returned even when skipped, so the next segment continues from it.
        return EndPoint;
    }
}
