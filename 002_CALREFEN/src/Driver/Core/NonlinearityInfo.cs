/*
 * Holds nonlinearity and 3S compensation values for a module and supplies the wavelength-axis
 * tests shared by the other compensation readers. The constructor derives the 3S cycle offset from
 * the grade, stores log10 of the ADC maximum, validates the spectrum's shape, and keeps its rows.
 * Each row is reversed when the compensation axis runs opposite to the module.
 * DoesContainValues4Pixel, AreWavelengthOrdersDifferent and DoesContainAllWavelengths decide
 * whether an axis holds pixel indices, runs the other way, or covers the module's wavelengths.
 */
using CALREFEN.Common.Data;
using CALREFEN.Math;
using System;
using System.Linq;

namespace CALREFEN.Driver.Core
{
    public class NonlinearityInfo
    {
        /// <summary>
        /// Each 3S grade step adds EvaluatedNonlinearCycles - 1 = 3 rows; the nonlinearity block
        /// spans 4 rows, and MaxNonlinearCycles = 7 is the longest scan tail ModuleCompensationInfo
        /// accepts after the 3S rows.
        /// </summary>
        public const int EvaluatedNonlinearCycles = 4;
        public const int MaxNonlinearCycles = EvaluatedNonlinearCycles + 3;

        public int NonLinCycleOffset;
        public int Grad3S;

        /// <summary>
        /// Leaves AdaptedCompensationFields null, so both availability properties report false.
        /// </summary>
        public NonlinearityInfo()
        {
            NonLinCycleOffset = 0;
        }

        public NonlinearityInfo(double[] origWavelengths, double adcMax, Spectrum compensationValues, int grad3S, bool reversedWavelengthsOrder)
        {
            // Example: grad3S = 1 gives 3 * 3 = 9 leading 3S rows; a negative grade means no 3S
            // rows.
            NonLinCycleOffset = grad3S >= 0 ? (EvaluatedNonlinearCycles - 1) * (grad3S + 2) : 0;
            Grad3S = grad3S;
            // Set before validation, e.g. adcMax 4096 gives about 3.61, and kept even when the
            // spectrum is then rejected.
            A0 = System.Math.Log10(adcMax);

            // On rejection AdaptedCompensationFields stays null and nothing is reported available.
            if (!IsValidCompensationSpectrum(compensationValues, grad3S))
            {
                return;
            }

            bool invertedOrder = DoesContainValues4Pixel(compensationValues) ? reversedWavelengthsOrder : AreWavelengthOrdersDifferent(compensationValues, origWavelengths);

            //make a copy
            AdaptedCompensationFields = new SpectralArgument(compensationValues.Data);
            if (invertedOrder)
            {
                foreach (var pixelArray in AdaptedCompensationFields.Data)
                {
                    Array.Reverse(pixelArray, 0, pixelArray.Length);
                }
            }
        }

        /// <summary>
        /// With a 9-row offset and 13 stored rows nonlinearity is available; with exactly 9 rows
        /// only 3S is.
        /// </summary>
        public bool IsAvailableNonLin => AdaptedCompensationFields != null && AdaptedCompensationFields.Data.GetLength(0) > NonLinCycleOffset;
        public bool IsAvailable3S => AdaptedCompensationFields != null && NonLinCycleOffset > 0;

        public double A0 { get; private set; }
        public SpectralArgument AdaptedCompensationFields { get; private set; }

