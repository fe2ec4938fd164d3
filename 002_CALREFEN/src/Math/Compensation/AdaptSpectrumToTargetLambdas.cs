/*
 * Resamples spectra from their own wavelength grid onto a target grid by piecewise linear or
 * natural cubic spline interpolation, and averages a dense curve down onto a coarser grid. The
 * SpectralArgument entry points split a multi-row spectrum into rows, pick the matching or shared
 * wavelength row, and pass each row to the array Calculate. That method runs EvalCurv or
 * CubicSplineFree and then gives any target they left unfilled the nearest source edge value. Both
 * interpolators report the first and last target index they wrote through out parameters, and the
 * edge filling depends on those indices. The cubic path must build coefficients with
 * CubicCoeffHelper before CubicSplineHelper evaluates them, while ThinOutCurve stands apart and
 * integrates with the trapezoid rule over one cell per target point.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    using Math = System.Math;

    /// <summary>
    /// All members are static and keep no state between calls; the only side effect is that
    /// CubicCoeffHelper rewrites infinite source y values as NaN in the caller's array.
    /// </summary>
    public class AdaptSpectrumToTargetLambdas
    {
        #region Common.Data offered public methods

        /// <summary>
        /// The row overload of the array Calculate is called without mustBeInRange, so it defaults
        /// to true and targets outside a row's wavelength span get that row's nearest edge value
        /// instead of an extrapolated one.
        /// </summary>
        public static SpectralArgument CalculateLinear(SpectralArgument inputSpectrum,
                                                       SpectralArgument inputLambdas, 
                                                       double[] targetLambdas)
        {
            return Calculate(inputSpectrum, inputLambdas, targetLambdas, false);
        }

        /// <summary>
        /// Infinite values in the input rows are replaced by NaN in place during the coefficient
        /// step.
        /// </summary>
        public static SpectralArgument CalculateCubic(SpectralArgument inputSpectrum, 
                                                      SpectralArgument inputLambdas, 
                                                      double[] targetLambdas)
        {
            return Calculate(inputSpectrum, inputLambdas, targetLambdas, true);
        }

        #endregion

        #region Common.Data spectra Support function

        /// <summary>
        /// The checks cover only the target array, the row count and the wavelength row count; a
        /// length mismatch inside a row is caught later by the interpolators, which throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static SpectralArgument Calculate(SpectralArgument inputSpectrum, 
                                                  SpectralArgument inputLambdas, 
                                                  double[] targetLambdas, 
                                                  bool cubic)
        {
            if (targetLambdas == null || targetLambdas.Length < 1)
                throw new ArgumentOutOfRangeException("Invalid destination wavelength array in AdaptSpectrumToTargetLambdas.");

            if (inputSpectrum.Data.Length < 1)
                throw new ArgumentOutOfRangeException("Invalid source data in AdaptSpectrumToTargetLambdas.");

            // A single wavelength row is shared by every spectrum row; otherwise rows pair up by
            // index, so three spectrum rows need three wavelength rows.
            if (inputLambdas.Data.GetLength(0) != 1 && inputLambdas.Data.Length != inputSpectrum.Data.Length)
                throw new ArgumentException("Inconsistent source spectrum in AdaptSpectrumToTargetLambdas.");

            // One output row per input row, each as long as targetLambdas.
            double[][] result = new double[inputSpectrum.Data.GetLength(0)][];

            for (int i = 0; i < inputSpectrum.Data.GetLength(0); i++)
            {
                double[] lambdaArray = inputLambdas.Data[inputLambdas.Data.GetLength(0) == 1 ? 0 : i];
                result[i] = Calculate(inputSpectrum.Data[i], lambdaArray, targetLambdas, cubic);
            }

            return new SpectralArgument(result);
        }

        #endregion

        #region General array offered public methods

        public static double[] CalculateLinear(double[] inputSpectrum, double[] inputLambdas, double[] targetLambdas,
                                               bool mustBeInRange = true)
        {
            return Calculate(inputSpectrum, inputLambdas, targetLambdas, false, mustBeInRange);
        }

        public static double[] CalculateCubic(double[] inputSpectrum, double[] inputLambdas, double[] targetLambdas,
                                              bool mustBeInRange = true)
        {
            return Calculate(inputSpectrum, inputLambdas, targetLambdas, true, mustBeInRange);
        }

        #endregion

        #region General array support functions

        /// <summary>
        /// The result starts as all zeros. The interpolator writes the targets it can reach, and
        /// the branches below overwrite the rest with edge values.
        /// </summary>
        private static double[] Calculate(double[] inputSpectrum, double[] inputLambdas, double[] targetLambdas,
                                          bool cubic = false, bool mustBeInRange = true)
        {
            int lengthTarget = targetLambdas.Length; // lengthDest
            int lengthInput = inputLambdas.Length; // lengthSrc   
            int firstIndex, lastIndex;

            double[] result = new double[lengthTarget];

            if (cubic)
            {
                CubicSplineFree(targetLambdas, // pDestX
                                result, // pDestY
                                inputLambdas, // pSrcX
                                inputSpectrum, // pSrcY
                                mustBeInRange, // bMustBeInRange
                                out firstIndex, // nFirstIndex (out)
                                out lastIndex); // nLastIndex (out)
            }
            else
            {
                EvalCurv(targetLambdas, // pDestX
                         result, // pDestY
                         inputLambdas, // pSrcX
                         inputSpectrum, // pSrcY
                         mustBeInRange, // bMustBeInRange
                         out firstIndex, // nFirstIndex (out)
                         out lastIndex); // nLastIndex (out)
            }

            // Direction is judged only from the first and last element, so both grids are taken to
            // be monotonic; differentDirection is true when one grid runs ascending and the other
            // descending.
            bool dreh = targetLambdas[0] > targetLambdas[lengthTarget - 1];
            bool drehInput = inputLambdas[0] > inputLambdas[lengthInput - 1];
            bool differentDirection = (drehInput ^ dreh);

            // A negative index means no target fell inside the source span, so every entry gets
            // one edge value.
            if (firstIndex < 0 || lastIndex < 0)
            {
                double dMidY;
                // The source lies wholly below the targets, so the value at its high-wavelength
                // end is used; for example, a source from 400 to 700 ascending with targets 750 to
                // 800 takes inputSpectrum[lengthInput - 1].
                if (Math.Max(inputLambdas[0], inputLambdas[lengthInput - 1]) < Math.Min(targetLambdas[0], targetLambdas[lengthTarget - 1]))
                {
                    dMidY = drehInput ? inputSpectrum[0] : inputSpectrum[lengthInput - 1];
                }
                else
                {
                    // In every other no-overlap case, including targets that straddle the source
                    // without landing inside it, the value at the source's low-wavelength end is
                    // used.
                    dMidY = drehInput ? inputSpectrum[lengthInput - 1] : inputSpectrum[0];
                }

                for (int i = 0; i < lengthTarget; i++)
                    result[i] = dMidY;
            }
            else
            {
                // Targets before firstIndex lie beyond the source edge met first in target order;
                // with matching directions that edge is source index 0, otherwise it is the last
                // source index.
                if (firstIndex != 0)
                {
                    for (int i = 0; i < firstIndex; i++)
                    {
                        result[i] = differentDirection ? inputSpectrum[lengthInput - 1] : inputSpectrum[0];
                    }
                }

                // Targets after lastIndex lie beyond the opposite source edge.
                if (lastIndex != (lengthTarget - 1))
                {
                    for (int i = lastIndex + 1; i < lengthTarget; i++)
                    {
                        result[i] = differentDirection ? inputSpectrum[0] : inputSpectrum[lengthInput - 1];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Averages the source curve over one cell per target point. Cell boundaries are the first
        /// target, the midpoints between neighbouring targets and the last target, so the two end
        /// cells are half width; for example, targets 0, 10, 20 give boundaries 0, 5, 15, 20. Each
        /// mean is the trapezoid integral over the cell divided by its width. Comparisons assume
        /// both grids ascend.
        /// </summary>
        public static double[] ThinOutCurve(double[] pSrcX, double[] pSrcY, double[] pDestX)
        {
            if (pSrcX == null || pDestX == null || pSrcY == null)
                throw new ArgumentOutOfRangeException("Invalid spectra in ThinOutCurve.");

            // At least 10 source samples are required.
            if (pSrcX.Length < 10)
                throw new ArgumentOutOfRangeException("ThinOutCurve: Invalid source wavelengths.");

            if (pDestX.Length < 2)
                throw new ArgumentOutOfRangeException("ThinOutCurve: Invalid destination wavelengths.");

            if (pSrcX.Length != pSrcY.Length)
                throw new ArgumentOutOfRangeException("ThinOutCurve: Inconsistent source sizes.");

            // The source must reach both target ends within a tolerance of 0.0001; for example, a
            // source starting at 400.00005 still accepts a first target of 400.
            if (pSrcX[0] - pDestX[0] > 0.0001 || pSrcX[pSrcX.Length - 1] - pDestX[pDestX.Length - 1] < -0.0001)
                throw new ArgumentOutOfRangeException("ThinOutCurve: The ranges of the destination array (x) have to be inside of the ranges of the destination.");

            double[] pDestY = new double[pDestX.Length];
            // There is one more boundary than there are targets.
            double[] pStarts = new double[pDestX.Length + 1];
            pStarts[0] = pDestX[0];
            int srcIndex;
            double[] pHoldHelpYs;
            bool[] pIsHelpTarget;

            for (int i = 1; i < pDestX.Length; i++)
                pStarts[i] = pDestX[i - 1] + (pDestX[i] - pDestX[i - 1]) / 2;

            pStarts[pStarts.Length - 1] = pDestX[pDestX.Length - 1];

            srcIndex = 0;
            // A boundary that falls between source samples is marked in pIsHelpTarget, and
            // pHoldHelpYs holds an estimated y there, so that each cell can be integrated exactly
            // from boundary to boundary.
            pHoldHelpYs = new double[pStarts.Length];
            pIsHelpTarget = new bool[pStarts.Length];

            for (int iStart = 0; iStart < pHoldHelpYs.Length; iStart++)
            {
                for (int i = srcIndex; i < pSrcX.Length; i++)
                {
                    // A boundary within 0.0001 of a source x needs no helper; the search for the
                    // next boundary restarts one sample earlier.
                    if (Math.Abs(pStarts[iStart] - pSrcX[i]) < 0.0001)
                    {
                        pIsHelpTarget[iStart] = false;
                        if (i > 0)
                        {
                            srcIndex = i - 1;
                            break;
                        }
                        else
                        {
                            srcIndex = 0;
                            break;
                        }
                    }
                    else if (pStarts[iStart] < pSrcX[i])
                    {
                        // This is the first source x past the boundary. The helper y is the plain
                        // mean of the two neighbouring y values, not weighted by position: y
                        // values 4 and 6 around a boundary at 2.5 give 5. Before the first sample,
                        // the first y is used.
                        pIsHelpTarget[iStart] = true;
                        if (i == 0)
                            pHoldHelpYs[iStart] = pSrcY[i];
                        else
                            pHoldHelpYs[iStart] = Math.Min(pSrcY[i - 1], pSrcY[i]) + Math.Abs(pSrcY[i - 1] - pSrcY[i]) / 2;
                        srcIndex = i;
                        break;
                    }
                }
            }

            // The second pass starts again from the first source sample.
            srcIndex = 0;
            for (int tIndex = 0; tIndex < pDestX.Length; tIndex++)
            {
                double val2 = pStarts[tIndex + 1];
                double val1 = pStarts[tIndex];
                double pHoldY = 0.0;
                System.Collections.Generic.List<double> pIntegralSamplePoints = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> pIntegralSamplePointsYs = new System.Collections.Generic.List<double>();

                // The cell is opened with the helper point at its start boundary.
                if (pIsHelpTarget[tIndex])
                {
                    pIntegralSamplePoints.Add(pStarts[tIndex]);
                    pIntegralSamplePointsYs.Add(pHoldHelpYs[tIndex]);
                }

                for (int i = srcIndex; i < pSrcX.Length; i++)
                {
                    // Source points inside the cell, widened by 0.0001 at each end, are collected
                    // in order, so a point on a shared boundary is used by both neighbouring
                    // cells.
                    if (pSrcX[i] >= val1 - 0.0001 && pSrcX[i] <= val2 + 0.0001)
                    {
                        // A point at the cell start is accepted only when no helper was added
                        // there; otherwise an exception is thrown.
                        if (Math.Abs(pSrcX[i] - val1) < 0.0001)
                        {
                            if (pIntegralSamplePoints.Count == 0)
                            {
                                pIntegralSamplePoints.Add(pSrcX[i]);
                                pIntegralSamplePointsYs.Add(pSrcY[i]);
                            }
                            else
                                throw new System.ArgumentOutOfRangeException("ThinOutCurve: Program error - 1st integralSamplePoint.");
                        }
                        else if (Math.Abs(pSrcX[i] - val2) < 0.0001)
                        {
                            pIntegralSamplePoints.Add(pSrcX[i]);
                            pIntegralSamplePointsYs.Add(pSrcY[i]);
                        }
                        else
                        {
                            pIntegralSamplePoints.Add(pSrcX[i]);
                            pIntegralSamplePointsYs.Add(pSrcY[i]);
                        }
                    }
                    else if (pSrcX[i] > val2)
                    {
                        // Stepping back one sample lets the next cell resume its search at the
                        // last point that can sit on their shared boundary.
                        srcIndex = i - 1;
                        break;
                    }
                }

                // The cell is closed with the helper point at its end boundary.
                if (pIsHelpTarget[tIndex + 1])
                {
                    pIntegralSamplePoints.Add(pStarts[tIndex + 1]);
                    pIntegralSamplePointsYs.Add(pHoldHelpYs[tIndex + 1]);
                }

                double[] integralSamplePoints = pIntegralSamplePoints.ToArray();
                double[] integralSamplePointsYs = pIntegralSamplePointsYs.ToArray();

                // This is the trapezoid rule: each neighbouring pair adds the mean of its two y
                // values times their x distance, so points (5, 2) and (6, 4) add 3.
                for (int i = 0; i < integralSamplePoints.Length - 1; i++)
                {
                    double dist = Math.Abs(integralSamplePoints[i + 1] - integralSamplePoints[i]);
                    pHoldY += (Math.Min(integralSamplePointsYs[i], integralSamplePointsYs[i + 1]) + Math.Abs(integralSamplePointsYs[i] - integralSamplePointsYs[i + 1]) / 2) * dist;
                }

                // A cell narrower than 0.0001, caused by targets that are too close together or
                // not ascending, throws instead of dividing.
                double traverse = val2 - val1;
                if (traverse < 0.0001)
                    throw new System.ArgumentOutOfRangeException("ThinOutCurve: Mean not possible because no source value.");

                pDestY[tIndex] = pHoldY / traverse;
            }
            return pDestY;
        }
        #endregion

        #region Math.CALREFEN helper functions
        /// <summary>
        /// Piecewise linear interpolation of pSrcX and pSrcY at each pDestX, written into pDestY.
        /// Either grid may ascend or descend. Because both are treated as monotonic, the segment
        /// search resumes where the previous target stopped instead of rescanning the source.
        /// nFirstIndex and nLastIndex return the first and last target index written, or -1 when
        /// none was written.
        /// </summary>
        private static void EvalCurv(double[] pDestX, double[] pDestY, double[] pSrcX, double[] pSrcY, bool bMustBeInRange, out int nFirstIndex, out int nLastIndex)
        {
            int iDest;
            int iSrc, iHoldSrc;
            int iLenSrc, iLenDest;
            double dMinX, dMaxX;
            int iStart;
            bool bIndexFound;
            bool bDreh, bDrehSrc, bHoldDrehSrc;

            // Init parameters
            nFirstIndex = -1;
            nLastIndex = -1;
            iLenSrc = pSrcX.Length;
            iLenDest = pDestX.Length;

            // Check parameters
            if (iLenSrc < 1)
                throw new System.ArgumentOutOfRangeException("EvalCurv: Invalid source wavelengths.");

            if (iLenDest < 1)
                throw new System.ArgumentOutOfRangeException("EvalCurv: Invalid destination wavelengths.");

            if (iLenSrc != pSrcY.Length)
                throw new System.ArgumentOutOfRangeException("EvalCurv: Inconsistent source sizes.");

            if (iLenDest != pDestY.Length)
                throw new System.ArgumentOutOfRangeException("EvalCurv: Inconsistent destination sizes.");

            // With a single source sample every target gets its y, and the whole target range
            // counts as written.
            if (iLenSrc == 1)
            {
                for (iDest = 0; iDest < iLenDest; iDest++)
                    pDestY[iDest] = pSrcY[0];
                nFirstIndex = 0;
                nLastIndex = iLenDest - 1;
                return;
            }

            // Calculate min and max of source range
            dMinX = Math.Min(pSrcX[0], pSrcX[iLenSrc - 1]);
            // The source span is taken from its end points only.
            dMaxX = Math.Max(pSrcX[0], pSrcX[iLenSrc - 1]);
            iHoldSrc = 0;
            nFirstIndex = -1;
            nLastIndex = -1;

            // Calculate rotation parameters
            bDreh = pDestX[0] > pDestX[iLenDest - 1];
            bDrehSrc = pSrcX[0] > pSrcX[iLenSrc - 1];
            bHoldDrehSrc = bDrehSrc ^ bDreh;
            // With opposite directions the search starts at the last source index and walks down;
            // otherwise it starts at 0 and walks up, so in both cases it moves through wavelengths
            // in the same direction as the targets.
            iStart = bHoldDrehSrc ? iLenSrc - 1 : 0;

            // Iteration X-destination-Array
            for (iDest = 0; iDest < iLenDest; iDest++)
            {
                bIndexFound = true;
                if ((pDestX[iDest] >= dMinX) && (pDestX[iDest] <= dMaxX))
                {
                    if (bDreh)
                    {
                        if (bHoldDrehSrc)
                        {
                            // Each of the four searches stops at the segment that brackets the
                            // target and leaves its upper index in iHoldSrc, so the segment used
                            // is [iHoldSrc - 1, iHoldSrc].
                            for (iSrc = iStart; iSrc > 1; iSrc--)
                            {
                                if (pDestX[iDest] >= pSrcX[iSrc - 1])
                                    break;
                            }
                            iHoldSrc = iSrc;
                        }
                        else
                        {
                            for (iSrc = iStart; iSrc < (iLenSrc - 1); iSrc++)
                            {
                                if (pDestX[iDest] >= pSrcX[iSrc + 1])
                                    break;
                            }
                            iHoldSrc = iSrc + 1;
                        }
                    }
                    else
                    {
                        if (bHoldDrehSrc)
                        {
                            for (iSrc = iStart; iSrc > 1; iSrc--)
                            {
                                if (pDestX[iDest] <= pSrcX[iSrc - 1])
                                    break;
                            }
                            iHoldSrc = iSrc;
                        }
                        else
                        {
                            for (iSrc = iStart; iSrc < (iLenSrc - 1); iSrc++)
                            {
                                if (pDestX[iDest] <= pSrcX[iSrc + 1])
                                    break;
                            }
                            iHoldSrc = iSrc + 1;
                        }
                    }
                    // Keeping the segment found means the next target's search starts here rather
                    // than at the source end.
                    iStart = iSrc;
                }
                else
                {
                    // Below the span the segment at the low-wavelength end is extended, above it
                    // the segment at the high end. With bMustBeInRange the target is skipped,
                    // keeps whatever pDestY held and is not counted in the indices.
                    if (!bMustBeInRange)
                    {
                        if (pDestX[iDest] < dMinX)
                            iHoldSrc = bDrehSrc ? iLenSrc - 1 : 1;
                        else
                            iHoldSrc = bDrehSrc ? 1 : iLenSrc - 1;
                    }
                    else
                    {
                        bIndexFound = false;
                    }
                }

                if (bIndexFound)
                {
                    // For example, source x values 400 and 500 with y values 1 and 3 and a target
                    // of 450 give 1 + 2 * 50 / 100 = 2. Equal x values at both segment ends make
                    // the divisor zero, which yields an infinite or NaN result rather than an
                    // exception.
                    pDestY[iDest] = pSrcY[iHoldSrc - 1] + (pSrcY[iHoldSrc] - pSrcY[iHoldSrc - 1]) * (pDestX[iDest] - pSrcX[iHoldSrc - 1]) / (pSrcX[iHoldSrc] - pSrcX[iHoldSrc - 1]);
                    if (nFirstIndex == -1)
                        nFirstIndex = iDest;
                    if (iDest > nLastIndex)
                        nLastIndex = iDest;
                }
            }
        }

        /// <summary>
        /// The coefficients are computed before evaluation because CubicSplineHelper only reads
        /// them; the segment search and edge rules match EvalCurv.
        /// </summary>
        public static void CubicSplineFree(double[] pDestX, double[] pDestY, double[] pSrcX, double[] pSrcY, bool bMustBeInRange, out int nFirstIndex, out int nLastIndex)
        {
            double[] pCoef1, pCoef2, pCoef3;
            CubicCoeffHelper(pSrcX, pSrcY, out pCoef1, out pCoef2, out pCoef3);
            CubicSplineHelper(pDestX, pDestY, pSrcX, pSrcY, pCoef1, pCoef2, pCoef3, bMustBeInRange, out nFirstIndex, out nLastIndex);
        }

        /// <summary>
        /// Evaluates the spline built by CubicCoeffHelper from the same source arrays: for segment
        /// k, with t = x - pSrcX[k], y = pSrcY[k] + pCoef1[k]·t + pCoef2[k]·t² + pCoef3[k]·t³.
        /// Source length checks happen in CubicCoeffHelper. With one source sample the coefficients
        /// are null, and the constant branch returns before reading them.
        /// </summary>
        private static void CubicSplineHelper(double[] pDestX, double[] pDestY, double[] pSrcX, double[] pSrcY, double[] pCoef1, double[] pCoef2, double[] pCoef3, bool bMustBeInRange, out int nFirstIndex, out int nLastIndex)
    {
            int iDest;
            int iSrc, iHoldSrc;
            int iLenSrc, iLenDest;
            double dMinX, dMaxX;
            int iStart;
            bool bIndexFound;

            bool bDreh;
            bool bDrehSrc;
		    bool bHoldDrehSrc;

            double  dRelative;
            int     iInterval;

            // Init parameters
            nFirstIndex = -1;
            nLastIndex = -1;
            iLenSrc = pSrcX.Length;
            iLenDest = pDestX.Length;

            // Check parameters
            if (iLenDest < 1)
                throw new System.ArgumentOutOfRangeException("CubicSplineFree: Invalid destination wavelengths.");

            if (iLenDest != pDestY.Length)
                throw new System.ArgumentOutOfRangeException("CubicSplineFree: Inconsistent destination sizes.");

            if (iLenSrc == 1)
            {
                for (iDest = 0; iDest < iLenDest; iDest++)
                    pDestY[iDest] = pSrcY[0];
                nFirstIndex = 0;
                nLastIndex = iLenDest - 1;
                return;
            }

            // Calculate min and max of source range
            dMinX = Math.Min(pSrcX[0], pSrcX[iLenSrc - 1]);
            dMaxX = Math.Max(pSrcX[0], pSrcX[iLenSrc - 1]);
            iHoldSrc = 0;
            nFirstIndex = -1;
            nLastIndex = -1;

            // Calculate rotation parameters
            bDreh = pDestX[0] > pDestX[iLenDest - 1];
            bDrehSrc = pSrcX[0] > pSrcX[iLenSrc - 1];
            bHoldDrehSrc = bDrehSrc ^ bDreh;
            iStart = bHoldDrehSrc ? iLenSrc - 1 : 0;

            // Iteration X-destination-Array
            for (iDest = 0; iDest < iLenDest; iDest++)
            {
                bIndexFound = true;
                if ((pDestX[iDest] >= dMinX) && (pDestX[iDest] <= dMaxX))
                {
                    // Search for the source range
                    if (bDreh)
                    {
                        if (bHoldDrehSrc)
                        {
                            for (iSrc = iStart; iSrc > 1; iSrc--)
                            {
                                if (pDestX[iDest] >= pSrcX[iSrc - 1])
                                    break;
                            }
                            iHoldSrc = iSrc;
                        }
                        else
                        {
                            for (iSrc = iStart; iSrc < (iLenSrc - 1); iSrc++)
                            {
                                if (pDestX[iDest] >= pSrcX[iSrc + 1])
                                    break;
                            }
                            iHoldSrc = iSrc + 1;
                        }
                    }
                    else
                    {
                        if (bHoldDrehSrc)
                        {
                            for (iSrc = iStart; iSrc > 1; iSrc--)
                            {
                                if (pDestX[iDest] <= pSrcX[iSrc - 1])
                                    break;
                            }
                            iHoldSrc = iSrc;
                        }
                        else
                        {
                            for (iSrc = iStart; iSrc < (iLenSrc - 1); iSrc++)
                            {
                                if (pDestX[iDest] <= pSrcX[iSrc + 1])
                                    break;
                            }
                            iHoldSrc = iSrc + 1;
                        }
                    }
                    iStart = iSrc;
                }
                else
                {
                    // Outside the span, the end segment's cubic is evaluated with t beyond its own
                    // interval.
                    if (!bMustBeInRange)
                    {
                        if (pDestX[iDest] < dMinX)
                            iHoldSrc = bDrehSrc ? iLenSrc - 1 : 1;
                        else
                            iHoldSrc = bDrehSrc ? 1 : iLenSrc - 1;
                    }
                    else
                    {
                        bIndexFound = false;
                    }
                }

                if (bIndexFound)
                {
                    iInterval = iHoldSrc - 1;
                    // When either end of a segment is NaN the polynomial is not used. A target
                    // within 1e-08 of an end takes that end's y, and any other target gets NaN, so
                    // gaps in the data stay gaps.
                    if (Double.IsNaN(pSrcY[iInterval]) || Double.IsNaN(pSrcY[iHoldSrc]))
                    {
                        if (Math.Abs(pDestX[iDest] - pSrcX[iInterval]) < 1e-08)
                            pDestY[iDest] = pSrcY[iInterval];
                        else if (Math.Abs(pDestX[iDest] - pSrcX[iHoldSrc]) < 1e-08)
                            pDestY[iDest] = pSrcY[iHoldSrc];
                        else
                            pDestY[iDest] = Double.NaN;
                    }
                    else
                    {
                        // The offset from the segment's lower knot is used in Horner form; a
                        // target within 1e-08 of that knot returns its y exactly.
                        dRelative = pDestX[iDest] - pSrcX[iInterval];
                        if (Math.Abs(dRelative) < 1e-08)
                            pDestY[iDest] = pSrcY[iInterval];
                        else
                            pDestY[iDest] = ((pCoef3[iInterval] * dRelative + pCoef2[iInterval]) * dRelative + pCoef1[iInterval]) * dRelative + pSrcY[iInterval];
                    }

                    // Searching first and last index
                    if (nFirstIndex == -1)
                        nFirstIndex = iDest;
                    if (iDest > nLastIndex)
                        nLastIndex = iDest;
                }
            }
        }

        /// <summary>
        /// Builds a natural cubic spline (zero second-order term at both ends) with one forward
        /// elimination pass and one back substitution pass over the tridiagonal system. During the
        /// forward pass pCoef1 holds the right-hand side, pCoef3 the elimination factor and pCoef2
        /// the reduced unknown. The backward pass turns these into the first-, second- and
        /// third-order coefficients of each segment.
        /// </summary>
        private static void CubicCoeffHelper(double[] pSrcX, double[] pSrcY, out double[] pCoef1, out double[] pCoef2, out double[] pCoef3)
        {
            if (pSrcX.Length < 1)
                throw new System.ArgumentOutOfRangeException("CubicSplineFree: Invalid source wavelengths.");

            if (pSrcX.Length != pSrcY.Length)
                throw new System.ArgumentOutOfRangeException("CubicSplineFree: Inconsistent source sizes.");

            // A single sample gives null coefficients; CubicSplineHelper returns before reading
            // them.
            if (pSrcX.Length == 1)
            {
                pCoef1 = pCoef2 = pCoef3 = null;
                return;
            }

            int iLenSrc = pSrcX.Length;
            pCoef1 = new double[iLenSrc];
            pCoef2 = new double[iLenSrc];
            pCoef3 = new double[iLenSrc];

            // Step widths come out negative for a descending source.
            double[] pStepLenghth = new double[iLenSrc - 1];
            for (int i = 0; i < iLenSrc - 1; i++)
            {
                pStepLenghth[i] = pSrcX[i + 1] - pSrcX[i];

                // Only neighbours closer than 1e-15 are rejected; the signs of the steps are not
                // compared.
                if (Math.Abs(pStepLenghth[i]) < 1e-15)
                    throw new System.ArgumentOutOfRangeException("CubicSplineFree: Source wavelengths are not strictly monotonic.");

                // Infinite y values become NaN in the caller's array, so they are treated as gaps
                // just like NaN.
                if (Double.IsInfinity(pSrcY[i]))
                    pSrcY[i] = Double.NaN;
            }
            if (Double.IsInfinity(pSrcY[iLenSrc - 1]))
                pSrcY[iLenSrc - 1] = Double.NaN;

            // Zero end values give the natural boundary, and pCoef3[0] and pCoef2[0] seed the
            // forward recurrence.
            pCoef3[iLenSrc - 1] = pCoef2[iLenSrc - 1] = pCoef1[iLenSrc - 1] = 0.0;
            pCoef3[0] = pCoef2[0] = 0.0;

            // Construct and reduce the triadiagonal system
            for (int i = 1; i < iLenSrc - 1; i++)
            {
                // The first valid sample after a NaN has its entries zeroed, which restarts the
                // elimination there as at a free end instead of carrying NaN forward.
                if ((i > 1) && Double.IsNaN(pSrcY[i - 2]) && !Double.IsNaN(pSrcY[i - 1]))
                {
                    pCoef3[i - 1] = pCoef2[i - 1] = pCoef1[i - 1] = 0;
                }
                // This is 3 * ((y[i+1] - y[i]) / h[i] - (y[i] - y[i-1]) / h[i-1]) over a common
                // denominator; for example, x 0, 1, 2 with y 0, 1, 4 gives 6.
                pCoef1[i] = 3.0 * (pSrcY[i + 1] * pStepLenghth[i - 1] - pSrcY[i] * (pSrcX[i + 1] - pSrcX[i - 1]) + pSrcY[i - 1] * pStepLenghth[i]) / (pStepLenghth[i - 1] * pStepLenghth[i]);
                // The diagonal 2 * (h[i-1] + h[i]) is reduced by the previous row's factor; in the
                // example it is 4, giving a factor of 0.25 and a reduced value of 6 / 4 = 1.5.
                double HoldVal = 2.0 * (pSrcX[i + 1] - pSrcX[i - 1]) - (pStepLenghth[i - 1] * pCoef3[i - 1]);
                pCoef3[i] = pStepLenghth[i] / HoldVal;
                pCoef2[i] = pCoef1[i] - (pStepLenghth[i - 1] * pCoef2[i - 1]);
                // Values below 1e-10 are set to exactly zero instead of being divided.
                if (Math.Abs(pCoef2[i]) < 1e-10)
                    pCoef2[i] = 0;
                else
                    pCoef2[i] /= HoldVal;
            }

            // Backward elimination to get '3rd order' terms
            for (int i = iLenSrc - 2; i >= 0; i--)
            {
                // The last valid sample before a NaN gets zero coefficients and acts as the free
                // end of the piece before it; segments touching NaN are never evaluated from
                // coefficients.
                if (Double.IsNaN(pSrcY[i + 1]) && !Double.IsNaN(pSrcY[i]))
                {
                    pCoef3[i] = pCoef2[i] = pCoef1[i] = 0;
                }
                else
                {
                    // In the example, back substitution gives segment 1 the values 1.5, 2 and
                    // -0.5, and segment 0 the values 0, 0.5 and 0.5, which reproduces y = 1 at x =
                    // 1 and y = 4 at x = 2.
                    pCoef2[i] = pCoef2[i] - pCoef3[i] * pCoef2[i + 1];
                    pCoef1[i] = (pSrcY[i + 1] - pSrcY[i]) / pStepLenghth[i] - pStepLenghth[i] * (pCoef2[i + 1] + 2 * pCoef2[i]) / 3.0;
                    pCoef3[i] = (pCoef2[i + 1] - pCoef2[i]) / (3 * pStepLenghth[i]);
                }
            }
        }

        #endregion
    }
}
