using System;
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Extensions
{
    using Math = System.Math;

    public static class MatrixExtensions
    {
        /// <summary>
        /// The rotation from the second row overwrites the first-row angle whenever that row is
        /// non-zero, so the first-row angle is returned only when M21 and M22 are both zero. The
        /// angle is returned in degrees.
        /// </summary>
        public static void DecomposeScaleRotateTranslate(this Matrix m, out Vector scale, out double rotationAngle,
            out Vector translation)
        {
            // Decompose the matrix into (scale * rotate * translate)

            // The translation is the bit in the bottom row (ignore the chance of any projection here)
            translation = new Vector(m.OffsetX, m.OffsetY);

            // Set up default values
            scale = new Vector();
            rotationAngle = 0;

            // Need to scale and rotate the first row of pixels
            if (m.M11 != 0.0 || m.M12 != 0.0)
            {
                // The angle is from a vector of (1, 0)
                rotationAngle = Math.Atan2(m.M12, m.M11);

                // If there is rotation by that angle, then we can get the scale
                // Also, pick the component with the highest magnitude to avoid a DBZ
                double cos = Math.Cos(rotationAngle);
                double sin = Math.Sin(rotationAngle);
                // Dividing by whichever of cos and sin is larger in magnitude keeps the divisor
                // away from zero. For M11 = 0 and M12 = 2, the angle is 90 degrees and scale.X is
                // 2 / 1 = 2.
                scale.X = Math.Abs(cos) > Math.Abs(sin) ? m.M11 / cos : m.M12 / sin;
            }

            // Need to scale and rotate the second row of pixels
            if (m.M21 != 0.0 || m.M22 != 0.0)
            {
                // The angle is from a vector of (0, 1), which is at 90 degrees to a vector of (1, 0)
                rotationAngle = Math.Atan2(-m.M21, m.M22);

                double cos = Math.Cos(rotationAngle);
                double sin = Math.Sin(rotationAngle);
                scale.Y = Math.Abs(cos) > Math.Abs(sin) ? m.M22 / cos : -m.M21 / sin;
            }

            rotationAngle *= (180.0 / Math.PI);
        }
    }
}
