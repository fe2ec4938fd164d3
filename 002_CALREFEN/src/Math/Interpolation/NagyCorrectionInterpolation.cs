/*
 * Bilinear lookup in a correction table whose first row holds the distance axis and whose first
 * column holds the resistance axis, with correction values in the inner cells. GetCorrectedResult
 * finds the bracketing columns and rows and copies the axis values and four corner cells into a
 * ResultMatrix. It interpolates along distance in both rows, then between those two results along
 * resistance. Values outside an axis are extrapolated linearly from the nearest pair of entries
 * instead of rejected.
 */
using System;
using System.Linq;

namespace CALREFEN.Math.Interpolation
{
    public class NagyCorrectionInterpolation
    {
        // ReSharper disable once InconsistentNaming
        public static double GetCorrectedResult(double[][] correctionMatrix, double distanceValue, double resistanceValue) //DistanceIndex/ResistanceIndex
        {
            var targetIndices = new TargetIndices();
            var distancesFromFirstRow = correctionMatrix[0].ToArray(); //Values are in first row/first column
            var resistacesFromFirstColumn = correctionMatrix.Select(c => c[0]).ToArray();

            SetNearestDistanceIndices(distancesFromFirstRow, distanceValue, ref targetIndices);
            SetNearestResistanceIndices(resistacesFromFirstColumn, resistanceValue, ref targetIndices);

            var resultMatrix = new ResultMatrix
            {
                X1 = correctionMatrix[0][targetIndices.Left],
                X2 = correctionMatrix[0][targetIndices.Right],
                X3 = correctionMatrix[targetIndices.Top][targetIndices.Left],
                X4 = correctionMatrix[targetIndices.Top][targetIndices.Right],
                X5 = correctionMatrix[targetIndices.Bottom][targetIndices.Left],
                X6 = correctionMatrix[targetIndices.Bottom][targetIndices.Right],
                D1 = correctionMatrix[targetIndices.Top][0],
                D2 = correctionMatrix[targetIndices.Bottom][0],
            };

            // The order matters: the resistance step reads the R1 and R2 written by the distance
            // step.
            CalculateWeightedDistance(distanceValue, ref resultMatrix);
            CalculateWeightedResistance(resistanceValue, ref resultMatrix);

            return resultMatrix.RCorr;
        }

        private static void CalculateWeightedDistance(double distanceValue, ref ResultMatrix resultMatrix)
        {
            // Example: with columns at 20 and 30 and a distance of 25, f = 0.5, so R1 lies halfway
            // between the two Top cells and R2 halfway between the two Bottom cells.
            var f = (distanceValue - resultMatrix.X1) / (resultMatrix.X2 - resultMatrix.X1);
            resultMatrix.R1 = f * (resultMatrix.X4 - resultMatrix.X3) + resultMatrix.X3;
            resultMatrix.R2 = f * (resultMatrix.X6 - resultMatrix.X5) + resultMatrix.X5;
        }

        private static void CalculateWeightedResistance(double resistanceValue, ref ResultMatrix resultMatrix)
        {
            var f = (resistanceValue - resultMatrix.D1) / (resultMatrix.D2 - resultMatrix.D1);
            resultMatrix.RCorr = f * (resultMatrix.R2 - resultMatrix.R1) + resultMatrix.R1;
        }

        /// <summary>
        /// Example with a first row of [0, 10, 20, 30]. A value of 25 gives pos 3, so Right is 3
        /// and Left 2. A value of 5 gives pos 1, raised to Right 2 and Left 1. A value of 40 gives
        /// pos 4, lowered to Right 3 and Left 2. Left is never 0, so the corner cell is never used
        /// as an axis value.
        /// </summary>
        private static void SetNearestDistanceIndices(double[] cells, double distanceValue, ref TargetIndices targetIndices)
        {
            var pos = cells.TakeWhile(x => x < distanceValue).Count();
            // pos counts leading entries below the value. It is clamped so that Right is at least
            // 2 and at most the last index. Axes are expected in ascending order.
            targetIndices.Right = System.Math.Min(System.Math.Max(pos, 2), cells.Length - 1);
            targetIndices.Left = targetIndices.Right - 1;
        }

        /// <summary>
        /// Same bracketing on the first column, with Top as the lower index and Bottom as the
        /// upper.
        /// </summary>
        private static void SetNearestResistanceIndices(double[] cells, double resistanceValue, ref TargetIndices targetIndices)
        {
            var pos = cells.TakeWhile(x => x < resistanceValue).Count();
            targetIndices.Bottom = System.Math.Min(System.Math.Max(pos, 2), cells.Length - 1);
            targetIndices.Top = targetIndices.Bottom - 1;
        }

        /// <summary>
        /// Working values passed by ref through the helpers. X1 and X2 are distance axis values, X3
        /// to X6 are the Top and Bottom corner cells, and D1 and D2 are resistance axis values. R1
        /// and R2 are the per-row results and RCorr is the final value.
        /// </summary>
        internal struct ResultMatrix
        {
            public double X1;
            public double X2;
            public double X3;
            public double X4;
            public double X5;
            public double X6;
            public double D1;
            public double D2;
            public double R1;
            public double R2;
            public double RCorr;
        }

        internal struct TargetIndices
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }
    }
}
