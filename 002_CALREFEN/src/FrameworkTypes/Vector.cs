using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A displacement in two-dimensional space, free of any UI framework.
    /// </summary>
    [Serializable]
    public struct Vector
    {
        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Length => System.Math.Sqrt(LengthSquared);

        public double LengthSquared => X * X + Y * Y;

        /// <summary>
        /// Scales this vector to length 1. A zero vector becomes NaN in both components.
        /// </summary>
        public void Normalize()
        {
            var length = Length;
            X /= length;
            Y /= length;
        }

        public static Vector operator *(Vector vector, double scalar) => new Vector(vector.X * scalar, vector.Y * scalar);

        public static Vector operator *(double scalar, Vector vector) => vector * scalar;

        /// <summary>
        /// The dot product of the two vectors.
        /// </summary>
        public static double operator *(Vector vector1, Vector vector2) => vector1.X * vector2.X + vector1.Y * vector2.Y;
    }
}
