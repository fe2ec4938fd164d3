using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.FrameworkTypes;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Model
{
    using Math = System.Math;

    /// <summary>
    /// Static 2D geometry helpers. The tolerances keep near-zero divisors and near-parallel lines
    /// from producing huge or infinite results.
    /// </summary>
    public static class Compute
    {
        /// <summary>
        /// Gets the Rect bounding the specified points.
        /// </summary>
        public static Rect Bounds(IEnumerable<Point> points)
        {
            // Rect.Empty is the seed, so an empty sequence returns Rect.Empty instead of throwing.
            return points.Aggregate(Rect.Empty, Rect.Union);
        }

        /// <summary>
        /// Gets the point closest to point on the line through lineOrigin along lineDirection.
        /// If the projection cannot be computed, lineOrigin is returned.
        /// </summary>
        public static Point ProjectionPointOnLine(Point point, Point lineOrigin, Vector lineDirection)
        {
            // The perpendicular (-Y, X) through point crosses the line at the foot of the
            // perpendicular.
            return LineIntersection(point, new Vector(-lineDirection.Y, lineDirection.X), lineOrigin, lineDirection).GetValueOrDefault(lineOrigin);
        }

        /// <summary>
        /// Gets the point of intersection of the two lines or null if there is no intersection
        /// </summary>
        /// <param name="line1Direction">Doesn't need to be normalized, but should not be zero</param>
        /// <param name="line2Direction">Doesn't need to be normalized, but should not be zero</param>
        public static Point? LineIntersection(Point line1Origin, Vector line1Direction, Point line2Origin, Vector line2Direction, double tolerance = 1e-10)
        {
            // First we need to normalize the vectors because in the intersection parameter calculation below the Cross product is compared against tolerance
            line1Direction.Normalize();
            line2Direction.Normalize();

            // Mark NaNs as an invalid intersection result
            if (double.IsNaN(line1Direction.LengthSquared) || double.IsNaN(line2Direction.LengthSquared))
            {
                return null;
            }

            // Both directions are unit length here, so d is the sine of the angle between them: ±1
            // for perpendicular lines and 0 for parallel ones.
            var d = (line1Direction.X * line2Direction.Y) - (line1Direction.Y * line2Direction.X);

            // If d is zero, there is no intersection
            if (Math.Abs(d) < tolerance)
            {
                return null;
            }

            // t is measured in units of the normalized line1 direction. Example: line1 from (0,0)
            // along (1,0) and line2 from (2,5) along (0,1) give d = 1, q = 2 and t = 2, so the
            // result is (2,0).
            var q = (line2Origin.X - line1Origin.X) * line2Direction.Y - (line2Origin.Y - line1Origin.Y) * line2Direction.X;
            var t = q / d;

            // Return the point of intersection
            return line1Origin + line1Direction * t;
        }

        /// <summary>
        /// Clips the line given by its endpoints a and b against the rectangle rect. If the line is outside of rect false is returned, true otherwise. The endpoint are updated accordingly.
        /// </summary>
        public static bool ClipLineAgainstRect(Rect rect, ref Point a, ref Point b, double tolerance = 1e-10)
        {
            // Points are a + t*ab. The kept part is t in [tMin, tMax], starting from the whole
            // segment, 0..1.
            var ab = b - a;

            double tMin = 0;
            double tMax = 1;
            // This tests one rect edge. A line parallel to the edge (projection within tolerance)
            // is rejected only if a lies outside that edge. Otherwise t is where the line crosses
            // the edge. A negative projection means the line enters there and raises tMin; a
            // positive one means it leaves and lowers tMax. A range that becomes empty rejects the
            // line.
            Func<double, double, bool> clipLineTest = (directedProjection, directedDistance) =>
            {
                if (Math.Abs(directedProjection) <= tolerance)
                {
                    if (directedDistance < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    var t = directedDistance / directedProjection;
                    if (directedProjection < 0)
                    {
                        // Target is left of the source
                        if (t > tMax)
                        {
                            return false;
                        }

                        if (t > tMin)
                        {
                            tMin = t;
                        }
                    }
                    else
                    {
                        // Target is right of the source
                        if (t < tMin)
                        {
                            return false;
                        }

                        if (t < tMax)
                        {
                            tMax = t;
                        }
                    }
                }
                return true;
            };

            // The edges are tested in the order minX, maxX, minY, maxY, stopping at the first
            // rejection. Example: rect 0..10 in both axes, a = (-5,5), b = (5,5): the minX test
            // gives tMin = 0.5, so a becomes (0,5) and b is kept.
            if (clipLineTest(-ab.X, a.X - rect.MinX()) && clipLineTest(ab.X, rect.MaxX() - a.X) && clipLineTest(-ab.Y, a.Y - rect.MinY()) && clipLineTest(ab.Y, rect.MaxY() - a.Y))
            {
                // b must be moved first, because both updates are relative to the original a,
                // which is overwritten below.
                if (tMax < 1)
                {
                    b.X = a.X + tMax * ab.X;
                    b.Y = a.Y + tMax * ab.Y;
                }
                if (tMin > 0)
                {
                    a.X += tMin * ab.X;
                    a.Y += tMin * ab.Y;
                }
                return true;
            }

            // No intersection
            return false;
        }

        /// <summary>
        /// Clips the infinite line given by the support points a and b and a direction b - a. The support points are updated.
        /// </summary>
        public static bool ClipInfiniteLineAgainstRect(Rect rect, ref Point a, ref Point b, double tolerance = 1e-10)
        {
            var ab = b - a;

            // The range is unbounded, so the result is the full chord through the rect, not just
            // the part between a and b.
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            Func<double, double, bool> clipLineTest = (directedProjection, directedDistance) =>
            {
                if (Math.Abs(directedProjection) <= tolerance)
                {
                    if (directedDistance < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    var t = directedDistance / directedProjection;
                    if (directedProjection < 0)
                    {
                        // Target is left of the source
                        if (t > tMin)
                        {
                            tMin = t;
                        }
                    }
                    else
                    {
                        // Target is right of the source
                        if (t < tMax)
                        {
                            tMax = t;
                        }
                    }
                }
                return true;
            };

            // No edge rejects on its own here; only tMin <= tMax decides. b is set before a
            // because both ends are computed from the original a.
            if (clipLineTest(-ab.X, a.X - rect.MinX()) && clipLineTest(ab.X, rect.MaxX() - a.X) && clipLineTest(-ab.Y, a.Y - rect.MinY()) && clipLineTest(ab.Y, rect.MaxY() - a.Y) && tMin <= tMax)
            {
                b.X = a.X + tMax * ab.X;
                b.Y = a.Y + tMax * ab.Y;
                a.X += tMin * ab.X;
                a.Y += tMin * ab.Y;
                return true;
            }

            // No intersection
            return false;
        }

        /// <summary>
        /// The line is unbounded, so the result may lie beyond a or b.
        /// </summary>
        public static Point NearestPointOnLine(Point p, Point a, Point b, double toleranceSquared = 1e-20)
        {
            double t;
            return NearestPointOnLineExtResult(p, a, b, out t, toleranceSquared);
        }

        /// <summary>
        /// Gets the point on the line through A and B closest to P. The parameter t indicates the position between A (t = 0) and B (t = 1).
        /// If the segment is degenerated, t is 0 and A is returned.
        /// </summary>
        public static Point NearestPointOnLineExtResult(Point p, Point a, Point b, out double t, double toleranceSquared = 1e-20)
        {
            var ab = b - a;
            var ap = p - a;
            var dab = ab * ap;
            var d = ab * ab;

            if (d < toleranceSquared)
            {
                t = 0;
            }
            else
            {
                // Example: a = (0,0), b = (2,0), p = (3,1) give dab = 6, d = 4 and t = 1.5, so the
                // result is (3,0), past b.
                t = dab / d;
            }

            return a + t * ab;
        }

        /// <summary>
        /// Gets the point on the line segment from A to B closest to point P.
        /// </summary>
        public static Point NearestPointOnLineSegment(Point p, Point a, Point b, double toleranceSquared = 1e-20)
        {
            double t;
            return NearestPointOnLineSegmentExtResult(p, a, b, out t, toleranceSquared);
        }

        /// <summary>
        /// Gets the point on the line segment from A to B closest to P. The parameter t indicates the position between A (t = 0) and B (t = 1).
        /// </summary>
        public static Point NearestPointOnLineSegmentExtResult(Point p, Point a, Point b, out double t, double toleranceSquared = 1e-20)
        {
            var ab = b - a;
            var ap = p - a;
            var dab = ab * ap;

            // A projection at or before a is clamped to a. A zero-length segment also ends here,
            // because dab is then 0.
            if (dab < toleranceSquared)
            {
                t = 0;
                return a;
            }

            var d = ab * ab;
            // A projection at or beyond b is clamped to b with t = 1.
            if (d <= dab + toleranceSquared)
            {
                t = 1;
                return b;
            }

            if (d < toleranceSquared)
            {
                t = 0;
            }
            else
            {
                t = dab / d;
            }

            return a + t * ab;
        }

        public static Point NearestPointOnPolyline(Point p, Point[] points)
        {
            int index;
            double t;
            return NearestPointOnPolylineExtResult(p, points, out index, out t);
        }

        /// <summary>
        /// segmentIndex is the index of the segment's start point, and t is the position within
        /// that segment. On equal distances the earlier segment is kept.
        /// </summary>
        public static Point NearestPointOnPolylineExtResult(Point p, Point[] points, out int segmentIndex, out double t)
        {
            // A single point has no segment.
            if (points.Length < 2)
            {
                throw new ArgumentException("points.Count must be >= 2");
            }

            var point = points[0];
            var distance = double.MaxValue;
            segmentIndex = 0;
            t = 0;

            for (int i = 1; i < points.Length; i++)
            {
                double tCurrent;
                var nearestPointCurrent = NearestPointOnLineSegmentExtResult(p, points[i - 1], points[i], out tCurrent);

                var distanceCurrent = (p - nearestPointCurrent).Length;

                if (!(distanceCurrent >= distance))
                {
                    point = nearestPointCurrent;
                    distance = distanceCurrent;
                    segmentIndex = i - 1;
                    t = tCurrent;
                }
            }

            return point;
        }
    }
}
