using Callania.Rendering.Wpf.Base.Extensions;
using System;
using System.Drawing.Drawing2D;
using System.Windows;

namespace Callania.Rendering.Wpf.Base.Path
{
    /// <summary>
    /// An arc segment that is converted to GDI only for circles; elliptical sizes throw an
    /// exception.
    /// </summary>
    public class ArcSegment : PathSegment
    {
        public Point EndPoint { get; }
        public Size Size { get; }
        public bool IsLargeArc { get; }
        public double RotationAngle { get; }
        public System.Windows.Media.SweepDirection SweepDirection { get; }

        public ArcSegment(Point endPoint, Size size, bool isLargeArc = false, double rotationAngle = 0.0d, System.Windows.Media.SweepDirection sweepDirection = System.Windows.Media.SweepDirection.Clockwise, bool isStroked = true) : base(isStroked)
        {
            EndPoint = endPoint;
            Size = size;
            IsLargeArc = isLargeArc;
            RotationAngle = rotationAngle;
            SweepDirection = sweepDirection;
        }

        public ArcSegment(System.Windows.Media.ArcSegment wpfArcSegment) : this(wpfArcSegment.Point, wpfArcSegment.Size, wpfArcSegment.IsLargeArc, wpfArcSegment.RotationAngle, wpfArcSegment.SweepDirection, wpfArcSegment.IsStroked) { }

        public override Point ToGdi(GraphicsPath gdiPath, Point startPoint, bool skipUnstroked)
        {
            if (Size.Width != Size.Height)
            {
                // This isn't trivial.
                throw new NotImplementedException();
            }

            // The chord is turned 90 degrees toward the center, and large-arc and sweep direction
            // together decide which side that is.
            Vector unnormalizedChord = EndPoint - startPoint;
            if (IsLargeArc == (SweepDirection == System.Windows.Media.SweepDirection.Counterclockwise))
            {
                // If drawing counterclockwise and this boolean is _not_ set we have to set it. But if this boolean _is_ already set (and we draw counterclockwise),
                // we have to invert the boolean. E.g. if (IsLargeArc) than now it's not.
                // The same applies for wanting to draw clockwise.
                unnormalizedChord = new Vector(-unnormalizedChord.Y, unnormalizedChord.X);
            }
            else
            {
                unnormalizedChord = new Vector(unnormalizedChord.Y, -unnormalizedChord.X);
            }

            // normalizedChord is the direction from the mid of the chord towards the circle center.
            Vector normalizedChord = unnormalizedChord;
            normalizedChord.Normalize();

            var mid = new Point((startPoint.X + EndPoint.X) / 2.0d, (startPoint.Y + EndPoint.Y) / 2.0d);

            double halfChordLength = unnormalizedChord.Length / 2.0d;
            // Size holds the radii, so the radius is the width.
            double radius = Size.Width;
            // Assuming we draw a perfect circle the distance from the circle center to the mid of the chord can be calculated like this:
            // s * s + halfChordLength * halfChordLength = radius * radius
            double s = Math.Sqrt(radius * radius - halfChordLength * halfChordLength);

            Vector vecCenterToChordMid = normalizedChord * s;

            var center = mid + vecCenterToChordMid;

            var startAngle = Math.Atan2(startPoint.Y - center.Y, startPoint.X - center.X) * 180.0d / Math.PI;
            if (startAngle < 0.0d)
                startAngle += 360.0d;

            var endAngle = Math.Atan2(EndPoint.Y - center.Y, EndPoint.X - center.X) * 180.0d / Math.PI;
            if (endAngle < 0.0d)
                endAngle += 360.0d;

            var ogMinAngle = Math.Min(startAngle, endAngle);
            var ogMaxAngle = Math.Max(startAngle, endAngle);

            // GDI arcs are given by a bounding box and angles in degrees.
            var rect = new Rect(center.X - radius, center.Y - radius, 2.0d * radius, 2.0d * radius);

            // A sweep on the wrong side of 180 degrees for IsLargeArc is drawn the other way
            // round. Example: angles 30 and 90 with a large arc give a sweep of -300 from 30.
            float sweep;
            if (IsLargeArc && ogMaxAngle - ogMinAngle < 180 || !IsLargeArc && ogMaxAngle - ogMinAngle > 180)
                sweep = -(float)(360 - (ogMaxAngle - ogMinAngle));
            else
                sweep = (float)(ogMaxAngle - ogMinAngle);

            if (startAngle == ogMinAngle)
                gdiPath.AddArc(rect.ToGdi(), (float)ogMinAngle, sweep);
            else
                gdiPath.AddArc(rect.ToGdi(), (float)ogMaxAngle, -sweep);

            // Returns the end point so the next segment starts from there.
            return EndPoint;
        }
    }
}
