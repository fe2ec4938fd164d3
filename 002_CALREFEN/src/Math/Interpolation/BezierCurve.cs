/*
 * Evaluates linear, quadratic or cubic Bézier curves with two to four control points and samples
 * them onto target x positions.
 */
using System;

namespace CALREFEN.Math.Interpolation
{
    public static class BezierCurve
    {
		public static double[] Calculate(double[] pX, double[] pY, double[] xTarget, double[] yTarget)
		{
			if (pX == null || pX.Length < 2 || pX.Length > 4 || pY == null || pX.Length != pY.Length) throw new ArgumentOutOfRangeException("Invalid control point array in Bezier curve calculation.");
			if (xTarget == null || yTarget == null || xTarget.Length != yTarget.Length) throw new ArgumentOutOfRangeException("Invalid target array in Bezier curve calculation.");

			var distanceX = System.Math.Abs(pX[0] - pX[pX.Length - 1]);
			var minX = System.Math.Min(pX[0], pX[pX.Length - 1]);
			var maxX = System.Math.Max(pX[0], pX[pX.Length - 1]);

			for (var i = 0; i < xTarget.Length; i++)
			{
				if (xTarget[i] > maxX || xTarget[i] < minX) continue;
				// t is the target's fractional distance from pX[0], and only the first and last
				// control x values are used. With pX 0 and 10, x = 2.5 gives t = 0.25, and pY 4, 8
				// then yields 0.75*4 + 0.25*8 = 5. Targets outside the end points keep their
				// existing yTarget value.
				var t = System.Math.Abs((pX[0] - xTarget[i]) / distanceX);
				yTarget[i] = CalculateOnePoint(t, pY);
			}
			return yTarget;
		}

        public static double CalculateOnePoint(double t, double[] pY)
        {
            if (pY == null || pY.Length < 2 || pY.Length > 4) throw new ArgumentOutOfRangeException("Invalid control point array in Bezier curve calculation.");

            var invert = 1 - t;
            var invert2 = invert*invert;
            var t2 = t*t;
            // Bernstein form of the chosen degree; four control points take the default cubic
            // case.
            switch (pY.Length)
            {
                case 2:return invert * pY[0] + t * pY[1];
                case 3:return invert * invert * pY[0] + 2 * t * invert * pY[1] + t * t * pY[2];
                default: return invert2 * invert * pY[0] + 3 * t * invert2 * pY[1] + 3 * t2 * invert * pY[2] + t2 * t * pY[3];
            }
        }
    }
}
