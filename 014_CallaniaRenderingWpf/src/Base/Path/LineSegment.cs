/*
 * Turns a straight segment into a GDI+ line running from the start point the caller passes in to
 * EndPoint.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System.Drawing.Drawing2D;
using System.Windows;

namespace Callania.Rendering.Wpf.Base.Path
{
    public class LineSegment : PathSegment
    {
        public Point EndPoint { get; }

        public LineSegment(Point endPoint, bool isStroked = true) : base(isStroked)
            => EndPoint = endPoint;

        public LineSegment(System.Windows.Media.LineSegment wpfLineSegment) : this(wpfLineSegment.Point, wpfLineSegment.IsStroked) { }

        public override Point ToGdi(GraphicsPath gdiPath, Point startPoint, bool skipUnstroked)
        {
            // An unstroked line is dropped only when skipUnstroked is true. EndPoint is still
            // returned, so the figure's current point keeps moving across the gap.
            if (IsStroked || !skipUnstroked)
                gdiPath.AddLine(startPoint.ToGdi(), EndPoint.ToGdi());

            return EndPoint;
        }
    }
}
