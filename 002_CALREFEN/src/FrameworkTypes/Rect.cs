using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// An axis-aligned rectangle, free of any UI framework. <see cref="Empty"/> holds no point at all
    /// and is the neutral element of <see cref="Union(Rect, Rect)"/>.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The smallest rect holding both points.
        /// </summary>
        public Rect(Point point1, Point point2)
            : this(System.Math.Min(point1.X, point2.X), System.Math.Min(point1.Y, point2.Y),
                System.Math.Abs(point2.X - point1.X), System.Math.Abs(point2.Y - point1.Y))
        {
        }

        public static Rect Empty { get; } = new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsEmpty => Width < 0;

        public double Left => X;

        public double Top => Y;

        public double Right => IsEmpty ? double.NegativeInfinity : X + Width;

        public double Bottom => IsEmpty ? double.NegativeInfinity : Y + Height;

        /// <summary>
        /// Moves the rectangle by the given amounts; its size stays.
        /// </summary>
        public void Offset(double offsetX, double offsetY)
        {
            X += offsetX;
            Y += offsetY;
        }

        /// <summary>
        /// The smallest rect holding both rects; an empty rect adds nothing.
        /// </summary>
        public static Rect Union(Rect rect1, Rect rect2)
        {
            if (rect1.IsEmpty)
            {
                return rect2;
            }
            if (rect2.IsEmpty)
            {
                return rect1;
            }
            var left = System.Math.Min(rect1.Left, rect2.Left);
            var top = System.Math.Min(rect1.Top, rect2.Top);
            return new Rect(left, top, System.Math.Max(rect1.Right, rect2.Right) - left, System.Math.Max(rect1.Bottom, rect2.Bottom) - top);
        }

        /// <summary>
        /// The smallest rect holding the rect and the point.
        /// </summary>
        public static Rect Union(Rect rect, Point point) => Union(rect, new Rect(point, point));

        public static bool operator ==(Rect rect1, Rect rect2) => rect1.Equals(rect2);

        public static bool operator !=(Rect rect1, Rect rect2) => !rect1.Equals(rect2);

        public bool Equals(Rect other) =>
            IsEmpty ? other.IsEmpty : X.Equals(other.X) && Y.Equals(other.Y) && Width.Equals(other.Width) && Height.Equals(other.Height);

        public override bool Equals(object obj) => obj is Rect other && Equals(other);

        public override int GetHashCode() => IsEmpty ? 0 : HashCode.Combine(X, Y, Width, Height);

        public override string ToString() => IsEmpty ? "Empty" : FormattableString.Invariant($"{X},{Y},{Width},{Height}");
    }
}
