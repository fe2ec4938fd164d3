using System;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>
    /// Applies a spectral smoothing with a static window size.
    /// </summary>
    /// <remarks>
    /// <para>The calculation is designed to apply a basic smoothing to the input. Therefor a window size is used,
    /// which has to be set via the <see cref="BoxSize"></see> parameter. Don't forget that the box size has to 
    /// be an odd number to have a unique center of gravity.</para>
    /// <para>The complete spectra is passed to the output, but the values for the selected range are modified.</para>
    /// </remarks>
    [Calculation("SpectralSmoothing", "Spectral")]
    public class SpectralSmoothingCalculation : CalculationBase
    {
        #region Definitions

        /// <summary>Name of the input dimension.</summary>
        private const string InputName = "Spectrum";

        /// <summary>Name of the output dimension.</summary>
        private const string OutputName = "Smoothed spectrum";

        /// <summary>Several static define values.</summary>
        public static class PropertyNames
        {
            /// <summary>Name for the start range.</summary>
            /// <remarks>As enumerated in <see cref="RangeStart"></see></remarks>
            public const string RangeStart = "RangeStart";

            /// <summary>Name for the end range.</summary>
            /// <remarks>As enumerated in <see cref="RangeEnd"></see></remarks>
            public const string RangeEnd = "RangeEnd";

            /// <summary>Name for the window size. </summary>
            /// <remarks>As enumerated in <see cref="BoxSize"></see></remarks>
            public const string BoxSize = "BoxSize";
        }

        #endregion

        #region Setup dialog fields

        /// <summary>Start range for the smoothing. Has to be at least the minimum wavelength of the input spectrum. default: 0 nm</summary>
        /// <remarks>
        /// <para>The calculation is designed to apply the smoothing to a not interrupted range. Therefor <see cref="RangeStart"></see>
        /// and <see cref="RangeEnd"></see> collides the smoothing to the interval between start and end. The borders are considered to be inclusive.</para></remarks>
        [Property(PropertyNames.RangeStart, "start for smoothing", "General", "start of interval to smooth", 0)]
        public double RangeStart { get; set; }

        /// <summary>End range for the smoothing. default: 10000 nm</summary>
        /// <remarks>
        /// <para>The calculation is designed to apply the smoothing to a not interrupted range. Therefor <see cref="RangeStart"></see>
        /// and <see cref="RangeEnd"></see> collides the smoothing to the interval between start and end. The borders are considered to be inclusive.</para></remarks>
        [Property(PropertyNames.RangeEnd, "end for smoothing", "General", "end of interval to smooth", 10000)]
        public double RangeEnd { get; set; }

        /// <summary> The window size of the smoothing. Value describes the overall range size.</summary>
        /// <remarks>Has to be a valid number between (including) 1 and 1000. As window size has to be odd to give a unique center of gravity,
        /// use only odd window sizes.</remarks>
        [Property(PropertyNames.BoxSize, "box size", "General", "box size", 5, 1, 1000)]
        public int BoxSize { get; set; }

        #endregion

        #region Base implementation

        /// <summary>
        /// Called when [initialize].
        /// </summary>
        protected override bool OnInit()
        {
            return true;
        }

        /// <summary>
        /// Called when [de initialize].
        /// </summary>
        protected override void OnDeInit()
        {
        }

        /// <summary>
        /// Called when [refresh].
        /// </summary>
        protected override ModelCheckResult[] OnRefresh()
        {
            var results = new System.Collections.Generic.List<ModelCheckResult>();

            this.AddInput(SpectralSmoothingCalculation.InputName, ResultType.Spectrum);

            #region Validate parameters

            if (this.RangeStart > this.RangeEnd)
            {
                results.Add(this.CreateRefreshResult("Input start range of interval is behind end range.",
                    SpectralSmoothingCalculation.PropertyNames.RangeStart));
            }

            if (System.Math.Abs(this.RangeStart - this.RangeEnd) < 1e-11)
            {
                results.Add(this.CreateRefreshResult("Input start range of minimum interval equals end range.",
                    SpectralSmoothingCalculation.PropertyNames.RangeStart));
            }

            #endregion

            this.AddOutput(SpectralSmoothingCalculation.OutputName, ResultType.Spectrum);

            return results.ToArray();
        }

        /// <summary>
        /// Called when [calculate].
        /// </summary>
        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            var outputs = new ResultCollection();
            var input = GetInput(inputs, this.Inputs[SpectralSmoothingCalculation.InputName]) as ISpectrumResult;
            var output = this.Outputs[SpectralSmoothingCalculation.OutputName];

            if (input == null || !output.IsEnabled)
            {
                return outputs;
            }

            var psensor = input.Value;
            var length = psensor.GetLength(0);

            var xData = (double[])psensor.WavelengthArray;
            var yData = (double[])psensor;

            // Fewer than two points, or a first wavelength above the last, is rejected here; only
            // the two ends are compared, so the order inside the array is assumed rather than
            // checked.
            if (length < 2 || xData[0] > xData[length - 1])
            {
                throw new CalculationException("The input spectrum must contain ascending wavelength values.");
            }

            // The output is a clone of the whole input, so every point outside the selected range
            // keeps its original value.
            var outputSpectrum = input.Value.Clone();
            outputs.Add(input.CreateSpectrumResult(output.Output.Clone(), outputSpectrum));

            #region Prepare arrays

            //Find indexes of the range borders in array
            var pRangeStart = Array.BinarySearch(xData, this.RangeStart);

            // A negative result is the bitwise complement of the first index whose wavelength is
            // larger than RangeStart.
            if (pRangeStart < 0)
            {
                // RangeStart lies above the last wavelength, so nothing is smoothed and the
                // unchanged clone is returned.
                if (~pRangeStart == xData.Length)
                {
                    return outputs;
                }

                if (~pRangeStart == 0)
                {
                    pRangeStart = 0;
                }
                else
                {
                    // The start moves up to the first wavelength inside the range, which keeps the
                    // lower border inclusive.
                    pRangeStart = ~pRangeStart;
                }
            }

            var pRangeEnd = Array.BinarySearch(xData, this.RangeEnd);

            // For RangeEnd the insertion point is one past the wanted index, so it is stepped back
            // to the last wavelength not above RangeEnd.
            if (pRangeEnd < 0)
            {
                if (~pRangeEnd == 0)
                {
                    // RangeEnd lies below the first wavelength, so the range is empty and the
                    // clone is returned unchanged.
                    return outputs;
                }

                if (~pRangeEnd == xData.Length)
                {
                    pRangeEnd = xData.Length - 1;
                }
                else
                {
                    pRangeEnd = ~pRangeEnd - 1;
                }
            }

            // This happens when both borders fall between the same two neighbouring wavelengths,
            // so no sample lies inside the range.
            if (pRangeStart > pRangeEnd)
            {
                return outputs;
            }

            #endregion

            #region Calculate smoothing

            //Initialize window values. First values are set twice to preset the window completely.
            //Therefor initializing the window would set the value iteratively.
            var boundarySum = ((this.BoxSize - 1) / 2 + 1) * yData[pRangeStart];

            //Initialize sum until mid of box
            for (var m = pRangeStart + 1; m <= pRangeStart + (this.BoxSize / 2); m++)
            {
                // Indexes past the range end are clamped to the end value, so the window never
                // reads outside the selected range.
                boundarySum += yData[m >= pRangeEnd ? pRangeEnd : m];
            }

            var j = pRangeStart;
            // k is the index that drops out of the window on each step. With BoxSize 5 and
            // pRangeStart 10, k starts at 8 and l at 13, so the first step removes a clamped copy
            // of yData[10] and adds yData[13].
            var k = pRangeStart - (((this.BoxSize - 1) / 2)) + 1 - 1;
            var l = pRangeStart + (this.BoxSize / 2) + 1;

            //Iterate over indexes and set output value with calculated window values.
            while (true)
            {
                // The sum is always divided by the full BoxSize. Near the borders the missing
                // neighbours are replaced by repeated border values rather than shrinking the
                // window. With BoxSize 3 and values 2, 4 at the start, the first output is
                // (2+2+4)/3 = 2.67.
                outputSpectrum[j] = boundarySum / this.BoxSize;

                // The check comes after the write so that the point at pRangeEnd is smoothed as
                // well; this keeps the upper border inclusive.
                if (j == pRangeEnd)
                {
                    break;
                }

                // Subtracting and adding one value per step keeps each step O(1) whatever the
                // BoxSize. Both indexes are clamped to the range borders, just like in the initial
                // sum.
                boundarySum -= yData[k <= pRangeStart ? pRangeStart : k];
                boundarySum += yData[l >= pRangeEnd ? pRangeEnd : l];

                j++;
                k++;
                l++;
            }

            #endregion

            return outputs;
        }

        #endregion
    }
}
