/*
 * Corrects each pixel with one of three polynomials. The offset coeff[0][k] is subtracted, the two
 * thresholds choose the polynomial, and Horner's scheme evaluates it.
 */
namespace CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S
{
    public static class Nonlinear3SCompensationAlgorithm
    {
        public static double[] Calculate(double[] source, double[][] coeff, int polynomGrad, bool preserveSource)
        {
            // Row layout for degree g: offset row 0, then the first polynomial, left threshold l2,
            // second polynomial, right threshold r2 and third polynomial. For g = 2 these are rows
            // 1–3, 4, 5–7, 8 and 9–11, so coeff needs 3g+6 rows.
            var l1 = 1;
            var l2 = 1 + polynomGrad + 1;
            var l3 = l2 + 1;
            var r2 = l3 + polynomGrad + 1;
            var r3 = r2 + 1;

            // With preserveSource false the input array is overwritten and returned.
            var result = preserveSource ? (double[]) source.Clone() : source;

            var limit = source.Length;

            for (var k = 0; k < limit; k++)
            {
                var tempResult = result[k] - coeff[0][k];
                int pol;

                if (tempResult < coeff[l2][k])
                {
                    pol = l1;
                }
                else
                {
                    // A value equal to the right threshold still uses the middle polynomial.
                    pol = tempResult <= coeff[r2][k] ? l3 : r3;
                }

                double calc = 0;
                for (var i = pol + polynomGrad; i >= pol; i--)
                {
                    calc = coeff[i][k] + calc * tempResult;
                }

                result[k] = calc;
            }

            return result;
        }
    }
}
