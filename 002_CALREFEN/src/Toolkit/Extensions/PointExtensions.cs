/*
 * Copies a Point's X and Y into a Vector.
 */
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Extensions
{
    public static class PointExtensions
    {
        public static Vector ToVector(this Point p) => new Vector(p.X, p.Y);
    }
}
