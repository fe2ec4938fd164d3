/*
 * Akima spline interpolation of a single-row spectrum. The public Calculate overloads check the
 * range and pass the sample x and y arrays to TopfilmAkima. TopfilmAkima extends the samples by
 * two extrapolated points on each side, derives Akima tangents from the interval slopes, builds
 * one cubic per interval and evaluates it at each target through TopfilmCalcAkima. The instance
 * Calculate reads its targets from the base class and writes either a whole result row or one
 * value back into ResultValues. Fewer than four samples make the extrapolation step throw.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Interpolation
{
    // ReSharper disable once InconsistentNaming
    public class AkimaInterpolation : InterpolationAlgorithmBase
    {
        /// <summary>
        /// Branches on the shape of InputWavelengths. A row with more than one target fills
        /// ResultSpectrum and replaces ResultValues[0] with that spectrum's data row. A single
        /// target writes only ResultValues[0][0], which the base class has already sized. A null
        /// InputSpectrum leaves the results untouched.
        /// </summary>
        public override void Calculate()
        {
            if (InputSpectrum != null)
            {
                // More than one row means two-dimensional targets, which this class rejects.
                if (InputWavelengths.Length > 1)
                {
                    throw new NotSupportedException(
                        "AkimaInterpolation currently does not support interpolation of 2D input data");
                }
                if (InputWavelengths != null && InputWavelengths[0].Length > 1)
                {
                    ResultSpectrum = Calculate(InputSpectrum, InputWavelengths[0]);
                    ResultValues[0] = ResultSpectrum.Data[0];
                }
                if (InputWavelengths != null && InputWavelengths[0].Length == 1)
                {
                    ResultValues[0][0] = Calculate(InputSpectrum, InputWavelengths[0][0]);
                }
            }
        }

        /// <summary>
        /// Interpolates one wavelength. Values outside the spectrum's start and end throw, and the
        /// two end wavelengths return the stored end samples without building a spline.
        /// </summary>
        public static double Calculate(Spectrum inputSpectrum, double waveLength)
        {
            if (waveLength < inputSpectrum.StartWavelength || waveLength > inputSpectrum.EndWavelength)
            {
                throw new ArgumentException("Wavelength out of Range.");
            }
            if (waveLength == inputSpectrum.StartWavelength)
            {
                return inputSpectrum.Data[0][0];
            }
            if (waveLength == inputSpectrum.EndWavelength)
            {
                return inputSpectrum.Data[0][inputSpectrum.WavelengthArray.Data[0].Length - 1];
            }
            //calc default case

            var pos = 0;
            while (pos <= inputSpectrum.WavelengthArray.Data[0].Length && !(waveLength > inputSpectrum.WavelengthArray.Data[0][pos++]));

            // An exact hit on a sample returns that sample directly.
            if (inputSpectrum.WavelengthArray.Data[0][pos] == waveLength)
                return inputSpectrum.Data[0][pos];

            //put the given wavelength in the x-array
            var xData = new double[inputSpectrum.WavelengthArray.Data[0].Length + 1];
            double[] yOut = null;
            // The target array has one slot more than the samples: waveLength goes to index pos
            // and the samples are copied before and after it. TopfilmAkima evaluates every target
            // on its own, so yOut[pos] is the spline value at waveLength whatever the other
            // entries hold.
            xData[pos] = waveLength;
            Array.Copy(inputSpectrum.WavelengthArray.Data[0], 0, xData, 0, pos);
            Array.Copy(inputSpectrum.WavelengthArray.Data[0], pos, xData, pos + 1, inputSpectrum.WavelengthArray.Data[0].Length - pos);

            TopfilmAkima(inputSpectrum.WavelengthArray.Data[0], inputSpectrum.Data[0], xData, ref yOut);

            return yOut[pos];
        }

        /// <summary>
        /// Interpolates a whole target array and returns a new Spectrum whose wavelengths are
        /// wlArray. Only the first and last targets are range-checked, so wlArray is expected to be
        /// ascending. An inner target beyond the samples would be held at an edge value by
        /// TopfilmCalcAkima instead of rejected.
        /// </summary>
        public static Spectrum Calculate(Spectrum inputSpectrum, double[] wlArray)
        {
            if (inputSpectrum.Is2DArray)
            {
                throw new NotSupportedException("AkimaInterpolation of 2D matrices currently not supported.");
            }
            if (!inputSpectrum.HasValidWavelengthArray())
            {
                throw new ArgumentException("Invalid wavelength array.");
            }
            if (wlArray[0] < inputSpectrum.WavelengthArray.Data[0][0] || wlArray[wlArray.Length - 1] > inputSpectrum.WavelengthArray.Data[0][inputSpectrum.WavelengthArray.Data[0].Length - 1])
            {
                throw new ArgumentException("Wavelength array is out of range");
            }
            double[] yOut = null;
            TopfilmAkima(inputSpectrum.WavelengthArray.Data[0], inputSpectrum.Data[0], wlArray, ref yOut);
            return new Spectrum(yOut, wlArray);
        }

        /// <summary>
        /// Array wrapper: wraps the samples in a Spectrum (values first, wavelengths second) and
        /// returns the result through Spectrum's implicit conversion to double[].
        /// </summary>
        public static void Calculate(double[] xValues, double[] yValues, double[] xValuesOut, out double[] yValuesOut)
        {
            var spectrumOut = Calculate(new Spectrum(yValues, xValues), xValuesOut);
            yValuesOut = spectrumOut;
        }

        /// <summary>
        /// Builds and evaluates the spline. yArrayNew is allocated only when it is null. A
        /// caller-supplied array sets how many targets are evaluated, so it must not be longer than
        /// xArrayNew.
        /// </summary>
        internal static void TopfilmAkima(double[] xArray, double[] yArray, double[] xArrayNew, ref double[] yArrayNew)
        {
            if (xArray.Length != yArray.Length) { throw new ArgumentException("Input vector length mismatch."); }
            int originalLength = xArray.Length;

            double[] xArrayExtrapolated = null;
            var xArrayOriginal = new double[originalLength];
            var yArrayOriginal = new double[originalLength];
            var aArray = new double[originalLength];
            var bArray = new double[originalLength];
            var cArray = new double[originalLength];
            var dArray = new double[originalLength];

            // The copies go in by ref, so the extrapolation can swap them for the extended length
            // n+4 arrays. The caller's xArray and yArray stay unchanged, and the coefficient step
            // below still indexes them by original position.
            Array.Copy(xArray, xArrayOriginal, originalLength);
            Array.Copy(yArray, yArrayOriginal, originalLength);

            // After this call xArrayExtrapolated holds the interval slopes m from the third
            // argument, not x values. Slope m[k+2] belongs to the interval from sample k to sample
            // k+1.
            TopfilmAkimaExtraPolation(ref xArrayOriginal, ref yArrayOriginal, ref xArrayExtrapolated);

            var DyDx = new double[xArrayOriginal.Length];

            // The Akima tangent at sample k comes from the four slopes m[k..k+3]. Each of the
            // neighbouring slopes m[k+1] and m[k+2] is weighted by the change in slope on the
            // opposite side. When both outer pairs are equal, both weights are zero, so the plain
            // average avoids 0/0. Example: slopes -3, -1, 1, 3 give (2*-1 + 2*1)/(2+2) = 0.
            for (var i = 2; i < originalLength + 2; i++)
            {
                if (xArrayExtrapolated[i - 2] == xArrayExtrapolated[i - 1] && xArrayExtrapolated[i] == xArrayExtrapolated[i + 1])
                {
                    DyDx[i - 2] = 0.5 * (xArrayExtrapolated[i - 1] + xArrayExtrapolated[i]);
                }
                else
                {
                    DyDx[i - 2] = (System.Math.Abs(xArrayExtrapolated[i + 1] - xArrayExtrapolated[i]) * xArrayExtrapolated[i - 1] + System.Math.Abs(xArrayExtrapolated[i - 1] - xArrayExtrapolated[i - 2]) * xArrayExtrapolated[i]) / (System.Math.Abs(xArrayExtrapolated[i + 1] - xArrayExtrapolated[i]) + System.Math.Abs(xArrayExtrapolated[i - 1] - xArrayExtrapolated[i - 2]));
                }
            }

            // Cubic coefficients for each of the n-1 intervals, with h as the interval width. Each
            // cubic matches the sample value and the tangent at both ends of its interval. The
            // last slot of each coefficient array stays zero.
            for (var pos = 0; pos < originalLength - 1; pos++)
            {
                aArray[pos] = yArray[pos];
                bArray[pos] = DyDx[pos];
                cArray[pos] = (3 * xArrayExtrapolated[pos + 2] - 2 * DyDx[pos] - DyDx[pos + 1]) / (xArray[pos + 1] - xArray[pos]);
                dArray[pos] = (DyDx[pos] + DyDx[pos + 1] - 2 * xArrayExtrapolated[pos + 2]) / ((xArray[pos + 1] - xArray[pos]) * (xArray[pos + 1] - xArray[pos]));
            }

            if (yArrayNew == null)
            {
                yArrayNew = new double[xArrayNew.Length];
            }
            for (var pos = 0; pos < yArrayNew.Length; pos++)
            {
                yArrayNew[pos] = TopfilmCalcAkima(xArray, yArray, aArray, bArray, cArray, dArray, xArrayNew[pos]);
            }
        }

        /// <summary>
        /// Evaluates the piecewise cubic at one wavelength. Below the first sample it returns
        /// aArray[0], the first sample value. Above the last sample it returns aArray[n-2], the
        /// constant term of the last interval, so no cubic extrapolation happens.
        /// </summary>
        internal static double TopfilmCalcAkima(double[] xArray, double[] yArray, double[] aArray, double[] bArray, double[] cArray, double[] dArray, double waveLength)
        {
            if (waveLength < xArray[0])
            {
                return aArray[0];
            }
            if (waveLength > xArray[xArray.Length - 1])
            {
                return aArray[xArray.Length - 2];
            }
            int pos = 0; double xDitt = 0;
            if (waveLength < xArray[1])
            {
                pos = 0;
            }
            else if (waveLength > xArray[xArray.Length - 1])
            {
                pos = xArray.Length - 1;
            }
            else
            {
                // Scans from index 1 for the interval with xArray[pos] <= waveLength <=
                // xArray[pos+1], stopping at pos = n-2, the last interval. Example with samples 0,
                // 1, 2, 3 and waveLength 2.5: pos 1 fails, pos 2 matches, and the cubic is
                // evaluated with xDitt = 0.5.
                bool lastRun = false;
                bool ready = false;
                do
                {
                    pos = pos + 1;
                    if (xArray[pos] <= waveLength && xArray[pos + 1] >= waveLength)
                    {
                        lastRun = true;
                    }
                    if (lastRun || pos >= (xArray.Length - 2))
                    {
                        ready = true;
                    }
                } while (!ready);
            }
            xDitt = waveLength - xArray[pos];
            return aArray[pos] + bArray[pos] * xDitt + cArray[pos] * xDitt * xDitt + dArray[pos] * xDitt * xDitt * xDitt;
        }

        /// <summary>
        /// Extends x and y to length n+4, with the originals at indices 2..n+1 and two new points
        /// on each side. The third argument returns the slopes between consecutive extended points,
        /// and xArray and yArray are replaced by the extended arrays.
        /// </summary>
        internal static void TopfilmAkimaExtraPolation(ref double[] xArray, ref double[] yArray, ref double[] yArrayDyDx)
        {
            if (xArray.Length != yArray.Length) { throw new ArgumentException("Input vector length mismatch."); }
            if (xArray.Length < 4) { throw new ArgumentException("Input vector length must be 4 at least."); }
            int originalLength = xArray.Length;
            var xArrayExtrapolated = new double[originalLength + 4];/*x1 bis xn+1*/
            var yArrayExtrapolated = new double[originalLength + 4];/*y1 bis yn+1*/
            yArrayDyDx = new double[originalLength + 4];/*m1 bis mn+1*/

            /* Erweiterung der Wellenlängenreihe x() bzw. der Intensitäten y() um je zwei Werte links
               und rechts nach der akima'schen Linear-Extrapolation (Formel 13) */

            Array.Copy(xArray, 0, xArrayExtrapolated, 2, originalLength);
            Array.Copy(yArray, 0, yArrayExtrapolated, 2, originalLength);

            // The extended x values continue the spacing of the edge samples: x0 + x1 - x2 on the
            // left and x[n-1] + x[n-2] - x[n-3] on the right. For samples 0, 1, 2, 3 the extended
            // axis is -2, -1, 0, 1, 2, 3, 4, 5.
            xArrayExtrapolated[1] = xArrayExtrapolated[2] + xArrayExtrapolated[3] - xArrayExtrapolated[4];
            /* m3 + m4 - m5 */
            xArrayExtrapolated[0] = xArrayExtrapolated[1] + xArrayExtrapolated[2] - xArrayExtrapolated[3];/* m2 + m3 - m4 */
            xArrayExtrapolated[originalLength + 2] = xArrayExtrapolated[originalLength + 1] + xArrayExtrapolated[originalLength] - xArrayExtrapolated[originalLength - 1];/* mn + m(n-1) - m(n-2) */
            xArrayExtrapolated[originalLength + 3] = xArrayExtrapolated[originalLength + 2] + xArrayExtrapolated[originalLength + 1] - xArrayExtrapolated[originalLength];/* mn+1 + mn - m(n-1) */

            // Slopes of the n-1 original intervals, stored at indices 2..n.
            for (var pos = 2; pos < originalLength + 1; pos++)
            {
                yArrayDyDx[pos] = (yArrayExtrapolated[pos + 1] - yArrayExtrapolated[pos]) / (xArrayExtrapolated[pos + 1] - xArrayExtrapolated[pos]);
            }//also ab 2.

            /* Randwerte nach der Akima'schen Extrapolationsmethode (Formeln 14, 15) */
            yArrayExtrapolated[1] = (xArrayExtrapolated[2] - xArrayExtrapolated[1]) * (yArrayDyDx[3] - 2 * yArrayDyDx[2]) + yArrayExtrapolated[2];
            // Each extra y value is chosen so that the outer slopes continue the slope trend
            // linearly: m[1] = 2m[2] - m[3] and m[0] = 2m[1] - m[2]. On the right, m[n+1] = 2m[n]
            // - m[n-1] and m[n+2] = 2m[n+1] - m[n]. For y = x*x at 0, 1, 2, 3 the slopes 1, 3, 5
            // become -3, -1, 1, 3, 5, 7, 9.
            yArrayDyDx[1] = (yArrayExtrapolated[2] - yArrayExtrapolated[1]) / (xArrayExtrapolated[2] - xArrayExtrapolated[1]);
            yArrayExtrapolated[0] = (xArrayExtrapolated[1] - xArrayExtrapolated[0]) * (yArrayDyDx[2] - 2 * yArrayDyDx[1]) + yArrayExtrapolated[1];
            yArrayDyDx[0] = (yArrayExtrapolated[1] - yArrayExtrapolated[0]) / (xArrayExtrapolated[1] - xArrayExtrapolated[0]);
            yArrayExtrapolated[originalLength + 2] = (2 * yArrayDyDx[originalLength] - yArrayDyDx[originalLength - 1]) * (xArrayExtrapolated[originalLength + 2] - xArrayExtrapolated[originalLength + 1]) + yArrayExtrapolated[originalLength + 1];
            yArrayDyDx[originalLength + 1] = (yArrayExtrapolated[originalLength + 2] - yArrayExtrapolated[originalLength + 1]) / (xArrayExtrapolated[originalLength + 2] - xArrayExtrapolated[originalLength + 1]);
            yArrayExtrapolated[originalLength + 3] = (2 * yArrayDyDx[originalLength + 1] - yArrayDyDx[originalLength]) * (xArrayExtrapolated[originalLength + 3] - xArrayExtrapolated[originalLength + 2]) + yArrayExtrapolated[originalLength + 2];
            yArrayDyDx[originalLength + 2] = (yArrayExtrapolated[originalLength + 3] - yArrayExtrapolated[originalLength + 2]) / (xArrayExtrapolated[originalLength + 3] - xArrayExtrapolated[originalLength + 2]);

            // Passing the extended arrays back through ref is what makes TopfilmAkima size its
            // tangent array at n+4.
            xArray = xArrayExtrapolated;
            yArray = yArrayExtrapolated;
        }
    }
}
