using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Reflection feedback (rfb) correction of integrating sphere measurements. Light reflected
    /// by the sample goes back into the sphere, so the signal grows like g(R) = R / (1 - k R)
    /// with the sample reflectance R and the feedback factor k (the rfb value) of each pixel,
    /// not linearly. The input values are already scaled by the certificates of the upper and
    /// the optional lower standard (reflectance as a fraction, see
    /// <see cref="MinMaxCertificateCompensation"/>); the correction replaces that linear scale by
    /// g between the two standards.
    /// </summary>
    public class RfbCorrection
    {
        /// <summary>
        /// Rfb correction of reflection values. A null input gives null.
        /// </summary>
        /// <param name="reflection">Reflection values scaled by the certificates, one row per scan.</param>
        /// <param name="rfbValues">The rfb value of each pixel.</param>
        /// <param name="upperReferenceStandard">Certificate of the upper standard; 1 for every pixel when null.</param>
        /// <param name="lowerReferenceStandard">Certificate of the lower standard; 0 for every pixel when null.</param>
        /// <param name="overWrite">If set, the source values are replaced; otherwise a copy is returned.</param>
        public static SpectralArgument Calculate4Reflection(SpectralArgument reflection, double[] rfbValues,
            double[] upperReferenceStandard, double[] lowerReferenceStandard, bool overWrite)
        {
            return Calculate4ReflectionDistanceCompensated(reflection, rfbValues, upperReferenceStandard, lowerReferenceStandard, overWrite, null, null);
        }

        /// <summary>
        /// Rfb correction of the reflection values of one scan.
        /// </summary>
        public static double[] Calculate4Reflection(double[] reflection, double[] rfbValues,
            double[] upperReferenceStandard, double[] lowerReferenceStandard, bool overWrite)
        {
            return Calculate4ReflectionDistanceCompensated(reflection, rfbValues, upperReferenceStandard, lowerReferenceStandard, overWrite, null, null);
        }

        /// <summary>
        /// Rfb correction of reflection values measured at a distance from the sphere port: each
        /// value is first multiplied by the distance factor f, then corrected with the rfb values
        /// rfbZ of that distance. Without rfbZ the rfb values and without f the factor 1 are used.
        /// </summary>
        public static SpectralArgument Calculate4ReflectionDistanceCompensated(SpectralArgument reflection, double[] rfbValues,
            double[] upperReferenceStandard, double[] lowerReferenceStandard, bool overWrite, double[] rfbZ, double[] f)
        {
            if (reflection?.Data == null)
            {
                return null;
            }

            var result = overWrite ? reflection : reflection.Clone();
            for (int i = 0; i < result.Data.Length; i++)
            {
                result.Data[i] = Calculate4ReflectionDistanceCompensated(result.Data[i], rfbValues, upperReferenceStandard, lowerReferenceStandard, true, rfbZ, f);
            }

            return result;
        }

        /// <summary>
        /// Distance compensated rfb correction of the reflection values of one scan.
        /// </summary>
        public static double[] Calculate4ReflectionDistanceCompensated(double[] reflection, double[] rfbValues,
            double[] upperReferenceStandard, double[] lowerReferenceStandard, bool overWrite, double[] rfbZ, double[] f)
        {
            if (reflection == null)
            {
                return null;
            }

            var rfb = rfbZ ?? rfbValues;
            CheckLength(reflection, rfb, nameof(rfbValues));
            CheckLength(reflection, upperReferenceStandard, nameof(upperReferenceStandard));
            CheckLength(reflection, lowerReferenceStandard, nameof(lowerReferenceStandard));
            CheckLength(reflection, f, nameof(f));

            var result = overWrite ? reflection : new double[reflection.Length];
            for (int k = 0; k < reflection.Length; k++)
            {
                double k0 = rfb?[k] ?? 0.0;
                double upper = upperReferenceStandard?[k] ?? 1.0;
                double lower = lowerReferenceStandard?[k] ?? 0.0;
                double measured = reflection[k] * (f?[k] ?? 1.0);

                // The certificate scale is linear between the standards; the signal follows g.
                double gLower = Feedback(lower, k0);
                double gUpper = Feedback(upper, k0);
                double g = upper == lower ? gUpper : gLower + (measured - lower) / (upper - lower) * (gUpper - gLower);

                // Inverse of g: R = g / (1 + k g).
                result[k] = g / (1.0 + k0 * g);
            }

            return result;
        }

        /// <summary>
        /// Rfb correction of transmission values: the sample reflects part of the light back into
        /// the sphere, which raises the signal by 1 / (1 - k R). Each value is multiplied by
        /// 1 - k R with the rfb corrected reflectance R of the sample. A null input gives null.
        /// </summary>
        /// <param name="transmission">Transmission values, one row per scan.</param>
        /// <param name="rfbValues">The rfb value of each pixel.</param>
        /// <param name="reflectionRfbCorrected">The rfb corrected reflectance of the sample on the same pixels.</param>
        /// <param name="overWrite">If set, the source values are replaced; otherwise a copy is returned.</param>
        public static SpectralArgument Calculate4Transmission(SpectralArgument transmission, double[] rfbValues,
            double[] reflectionRfbCorrected, bool overWrite = false)
        {
            if (transmission?.Data == null || reflectionRfbCorrected == null)
            {
                return null;
            }

            var result = overWrite ? transmission : transmission.Clone();
            for (int i = 0; i < result.Data.Length; i++)
            {
                var row = result.Data[i];
                CheckLength(row, rfbValues, nameof(rfbValues));
                CheckLength(row, reflectionRfbCorrected, nameof(reflectionRfbCorrected));
                for (int k = 0; k < row.Length; k++)
                {
                    row[k] *= 1.0 - rfbValues[k] * reflectionRfbCorrected[k];
                }
            }

            return result;
        }

        private static double Feedback(double reflectance, double rfb)
        {
            return reflectance / (1.0 - rfb * reflectance);
        }

        private static void CheckLength(double[] values, double[] other, string name)
        {
            if (other != null && other.Length != values.Length)
            {
                throw new ArgumentOutOfRangeException(name, "Wrong size.".Localize());
            }
        }
    }
}
