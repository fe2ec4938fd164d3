using System;
using System.Linq;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Revision pixels are detector pixels known to give wrong values. Each of them is replaced by
    /// the linear interpolation, over the wavelength, of its nearest neighbours that are not
    /// revision pixels; at an edge the nearest valid neighbour is copied.
    /// </summary>
    public class RevisionPixelCompensation
    {
        /// <summary>
        /// Replaces the revision pixels in every row. A null input gives null; without revision
        /// pixels the values are returned unchanged (copied when preserveSource is set).
        /// </summary>
        /// <param name="values">The values, one row per scan.</param>
        /// <param name="origWavelengths">The wavelength of each pixel; the pixel index is used when it is null or of another length.</param>
        /// <param name="revisionPixels">Indices of the pixels to replace.</param>
        /// <param name="preserveSource">If set, the source stays untouched and a copy is returned.</param>
        public static SpectralArgument Calculate(SpectralArgument values, double[] origWavelengths, uint[] revisionPixels, bool preserveSource = true)
        {
            if (values?.Data == null)
            {
                return null;
            }

            var result = preserveSource ? values.Clone() : values;
            for (int i = 0; i < result.Data.Length; i++)
            {
                result.Data[i] = Calculate(result.Data[i], origWavelengths, revisionPixels, false);
            }

            return result;
        }

        /// <summary>
        /// Replaces the revision pixels of one row.
        /// </summary>
        public static double[] Calculate(double[] values, double[] origWavelengths, uint[] revisionPixels, bool preserveSource = true)
        {
            if (values == null)
            {
                return null;
            }

            var result = preserveSource ? (double[])values.Clone() : values;
            if (revisionPixels == null || revisionPixels.Length == 0)
            {
                return result;
            }

            var isRevision = new bool[values.Length];
            foreach (var pixel in revisionPixels.Where(p => p < values.Length))
            {
                isRevision[pixel] = true;
            }

            bool useWavelengths = origWavelengths != null && origWavelengths.Length == values.Length;
            for (int p = 0; p < values.Length; p++)
            {
                if (!isRevision[p])
                {
                    continue;
                }

                int left = p - 1;
                while (left >= 0 && isRevision[left])
                {
                    left--;
                }
                int right = p + 1;
                while (right < values.Length && isRevision[right])
                {
                    right++;
                }

                if (left < 0 && right >= values.Length)
                {
                    continue;
                }
                if (left < 0)
                {
                    result[p] = values[right];
                }
                else if (right >= values.Length)
                {
                    result[p] = values[left];
                }
                else
                {
                    double x = useWavelengths ? origWavelengths[p] : p;
                    double x0 = useWavelengths ? origWavelengths[left] : left;
                    double x1 = useWavelengths ? origWavelengths[right] : right;
                    double weight = x1 == x0 ? 0.5 : (x - x0) / (x1 - x0);
                    result[p] = values[left] + (values[right] - values[left]) * weight;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors the pixel indices for a module whose wavelength order is reversed: pixel p
        /// becomes maxPixelNumb - 1 - p. Indices outside the module are dropped.
        /// </summary>
        public static uint[] Reverse(uint[] revisionPixels, uint maxPixelNumb)
        {
            return revisionPixels?.Where(p => p < maxPixelNumb).Select(p => maxPixelNumb - 1 - p).ToArray();
        }
    }
}
