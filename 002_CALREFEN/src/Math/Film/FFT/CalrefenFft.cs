/*
 * Estimates film thickness from an input spectrum by Fourier analysis, and reads refractive-index
 * tables for that purpose. CalcFft first crops the spectrum to InputXStart..InputXEnd and
 * interpolates the refractive index onto those wavelengths. It then refracts the measurement angle
 * into the film, maps each wavelength to 1000·n·cos(θ)/λ and resamples that axis evenly on a
 * power-of-two grid, optionally differentiating, windowing and de-meaning the signal before taking
 * FFT magnitudes. The FFT axis is scaled so that the strongest peak position, or up to three peak
 * positions, is reported as Thickness, along with peak height, mean noise and SNR. Callers set the
 * public properties after construction and before CalcFft, which overwrites every output property
 * on each call, while EvaluateFftRange fills only FftX.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Compensation;
using CALREFEN.Math.Derivation;

namespace CALREFEN.Math.Film.FFT // since 2.1.0
{
    using Math = System.Math;

    /// <summary>
    /// Fourier transformation for evaluating thickness
    /// </summary>
    public class CalrefenFft
    {
        #region Addtional objects

        /// <summary>
        /// information about a minimum or maximum
        /// </summary>
        public class Peak
        {
            /// <summary>
            /// abscissa of peak
            /// </summary>
            public double X;

            /// <summary>
            /// ordinate of peak
            /// </summary>
            public double Value;

            /// <summary>
            /// index within dat arrays
            /// </summary>
            public int Index;

            /// <summary>
            /// maximum or minimum
            /// </summary>
            public bool IsMax;

            /// <inheritdoc />
            public string ToString()
            {
                // Formats X and Value with three decimals, e.g. Index 12, X 1.5, Value 40 and
                // IsMax true give "index: 12, x: 1.500, y: 40.000, max: True".
                return string.Format("index: {0}, x: {1:F3}, y: {2:F3}, max: {3}", Index, X, Value, IsMax);
            }
        }

        #endregion

        #region Calculation Properties

        /// <summary>
        /// x data of input spectrum in [nm]
        /// </summary>
        public double[] InputX { get; private set; }

        /// <summary>
        /// y data of input spectrum
        /// </summary>
        public double[] InputY { get; private set; }

        /// <summary>
        /// X values of depends data for refractive index in[nm]
        /// </summary>
        public double[] RefractiveIndexX { get; private set; }

        /// <summary>
        /// real refractive index for film
        /// </summary>
        public double[] RefractiveIndexY { get; private set; }

        /// <summary>
        /// Angle for measurement in [°]
        /// </summary>
        public double AlphaInGrad { get; private set; }

        /// <summary>
        /// start of range for evaluation (default minimum of InputX)
        /// </summary>
        public double InputXStart
        {
            get => this._inputXStart;
            set
            {
                // The setter reads InputX, so it only works once the data is stored; the
                // constructor stores InputX before assigning this property.
                var maxIndex = this.InputX.Length - 1;
                bool ascending = this.InputX[0] <= this.InputX[maxIndex];
                // Clamps the value into the data span whichever way InputX runs; e.g. for InputX
                // 400..800, 300 becomes 400 and 900 becomes 800, and for 800..400 the same limits
                // apply. Start and end are not ordered against each other here; ShrinkInputRange
                // swaps them when needed.
                this._inputXStart = ascending
                        ? Math.Max(this.InputX[0], Math.Min(this.InputX[maxIndex], value))
                        : Math.Max(this.InputX[maxIndex], Math.Min(this.InputX[0], value));
            }
        }
        /// <summary>
        /// Holds the clamped start; it stays 0 until the constructor assigns InputX[0] through the
        /// setter.
        /// </summary>
        private double _inputXStart;

        /// <summary>
        /// end of range for evaluation (default maximum of InputX)
        /// </summary>
        public double InputXEnd
        {
            get => this._inputXEnd;
            set
            {
                var maxIndex = this.InputX.Length - 1;
                bool ascending = this.InputX[0] <= this.InputX[maxIndex];
                // Same clamping as InputXStart; a value inside the data span is kept unchanged.
                this._inputXEnd = ascending
                        ? Math.Max(this.InputX[0], Math.Min(this.InputX[maxIndex], value))
                        : Math.Max(this.InputX[maxIndex], Math.Min(this.InputX[0], value));
            }
        }
        private double _inputXEnd;

        /// <summary>
        /// lower limit of the signal noise ratio in [dB] used to decide about the area centre formula
        /// </summary>
        public double InputSignalNoiseBehavior { get; set; }

        /// <summary>
        /// start of range for calculation of FFT (default 0 => FftX[0])
        /// </summary>
        public double FftXStart { get; set; }

        /// <summary>
        /// end of range for calculation of FFT (default 0 => FftX[MaxIndex])
        /// </summary>
        public double FftXEnd { get; set; }

        /// <summary>
        /// Number of doublings of the data entries for the FFT
        /// </summary>
        public int FftNumberMultiplier { get; set; }

        /// <summary>
        /// true if the first derivate should be calculated
        /// </summary>
        public bool ApplyFirstDerivative { get; set; }

        /// <summary>
        /// true, if apodisation should be done
        /// </summary>
        public bool ApplyApodisation { get; set; }

        /// <summary>
        /// true, if FFT offset should be calculated
        /// </summary>
        public bool ApplyOffsetCorrection { get; set; }

        /// <summary>
        /// Multiple peaks will be searched
        /// </summary>
        public bool MultiplePeaks { get; set; }

        /// <summary>
        /// Peak level in % used for multiple peaks search
        /// </summary>
        public double PeakLevelInPercent { get; set; }

        #endregion

        #region Calculation Output

        /// <summary>
        /// Thickness determination, at default one entry, can be more entries at multiple peak detection
        /// </summary>
        public double[] Thickness { get; private set; }

        /// <summary>
        /// Output FFT X data
        /// </summary>
        public double[] FftX { get; private set; }

        /// <summary>
        /// Output FFT Y data
        /// </summary>
        public double[] FftY { get; private set; }

        /// <summary>
        /// Signal at determined peak, at default one entry, can be more entries at multiple peak detection
        /// </summary>
        public double[] Signal { get; private set; }

        /// <summary>
        /// SNR at determined peak, at default one entry, can be more entries at multiple peak detection
        /// </summary>
        public double[] SignalNoiseRatioInDb { get; private set; }

        /// <summary>
        /// True if a peak was found but it is outside of FftXStart to FftXEnd range
        /// </summary>
        public bool OtherPeakOutsideOfSearchRange { get; private set; }

        /// <summary>
        /// Noise value
        /// </summary>
        public double Noise { get; private set; }

        /// <summary>
        /// Indicates if peak X shift was calculated by the Area Centre Formula, at default one entry, can be more entries at multiple peak detection
        /// </summary>
        public bool[] UsedAreaFormulaForPeak { get; private set; }

        #endregion

        #region Maximum Data Range Parameters

        /// <summary>
        /// Number of FFT bins used by the area centre formula: the peak bin plus three on each side
        /// (7 / 2 = 3 in integer division). IsFlankOk and CorrectPeakWithAreaCentre both depend on
        /// it, so changing it also changes how close to the array ends a peak may lie and still use
        /// that formula.
        /// </summary>
        private const int ValueNumbForAreaCentre = 7;

        #endregion

        /// <summary>
        /// constructor with parameter
        /// </summary>
        /// <exception cref="ArgumentNullException">at least one data solution is missing</exception>
        /// <exception cref="ArgumentException">InputX and InputY with different number of values</exception>
        public CalrefenFft(double[] inputX, double[] inputY, double[] refractiveIndexX, double[] refractiveIndexY,
                        double alphaInGrad)
        {
            // Null or empty input is rejected up front because every later step indexes the first
            // and the last element of InputX.
            if (inputX.IsNullOrEmpty()) throw new ArgumentNullException(nameof(inputX));
            if (inputY.IsNullOrEmpty()) throw new ArgumentNullException(nameof(inputY));
            // X and Y pair by index, so their lengths must match; the exception message carries
            // only the parameter name.
            if (inputX.Length != inputY.Length) throw new ArgumentException(nameof(inputY));
            this.InputX = inputX;
            this.InputY = inputY;

            // With no refractive index data the film is treated as n = 1.0 at a single wavelength,
            // the first input X; this one-point table is what AdaptRefractiveIndex then receives.
            if (refractiveIndexX.IsNullOrEmpty())
                refractiveIndexX = new[] { inputX[0] };
            if (refractiveIndexY.IsNullOrEmpty())
                refractiveIndexY = new[] { 1.0 };
            // The check runs after the defaults are filled in, so supplying only one of the two
            // arrays fails unless the supplied one has exactly one entry; e.g. three wavelengths
            // with an empty n array give lengths 3 and 1 and throw.
            if (refractiveIndexX.Length != refractiveIndexY.Length)
                throw new ArgumentException(nameof(refractiveIndexY));
            this.RefractiveIndexX = refractiveIndexX;
            this.RefractiveIndexY = refractiveIndexY;

            this.AlphaInGrad = alphaInGrad;

            // Assigned through the clamping setters, which need InputX to be stored already.
            this.InputXStart = this.InputX[0];
            this.InputXEnd = this.InputX[this.InputX.Length - 1];
            // Defaults are two extra doublings of the FFT size, a 3 % peak level for the
            // multiple-peak search, and all three preprocessing steps switched on. Properties not
            // set here start at 0 or false, so FftXStart and FftXEnd of 0 mean the whole FFT axis
            // and only a single peak is searched.
            this.FftNumberMultiplier = 2;
            this.PeakLevelInPercent = 3.0;
            this.ApplyFirstDerivative = true;
            this.ApplyOffsetCorrection = true;
            this.ApplyApodisation = true;
        }

        /// <summary>
        /// Calculates the FFT
        /// </summary>
        public void CalcFft()
        {
            // 2 Ziehen der Signale in Bereich

            ShrinkInputRange(this.InputX,
                             this.InputY,
                             this.InputXStart,
                             this.InputXEnd,
                             out double[] inputX,
                             out double[] inputY);

            // 3a Adaption des RI-Bereich an den Messbereich des Messsignals
            var adaptedRefractiveIndexY = AdaptRefractiveIndex(inputX, this.RefractiveIndexX, this.RefractiveIndexY);

            // 3b Berechnung der Winkel
            var anglesInRad = CalcAnglesInRad(adaptedRefractiveIndexY,
                                              this.AlphaInGrad * Math.PI / 180.0); // Bogenmaß

            // 3c Linearisierung der X-Achse
            var linearizedX = CalcLinearizedX(inputX, adaptedRefractiveIndexY, anglesInRad);

            // 4 Ermitteln der Anzahl der Daten für die FFT
            var fftNumber = CalcFftNumber(inputX.Length, this.FftNumberMultiplier);

            // Erstellung gleichmäßiger X-Achse und Interpolation der Daten
            CalcInterpolation(out var destX, out var destY, out var xStep, fftNumber, linearizedX, inputY);

            // 5 Ableiten des Signals
            if (this.ApplyFirstDerivative)
                CalcDerivative(ref destY, xStep);

            // 6 Anwenden der Apodisation
            if (this.ApplyApodisation)
                CalcApodisation(ref destY);

            // 7 Bilden des skalaren Offset
            if (this.ApplyOffsetCorrection)
                CalcFftOffset(ref destY);

            // FFT
            var fftYC = new Complex[destY.Length];
            // The real, evenly sampled signal becomes the real part of a complex array, which
            // MathNet transforms in place.
            for (int i = 0; i < destY.Length; i++)
                fftYC[i] = new Complex(destY[i], 0);
            // NoScaling leaves the forward transform unnormalized, so magnitudes grow with the
            // number of points and therefore depend on FftNumberMultiplier as well as on the input
            // length.
            Fourier.Forward(fftYC, FourierOptions.NoScaling);

            // only half of transformation is needed (Nyquist)
            int arrayLength = destX.Length / 2;
            this.FftX = new double[arrayLength];
            this.FftY = new double[arrayLength];
            // FftX[i] is destX[i + 1], matching fftYC[i + 1] in the loop below; e.g. with 2048
            // points, FftX and FftY hold bins 1 to 1024, the last being the Nyquist bin.
            Array.Copy(destX, 1, this.FftX, 0, arrayLength); // important pseudo zero value is ignored
            for (int i = 1; i <= arrayLength; i++)
                this.FftY[i - 1] = fftYC[i].Magnitude;

            // 8 Ermittlung des Dicken-Parameters
            // 9 Ermittlung des Signal-Rausch-Verhältnisses
            bool peakOutsideOfSearchRange;
            // MultiplePeaks decides which FindPeak overload runs; both fill the same outputs, and
            // the single search wraps each value in a one-element array.
            if (this.MultiplePeaks)
            {
                FindPeak(this.FftX,
                         this.FftY,
                         this.FftXStart,
                         this.FftXEnd,
                         this.PeakLevelInPercent,
                         this.InputSignalNoiseBehavior,
                         out peakOutsideOfSearchRange,
                         out var listPeakX,
                         out var listSignal,
                         out var listSnRatioInDb,
                         out double noise,
                         out var listUsedAreaFormulaForPeak);
                this.Thickness = listPeakX.ToArray();
                this.Signal = listSignal.ToArray();
                this.SignalNoiseRatioInDb = listSnRatioInDb.ToArray();
                this.Noise = noise;
                this.UsedAreaFormulaForPeak = listUsedAreaFormulaForPeak.ToArray();
            }
            else
            {
                FindPeak(this.FftX,
                         this.FftY,
                         this.FftXStart,
                         this.FftXEnd,
                         this.InputSignalNoiseBehavior,
                         out peakOutsideOfSearchRange,
                         out var peakX,
                         out var signal,
                         out var snRatioInDb,
                         out var noise,
                         out var usedAreaFormulaForPeak);
                this.Thickness = new[] { peakX };
                this.Signal = new[] { signal };
                this.SignalNoiseRatioInDb = new[] { snRatioInDb };
                this.Noise = noise;
                this.UsedAreaFormulaForPeak = new[] { usedAreaFormulaForPeak };
            }

            // Taken from whichever overload ran; the two overloads decide this flag in different
            // ways, described at each.
            this.OtherPeakOutsideOfSearchRange = peakOutsideOfSearchRange;
        }

        /// <summary>
        /// Only to calculate the FFT range dependent of sample range etc
        /// </summary>
        public void EvaluateFftRange()
        {
            // 2 Ziehen der Signale in Bereich

            ShrinkInputRange(this.InputX,
                             null,
                             this.InputXStart,
                             this.InputXEnd,
                             out double[] inputX,
                             out double[] inputY);
            // With a null Y, ShrinkInputRange hands back null; a zero-filled array of the cropped
            // length lets the shared interpolation run, and only its X output is used.
            if (inputY == null)
                inputY = new double[inputX.Length];

            // 3a Adaption des RI-Bereich an den Messbereich des Messsignals
            var adaptedRefractiveIndexY = AdaptRefractiveIndex(inputX, this.RefractiveIndexX, this.RefractiveIndexY);

            // 3b Berechnung der Winkel
            var anglesInRad = CalcAnglesInRad(adaptedRefractiveIndexY,
                                              this.AlphaInGrad * Math.PI / 180.0); // Bogenmaß

            // 3c Linearisierung der X-Achse
            var linearizedX = CalcLinearizedX(inputX, adaptedRefractiveIndexY, anglesInRad);

            // 4 Ermitteln der Anzahl der Daten für die FFT
            var fftNumber = CalcFftNumber(inputX.Length, this.FftNumberMultiplier);

            // Erstellung gleichmäßiger X-Achse und Interpolation der Daten
            CalcInterpolation(out double[] xResult, out _, out _, fftNumber, linearizedX, inputY);

            // Keeps half of the thickness axis, the same length CalcFft gives FftX; FftY and all
            // peak outputs keep whatever values they had.
            int arrayLength = xResult.Length / 2;
            this.FftX = new double[arrayLength];
            Array.Copy(xResult, this.FftX, arrayLength);
        }

        /// <summary>
        /// read refractive index file and return the data
        /// </summary>
        public static void ReadRefractiveIndexFile(string path, out double[] waveLengths, out double[] realN)
        {
            // Dispatch is by file extension, compared without regard to case: .yml goes to the yml
            // reader, anything else to the plain material reader. The reader is disposed when
            // either one returns or throws.
            using (var stringReader = CalrefenFile.OpenText(path))
            {
                if (string.Compare(Path.GetExtension(path), ".yml", StringComparison.OrdinalIgnoreCase) == 0)
                    ReadYmlFile(stringReader, out waveLengths, out realN);
                else
                    ReadMaterialFile(stringReader, out waveLengths, out realN);
            }
        }

        /// <summary>
        /// read refractive index file and return the data
        /// </summary>
        public static void ReadRefractiveIndexFile(NamedByteData file, out double[] waveLengths, out double[] realN)
        {
            // Same dispatch for in-memory data, decided by how the name ends instead of by a path;
            // a null name means material format.
            using (var stringReader = new StreamReader(file.GetStream()))
            {
                if (file.Name != null && file.Name.EndsWith(".yml"))
                    ReadYmlFile(stringReader, out waveLengths, out realN);
                else
                    ReadMaterialFile(stringReader, out waveLengths, out realN);
            }
        }

        /// <summary>
        /// Reduce dimension of input data
        /// </summary>
        public static void ShrinkInputRange(double[] inputX,
                                            double[]  inputY,
                                            double    inputXStart,
                                            double    inputXEnd,
                                            out double[] reducedInputX,
                                            out double[] reducedInputY)
        {
            // nStart and nEnd begin at the opposite ends, so they only move when a point inside
            // the range is found.
            int maxIndex = inputX.Length - 1;
            int nStart = maxIndex;
            int nEnd = 0;

            // Data may run either way; the direction is judged from the first and the last X only.
            bool ascending = inputX[0] <= inputX[maxIndex];
            if (ascending)
            {
                // Bounds are put in data order first, low to high for ascending data.
                if (inputXStart > inputXEnd)
                    Swap(ref inputXStart, ref inputXEnd);

                // Takes the first index from the front whose X is at or above the start; e.g. X =
                // 400, 500, 600, 700 with range 450..650 gives nStart 1 and, from the backward
                // loop, nEnd 2, so 500 and 600 are kept.
                for (int i = 0; i <= maxIndex; i++)
                {
                    if (inputX[i] >= inputXStart)
                    {
                        nStart = Math.Max(0, i);
                        break;
                    }
                }
                for (int i = maxIndex; i >= 0; i--)
                {
                    if (inputX[i] <= inputXEnd)
                    {
                        nEnd = Math.Min(maxIndex, i);
                        break;
                    }
                }
            }
            else
            {
                // For descending data the start must be the larger bound; e.g. X = 700, 600, 500,
                // 400 with range 450..650 becomes start 650 and end 450, giving nStart 1 (600) and
                // nEnd 2 (500).
                if (inputXStart < inputXEnd)
                    Swap(ref inputXStart, ref inputXEnd);

                for (int i = 0; i <= maxIndex; i++)
                {
                    if (inputX[i] <= inputXStart)
                    {
                        nStart = Math.Max(0, i);
                        break;
                    }
                }
                for (int i = maxIndex; i >= 0; i--)
                {
                    if (inputX[i] >= inputXEnd)
                    {
                        nEnd = Math.Min(maxIndex, i);
                        break;
                    }
                }
            }

            // When the range covers everything, the caller gets the very same arrays rather than
            // copies, so writing into the result writes into the input arrays.
            if (nStart == 0 && nEnd == maxIndex)
            {
                reducedInputX = inputX;
                reducedInputY = inputY;
                return;
            }

            // Both bounds are inclusive, hence the + 1.
            int resultLength = nEnd - nStart + 1;
            reducedInputX = new double[resultLength];
            Array.Copy(inputX, nStart, reducedInputX, 0, resultLength);

            // Y is optional so that EvaluateFftRange can crop X alone; a null Y stays null.
            if (inputY != null)
            {
                reducedInputY = new double[resultLength];
                Array.Copy(inputY, nStart, reducedInputY, 0, resultLength);
            }
            else
            {
                reducedInputY = null;
            }
        }


        #region Calculation Methods

        /// <summary>
        /// Adapts the Refractive Index to range of signal measurement
        /// </summary>
        private static double[] AdaptRefractiveIndex(double[] destX,
                                                     double[] srcX,
                                                     double[] srcY)
        {
            // CubicSplineFree fills this with n at each measured wavelength of destX.
            double[] destY = new double[destX.Length];

            // Two entries whose n differ by less than 1e-05 are reduced to one, the same
            // single-entry form the constructor's default uses.
            if (srcX.Length == 2 && Math.Abs(srcY[0] - srcY[1]) < 1e-05)
            {
                srcX = new[] { srcX[0] };
                srcY = new[] { srcY[0] };
            }

            AdaptSpectrumToTargetLambdas.CubicSplineFree(destX, destY, srcX, srcY, true, out int outStartIndex,
                                                         out int outEndIndex);

            // Both out indices must equal 0 and the last destX index; otherwise the refractive
            // table counts as not covering the measured range, and the exception lists both spans.
            if (outStartIndex != 0
             || outEndIndex != destX.Length - 1)
                throw new CalculationException("Product_Calculation_CalrefenFFT_RefractiveRangeMismatch_Error {0} {1} {2} {3}",
                                               srcX[0],
                                               srcX[srcX.Length - 1],
                                               destX[0],
                                               destX[destX.Length - 1]);

            return destY;
        }

        /// <summary>
        /// Calculates the angles in rad
        /// </summary>
        private static double[] CalcAnglesInRad(double[] adaptedRefractiveIndexY,
                                                double alphaInRad)
        {
            // Applies Snell's law with an outer medium of n = 1, sin θ = sin α / n. E.g. α = 45°
            // and n = 1.5 give sin θ ≈ 0.4714 and θ ≈ 0.491 rad (28.1°).
            var sinAlpha = Math.Sin(alphaInRad);
            var anglesInRad = new double[adaptedRefractiveIndexY.Length];
            for (int i = 0; i < anglesInRad.Length; i++)
            {
                // Asin yields NaN when |sin α / n| exceeds 1, e.g. n = 0.6 at α = 45°; one such
                // value aborts the whole calculation, and the exception reports the angle and the
                // n range.
                anglesInRad[i] = Math.Asin(sinAlpha / adaptedRefractiveIndexY[i]);
                // hopefully never happens: because of sin(90 degree) === 1.0 !!!
                if (double.IsNaN(anglesInRad[i]))
                    throw new CalculationException("Product_Calculation_CalrefenFFT_CalcAnglesInRad_Error {0} {1} {2}",
                                                   alphaInRad,
                                                   adaptedRefractiveIndexY.Min(),
                                                   adaptedRefractiveIndexY.Max());
            }

            return anglesInRad;
        }

        /// <summary>
        /// Calculate linearized X
        /// </summary>
        /// <param name="inputX">Input data sample range</param>
        /// <param name="refractiveIndexY">refractive index</param>
        /// <param name="anglesInRad">angle in rad</param>
        /// <returns>linearized x</returns>
        private static double[] CalcLinearizedX(double[] inputX,
                                                double[] refractiveIndexY,
                                                double[] anglesInRad)
        {
            var linearizedX = new double[inputX.Length];
            for (int i = 0; i < linearizedX.Length; i++)
                linearizedX[i] = 1000 * refractiveIndexY[i] * Math.Cos(anglesInRad[i]) / inputX[i];
            return linearizedX;
        }

        /// <summary>
        /// Calculates fft number
        /// </summary>
        private static int CalcFftNumber(int srcNumber,
                                         int multiplier)
        {
            // Finds the smallest power of two not below srcNumber, then applies up to multiplier
            // further doublings that stop once 4096 is reached. E.g. 300 points with multiplier 2
            // give 512, 1024, 2048; 1000 points give 1024, 2048, 4096; 3000 points give 4096 with
            // no doubling. A size above 4096 from the first loop is kept.
            int fftNumber = 1;
            while (fftNumber < srcNumber)
                fftNumber *= 2;
            for (int j = 0; j < multiplier && fftNumber < 4096; j++)
                fftNumber *= 2;
            return fftNumber;
        }

        /// <summary>
        /// Calculates Interpolation (with equidistant X step)
        /// </summary>
        private static void CalcInterpolation(out double[] destX,
                                              out double[] destY,
                                              out double    xStep,
                                              int           destNumber,
                                              double[]      srcX,
                                              double[]      srcY)
        {
            // The linearized axis descends for ascending wavelengths, so the ends are swapped to
            // build an ascending grid.
            double start = srcX[0];
            double end = srcX[srcX.Length - 1];
            if (start > end) Swap(ref start, ref end);
            // destNumber - 1 steps span the range, so the first grid point is the minimum and the
            // last is the maximum, up to the rounding of repeated addition.
            xStep = (end - start) / (destNumber - 1);
            destX = new double[destNumber];
            destY = new double[destNumber];
            for (int i = 0; i < destNumber; i++)
            {
                destX[i] = start;
                start += xStep;
            }

            // Spline-interpolates the measured Y onto each even grid point, writing into destY.
            AdaptSpectrumToTargetLambdas.CubicSplineFree(destX,
                                                         destY,
                                                         srcX,
                                                         srcY,
                                                         false,
                                                         out int _,
                                                         out int _);

            // another algorithm did changes so must transform to previous usage
            start = 0.0;
            // destX is then reused as the FFT axis: bin k holds k / (2 · xStep · N), half the
            // plain frequency k / (N · xStep). E.g. a linearized range of 1.0 to 2.0 with N = 2048
            // gives xStep ≈ 0.000489 and a bin spacing ≈ 0.4998. With x in 1/µm this axis is in
            // µm, and CalcFft reports peak positions on it as Thickness.
            double end2 = 1.0 / (2 * xStep * destNumber);
            for (int i = 0; i < destNumber; i++)
            {
                destX[i] = start;
                start += end2;
            }
        }

        /// <summary>
        /// Calculate first derivative
        /// </summary>
        private static void CalcDerivative(ref double[] values,
                                           double       xStep)
        {
            // The derivative from SmoothDerivate is divided by xStep, scaling it to the grid
            // spacing, and written back into the same array. It runs before apodisation, so the
            // window shapes the derivative rather than the raw signal.
            var dest = SmoothDerivate.Calculate(values, DerivationMode.Derivation1, 3);

            for (int i = 0; i < values.Length; i++)
                values[i] = dest[i] / xStep;
        }

        /// <summary>
        /// Apodisation –> multiply with sinus^2
        /// </summary>
        private static void CalcApodisation(ref double[] values)
        {
            // sin²(π·i/N) is a Hann-type window: 0 at i = 0, 1 at i = N/2 and close to 0 at the
            // last point; e.g. for N = 8, i = 2 gives 0.5. Tapering both ends reduces leakage from
            // the abrupt cut at the grid edges.
            double factor = Math.PI / values.Length;
            for (int i = 0; i < values.Length; i++)
            {
                double sin = Math.Sin(factor * i);
                values[i] *= sin * sin;
            }
        }

        /// <summary>
        /// Calculates the FFT Offset
        /// </summary>
        private static void CalcFftOffset(ref double[] values)
        {
            // Subtracts the mean so that bin 0 of the transform is close to zero; e.g. 1, 2, 3
            // becomes -1, 0, 1. Because it runs after apodisation, it removes the mean of the
            // windowed signal.
            double factor = values.Sum();
            factor /= values.Length;
            for (int i = 0; i < values.Length; i++)
                values[i] -= factor;
        }

        #endregion

        #region Peak Detection

        /// <summary>
        /// Extended Simple Peak Detection for end user.
        /// </summary>
        public static void FindPeak(double[] fftX,
                                    double[] fftY,
                                    double   fftXStart,
                                    double   fftXEnd,
                                    double   snRatioLowerLimit,
                                    out bool   peakOutsideOfSearchRange,
                                    out double peakX,
                                    out double signal,
                                    out double snRatioInDb,
                                    out double noise,
                                    out bool   usedAreaFormulaForPeak)
        {
            // The outputs default to a NaN thickness and no area formula, and keep those values
            // when no local maximum lies in range.
            usedAreaFormulaForPeak = false;
            peakX = double.NaN;
            int max = fftX.Length;
            // An FFT bound of 0 means that end of the axis; other values are clamped to the axis.
            // E.g. with an axis of 0.5..512, start 0 and end 1000 give 0.5..512.
            fftXStart = fftXStart == 0.0
                    ? fftX[0] 
                    : Math.Max(fftX[0], Math.Min(fftXStart, fftX[max - 1]));
            fftXEnd = fftXEnd == 0.0
                    ? fftX[max - 1] 
                    : Math.Max(fftX[0], Math.Min(fftXEnd, fftX[max - 1]));
            if (fftXStart > fftXEnd) Swap(ref fftXStart, ref fftXEnd);

            // One pass runs two searches over local maxima: anyMax is the highest anywhere, max
            // the highest inside the range. The strict comparison keeps the first of equal
            // heights, e.g. the first point of a flat top.
            double maxY = 0.0;
            double anyMaxY = 0.0;
            int maxIndex = -1;
            int anyMaxIndex = -1;
            for (int i = 0; i < max; i++)
            {
                // x... is in range and max x is set
                if (IsLocalPeak(fftY, max, i, true))
                {
                    if (fftY[i] > anyMaxY)
                    {
                        anyMaxY = fftY[i];
                        anyMaxIndex = i;
                    }

                    if (fftY[i] > maxY
                     && fftXStart <= fftX[i]
                     && fftX[i] <= fftXEnd)
                    {
                        maxY = fftY[i];
                        maxIndex = i;
                    }
                }
            }

            // Also true when no local maximum lies in range but one exists elsewhere, since -1
            // then differs from a real index.
            peakOutsideOfSearchRange = anyMaxIndex != maxIndex;

            // The out-of-range maximum is excluded from the noise mean as well, so a strong peak
            // outside the search range does not raise Noise.
            var listPeakIndex = new List<int> { maxIndex };
            if (peakOutsideOfSearchRange)
                listPeakIndex.Add(anyMaxIndex);
            noise = CalcNoise(fftY, listPeakIndex);
            if (maxIndex >= 0)
            {
                // Uses the area centre when both flanks fall cleanly (see IsFlankOk); otherwise a
                // three-point Gaussian fit refines the bin position.
                usedAreaFormulaForPeak = UseAreaCentreFormula(fftY, maxIndex, noise, snRatioLowerLimit);
                if (usedAreaFormulaForPeak)
                    CorrectPeakWithAreaCentre(out peakX, fftX, fftY, maxIndex);
                else
                    CorrectPeakWithGaussFit(out peakX, fftX, fftY, maxIndex);
            }

            // With no peak, maxIndex is -1 and CalcSignal returns 0, which for a positive noise
            // makes the SNR negative infinity.
            signal = CalcSignal(fftY, maxIndex);
            snRatioInDb = CalcSnRatioInDb(signal, noise);
        }

        /// <summary>
        /// Extended Peak Detection with multiple peaks for end user
        /// </summary>
        // Comparison with last found maximum and minimum
        // back from second FFT Range:
        // Max - Min = Noise; Max = Signal
        // Max - Min = Peak height = x
        // User entered a portion as threshold: threshold * x = peakThreshold
        // Result peak: Max - Min > peakThreshold
        public static void FindPeak(double[] fftX,
                                    double[] fftY,
                                    double   fftXStart,
                                    double   fftXEnd,
                                    double   peakLevelInPercent,
                                    double   snRatioLowerLimit,
                                    out bool   peakOutsideOfSearchRange,
                                    out List<double> listPeakX,
                                    out List<double> listSignal,
                                    out List<double> listSnRatioInDb,
                                    out double   noise,
                                    out List<bool> listUsedAreaFormulaForPeak)
        {
            int max = fftX.Length;
            fftXStart = fftXStart == 0.0
                    ? fftX[0]
                    : Math.Max(fftX[0], Math.Min(fftXStart, fftX[max - 1]));
            fftXEnd = fftXEnd == 0.0
                    ? fftX[max - 1]
                    : Math.Max(fftX[0], Math.Min(fftXEnd, fftX[max - 1]));
            if (fftXStart > fftXEnd) Swap(ref fftXStart, ref fftXEnd);

            // One pass finds the global minimum and maximum over all bins, ignoring the search
            // range. maxIndex changes only when a value raises the running maximum and is also a
            // local peak, so it ends at the last index meeting both conditions.
            double maxY = double.MinValue;
            double minY = double.MaxValue;
            int maxIndex = -1; // max index found based on range start and end (considers only max search)
            for (int i = 0; i < max; i++)
            {
                if (fftY[i] < minY)
                    minY = fftY[i];
                if (fftY[i] > maxY)
                {
                    maxY = fftY[i];
                    if (IsLocalPeak(fftY, max, i, true))
                        maxIndex = i;
                }
            }


            // Here the flag means that the local peak found this way lies outside the search
            // range; it stays false when none was found.
            peakOutsideOfSearchRange = maxIndex >= 0 && (fftX[maxIndex] < fftXStart || fftX[maxIndex] > fftXEnd);
            // The percentage is taken of the full spread, e.g. maxY 200, minY 0 and 3 % give a
            // threshold of 6.
            double peakThreshold = peakLevelInPercent;
            peakThreshold *= (maxY - minY) / 100;

            // Turning points are collected only within the range, then at most three maxima that
            // stand out by the threshold are kept, ordered by index.
            var allMinMax = GetAllMinMaxPeaks(fftX, fftY, fftXStart, fftXEnd);
            var peakIndex = GetSelectedPeaks(allMinMax, peakThreshold, true).Select(x => x.Index).ToList();

            // A copy, so that the out-of-range index can be added for the noise calculation
            // without being evaluated as a peak below.
            var listPeakIndex = peakIndex.ToList();
            if (peakOutsideOfSearchRange)
                listPeakIndex.Add(maxIndex);
            noise = CalcNoise(fftY, listPeakIndex);

            listPeakX = new List<double>();
            listSignal = new List<double>();
            listSnRatioInDb = new List<double>();

            listUsedAreaFormulaForPeak = new List<bool>();
            // Each selected peak gets its own position refinement, signal and SNR against the one
            // shared noise value. The four lists stay index-aligned, one entry per peak, and are
            // empty when no peak was selected.
            foreach (var index in peakIndex)
            {
                double peakX;
                var usedAreaForm = UseAreaCentreFormula(fftY, index, noise, snRatioLowerLimit);
                if (usedAreaForm)
                    CorrectPeakWithAreaCentre(out peakX, fftX, fftY, index);
                else
                    CorrectPeakWithGaussFit(out peakX, fftX, fftY, index);
                listPeakX.Add(peakX);
                double signal = CalcSignal(fftY, index, allMinMax);
                listSignal.Add(signal);
                double snRatioInDb = CalcSnRatioInDb(signal, noise);
                listSnRatioInDb.Add(snRatioInDb);
                listUsedAreaFormulaForPeak.Add(usedAreaForm);
            }
        }

        /// <summary>
        /// used for simple peak detection (not a method for end user)<br/>
        /// can implement orther algorithms
        /// </summary>
        public static List<Peak> GetSelectedPeaks(List<Peak> listPeakIndex, double threshold, bool searchMax)
        {
            var result = new List<Peak>();
            // Fewer than three turning points cannot hold a peak with neighbours on both sides, so
            // the result is empty.
            if (listPeakIndex?.Count < 3)
                return result;

            int nRunCount = 0;
            do
            {
                // Only inner entries are tested, so in a list that alternates as GetAllMinMaxPeaks
                // builds it, each candidate has an opposite-kind neighbour on both sides.
                for (int i = 1;
                        i < listPeakIndex.Count - 1;
                        i++)
                {
                    if (listPeakIndex[i].IsMax != searchMax) continue; // drop all other values
                    bool bIsHighPeak = false;
                    bool bIsSharePeak = false;
                    if (searchMax)
                    {
                        // Walks left over minima, two entries at a time, while the drop from the
                        // candidate to entry j is below the threshold. It stops at a higher
                        // maximum at j - 1, or where j - 1 is itself a clear peak rising by the
                        // threshold over both its neighbours, so a small bump cannot borrow a
                        // valley lying beyond a real peak.
                        int j = i - 1;
                        while (listPeakIndex[i].Value - listPeakIndex[j].Value < threshold
                            && j - 2 >= 0)
                        {
                            if (listPeakIndex[i].Value < listPeakIndex[j - 1].Value
                             || listPeakIndex[j - 1].Value - listPeakIndex[j].Value >= threshold 
                             && listPeakIndex[j - 1].Value - listPeakIndex[j - 2].Value >= threshold)
                                break;
                            j -= 2; // also backward
                        }
                        // The left side qualifies when the minimum where the walk stopped lies at
                        // least threshold below the candidate.
                        bIsHighPeak = listPeakIndex[i].Value - listPeakIndex[j].Value >= threshold;

                        // Mirror walk to the right; k + 2 must stay inside the list.
                        int k = i + 1;
                        while (listPeakIndex[i].Value - listPeakIndex[k].Value < threshold
                            && k + 2 < listPeakIndex.Count)
                        {
                            if (listPeakIndex[i].Value < listPeakIndex[k + 1].Value 
                             || listPeakIndex[k + 1].Value - listPeakIndex[k].Value >= threshold
                             && listPeakIndex[k + 1].Value - listPeakIndex[k + 2].Value >= threshold) 
                                break;
                            k += 2; // forward
                        }
                        // E.g. turning points 0, 10, 8, 9, 0 (min, max, min, max, min) with
                        // threshold 5: the 10 passes on its left. For the 9, the left walk stops
                        // at once because 10 is higher, giving only 9 - 8 = 1, but the right
                        // minimum 0 gives 9, so it passes too.
                        bIsSharePeak = listPeakIndex[i].Value - listPeakIndex[k].Value >= threshold;
                    }
                    else
                    {
                        // The minimum branch mirrors the maximum branch with every difference
                        // reversed; it runs when searchMax is false.
                        int j = i - 1;
                        while (listPeakIndex[j].Value - listPeakIndex[i].Value < threshold 
                            && j - 2 >= 0)
                        {
                            if (listPeakIndex[i].Value > listPeakIndex[j - 1].Value 
                             || listPeakIndex[j].Value - listPeakIndex[j - 1].Value >= threshold 
                             && listPeakIndex[j - 2].Value - listPeakIndex[j - 1].Value >= threshold) 
                                break;
                            j -= 2; // also backward
                        }
                        bIsHighPeak = listPeakIndex[j].Value - listPeakIndex[i].Value >= threshold;

                        int k = i + 1;
                        while (listPeakIndex[k].Value - listPeakIndex[i].Value < threshold
                            && k + 2 < listPeakIndex.Count)
                        {
                            if (listPeakIndex[i].Value > listPeakIndex[k + 1].Value 
                             || listPeakIndex[k].Value - listPeakIndex[k + 1].Value >= threshold 
                             && listPeakIndex[k + 2].Value - listPeakIndex[k + 1].Value >= threshold)
                                break;
                            k += 2; // forward
                        }
                        bIsSharePeak = listPeakIndex[k].Value - listPeakIndex[i].Value >= threshold;
                    }

                    // One qualifying side is enough to keep the candidate.
                    if (bIsHighPeak || bIsSharePeak)
                        result.Add(listPeakIndex[i]);
                }

                // if no peaks found then lower threshold
                nRunCount++;
                // When no peak is found, the threshold is halved and the scan repeated, at most
                // three runs in all: the full, half and quarter threshold. Any found peak ends the
                // loop.
                threshold /= 2.0; // halve values
            } while (result.Count < 1 // no peaks found
                  && nRunCount < 3); // max three times

            // only 3 biggest peaks ...
            return result
                   .OrderByDescending(x => x.Value)
                   .Take(3)
                   .OrderBy(x => x.Index)
                   .ToList();
        }

        /// <summary>
        /// used for extended peak detection (not a method for end user)<br/>
        /// can implement other algorithms
        /// </summary>
        public static List<Peak> GetAllMinMaxPeaks(double[] dataX, double[] dataY, double startX, double endX)
        {
            // Builds an alternating list of turning points (minimum, maximum, minimum and so on)
            // for the bins whose X lies in startX..endX, plus both end points. Steps that change Y
            // by less than 1e-05 count as flat and are skipped, except at the last in-range bin.
            int max = dataX.Length;
            var result = new List<Peak>();

            Peak lastMinMax = null;
            for (int i = 1;
                    i < max;
                    i++)
            {
                // Out-of-range bins are skipped; the comparison with i - 1 still uses the previous
                // bin, which may lie just before startX.
                if (dataX[i] < startX)
                    continue;
                if (dataX[i] > endX)
                    continue;

                int j = i + 1;
                // isEnd marks the last in-range bin once a first entry exists; it forces even a
                // flat step to be handled so that the final point is added.
                bool isEnd = lastMinMax != null
                          && (j >= max || dataX[j] < startX || dataX[j] > endX);
                if (Math.Abs(dataY[i] - dataY[i - 1]) < 1e-05 && !isEnd)
                    continue;

                if (lastMinMax == null)
                {
                    // The first entry is the point before the first non-flat step: a maximum if Y
                    // falls after it, otherwise a minimum.
                    lastMinMax = new Peak
                    {
                        Index = i - 1,
                        IsMax = dataY[i] < dataY[i - 1],
                        X = dataX[i - 1],
                        Value = dataY[i - 1]
                    };
                    result.Add(lastMinMax);
                    continue;
                }

                bool isMax = dataY[i] > dataY[i - 1];
                // Both halves test the same thing: whether the slope has turned since the last
                // turning point, e.g. rising again after a maximum, which makes i - 1 the next
                // turning point of the opposite kind.
                bool isOk = isMax == lastMinMax.IsMax || !isMax == !lastMinMax.IsMax;
                if (!isOk && !isEnd)
                    continue;

                if (isOk)
                {
                    var newData = new Peak { Index = i - 1, IsMax = !lastMinMax.IsMax, X = dataX[i - 1], Value = dataY[i - 1] };
                    // On a flat top or bottom the index moves back to the plateau middle, while X
                    // and Value stay those of i - 1. E.g. for Y = 1, 3, 3, 3, 2 the maximum is
                    // found at i = 4, n walks back to 1, and Index becomes 3 - (3 - 1) / 2 = 2.
                    int n = i-1;
                    while (n > 0 && Math.Abs(dataY[n] - dataY[n - 1]) < 1e-05)
                        n--;

                    newData.Index -= (i - 1 - n) / 2;
                    lastMinMax = newData;
                    result.Add(lastMinMax);
                }

                if (!isEnd)
                    continue;

                // At the last in-range bin the end point itself is added as the opposite kind; in
                // the example above it is the minimum 2 at index 4, giving three entries.
                lastMinMax = new Peak { Index = i, IsMax = !lastMinMax.IsMax, X = dataX[i], Value = dataY[i] };
                result.Add(lastMinMax);
            }

            // Two entries or fewer hold no inner turning point, so an empty list is returned,
            // which GetSelectedPeaks also treats as no peaks.
            if (result.Count <= 2)
                return new List<Peak>();

            return result;
        }

        /// <summary>
        /// used for extended peak detection (not a method for end user)<br/>
        /// can implement other algorithms
        /// </summary>
        public static double CalcSignal(double[] fftY, int peakIndex, List<Peak> listMinMax = null)
        {
            // Signal is the raw FFT magnitude at the peak bin; a negative index, as for no peak,
            // or an index at or past the end gives 0.
            if (peakIndex < 0 || peakIndex >= fftY?.Length)
                return 0;

            return fftY[peakIndex];
        }

        /// <summary>
        /// Average of fftY ignorring near neighbour of found peak
        /// </summary>
        private static double CalcNoise(double[] fftY, List<int> listPeakIndexes)
        {
            double noise = 0;
            int noiseCount = 0;
            for (int i = 0;
                    i < fftY?.Length;
                    i++)
            {
                // Bins within three of any listed index are left out; e.g. 100 bins with one peak
                // at 50 average the 93 bins outside 47..53.
                if (listPeakIndexes.Any(peakIndex => (peakIndex - 3 <= i && i <= peakIndex + 3)))
                    continue;

                noise += fftY[i];
                noiseCount++;
            }

            // When every bin is excluded, 10000 is returned instead of dividing by zero.
            if (noiseCount <= 0)
                return 10000;

            return noise / noiseCount;
        }

        /// <summary>
        /// Calculate SNR in dB
        /// </summary>
        public static double CalcSnRatioInDb(double signal, double noise)
        {
            // Amplitude ratio in decibels, 20·log10: a signal of 100 over noise of 1 gives 40 dB,
            // equal values give 0 dB, and a signal of 0 gives negative infinity.
            return 20 * Math.Log10(signal / noise);
        }

        /// <summary>
        /// decide to use area centre formula
        /// </summary>
        private static bool UseAreaCentreFormula(double[] fOrigY, int peakIndex, double noise, double snRatioLowerLimit)
        {
            // area centre formula is used only if both flanks are ok
            if (!IsFlankOk(fOrigY, peakIndex, noise, snRatioLowerLimit, true))
                return false;

            // The left flank is checked first; the right flank is checked only if the left one
            // passes.
            return IsFlankOk(fOrigY, peakIndex, noise, snRatioLowerLimit, false);
        }

        /// <summary>
        /// Is specific range ok for using area centre formula
        /// </summary>
        private static bool IsFlankOk(double[] fOrigY, int peakIndex, double noise, double snRatioLowerLimit, bool left)
        {
            int halfFormulaSize = ValueNumbForAreaCentre / 2;

            int max = fOrigY.Length;
            // The peak needs three bins on both sides; any nearer to an end and the area formula
            // is refused.
            if (peakIndex - halfFormulaSize < 0 || peakIndex + halfFormulaSize >= max) return false;

            // Walks outward from the peak, with x2 as the previous, inner bin. A bin higher than
            // its inner neighbour with an SNR at or above the limit means the flank rises again,
            // so the flank fails; smaller rises are tolerated as noise. E.g. with noise 1 and a
            // limit of 10 dB, a rise to 2 (6 dB) is tolerated, but a rise to 5 (14 dB) is not.
            int x2 = peakIndex;
            for (int i = 1; i <= halfFormulaSize; i++)
            {
                int j = peakIndex + (left ? -i : i);
                if (CalcSnRatioInDb(fOrigY[j], noise) >= snRatioLowerLimit
                 && fOrigY[j] > fOrigY[x2])
                    return false;
                x2 = j;
            }
            return true;
        }

        /// <summary>
        /// Gauss function for the adjacent points:<br/>
        /// https://de.wikipedia.org/wiki/Gaußsche_Normalverteilung<br/>
        /// function parameters:<br/>
        /// sigma = sqrt(var)<br/>
        /// var = (x2-x0)^2/(2.0*ln(y0/y2))<br/>
        /// µ = x1+(x2-x0)^2*ln(y2/y0)/(4.0*ln((y0*y2)/(y1*y1)))<br/>
        /// </summary>
        private static void CorrectPeakWithGaussFit(out double fPeakX,
                                                    double[] fOrigX,
                                                    double[] fOrigY,
                                                    int      peakIndex)
        {
            // Starts at the bin position and shifts it to the vertex of a Gaussian through the
            // peak and its two neighbours; the result is left unshifted when the peak or its right
            // neighbour is near zero.
            fPeakX = fOrigX[peakIndex];

            // nothing to do ...
            if (peakIndex <= 0
             || Math.Abs(fOrigY[peakIndex + 1]) < 1e-05
             || Math.Abs(fOrigY[peakIndex]) < 1e-05)
                return;

            // The shift is (x₊ − x₋)·ln(y₋/y₊) / (4·ln(y₋·y₊/y₀²)). E.g. spacing 1 with y₋ = 0.5,
            // y₀ = 1 and y₊ = 0.8 gives 2·(−0.470) / (4·(−0.916)) ≈ +0.257, toward the larger
            // neighbour, while equal neighbours give no shift. Both callers pass indices below the
            // last bin, so peakIndex + 1 exists.
            var a = (fOrigX[peakIndex + 1] - fOrigX[peakIndex - 1])
                  * Math.Log(fOrigY[peakIndex - 1] / fOrigY[peakIndex + 1]);
            a /= 4.0 * Math.Log(fOrigY[peakIndex - 1] * fOrigY[peakIndex + 1] / (fOrigY[peakIndex] * fOrigY[peakIndex]));
            fPeakX += a;
        }

        /// <summary>
        /// Area centre of the squared values around the peak <br/>
        /// (minimum of the range subtracted before squaring)
        /// </summary>
        private static void CorrectPeakWithAreaCentre(out double fPeakX,
                                                      double[] fOrigX,
                                                      double[] fOrigY,
                                                      int      peakIndex)
        {
            fPeakX = fOrigX[peakIndex];

            // range check
            int max = fOrigY.Length;
            int halfFormulaSize = ValueNumbForAreaCentre / 2;
            // Needs three bins on each side, as IsFlankOk already required; otherwise the bin
            // position is kept.
            if (peakIndex - halfFormulaSize < 0 || peakIndex + halfFormulaSize >= max) return;
            double[] requiredYData = new double[ValueNumbForAreaCentre];

            Array.Copy(fOrigY, peakIndex - halfFormulaSize, requiredYData, 0, ValueNumbForAreaCentre);

            // Subtracting the window minimum sets the lowest bin to zero, and the squaring that
            // follows weights high bins strongly, so the centre follows the top of the peak.
            double minY = requiredYData.Min();

            double fSumProducts = 0.0;
            double fSumOfFunctionValues = 0.0;
            var startIndex = peakIndex - halfFormulaSize;
            for (int i = 0; i < ValueNumbForAreaCentre; i++)
            {
                // define axes with y0 = 0.0 (subtract minimum)
                requiredYData[i] -= minY;
                // square the value
                requiredYData[i] *= requiredYData[i];

                // startIndex walks the same seven bins in fOrigX, pairing each weight with its X.
                fSumProducts += requiredYData[i] * fOrigX[startIndex];
                fSumOfFunctionValues += requiredYData[i];
                startIndex++;
            }

            // Weighted mean of X; e.g. Y = 0, 1, 4, 9, 4, 1, 0 gives weights 0, 1, 16, 81, 16, 1,
            // 0 and returns the middle X. If all seven Y are equal, every weight is 0 and the
            // result is NaN.
            fPeakX = fSumProducts / fSumOfFunctionValues;
        }

        /// <summary>
        /// Correction using parable through 3 or four points with highest value
        /// </summary>
        /// <param name="fPeakX">new x for max</param>
        /// <param name="fPeakY">new y for max</param>
        /// <param name="fOrigX">x data</param>
        /// <param name="fOrigY">y data</param>
        /// <param name="start">point where correction starts</param>
        /// <param name="parableWith4Points">true for 4 points, false for 3 points</param>
        public static void CorrectPeakWithParabel(out double fPeakX,
                                                  out double fPeakY,
                                                  double[] fOrigX,
                                                  double[] fOrigY,
                                                  int      start,
                                                  bool   parableWith4Points)
        {
            // Bildung der Steigung m und y-Achsenabschnitt b der Parabel
            // daraus Bildung von der Null-Stellen der Parabel-Ableitung
            // f(x) = 4.0*a*x + b = 0 => x = b / (-4.0*a) ---> für x den MaxIndex nehmen
            // siehe auch Lagrange-Interpolationspolynom

            fPeakX = fOrigX[start + 1];
            // The defaults are the point at start + 1, returned unchanged when the curvature term
            // below is zero.
            fPeakY = fOrigY[start + 1];

            if (start < 0) return;

            double topLeft, topRight;
            // For three points the vertex lies (y2 − y0) / (4·(2y1 − y0 − y2)) times (x2 − x0)
            // away from x1. E.g. x = 0, 1, 2 with y = 1, 3, 2 gives 1/12, so x ≈ 1.1667 and y = 3
            // + 1·(1/12)/2 ≈ 3.0417, the exact vertex of the parabola through those points.
            if (!parableWith4Points)
            {
                // parable through 3 points
                topRight = 2 * fOrigY[start + 1];
                topRight -= fOrigY[start + 0];
                topRight -= fOrigY[start + 2];
                // Zero curvature, e.g. three points on a straight line, leaves the defaults.
                if (topRight != 0.0)
                {
                    topRight *= 4;
                    topLeft = fOrigY[start + 2];
                    topLeft -= fOrigY[start + 0];
                    topLeft /= topRight;

                    topRight = fOrigX[start + 2];
                    topRight -= fOrigX[start + 0];
                    topRight *= topLeft;
                    topRight += fOrigX[start + 1];
                    fPeakX = topRight;

                    topRight = fOrigY[start + 2];
                    topRight -= fOrigY[start + 0];
                    topRight *= topLeft;
                    topRight /= 2;
                    topRight += fOrigY[start + 1];
                    fPeakY = topRight;
                }
            }
            else
            {
                // correction using 4 points
                topRight = fOrigY[start + 0];
                topRight += fOrigY[start + 3];
                topRight -= fOrigY[start + 1];
                topRight -= fOrigY[start + 2];
                // This is zero when y0 + y3 equals y1 + y2, e.g. for four points on a line, and
                // the defaults then stay.
                if (topRight != 0.0)
                {
                    // For four points, X is the midpoint of x1 and x2 plus a shift from the outer
                    // and inner differences, and Y starts from the midpoint value (9(y1 + y2) − y0
                    // − y3) / 16. E.g. the symmetric y = 1, 3, 3, 1 gives no shift and Y = 52 / 16
                    // = 3.25.
                    topRight *= 5;

                    topLeft = fOrigY[start + 0];
                    topLeft -= fOrigY[start + 3];
                    topLeft *= 3;
                    topLeft += fOrigY[start + 1];
                    topLeft -= fOrigY[start + 2];
                    var diffY = topLeft / 20;
                    topLeft /= topRight;

                    topRight = fOrigX[start + 2];
                    topRight -= fOrigX[start + 1];
                    topRight *= topLeft;
                    topRight += (fOrigX[start + 1] + fOrigX[start + 2]) / 2.0;
                    fPeakX = topRight;

                    topRight = fOrigY[start + 1];
                    topRight += fOrigY[start + 2];
                    topRight *= 9;
                    topRight -= fOrigY[start + 0];
                    topRight -= fOrigY[start + 3];
                    topRight /= 16;
                    topRight -= diffY * topLeft;
                    fPeakY = topRight;
                }
            }
        }

        /// <summary>
        /// is Peak in Data?
        /// </summary>
        public static bool IsLocalPeak(double[] fValues, int nValues, int nIndex2Check, bool bMax)
        {
            // End points never count, since one side would be missing.
            if (nIndex2Check <= 0)
                return false;
            if (nIndex2Check >= nValues - 1)
                return false;

            int nIndex;
            var fLocalVal = fValues[nIndex2Check];
            // Steps right past equal values until a strictly lower one (for a maximum) confirms
            // the peak or a higher one rejects it; the left side is checked the same way. E.g. for
            // Y = 1, 3, 3, 2, both index 1 and index 2 count as maxima, so every point of a flat
            // top qualifies.
            for (nIndex = nIndex2Check + 1;
                    nIndex < nValues;
                    nIndex++)
            {
                if (bMax)
                {
                    if (fValues[nIndex] > fLocalVal)
                        return false;
                    if (fValues[nIndex] < fLocalVal)
                        break;
                }
                else
                {
                    if (fValues[nIndex] < fLocalVal)
                        return false;
                    if (fValues[nIndex] > fLocalVal)
                        break;
                }
            }

            // Running off the end without finding a lower value means the flat part reaches the
            // border, and that is not treated as a peak.
            if (nIndex >= nValues)
                return false;

            for (nIndex = nIndex2Check - 1;
                    nIndex >= 0;
                    nIndex--)
            {
                if (bMax)
                {
                    if (fValues[nIndex] > fLocalVal)
                        return false;
                    if (fValues[nIndex] < fLocalVal)
                        break;
                }
                else
                {
                    if (fValues[nIndex] < fLocalVal)
                        return false;
                    if (fValues[nIndex] > fLocalVal)
                        break;
                }
            }

            if (nIndex < 0)
                return false;

            return true;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// read material file
        /// </summary>
        private static void ReadMaterialFile(TextReader reader,
                                             out double[] waveLengths,
                                             out double[] realN)
        {
            /* retrieve number of ri entries and store in counter array */
            /*
            56
            0.190000001 1.43824422 0
            0.193000004 1.43262076 0
            ....
            */
            var listWaveLengthN = new Dictionary<double, double>();
            string line;
            // Skips blank and header lines; a line counts as data only when its trimmed first
            // character is a digit, so a line starting with a sign or a dot is skipped as header.
            do
                line = reader.ReadLine();
            while (line != null
                && (string.IsNullOrWhiteSpace(line)
                 || !char.IsDigit(line.Trim(), 0)));
            if(line == null)
                throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_Data_Error");

            string[] parts = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
            int riLength = -1;
            // A single token is the optional entry count, allowed from 2 to 5000. With two or more
            // tokens the line is already data, and no count limits the reading.
            if (parts.Length == 1)
            {
                //first line is optional (only count of entries)
                if (!int.TryParse(parts[0], out riLength))
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_NumberRi_Error");
                if (riLength < 2 || riLength > 5000)
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_NumberRi_Error");

                do
                    line = reader.ReadLine();
                while (line != null
                    && string.IsNullOrWhiteSpace(line));
                if(line == null)
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_Data_Error");
            }

            // Reads until end of file or until riLength wavelengths are stored. Commas become dots
            // so both decimal styles parse with the invariant culture; e.g. "0,19;1,43" gives 190
            // nm with n 1.43. Only the first two fields are used, so the trailing 0 in the sample
            // above is ignored.
            do
            {
                parts = line.Replace(',', '.').Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if(parts.Length < 2)
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_RiParsing_Error");
                // A repeated wavelength makes Dictionary.Add throw. Wavelengths in µm are stored
                // in nm, as in the yml readers.
                listWaveLengthN.Add(
                    1000.0 * double.Parse(parts[0], CultureInfo.InvariantCulture),
                    double.Parse(parts[1], CultureInfo.InvariantCulture));
                
                do
                    line = reader.ReadLine();
                while (line != null
                    && string.IsNullOrWhiteSpace(line));
            } while (line != null
                  && (riLength == -1 || listWaveLengthN.Count < riLength));

            // The keys go through Sort and each n is looked up by its key, so every wavelength
            // stays paired with its n whatever the file order.
            waveLengths = listWaveLengthN.Keys.Sort().ToArray();
            realN = new double[waveLengths.Length];
            for (int i = 0; i < waveLengths.Length; i++)
                realN[i] = listWaveLengthN[waveLengths[i]];
        }
        
        /// <summary>
        /// read yml file
        /// </summary>
        private static void ReadYmlFile(TextReader reader,
                                        out double[]    waveLengths,
                                        out double[]    realN)
        {
            var listWaveLengthN = new Dictionary<double, double>();

            string line = reader.ReadLine();
            // Everything before a line that trims to exactly "DATA:" is skipped; a file without
            // such a line is rejected.
            while (line != null)
            {
                line = line.Trim();
                if (line.CompareTo("DATA:") == 0)
                    break;
                line = reader.ReadLine();
            }
            if(line == null)
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_Data_Error");

            line = reader.ReadLine();
            while (line != null
                && (string.IsNullOrWhiteSpace(line)
                 || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if(line == null)
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");
            line = line.Trim();
            // The first non-comment line after DATA: must declare the type, e.g. "- type: formula
            // 2"; the text after "formula" is parsed as the formula number, here 2.
            if (!line.StartsWith("- type:"))
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");
            if (line.Contains("formula"))
                EvaluateFormula(
                    int.Parse(line.Substring(line.IndexOf("formula") + "formula".Length)), 
                    reader, 
                    listWaveLengthN);
            else if (line.Contains("tabulated n"))
                EvaluateTableN(reader, listWaveLengthN);
            else
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");

            // Same pairing as in the material reader, with the wavelengths in nm.
            waveLengths = listWaveLengthN.Keys.Sort().ToArray();
            realN = new double[waveLengths.Length];
            for (int i = 0; i < waveLengths.Length; i++)
                realN[i] = listWaveLengthN[waveLengths[i]];
        }

        /// <summary>
        /// evaluate yml formula data type
        /// </summary>
        private static void EvaluateFormula(int formulaType,
                                            TextReader reader,
                                            Dictionary<double, double> dict)
        {
            // read range
            string line = reader.ReadLine();
            while (line != null
                && (string.IsNullOrWhiteSpace(line)
                 || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if(line == null) 
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");

            line = line.Trim();
            // Either key is accepted, e.g. "wavelength_range: 0.21 2.5" or "range: 0.21 2.5", and
            // both values are in µm.
            string find = "range:";
            if (!line.StartsWith(find))
            {
                find = "wavelength_range:";
            }
            if (!line.StartsWith(find))
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");
            line = line.Substring(find.Length);
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");
            double lambdaStartUm = double.Parse(parts[0], CultureInfo.InvariantCulture);
            double lambdaEndUm = double.Parse(parts[1], CultureInfo.InvariantCulture);

            // read coefficients
            line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line)
                 || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if (line == null) 
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingCoefficients_Error");

            line = line.Trim();
            find = "coefficients:";
            if (!line.StartsWith(find)) 
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingCoefficients_Error");
            line = line.Substring(find.Length);
            // The coefficients are space- or tab-separated on the same line as their key.
            var coefficients = CheckCoefficients(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries),
                                                 formulaType);

            //https://refractiveindex.info/database/data/formula.ini
            CalcFormula(formulaType, coefficients, lambdaStartUm, lambdaEndUm, dict);
        }

        /// <summary>
        /// Sizes the coefficient array by formula type: 17 for types 1 to 4, 11 for 5 and 6, 6 for
        /// 7 and 9, and 4 for 8; other types are rejected. Listed values fill from index 0 and any
        /// not listed stay 0, so CalcFormula can index the full array.
        /// </summary>
        private static double[] CheckCoefficients(string[] parts,
                                                  int formulaType)
        {
            int arrayLength = 0;
            switch (formulaType)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    arrayLength = 17;
                    break;
                case 5:
                case 6:
                    arrayLength = 11;
                    break;
                case 7:
                case 9:
                    arrayLength = 6;
                    break;
                case 8:
                    arrayLength = 4;
                    break;
                default:
                    break;
            }

            if (arrayLength <= 0)
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_UnknownFormulaType_Error");

            var aC = new double[arrayLength];
            for (int i = 0; i < parts.Length; i++)
                aC[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);

            return aC;
        }

        /// <summary>
        /// Calc formula for coefficients
        /// </summary>
        private static void CalcFormula(int formulaType, double[] coefficients, double start, double end, Dictionary<double, double> dict)
        {
            if (start > end)
                Swap(ref start, ref end);
            var uStart = Math.Ceiling(start * 1000.0);
            // Samples the formula on whole nanometres from ceil(start·1000) to floor(end·1000),
            // capped at 3000 nm, and the + 0.1 makes the upper end inclusive. E.g. a range of
            // 0.2105 to 0.5 µm gives 211 to 500 nm, which is 290 entries.
            for (double lambdaNm = uStart,
                        lambdaMaxNm = Math.Min(3000.0, Math.Floor(end * 1000.0));
                    lambdaNm < lambdaMaxNm + 0.1;
                    lambdaNm++)
            {
                // The formulas work in µm, e.g. 500 nm becomes 0.5.
                double lambdaUm = lambdaNm / 1000.0;
                double lambdaUmPow2, w, fNValue = 0.0;
                switch (formulaType)
                {
                    // Type 1 is the Sellmeier form n² = 1 + c0 + Σ c(2i+1)·λ²/(λ² − c(2i+2)²) over
                    // eight terms; terms whose coefficients are zero add nothing.
                    case 1:
                        fNValue = coefficients[0] + 1.0;
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        for (var i=0;
                                i<=7;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] * lambdaUmPow2 /
                                       (lambdaUmPow2 - coefficients[2 + 2 * i] * coefficients[2 + 2 * i]);
                        }

                        fNValue = Math.Sqrt(fNValue);
                        break;
                    // Type 2 is the same sum with the pole coefficient not squared.
                    case 2:
                        fNValue = coefficients[0] + 1.0;
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        for (var i=0;
                                i<=7;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] * lambdaUmPow2 /
                                       (lambdaUmPow2 - coefficients[2 + 2 * i]);
                        }

                        fNValue = Math.Sqrt(fNValue);
                        break;
                    // Types 3 and 4 sum power terms c·λ^p for n², and type 4 replaces the first
                    // two of them with rational terms.
                    case 3:
                        fNValue = coefficients[0];
                        for (var i=0;
                                i<=7;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] * Math.Pow(lambdaUm, coefficients[2 + 2 * i]);
                        }

                        fNValue = Math.Sqrt(fNValue);
                        break;
                    case 4:
                        fNValue = coefficients[0];
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        fNValue += coefficients[1] * Math.Pow(lambdaUm, coefficients[2]) 
                                / (lambdaUmPow2 - Math.Pow(coefficients[3], coefficients[4]));
                        fNValue += coefficients[5] * Math.Pow(lambdaUm, coefficients[6])
                                / (lambdaUmPow2 - Math.Pow(coefficients[7], coefficients[8]));
                        for (int i=4;
                                i<=7;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] * Math.Pow(lambdaUm, coefficients[2 + 2 * i]);
                        }

                        fNValue = Math.Sqrt(fNValue);
                        break;
                    // Types 5 and 6 give n directly, with no square root: type 5 as a power
                    // series, type 6 as 1 + c0 + Σ c/(c' − 1/λ²).
                    case 5:
                        fNValue = coefficients[0];
                        for (var i=0;
                                i<=4;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] * Math.Pow(lambdaUm, coefficients[2 + 2 * i]);
                        }

                        break;
                    case 6:
                        fNValue = coefficients[0] + 1.0;
                        w = 1.0 / (lambdaUm * lambdaUm);
                        for (var i=0;
                                i<=4;
                                i++)
                        {
                            fNValue += coefficients[1 + 2 * i] / (coefficients[2 + 2 * i] - w);
                        }

                        break;
                    // Type 7 is a polynomial in λ² plus two terms in 1/(λ² − 0.028).
                    case 7:
                        fNValue = coefficients[0];
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        w = 1.0 / (lambdaUmPow2 - 0.028);
                        fNValue += coefficients[1] * w;
                        fNValue += coefficients[2] * w * w;
                        fNValue += coefficients[3] * lambdaUmPow2;
                        fNValue += coefficients[4] * lambdaUmPow2 * lambdaUmPow2;
                        fNValue += coefficients[5] * lambdaUmPow2 * lambdaUmPow2 * lambdaUmPow2;
                        break;
                    // Type 8 builds w and solves the Lorentz–Lorenz relation w = (n² − 1)/(n² + 2)
                    // for n, giving n² = (2w + 1)/(1 − w).
                    case 8:
                        w = coefficients[0];
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        w += coefficients[1] * lambdaUmPow2 / (lambdaUmPow2 - coefficients[2]);
                        w += coefficients[3] * lambdaUmPow2;
                        fNValue = (2.0 * w + 1.0) / (1.0 - w);
                        fNValue = Math.Sqrt(fNValue);
                        break;
                    case 9:
                        fNValue = coefficients[0];
                        lambdaUmPow2 = lambdaUm * lambdaUm;
                        w = lambdaUm - coefficients[4];
                        fNValue += coefficients[1] / (lambdaUmPow2 - coefficients[2]);
                        fNValue += coefficients[3] * w / (w * w + coefficients[5]);
                        fNValue = Math.Sqrt(fNValue);
                        break;
                }

                // Square roots of negative values give NaN, and those wavelengths are left out of
                // the table.
                if (double.IsNaN(fNValue)) continue;
                dict.Add(lambdaNm, fNValue);
            }
        }

        /// <summary>
        /// evaluate yml tabulated n data type
        /// </summary>
        private static void EvaluateTableN(TextReader reader, Dictionary<double, double> dict)
        {
            //tabulated n
            //data: |
            //0.25       1.84
        
            string line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line)
                 || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }

            if (line == null) 
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingTabulatedData_Error");

            line = line.Trim();
            // The table must follow a "data: |" line, with rows such as "0.25 1.84" giving the
            // wavelength in µm and then n.
            if (!line.StartsWith("data: |")) 
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingTabulatedData_Error");

            var dataList = new List<string[]>();
            do
            {
                line = reader.ReadLine();
                while (line != null && (string.IsNullOrWhiteSpace(line)
                     || line.Trim().StartsWith("#")))
                {
                    line = reader.ReadLine();
                }

                if (line != null)
                {
                    // Indentation is read before trimming: table rows are indented, while an
                    // unindented line starts another section.
                    var topLevel = !char.IsWhiteSpace(line[0]);
                    line = line.Trim();
                    // A line starting with "-" ends the table. After SPECS: or any other
                    // unindented top-level section, lines are skipped up to the next "-".
                    if (line.StartsWith("-"))
                        line = null;
                    else if (line == "SPECS:" || topLevel)
                    {
                        // Skips to the next raw line starting with "-" or to end of file; either
                        // way line becomes null and the outer loop ends, so no rows after SPECS:
                        // are read.
                        while(line != null)
                        {
                            line = reader.ReadLine();
                            if (line != null 
                             && line.StartsWith("-")) 
                                line = null;
                        }
                    }
                    else
                    {
                        // Columns beyond the first two are kept here but not used.
                        var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length < 2)
                            throw new CalculationException("Product_Calculation_CalrefenFFT_YML_RiParsing_Error");
                        dataList.Add(parts);
                    }
                }
            } while (line != null);

            //https://refractiveindex.info/
            foreach (var grp in dataList.ToLookup(x => double.Parse(x[0], CultureInfo.InvariantCulture),
                                                  x => double.Parse(x[1], CultureInfo.InvariantCulture)))
            {
                // Rows with the same wavelength are averaged and stored in nm; e.g. 0.25 1.84 and
                // 0.25 1.86 become 250 nm with n 1.85.
                dict.Add(1000.0 * grp.Key, grp.Average());
            }
        }


        /// <summary>
        /// Exchanges two values; used to put range bounds in order.
        /// </summary>
        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        #endregion
    }
}
