/*
 * A 2D point with value equality. Subtracting two points gives a Vector, and adding a Vector moves
 * a point, so offsets between points stay typed as displacements.
 */
using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A point in two-dimensional space, free of any UI framework.
    /// </summary>
    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static Vector operator -(Point point1, Point point2) =>
            new Vector(point1.X - point2.X, point1.Y - point2.Y);

        public static Point operator +(Point point, Vector vector) =>
            new Point(point.X + vector.X, point.Y + vector.Y);

        public static bool operator ==(Point point1, Point point2) => point1.Equals(point2);

        public static bool operator !=(Point point1, Point point2) => !point1.Equals(point2);

        /// <summary>
        /// Uses double.Equals, so coordinates that are both NaN count as equal; == and != follow
        /// this.
        /// </summary>
        public bool Equals(Point other) => X.Equals(other.X) && Y.Equals(other.Y);

        public override bool Equals(object obj) => obj is Point other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        /// <summary>
        /// Invariant culture keeps the decimal point under any locale, e.g. (1.5, 2) prints as
        /// "1.5,2".
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"{X},{Y}");
    }
}
