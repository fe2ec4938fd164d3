using System;
using MathNet.Numerics.LinearAlgebra;

namespace CALREFEN.Math.Derivation
{
    /// <summary>
    /// Savitzky-Golay smoothing and derivatives on sample index: each point is taken from a
    /// polynomial fitted to the window of sidePoints samples on each side (shifted inwards at the
    /// edges). The derivative is per sample; callers divide by the sample spacing.
    /// </summary>
    public static class SmoothDerivate
    {
        public static double[] Calculate(double[] values, DerivationMode mode, int sidePoints)
        {
            int order = (int)mode;
            int width = 2 * sidePoints + 1;
            int degree = System.Math.Min(System.Math.Max(2, order), width - 1);
            if (values.Length < width)
                throw new ArgumentException($"At least {width} values are needed.", nameof(values));

            var fit = Matrix<double>.Build.Dense(width, degree + 1, (row, power) => System.Math.Pow(row - sidePoints, power)).PseudoInverse();
            var result = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                int start = System.Math.Min(System.Math.Max(i - sidePoints, 0), values.Length - width);
                double position = i - start - sidePoints;
                var coefficients = fit * Vector<double>.Build.Dense(width, j => values[start + j]);

                double value = 0;
                for (int power = order; power <= degree; power++)
                {
                    double factor = 1;
                    for (int f = 0; f < order; f++)
                        factor *= power - f;
                    value += coefficients[power] * factor * System.Math.Pow(position, power - order);
                }
                result[i] = value;
            }

            return result;
        }
    }
}
