/*
 * Turns a cubic Bézier segment into a GDI+ curve added to a GraphicsPath. The segment is built
 * directly or copied from a WPF BezierSegment. Its start point is not stored: PathFigure passes in
 * the end point returned by the previous segment.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System.Drawing.Drawing2D;
using System.Windows;

namespace Callania.Rendering.Wpf.Base.Path
{
    public class BezierSegment : PathSegment
    {
        public Point ControlPoint1 { get; }
        public Point ControlPoint2 { get; }
        public Point EndPoint { get; }

        public BezierSegment(Point controlPoint1, Point controlPoint2, Point endPoint, bool isStroked = true) : base(isStroked)
        {
            ControlPoint1 = controlPoint1;
            ControlPoint2 = controlPoint2;
            EndPoint = endPoint;
        }

        public BezierSegment(System.Windows.Media.BezierSegment wpfBezierSegment) : this(wpfBezierSegment.Point1, wpfBezierSegment.Point2, wpfBezierSegment.Point3, wpfBezierSegment.IsStroked) { }

        public override Point ToGdi(GraphicsPath gdiPath, Point startPoint, bool skipUnstroked)
        {
            // The curve is left out only when skipUnstroked is set and the segment is unstroked.
            // EndPoint is returned either way, so the next segment still starts at the right
            // place.
            if (IsStroked || !skipUnstroked)
                gdiPath.AddBezier
                (
                    startPoint.ToGdi(),
                    ControlPoint1.ToGdi(),
                    ControlPoint2.ToGdi(),
                    EndPoint.ToGdi()
                );

            return EndPoint;
        }
    }
}
