using System.Numerics;

namespace CALREFEN.Math
{
    /// <summary>
    /// Extensions on complex numbers.
    /// </summary>
    public static class ComplexExtensions
    {
        /// <summary>
        /// Phase of the value in degrees, in the range 0 (inclusive) to 360 (exclusive).
        /// </summary>
        public static double PhaseInDegree360(this Complex value)
        {
            double degree = value.Phase * 180.0 / System.Math.PI;

            return degree < 0 ? degree + 360.0 : degree;
        }
    }
}
