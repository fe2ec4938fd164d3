using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Compensate every source with a transposed compensation matrix.
    /// </summary>
    public class MatrixCompensation
    {
        /// <summary>
        /// Calculates the specified compensation array.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns></returns>
        public static SpectralArgument Calculate(SpectralArgument source, double[][] matrix)
        {
            var sourceLength = source.Data.Length;

            var result = new double[sourceLength][];

            for (int i = 0; i < sourceLength; i++)
            {
                // Each row is multiplied by the same matrix; the result is a new object, and no
                // other property of source is copied.
                result[i] = Calculate(source.Data[i], matrix);
            }

            // Only Data is set on the new SpectralArgument.
            return new SpectralArgument { Data = result };
        }

        /// <summary>
        /// Calculates the compensation for data with specified matrix.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns></returns>
        public static double[] Calculate(double[] source, double[][] matrix)
        {
            int p = source.Length;

            if (p == 0)
            {
                // An empty row is returned as the same instance and the matrix is not checked.
                return source;
            }

            // Only the row count of the matrix is checked. Each matrix row must have at least p
            // entries, or indexing throws.
            int q = matrix.GetLength(0);

            if (q != p)
            {
                throw new ArgumentOutOfRangeException("Line number of matrix does not fit pixel number of module.");
            }

            var result = new double[p];

            for (int i = 0; i < p; i++)
            {
                result[i] = 0;

                for (int j = 0; j < q; j++)
                {
                    // Computes the row vector times the matrix, so result[i] = Σ
                    // source[j]·matrix[j][i]. For source [1, 2] and matrix [[a, b], [c, d]] this
                    // gives [a + 2c, b + 2d].
                    result[i] += source[j] * matrix[j][i];
                }
            }

            return result;
        }
    }
}
