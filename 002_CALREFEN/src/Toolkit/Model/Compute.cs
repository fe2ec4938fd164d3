using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.FrameworkTypes;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Stateless 2D geometry helpers for points, lines, segments and polylines.
    /// </summary>
    public static class Compute
    {
        /// <summary>
        /// Returns the bounding box of the specified set of points.
        /// </summary>
        public static Rect Bounds(IEnumerable<Point> points)
        {
            // Seeded with Rect.Empty, so an empty sequence returns Rect.Empty instead of throwing.
            return points.Aggregate(Rect.Empty, Rect.Union);
        }

        /// <summary>
        /// Determines the projection of a point onto a line.
        /// </summary>
        /// <param name="point">The point to project.</param>
        /// <param name="lineOrigin">The origin of the line to project the point to.</param>
        /// <param name="lineDirection">The direction of the line to project the point to.</param>
        /// <returns>The resulting projection point.</returns>
        public static Point ProjectionPointOnLine(Point point, Point lineOrigin, Vector lineDirection)
        {
            // The direction turned by 90 degrees is the perpendicular through the point. Where it
            // meets the line is the projection.
            var normalVectorOnLine = new Vector(-lineDirection.Y, lineDirection.X);
            var result = LineIntersection(point, normalVectorOnLine, lineOrigin, lineDirection);
            // If no intersection can be computed, for example for a degenerate direction, the line
            // origin is returned.
            return result.GetValueOrDefault(lineOrigin);
        }

        /// <summary>
        /// Determines the intersection of two lines. 
        /// </summary>
        /// <param name="line1Origin">The origin of the first line.</param>
        /// <param name="line1Direction">The direction of the first line.</param>
        /// <param name="line2Origin">The origin of the second line.</param>
        /// <param name="line2Direction">The direction of the second line.</param>
        /// <param name="tolerance">The maximum error tolerance. If the resulting denominator is smaller than the tolerance null is returned, since no
        /// robust computation is possible.</param>
        /// <returns>A nullable point, where null means the two lines are collinear and have no or infinitely many intersection
        /// points.</returns>
        public static Point? LineIntersection(Point line1Origin, Vector line1Direction, Point line2Origin, Vector line2Direction, double tolerance = 1e-10)
        {
            // With unit directions the denominator below is the sine of the angle between the
            // lines, so the tolerance does not depend on input scale.
            line1Direction.Normalize();
            line2Direction.Normalize();

            // A direction that could not be normalized is rejected here. NaN would pass the
            // denominator test below, because comparisons with NaN are false.
            if (double.IsNaN(line1Direction.LengthSquared) || double.IsNaN(line2Direction.LengthSquared))
                return null;

            // The 2D cross product of the unit directions. Zero means the lines are parallel or
            // collinear.
            var denominator = line1Direction.X * line2Direction.Y - line1Direction.Y * line2Direction.X;
            if (Math.Abs(denominator) < tolerance)
                return null;

            // Cramer's rule for origin1 + d1*s = origin2 + d2*u, solved for s. Example: origin1
            // (0,0) with d1 (1,0) and origin2 (2,5) with d2 (0,1) gives denominator 1, factor 2
            // and result (2,0).
            var factor = ((line2Origin.X - line1Origin.X) * line2Direction.Y -
                          (line2Origin.Y - line1Origin.Y) * line2Direction.X) / denominator;
            return line1Origin + line1Direction * factor;
        }

        /// <summary>
        /// Cut off all points of a line which are not in the specified domain.
        /// </summary>
        /// <param name="rect">The excluding bounding figure.</param>
        /// <param name="a">A border point of the line, modified to allow the connection of two domains. (inout)</param>
        /// <param name="b">A border point of the line, modified to allow the connection of two domains. (inout)</param>
        /// <param name="tolerance">The numerial tolerance.</param>
        /// <returns> <see langword="true"/>, if there is a line part with a lenght greater than zero.. <see langword="false"/> if tge
        /// line is completly excluded.</returns>
        public static bool ClipLineAgainstRect(Rect rect, ref Point a, ref Point b, double tolerance = 1e-10)
        {
            // Liang-Barsky clipping. The segment is a + t*(b - a) for t in [0,1], and tho and thu
            // are the lower and upper limits of t that stay inside.
            var ba = b - a;
            var tho = 0.0;
            var thu = 1.0;
            Func<double, double, bool> test = (directedProjection, directedDistance) =>
            {
                // A segment parallel to this edge is either wholly outside it (negative distance)
                // or not limited by it.
                if (Math.Abs(directedProjection) <= tolerance)
                {
                    if (directedDistance < 0)
                        return false;
                }
                else
                {
                    var thi = directedDistance / directedProjection;
                    // The segment enters through this edge, so only the lower limit can rise. It
                    // is rejected if that passes the upper limit.
                    if (directedProjection < 0)
                    {
                        if (thi > thu)
                            return false;
                        if (thi > tho)
                            tho = thi;
                    }
                    else
                    {
                        // The segment leaves through this edge, so only the upper limit can fall.
                        if (thi < tho)
                            return false;
                        if (thi < thu)
                            thu = thi;
                    }
                }

                return true;
            };
            // Left, right, bottom and top edges in turn; && stops at the first edge that excludes
            // the segment. Example: rect [0,10]x[0,10], a (-5,5), b (5,5) gives tho 0.5, so a
            // becomes (0,5).
            if (test(-ba.X, a.X - rect.MinX()) &&
                test(ba.X, rect.MaxX() - a.X) &&
                test(-ba.Y, a.Y - rect.MinY()) &&
                test(ba.Y, rect.MaxY() - a.Y))
            {
                // b is moved first because both updates must start from the unmodified a.
                if (thu < 1)
                {
                    b.X = a.X + thu * ba.X;
                    b.Y = a.Y + thu * ba.Y;
                }

                if (tho > 0.0)
                {
                    a.X += tho * ba.X;
                    a.Y += tho * ba.Y;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects onto the infinite line through a and b and discards the parameter.
        /// </summary>
        public static Point NearestPointOnLine(Point p, Point a, Point b, double toleranceSquared = 1E-20)
        {
            double t;
            return Compute.NearestPointOnLineExtResult(p, a, b, out t, toleranceSquared);
        }

        public static Point NearestPointOnLineExtResult(Point p, Point a, Point b, out double t, double toleranceSquared = 1E-20)
        {
            Vector direction = b - a;
            Vector offset = p - a;
            double projection = direction * offset;
            double lengthSquared = direction * direction;
            // t is 0 at a and 1 at b, and lies outside [0,1] beyond the ends. If a equals b, every
            // point maps to a. Example: a (0,0), b (2,0), p (3,1) gives t 1.5 and (3,0).
            t = lengthSquared < toleranceSquared ? 0.0 : projection / lengthSquared;
            return a + t * direction;
        }

        public static Point NearestPointOnLineSegment(Point p, Point a, Point b, double toleranceSquared = 1E-20)
        {
            double t;
            return Compute.NearestPointOnLineSegmentExtResult(p, a, b, out t, toleranceSquared);
        }

        public static Point NearestPointOnLineSegmentExtResult(Point p, Point a, Point b, out double t, double toleranceSquared = 1E-20)
        {
            Vector direction = b - a;
            Vector offset = p - a;
            double projection = direction * offset;
            // Clamps to the segment. The tolerance is compared with an unnormalized dot product,
            // not with a distance.
            if (projection < toleranceSquared)
            {
                t = 0.0;
                return a;
            }

            double lengthSquared = direction * direction;
            // A projection that reaches |b - a|^2 lies at or past b, so b is returned with t = 1.
            if (lengthSquared <= projection + toleranceSquared)
            {
                t = 1.0;
                return b;
            }

            // Example: a (0,0), b (4,0), p (1,3) gives projection 4, length squared 16, t 0.25 and
            // (1,0).
            t = lengthSquared < toleranceSquared ? 0.0 : projection / lengthSquared;
            return a + t * direction;
        }

        /// <summary>
        /// Finds the nearest point on this polyline to passed p
        /// </summary>
        public static Point NearestPointOnPolyline(Point p, Point[] points)
        {
            int index;
            double ratio;
            return Compute.NearestPointOnPolylineExtResult(p, points, out index, out ratio);
        }

        public static Point NearestPointOnPolylineExtResult(Point p, Point[] points, out int segmentIndex, out double t)
        {
            // Fewer than two points form no segment.
            if (points.Length < 2)
                throw new ArgumentException("points.Count must be >= 2");
            Point nearest = points[0];
            double minDistance = double.MaxValue;
            segmentIndex = 0;
            t = 0.0;
            for (int index = 1; index < points.Length; ++index)
            {
                double segmentT;
                Point candidate = Compute.NearestPointOnLineSegmentExtResult(p, points[index - 1], points[index], out segmentT, 1E-20);
                double distance = (p - candidate).Length;
                // Strict less-than keeps the earlier segment on ties. At a shared vertex the
                // result is segment i-1 with t = 1.
                if (distance < minDistance)
                {
                    nearest = candidate;
                    minDistance = distance;
                    segmentIndex = index - 1;
                    t = segmentT;
                }
            }

            return nearest;
        }
    }
}