        /// <summary>
        /// Requires one wavelength row of at least two points, every data row of that length, and a
        /// row count of exactly cycles3S or cycles3S + 4.
        /// </summary>
        private static bool IsValidCompensationSpectrum(Spectrum compensationValues, int grad3S)
        {
            if (null == compensationValues)
            {
                return false;
            }
            if (compensationValues.WavelengthArray.Data.Length != 1)
            {
                return false;
            }
            int lengthCheck = compensationValues.WavelengthArray.Data[0].Length;
            if (lengthCheck < 2)
            {
                return false;
            }
            // 0, 3 * ((Grad_3S) + Offs), 3 * (Grad_3S + 4), 3 * (Grad_3S + 7)
            int cycles3S = grad3S >= 0 ? (EvaluatedNonlinearCycles - 1) * (grad3S + 2) : 0;
            if (compensationValues.Data.GetLength(0) != (cycles3S + EvaluatedNonlinearCycles) &&
                compensationValues.Data.GetLength(0) != cycles3S)
            {
                return false;
            }
            if (!compensationValues.Data.All(item => lengthCheck == item.Length))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// First checks that the compensation axis spans the module's range, comparing the min and
        /// max of each axis's end points so direction does not matter. With mustFitExactly it then
        /// needs equal lengths and every point within the tolerance, read backwards when the
        /// directions differ.
        /// </summary>
        public static bool DoesContainAllWavelengths(Spectrum compensationValues, double[] origWavelengths, bool mustFitExactly, double exactFitTolerance = 0.001)
        {
            if (origWavelengths.Length < 2)
            {
                // 1 wavelength for e.g. 3S or revision pixel, but not able to handle one wavelength for 3S
                return false;
            }
            double[] coveringWavelengths = compensationValues.WavelengthArray.GetLine(0);
            if ((System.Math.Min(origWavelengths[0], origWavelengths[origWavelengths.Length - 1]) -
                 System.Math.Min(coveringWavelengths[0], coveringWavelengths[coveringWavelengths.Length - 1])) < -exactFitTolerance)
            {
                return false;
            }
            if ((System.Math.Max(coveringWavelengths[0], coveringWavelengths[coveringWavelengths.Length - 1]) -
                 System.Math.Max(origWavelengths[0], origWavelengths[origWavelengths.Length - 1])) < -exactFitTolerance)
            {
                return false;
            }
            if (!mustFitExactly)
            {
                return true;
            }
            // Exact fit with small tolerance
            if (origWavelengths.Length != coveringWavelengths.Length)
            {
                return false;
            }
            if (AreWavelengthOrdersDifferent(compensationValues, origWavelengths))
            {
                return !origWavelengths.Where((t, i) => System.Math.Abs(origWavelengths[origWavelengths.Length - i - 1] - coveringWavelengths[i]) > exactFitTolerance).Any();
            }
            return !origWavelengths.Where((t, i) => System.Math.Abs(t - coveringWavelengths[i]) > exactFitTolerance).Any();
        }

        public static bool AreWavelengthOrdersDifferent(Spectrum compensationValues, double[] origWavelengths)
        {
            double[] coveringWavelengths = compensationValues.WavelengthArray.GetLine(0);
            if (origWavelengths.Length < 2 || coveringWavelengths.Length < 2)
            {
                return false;
            }
            // The product of the two end-to-end differences is negative only when one axis rises
            // and the other falls: 400→800 against 800→400 gives (-400) * 400 < 0. Equal end
            // points give 0 and count as the same order.
            return ((origWavelengths[0] - origWavelengths[origWavelengths.Length - 1]) * (coveringWavelengths[0] - coveringWavelengths[coveringWavelengths.Length - 1])) < 0;
        }

        /// <summary>
        /// True when the axis reads 0, 1, 2, … or 1, 2, 3, … within 0.001, i.e. values per pixel
        /// instead of per wavelength; [1.0, 2.0, 3.0] passes, [0.4, 1.4] fails on its first value.
        /// </summary>
        public static bool DoesContainValues4Pixel(Spectrum compensationValues)
        {
            double[] wavelengths = compensationValues.WavelengthArray.GetLine(0);
            if (wavelengths[0] != 0 && System.Math.Abs(wavelengths[0] - 1.0) > 0.001)
            {
                // start might 0 or 1 => normal; but revision pixel wavelength start 0.4 is even
                return false;
            }
            double wl = System.Math.Round(wavelengths[0]);
            for (int i = 0; i < wavelengths.Length; i++, wl += 1)
            {
                if (System.Math.Abs(wavelengths[i] - wl) > 0.001)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
