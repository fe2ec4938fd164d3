/*
 * Fits a parabola y = PropX2·x² + PropX·x + PropC to a list of points by ordinary least squares.
 * Regression first accumulates power sums of x together with Σy, Σxy and Σx²y. It then solves the
 * 3×3 normal equations with Cramer's rule and stores the coefficients and the sum of squared
 * residuals in the properties. When the system is singular, it resets the properties to a fallback
 * and throws.
 */
namespace CALREFEN.Math.Film
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Math = System.Math;

    public class FilmLayerThicknessLeastSquareAlgorithm
    {
        /// <summary>
        /// Coefficients of the fitted parabola, written only by Regression: PropX2 multiplies x²,
        /// PropX multiplies x and PropC is the constant term.
        /// </summary>
        public double PropX2 { get; set; }
        public double PropX { get; set; }
        public double PropC { get; set; }
        /// <summary>
        /// Sum of squared residuals of the last fit; -1 marks a fit that failed because the system
        /// was singular.
        /// </summary>
        public double SumOfSquaredErrors { get; set; }

        public void Regression(List<Point> points)
        {
            if (points.Count <= 0)
            {
                throw new Exception("no input (at least one value pair) specified");
            }

            double propSumX = 0;
            double propSumSquareX = 0;
            double propSumCubeX = 0;
            double propSumPowerX4 = 0;
            double propSumY = 0;
            double propSumSquareY = 0;
            double propSumCubeY = 0;
            double propSumPowerY4 = 0;
            double propSumXY = 0;
            double propSumSquareXY = 0;

            // Builds the sums needed for the normal equations, from Σx through Σx⁴ plus Σy, Σxy
            // and Σx²y.
            foreach (var tmpPoint in points)
            {
                var x = tmpPoint.X;
                var y = tmpPoint.Y;
                propSumX += x;
                propSumSquareX += Math.Pow(x, 2);
                propSumCubeX += Math.Pow(x, 3);
                propSumPowerX4 += Math.Pow(x, 4);
                propSumY += y;
                propSumSquareY += Math.Pow(y, 2);
                propSumCubeY += Math.Pow(y, 3);
                propSumPowerY4 += Math.Pow(y, 4);
                propSumXY += x * y;
                propSumSquareXY += Math.Pow(x, 2) * y;
            }

            // Determinant of the normal matrix [[n, Σx, Σx²], [Σx, Σx², Σx³], [Σx², Σx³, Σx⁴]];
            // mathematically it is zero when the points have fewer than three distinct x values.
            var nennerFactor = points.Count*propSumSquareX*propSumPowerX4 + 2*propSumX*propSumSquareX*propSumCubeX - (Math.Pow(propSumX, 2)*propSumPowerX4 + Math.Pow(propSumSquareX, 3) + points.Count*Math.Pow(propSumCubeX, 2));
            // The numerators replace one column of the matrix with (Σy, Σxy, Σx²y); for (0,1),
            // (1,2), (2,5) the determinant is 4 and the numerators give PropX2 = 4/4 = 1, PropX =
            // 0/4 = 0, PropC = 4/4 = 1, i.e. y = x² + 1.
            var zaehlerC = propSumY*propSumSquareX*propSumPowerX4 + propSumX*propSumCubeX*propSumSquareXY + propSumSquareX*propSumXY*propSumCubeX - (Math.Pow(propSumSquareX, 2)*propSumSquareXY + propSumY*Math.Pow(propSumCubeX, 2) + propSumX*propSumXY*propSumPowerX4);
            var zaehlerX = points.Count*propSumXY*propSumPowerX4 + propSumY*propSumCubeX*propSumSquareX + propSumSquareX*propSumX*propSumSquareXY - (Math.Pow(propSumSquareX, 2)*propSumXY + propSumCubeX*propSumSquareXY*points.Count + propSumPowerX4*propSumY*propSumX);
            var zaehlerX2 = points.Count*propSumSquareX*propSumSquareXY + propSumX*propSumXY*propSumSquareX + propSumY*propSumX*propSumCubeX - (propSumY*Math.Pow(propSumSquareX, 2) + propSumXY*propSumCubeX*points.Count + propSumSquareXY*Math.Pow(propSumX, 2));

            if (nennerFactor != 0)
            {
                this.PropX2 = zaehlerX2/nennerFactor;
                this.PropX = zaehlerX/nennerFactor;
                this.PropC = zaehlerC/nennerFactor;

                this.SumOfSquaredErrors = 0;
                foreach (var tmpPoint in points)
                {
                    // Evaluates the fitted polynomial in Horner form, (PropX2·x + PropX)·x +
                    // PropC, then squares its difference from the measured y.
                    var tmp = this.PropX2*tmpPoint.X + this.PropX;
                    tmp *= tmpPoint.X;
                    tmp += this.PropC;
                    tmp -= tmpPoint.Y;
                    tmp *= tmp;
                    this.SumOfSquaredErrors += tmp;
                }
                return;
            }

            // The fallback line y = x with error -1 is stored before the throw, so a caller that
            // catches the exception still reads defined values.
            this.PropX2 = 0;
            this.PropX = 1;
            this.PropC = 0;
            this.SumOfSquaredErrors = -1;
            throw new Exception("no input (at least on value pair) specified");
        }

        public double MaxFinder(double X2, double X)
        {
            return 1;
        }
    }
}
