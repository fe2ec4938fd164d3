/*
 * Estimates peak positions, stored as Thickness, from a measured spectrum by Fourier analysis.
 * CalcFft first cuts InputX/InputY down to the InputXStart..InputXEnd window and interpolates a
 * refractive index onto it. It then maps each x to 1000·n·cos(θ)/x, with θ from Snell's law, and
 * resamples onto an equidistant power-of-two grid. The signal may be differentiated, windowed and
 * centred before the magnitude of a radix-2 FFT is taken; one of two FindPeak overloads then
 * locates one or several maxima in FftXStart..FftXEnd, refines their positions and rates them
 * against the mean noise level. Refractive index tables are read from a plain wavelength/index
 * file or a YAML file with tabulated data or dispersion formulas. Inputs and results live in
 * properties, so InputX must be set before the range setters run and CalcFft must run before its
 * results are read.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Compensation;
using CALREFEN.Math.Derivation;

#endregion

namespace CALREFEN.Math.Film.FFT
{
    /// <summary>
    /// Holds one spectrum with its settings and results; only CalcFft and EvaluateFftRange change
    /// the result properties, while the static peak and file helpers work on arrays passed in.
    /// </summary>
    public class CalrefenFft
    {
        /// <summary>
        /// One extremum found by GetAllMinMaxPeaks; consecutive entries in its list alternate
        /// between maxima and minima.
        /// </summary>
        public class Peak
        {
            /// <summary>
            /// X and Value are copied from the data sample at the time of detection; Index may
            /// later be moved to the centre of a plateau.
            /// </summary>
            public double X;

            public double Value;

            public int  Index;

            /// <summary>
            /// True for a maximum, false for a minimum; GetSelectedPeaks compares it with its
            /// searchMax argument.
            /// </summary>
            public bool IsMax;

            /// <summary>
            /// Formats X and Value with three decimals for diagnostic output.
            /// </summary>
            public string ToString()
            {
                return $"index: {this.Index}, x: {this.X:F3}, y: {this.Value:F3}, max: {this.IsMax}";
            }
        }
        
        /// <summary>
        /// Backing fields for the clamped window properties; they always lie between the first and
        /// last InputX value.
        /// </summary>
        private double _inputXStart;

        private double _inputXEnd;

        /// <summary>
        /// Width of the sample window used by the area-centre refinement; integer division makes
        /// its half width 3, so the window spans the peak and three samples on each side.
        /// </summary>
        private const int ValueNumbForAreaCentre = 7;

        /// <summary>
        /// Measured abscissa, ascending or descending; CalcLinearizedX divides by each value, so
        /// every x in the window must be nonzero. The arrays are kept by reference, not copied.
        /// </summary>
        public double[] InputX { get; private set; }

        public double[] InputY { get; private set; }

        /// <summary>
        /// Refractive index table (x in the same unit as InputX, n as value) that
        /// AdaptRefractiveIndex interpolates onto the measured x values.
        /// </summary>
        public double[] RefractiveIndexX { get; private set; }

        public double[] RefractiveIndexY { get; private set; }

        /// <summary>
        /// Angle in degrees; CalcFft and EvaluateFftRange convert it to radians before applying
        /// Snell's law.
        /// </summary>
        public double AlphaInGrad { get; private set; }

        public double InputXStart 
        { 
            get { return _inputXStart; }
            // Clamps the value into the span of InputX whatever its direction: with InputX running
            // 400…800, 300 becomes 400; with 800…400, 900 becomes 800. It reads InputX, so InputX
            // must be assigned first, and start may end up above end, which ShrinkInputRange sorts
            // out by swapping.
            set 
            {
                int idxEnd = this.InputX.Length - 1;
                if(this.InputX[0] <= this.InputX[idxEnd])
                {
                    _inputXStart = System.Math.Max(this.InputX[0], System.Math.Min(this.InputX[idxEnd], value));
                }else
                {
                    _inputXStart = System.Math.Max(this.InputX[idxEnd], System.Math.Min(this.InputX[0], value)); 
                }
            }
        }

        public double InputXEnd 
        { 
            get { return _inputXEnd; }
            // Clamped exactly like InputXStart; it is not ordered against the start here.
            set 
            {
                int idxEnd = this.InputX.Length - 1;
                if (this.InputX[0] <= this.InputX[idxEnd])
                {
                    _inputXEnd = System.Math.Max(this.InputX[0], System.Math.Min(this.InputX[idxEnd], value));
                }else
                {
                    _inputXEnd = System.Math.Max(this.InputX[idxEnd], System.Math.Min(this.InputX[0], value)); 
                }
            }
        }

        /// <summary>
        /// Search window on the FftX axis; a value of 0 makes FindPeak use the first or last FftX
        /// value instead.
        /// </summary>
        public double FftXStart { get; set; }

        public double FftXEnd { get; set; }

        /// <summary>
        /// Number of extra doublings CalcFftNumber applies after rounding up to a power of two,
        /// stopping once 4096 is reached.
        /// </summary>
        public int FftNumberMultiplier { get; set; }

        public bool ApplyFirstDerivative { get; set; }

        public bool ApplyApodisation { get; set; }

        public bool ApplyOffsetCorrection { get; set; }

        /// <summary>
        /// Chooses between the single-peak and the multi-peak FindPeak overload in CalcFft.
        /// </summary>
        public bool MultiplePeaks { get; set; }

        /// <summary>
        /// Percentage of the FFT magnitude span (maximum minus minimum) that a maximum must rise
        /// above its neighbouring minima to be kept in multi-peak mode.
        /// </summary>
        public double PeakLevelInPercent { get; set; }

        /// <summary>
        /// Refined FftX positions of the found peaks; in single-peak mode one value, NaN when no
        /// peak lies in the search window.
        /// </summary>
        public double[] Thickness { get; private set; }

        public double[] FftX { get; private set; }

        public double[] FftY { get; private set; }

        /// <summary>
        /// One entry per Thickness entry, in the same order, all measured against the same Noise.
        /// </summary>
        public double[] SignalNoiseRatioInDb { get; private set; }

        /// <summary>
        /// Set when the highest local maximum of the whole FFT lies outside the search window.
        /// </summary>
        public bool OtherPeakOutsideOfSearchRange { get; private set; }

        /// <summary>
        /// Mean FFT magnitude over all bins farther than three bins from every excluded peak.
        /// </summary>
        public double Noise { get; private set; }

        #region Construction

        /// <summary>
        /// Validates the inputs, substitutes a constant index of 1.0 when no refractive index table
        /// is given, and sets the default processing options.
        /// </summary>
        public CalrefenFft(double[] inputX, double[] inputY, double[] refractiveIndexX, double[] refractiveIndexY, double alphaInGrad)
        {
            if (inputX.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(inputX));
            }
            if (inputY.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(inputY));
            }
            // Both arrays are read with the same indexes, so their lengths must match.
            if (inputX.Length != inputY.Length)
            {
                throw new ArgumentException(nameof(inputY));
            }
            this.InputX = inputX;
            this.InputY = inputY;

            // The substitute table holds one point at the first input x, the same one-point form
            // AdaptRefractiveIndex builds when it collapses a flat two-point table.
            if (refractiveIndexX.IsNullOrEmpty())
            {
                refractiveIndexX = new[] { inputX[0] };
            }
            if (refractiveIndexY.IsNullOrEmpty())
            {
                refractiveIndexY = new[] { 1.0 };
            }
            if (refractiveIndexX.Length != refractiveIndexY.Length)
            {
                throw new ArgumentException(nameof(refractiveIndexY));
            }
            this.RefractiveIndexX = refractiveIndexX;
            this.RefractiveIndexY = refractiveIndexY;

            this.AlphaInGrad    = alphaInGrad;
            // Must come after InputX is assigned, because the setters index into InputX; together
            // these select the whole input range.
            this.InputXStart    = this.InputX[0];
            this.InputXEnd      = this.InputX[this.InputX.Length - 1];
            // FftXStart and FftXEnd stay 0, which FindPeak reads as the full FFT range;
            // PeakLevelInPercent only matters when MultiplePeaks is set.
            this.FftNumberMultiplier = 2;
            this.PeakLevelInPercent   = 10.0;
            
            this.ApplyFirstDerivative = true;
            this.ApplyOffsetCorrection = true;
            this.ApplyApodisation = true;
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Runs the whole pipeline and overwrites FftX, FftY, Thickness, SignalNoiseRatioInDb,
        /// Noise and OtherPeakOutsideOfSearchRange; each step depends on the array the previous
        /// step produced.
        /// </summary>
        public void CalcFft()
        {
            // The reduced arrays are the inputs themselves when the window covers everything, so
            // the later steps must not write into them.
            ShrinkInputRange(this.InputX, this.InputY, this.InputXStart, this.InputXEnd,
                             out double[] reducedInputX, out double[] reducedInputY);

            // Yields n for each reduced x and throws when the index table does not cover the
            // window.
            double[] adaptedN = AdaptRefractiveIndex(reducedInputX, this.RefractiveIndexX, this.RefractiveIndexY);
            // Internal angle per sample from sin θ = sin α / n; for α = 30° and n = 1.5, sin θ =
            // 0.5/1.5 ≈ 0.333, so θ ≈ 0.340 rad.
            double[] anglesInRad = CalcAnglesInRad(adaptedN, (this.AlphaInGrad * System.Math.PI / 180));

            // For x = 500, n = 1.5 and θ = 0 this gives 1000·1.5·1/500 = 3.0; an ascending x range
            // gives a descending result, which CalcInterpolation accepts.
            double[] morphedX = CalcLinearizedX(reducedInputX, adaptedN, anglesInRad);

            // With 300 samples and multiplier 2: round up to 512, then double twice to 2048.
            int fftNumber = CalcFftNumber(reducedInputX.Length, this.FftNumberMultiplier);

            // Resamples onto an equidistant grid of fftNumber points; interpX comes back as the
            // frequency axis, and xStep is the spacing of the grid before that conversion.
            CalcInterpolation(out double[] interpX, out double[] interpY, out double xStep, fftNumber, morphedX, reducedInputY);

            // The order matters: the derivative works on the raw resampled signal, the window then
            // tapers it, and the mean is removed last so that the windowed signal has zero
            // average.
            if (this.ApplyFirstDerivative)
            {
                CalcDerivative(ref interpY, xStep);
            }
            
            if (this.ApplyApodisation)
            {
                CalcApodisation(ref interpY);
            }

            if (this.ApplyOffsetCorrection)
            {
                CalcFftOffset(ref interpY);
            }

            Complex[] compValues = new Complex[interpY.Length];
            for (int i = 0; i < interpY.Length; i++)
            {
                compValues[i] = new Complex(interpY[i], 0.0);
            }
            // Transforms in place; Radix2Forward needs a power-of-two length, which CalcFftNumber
            // provides.
            Fourier.Radix2Forward(compValues, FourierOptions.AsymmetricScaling);

            // Only the first half of the spectrum is used, as the input is real.
            int fftSampleCount = interpX.Length / 2;
            this.FftX = new double[fftSampleCount];
            this.FftY = new double[fftSampleCount];
            // Copying from index 1 drops the zero-frequency bin, so FftX[k] and FftY[k] belong to
            // bin k+1; for N = 2048, 1024 values cover bins 1 to 1024.
            Array.Copy(interpX, 1, this.FftX, 0, fftSampleCount);
            for (int i = 1; i <= fftSampleCount; ++i)
            {
                this.FftY[i - 1] = compValues[i].Magnitude;
            }

            bool peakOutsideOfSearchRange;
            if (this.MultiplePeaks)
            {
                FindPeak(this.FftX, this.FftY, this.FftXStart, this.FftXEnd, this.PeakLevelInPercent, out peakOutsideOfSearchRange, out List<double> peakInfoListX, out List<double> peakInfoListSnRatio, out double noise);
                this.Thickness = peakInfoListX.ToArray();
                this.SignalNoiseRatioInDb = peakInfoListSnRatio.ToArray();
                this.Noise = noise;
            }
            else
            {
                // Single-peak mode stores its one result as one-element arrays so callers read
                // both modes the same way.
                FindPeak(this.FftX, this.FftY, this.FftXStart, this.FftXEnd, out peakOutsideOfSearchRange, out double thickness, out double snRatioInDb, out double noise);
                this.Thickness = new[] { thickness };
                this.SignalNoiseRatioInDb = new[] { snRatioInDb };
                this.Noise = noise;
            }
            // Comes from whichever overload ran.
            this.OtherPeakOutsideOfSearchRange = peakOutsideOfSearchRange;
        }

        /// <summary>
        /// Builds only the frequency axis FftX for the current window, index table and angle, so a
        /// caller can see which FftX range CalcFft would produce; FftY and the peak results are
        /// left untouched.
        /// </summary>
        public void EvaluateFftRange()
        {
            ShrinkInputRange(this.InputX, null, this.InputXStart, this.InputXEnd,
                             out double[] reducedInputX, out double[] reducedInputY);

            // ShrinkInputRange returns a null Y when given a null Y, so a zero array stands in for
            // the spline; only the grid spacing matters here.
            if (reducedInputY == null)
            {
                reducedInputY = new double[reducedInputX.Length];
            }

            double[] adaptedN = AdaptRefractiveIndex(reducedInputX, this.RefractiveIndexX, this.RefractiveIndexY);
            double[] anglesInRad = CalcAnglesInRad(adaptedN, (this.AlphaInGrad * System.Math.PI / 180));

            double[] morphedX = CalcLinearizedX(reducedInputX, adaptedN, anglesInRad);
            int fftNumber = CalcFftNumber(reducedInputX.Length, this.FftNumberMultiplier);
            
            CalcInterpolation(out double[] interpX, out double[] interpY, out double xStep, fftNumber, morphedX, reducedInputY);

            // No derivative, window or transform is needed, as the axis depends only on the grid
            // spacing and the point count.
            int fftSampleCount = interpX.Length / 2;
            this.FftX = new double[fftSampleCount];
            Array.Copy(interpX, this.FftX, fftSampleCount);
        }

        #endregion

        #region Refractive index

        /// <summary>
        /// Chooses the reader by file extension, compared without regard to case; anything other
        /// than .yml is parsed as a plain wavelength/index table.
        /// </summary>
        public static void ReadRefractiveIndexFile(string path, out double[] waveLengths, out double[] realN)
        {
            using var reader = File.OpenText(path);
            if (string.Compare(Path.GetExtension(path), ".yml", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ReadYmlFile(reader, out waveLengths, out realN);
            }
            else
            { 
                ReadMaterialFile(reader, out waveLengths, out realN);
            }
        }

        /// <summary>
        /// Same as the path overload but for in-memory data; here the .yml match is case-sensitive
        /// and a missing name selects the plain-table reader.
        /// </summary>
        public static void ReadRefractiveIndexFile(CALREFEN.Common.Data.NamedByteData file, out double[] waveLengths, out double[] realN)
        {
            using var reader = new StreamReader(file.GetStream());
            if (file.Name != null && file.Name.EndsWith(".yml"))
            {
                ReadYmlFile(reader, out waveLengths, out realN);
            }
            else
            { 
                ReadMaterialFile(reader, out waveLengths, out realN);
            }
        }

        #endregion

        #region Data preparation

        /// <summary>
        /// Returns the contiguous run of samples whose x lies inside the window. For ascending x =
        /// 400, 410, …, 800 with start 415 and end 705, the first x ≥ 415 is 420 (index 2) and the
        /// last x ≤ 705 is 700 (index 30), giving 29 samples.
        /// </summary>
        private static void ShrinkInputRange(double[] inputX, double[] inputY, double inputXStart, double inputXEnd,
                                             out double[] reducedInputX, out double[] reducedInputY)
        { 
            // The start index begins at the last sample and the stop index at 0, so they keep
            // these values only if no sample qualifies.
            int idxEnd = inputX.Length - 1;
            int idxStart = idxEnd;
            int idxStop = 0;
            if(inputX[0] <= inputX[idxEnd])
            {
                // Ascending data needs start ≤ end for the two scans below.
                if(inputXStart > inputXEnd)
                {
                    Swap(ref inputXStart, ref inputXEnd);
                }
                for (int i = 0; i <= idxEnd; ++i)
                {
                    if(inputX[i] >= inputXStart)
                    {
                        idxStart = System.Math.Max(0, i);
                        break;
                    } 
                }

                for (int i = idxEnd; i >= 0; --i)
                {
                    if (inputX[i] <= inputXEnd)
                    { 
                        idxStop = System.Math.Min(idxEnd, i);
                        break;
                    }
                }
            }
            else
            {
                // Descending data needs start ≥ end, so the first scan finds the first x at or
                // below the larger bound.
                if(inputXStart < inputXEnd)
                {
                    Swap(ref inputXStart, ref inputXEnd);
                }
                for (int i = 0; i <= idxEnd; ++i)
                { 
                    if(inputX[i] <= inputXStart)
                    {
                        idxStart = System.Math.Max(0, i);
                        break;
                    } 
                }
                for (int i = idxEnd; i >= 0; --i)
                {
                    if (inputX[i] >= inputXEnd)
                    { 
                        idxStop = System.Math.Min(idxEnd, i);
                        break;
                    }
                }
            }

            
            // When the window covers all samples, the original arrays are returned rather than
            // copies.
            if(idxStart == 0 && idxStop == idxEnd)
            {
                reducedInputX = inputX;
                reducedInputY = inputY;
                return;
            }

            // With no sample inside the window count is at most zero; a negative count makes the
            // allocation throw an OverflowException.
            int count = idxStop - idxStart + 1;

            reducedInputX = new double[count];
            Array.Copy(inputX, idxStart, reducedInputX, 0, count);

            if (inputY != null)
            { 
                reducedInputY = new double[count];
                Array.Copy(inputY, idxStart, reducedInputY, 0, count);
            }
            else
            {
                reducedInputY = null;
            }
        }

        /// <summary>
        /// Interpolates the index table onto destX with a cubic spline and returns one n per destX
        /// value.
        /// </summary>
        private static double[] AdaptRefractiveIndex(double[] destX, double[] srcX, double[] srcY)
        {
            double[] adaptedN = new double[destX.Length];

            if (srcX.Length == 2 && System.Math.Abs(srcY[0] - srcY[1]) < 1E-5)
            {
                // a linear function has equal start and end points
                // the calculation algorithm (cub. spline) does not work with only two points
                // since the points are virtual ones, we switch here to constant index data
                srcX = new[] { srcX[0] };
                srcY = new[] { srcY[0] };
            }
            // The spline reports through idxStart and idxEnd which part of destX it filled;
            // anything other than the full span raises a CalculationException that carries the
            // first and last x of both tables.
            AdaptSpectrumToTargetLambdas.CubicSplineFree(destX, adaptedN, srcX, srcY, true, out int idxStart, out int idxEnd);
            if (idxStart != 0 || idxEnd != destX.Length - 1)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_RefractiveRangeMismatch_Error {0} {1} {2} {3}", srcX[0], srcX[srcX.Length - 1], 
                                               destX[0], destX[destX.Length - 1]);
            }
            return adaptedN;
        }

        /// <summary>
        /// Applies Snell's law per sample, returning the angle whose sine is sin α / n.
        /// </summary>
        private static double[] CalcAnglesInRad(double[] adaptedRefractiveIndexY, double alphaInRad)
        {
            double refAngleSine = System.Math.Sin(alphaInRad);

            double[] anglesInRad = new double[adaptedRefractiveIndexY.Length];
            for (int i = 0; i < anglesInRad.Length; ++i)
            {
                anglesInRad[i] = System.Math.Asin(refAngleSine / adaptedRefractiveIndexY[i]);
                // Asin gives NaN when sin α / n leaves −1..1, for example n = 0.5 at α = 90°; the
                // exception reports the angle and the index range.
                if (double.IsNaN(anglesInRad[i]))
                {
                    throw new CalculationException("Product_Calculation_CalrefenFFT_CalcAnglesInRad_Error {0} {1} {2}", alphaInRad,
                                                   adaptedRefractiveIndexY.Min(), adaptedRefractiveIndexY.Max());
                }
            }
            return anglesInRad;
        }

        /// <summary>
        /// Maps each x to 1000·n·cos θ / x, the variable on which CalcInterpolation builds its
        /// equidistant grid.
        /// </summary>
        private static double[] CalcLinearizedX(double[] inputX, double[] refractiveIndexY, double[] anglesInRad)
        {
            double[] linearizedX = new double[inputX.Length];
            for (int i = 0; i < linearizedX.Length; ++i)
            {
                linearizedX[i] = 1000.0 * refractiveIndexY[i] * System.Math.Cos(anglesInRad[i]) / inputX[i];
            }
            return linearizedX;
        }

        /// <summary>
        /// Rounds srcNumber up to a power of two, then doubles it up to multiplier times while it
        /// is below 4096. 300 with multiplier 2 gives 512, 1024, 2048; 3000 gives 4096 with no
        /// extra doubling; 5000 gives 8192, since the cap only limits the extra doublings.
        /// </summary>
        private static int CalcFftNumber(int srcNumber, int multiplier)
        {
            int destNumber = 1;
            while (srcNumber > destNumber)
            {
                destNumber *= 2;
            }
            // The loop body is empty: each pass doubles destNumber in the increment, and the pass
            // stops once it reaches 4096 or multiplier passes are done.
            for (int i = 0; i < multiplier && destNumber < 4096; destNumber *= 2, ++i);
            return destNumber;
        }

        /// <summary>
        /// Resamples srcY onto destNumber equidistant points spanning the smaller to the larger end
        /// of srcX, then replaces destX with the matching FFT frequency axis.
        /// </summary>
        private static void CalcInterpolation(out double[] destX, out double[] destY, out double xStep, int destNumber, double[] srcX, double[] srcY)
        {
            double xMin = srcX[0];
            double xMax = srcX[srcX.Length - 1];
            if (xMin > xMax)
            { 
                Swap(ref xMin, ref xMax);
            }
            // Dividing by destNumber − 1 makes the grid include both ends: a span of 2.0 on 1024
            // points gives 2/1023 ≈ 0.001955.
            xStep      = (xMax - xMin) / (destNumber - 1);
            destX      = new double[destNumber];
            destY      = new double[destNumber];

            // The grid is built by repeated addition, so the last point can differ from xMax by
            // rounding.
            for(int i = 0; i < destNumber; ++i)
            {
                destX[i] = xMin;
                xMin += xStep;
            }

            AdaptSpectrumToTargetLambdas.CubicSplineFree(destX, destY, srcX, srcY, false,
                                                         out int idxStart, out int idxEnd);

            // convert x to frequency for FFT
            xMin = 0.0;
            // Bin k sits at k/(2·xStep·N); with the numbers above the spacing is
            // 1/(2·0.001955·1024) ≈ 0.2498. The factor 2 halves the spacing that 1/(xStep·N) alone
            // would give.
            double frequencyFactor = 1.0 / (2 * xStep * destNumber);

            for (int i = 0; i < destNumber; ++i)
            {
                destX[i] = xMin;
                xMin += frequencyFactor;
            }
        }

        /// <summary>
        /// Replaces the values with their smoothed first derivative, dividing each result by xStep
        /// so it refers to the spacing of the grid.
        /// </summary>
        private static void CalcDerivative(ref double[] values, double xStep)
        {
            double[] derivedValues = SmoothDerivate.Calculate(values, DerivationMode.FirstDerivative, 3);
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = derivedValues[i] / xStep;
            }
        }

        /// <summary>
        /// Multiplies sample i by sin²(π·i/N); for N = 4 the factors are 0, 0.5, 1, 0.5. The first
        /// sample is always zeroed, and the taper brings the end close to zero without reaching it.
        /// </summary>
        private static void CalcApodisation(ref double[] values)
        {
            double apodfactor = System.Math.PI / values.Length;
            for (int i = 0; i < values.Length; ++i)
            {
                double apodisation = System.Math.Sin(apodfactor * i);
                values[i] *= (apodisation * apodisation);
            }
        }

        /// <summary>
        /// Subtracts the mean so the values sum to zero, which removes the constant part before the
        /// transform.
        /// </summary>
        private static void CalcFftOffset(ref double[] values)
        {
            double offset = values.Sum();
            offset /= values.Length;
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] -= offset;
            }
        }

        #endregion

        #region peak calculation
        /// <summary>
        /// Finds the highest local maximum inside the search window, refines its position, and
        /// rates it against the noise level. peakX stays NaN when the window holds no local
        /// maximum.
        /// </summary>
        public static void FindPeak(double[] fftX, double[] fftY, double fftXStart, double fftXEnd, out bool peakOutsideOfSearchRange, out double peakX,
                                    out double snRatioInDb, out double noise)
        {
            peakX = double.NaN;

            int fftCount = fftX.Length;

            // A zero bound means the edge of the axis; any other bound is clamped into the axis
            // range, so out-of-range windows shrink rather than fail.
            fftXStart = (fftXStart == 0) ? fftX[0] : System.Math.Max(fftX[0], System.Math.Min(fftXStart, fftX[fftCount - 1]));
            fftXEnd = (fftXEnd == 0) ? fftX[fftCount - 1] : System.Math.Max(fftX[0], System.Math.Min(fftXEnd, fftX[fftCount - 1]));

            if (fftXStart > fftXEnd)
            {
                Swap(ref fftXStart, ref fftXEnd);
            }

            // Starting at 0 means only maxima with positive magnitude are counted, and the first
            // of several equal maxima is kept.
            double maxPeakY = 0.0;
            double maxAbsPeakY = 0.0;
            int peakIndex = -1;
            int absPeakIndex = -1;
            for (int i = 0; i < fftCount; ++i)
            {
                // IsLocalPeak rejects the first and last bin and counts every sample of a flat top
                // as a peak.
                if (IsLocalPeak(fftY, fftCount, i, true))
                {
                    if (fftY[i] > maxAbsPeakY)
                    {
                        maxAbsPeakY    = fftY[i];
                        absPeakIndex = i;
                    }
                    if (fftY[i] > maxPeakY && fftXStart <= fftX[i] && fftX[i] <= fftXEnd)
                    {
                        maxPeakY = fftY[i];
                        peakIndex = i;
                    }
                }
            }

            // Uses the area centre when the three bins on each side fall steadily away from the
            // peak, and otherwise the three-point Gauss formula.
            if (peakIndex >= 0)
            {
                if (UseAreaCentreFormula(fftY, peakIndex))
                {
                    // SF+
                    CorrectPeakWithAreaCentre(out peakX, fftX, fftY, peakIndex);
                }
                else
                {
                    // SF classic
                    CorrectPeakWithGaussFit(out peakX, fftX, fftY, peakIndex);
                }
            }

            // True when the strongest local maximum overall is not the one chosen in the window,
            // including when the window has none but the spectrum does; false when neither exists.
            peakOutsideOfSearchRange = (absPeakIndex != peakIndex);
            // With peakIndex = −1 the excluded zone in CalcNoise covers bins 0 to 2.
            List<int> excludedPeakIndexes = new List<int> { peakIndex };
            if (peakOutsideOfSearchRange)
            {
                excludedPeakIndexes.Add(absPeakIndex);
            }

            noise = CalcNoise(fftY, excludedPeakIndexes);
            // With peakIndex = −1 the signal becomes the mean of bins 0 to 2, as CalcSignal clips
            // its window at 0.
            double signal = CalcSignal(fftY, peakIndex);
            snRatioInDb = CalcSnRatioInDb(signal, noise);
        }


        /// <summary>
        /// Multi-peak search: lists alternating extrema inside the window, keeps the maxima that
        /// rise above their neighbouring minima by the percentage threshold, refines each one, and
        /// rates all of them against one common noise level.
        /// </summary>
        public static void FindPeak(double[] fftX, double[] fftY, double fftXStart, double fftXEnd, double peakLevelInPercent, out bool peakOutsideOfSearchRange, out List<double> listPeakX, out List<double> listSnRatioInDb, out double noise)
        {
            int fftCount = fftX.Length;

            // Bounds are handled as in the single-peak overload, except that zero is detected with
            // an epsilon test.
            fftXStart = (System.Math.Abs(fftXStart) < double.Epsilon) ? fftX[0] : System.Math.Max(fftX[0], System.Math.Min(fftXStart, fftX[fftCount - 1]));
            fftXEnd = (System.Math.Abs(fftXEnd) < double.Epsilon) ? fftX[fftCount - 1] : System.Math.Max(fftX[0], System.Math.Min(fftXEnd, fftX[fftCount - 1]));

            if (fftXStart > fftXEnd)
            {
                Swap(ref fftXStart, ref fftXEnd);
            }

            // Scans the whole axis for the overall minimum and maximum magnitude, which set the
            // threshold scale.
            double maxAbsPeakY = double.MinValue;
            double minAbsPeakY = double.MaxValue;
            int absPeakIndex = -1;
            for (int i = 0; i < fftCount; ++i)
            {
                if (fftY[i] < minAbsPeakY)
                {
                    minAbsPeakY = fftY[i];
                }
                if (fftY[i] > maxAbsPeakY)
                {
                    maxAbsPeakY = fftY[i];
                    // The index moves only when a new running maximum is also a local peak, so a
                    // maximum on the first or last bin leaves absPeakIndex at an earlier peak
                    // while still setting maxAbsPeakY.
                    if (IsLocalPeak(fftY, fftCount, i, true))
                    {
                        absPeakIndex = i;
                    }
                }
            }

            // Unlike the single-peak overload, this depends only on where the strongest peak lies,
            // not on which peaks were selected.
            peakOutsideOfSearchRange = absPeakIndex >= 0 && ((fftX[absPeakIndex] < fftXStart) || (fftX[absPeakIndex] > fftXEnd));


            // For a span of 50 − 2 = 48 and 10 percent, the threshold is 4.8.
            double peakThreshold = peakLevelInPercent;
            peakThreshold *= (maxAbsPeakY - minAbsPeakY) / 100;
            // GetAllMinMaxPeaks lists the alternating extrema inside the window, GetSelectedPeaks
            // keeps the maxima that clear the threshold, and only their indexes are used
            // afterwards.
            List<int> listSelPeakIndex = GetSelectedPeaks(GetAllMinMaxPeaks(fftX, fftY, fftXStart, fftXEnd), peakThreshold, true).Select(x => x.Index).ToList();

            // All selected peaks, plus the strongest peak when it lies outside the window, are
            // kept out of the noise average.
            List<int> excludedPeakIndexes = listSelPeakIndex.ToList();
            if (peakOutsideOfSearchRange)
            {
                excludedPeakIndexes.Add(absPeakIndex);
            }
            noise = CalcNoise(fftY, excludedPeakIndexes);

            listPeakX = new List<double>();
            listSnRatioInDb = new List<double>();
            // Each selected peak is refined with the same area-centre or Gauss choice as in
            // single-peak mode and gets its own signal over a common noise.
            foreach (int peakIndex in listSelPeakIndex)
            {
                if (UseAreaCentreFormula(fftY, peakIndex))
                {
                    // SF+
                    CorrectPeakWithAreaCentre(out double X, fftX, fftY, peakIndex);
                    listPeakX.Add(X);
                }
                else
                {
                    // SF classic
                    CorrectPeakWithGaussFit(out double X, fftX, fftY, peakIndex);
                    listPeakX.Add(X);
                }
                double signal = CalcSignal(fftY, peakIndex);
                double snRatioInDb = CalcSnRatioInDb(signal, noise);
                listSnRatioInDb.Add(snRatioInDb);
            }

        }

        /// <summary>
        /// Walks an alternating extremum list and keeps each interior entry of the wanted kind that
        /// stands at least threshold above (for minima, below) the opposite extrema on both sides.
        /// The first and last entries are never selected, and a list shorter than 3 gives an empty
        /// result.
        /// </summary>
        public static List<Peak> GetSelectedPeaks(List<Peak> listPeakIndex, double threshold, bool searchMax)
        {
            var listSelPeaks = new List<Peak>();
            if ((listPeakIndex?.Count ?? 0) < 3)
            {
                return listSelPeaks;
            }

            // Example with threshold 5 on min 0, max 10, min 8, max 9, min 1: max 10 rises 10
            // above its left minimum; to the right, 10 − 8 = 2 is too small, so the walk moves to
            // min 1 and passes with 9. Max 9 fails, because its left walk meets the higher max 10
            // and stops at min 8.
            for (int i = 1; i < listPeakIndex.Count - 1; i++)
            {
                if (listPeakIndex[i].IsMax == searchMax)
                {
                    // left side
                    if (searchMax)
                    {
                        int leftIndex = i - 1;
                        // Steps of two keep leftIndex on opposite extrema, passing over
                        // intermediate maxima that are too shallow to separate this peak from
                        // lower ground further out.
                        while ((listPeakIndex[i].Value - listPeakIndex[leftIndex].Value) < threshold && leftIndex - 2 >= 0)
                        {
                            // The walk stops at a higher maximum, or at a maximum that itself
                            // stands threshold above both of its minima, since that one counts as
                            // a separate peak.
                            if (listPeakIndex[i].Value < listPeakIndex[leftIndex - 1].Value ||
                                ((listPeakIndex[leftIndex - 1].Value - listPeakIndex[leftIndex].Value) >= threshold && (listPeakIndex[leftIndex - 1].Value - listPeakIndex[leftIndex - 2].Value) >= threshold))
                            {
                                break;
                            }
                            leftIndex -= 2;
                        }

                        // Rejected unless the minimum reached lies at least threshold below the
                        // peak.
                        if ((listPeakIndex[i].Value - listPeakIndex[leftIndex].Value) < threshold)
                        {
                            continue;
                        }

                        // right side
                        int rightIndex = i + 1;
                        // Mirror of the left walk, bounded so that rightIndex + 2 stays inside the
                        // list.
                        while ((listPeakIndex[i].Value - listPeakIndex[rightIndex].Value) < threshold && rightIndex + 2 < listPeakIndex.Count)
                        {
                            if (listPeakIndex[i].Value < listPeakIndex[rightIndex + 1].Value ||
                                ((listPeakIndex[rightIndex + 1].Value - listPeakIndex[rightIndex].Value) >= threshold && (listPeakIndex[rightIndex + 1].Value - listPeakIndex[rightIndex + 2].Value) >= threshold))
                            {
                                break;
                            }
                            rightIndex += 2;
                        }

                        if ((listPeakIndex[i].Value - listPeakIndex[rightIndex].Value) < threshold)
                        {
                            continue;
                        }
                    }
                    else //searchMax == false
                    {
                        // left side
                        int leftIndex = i - 1;
                        // Minimum mode mirrors the maximum branch, with all differences taken as
                        // neighbour minus candidate.
                        while ((listPeakIndex[leftIndex].Value - listPeakIndex[i].Value) < threshold && leftIndex - 2 >= 0)
                        {
                            if (listPeakIndex[i].Value > listPeakIndex[leftIndex - 1].Value ||
                                ((listPeakIndex[leftIndex].Value - listPeakIndex[leftIndex - 1].Value) >= threshold && (listPeakIndex[leftIndex - 2].Value - listPeakIndex[leftIndex - 1].Value) >= threshold))
                            {
                                break;
                            }
                            leftIndex -= 2;
                        }

                        if ((listPeakIndex[leftIndex].Value - listPeakIndex[i].Value) < threshold)
                        {
                            continue;
                        }

                        // right side
                        int rightIndex = i + 1;
                        while ((listPeakIndex[rightIndex].Value - listPeakIndex[i].Value) < threshold && rightIndex + 2 < listPeakIndex.Count)
                        {
                            if (listPeakIndex[i].Value > listPeakIndex[rightIndex + 1].Value ||
                                ((listPeakIndex[rightIndex].Value - listPeakIndex[rightIndex + 1].Value) >= threshold && (listPeakIndex[rightIndex + 2].Value - listPeakIndex[rightIndex + 1].Value) >= threshold))
                            {
                                break;
                            }
                            rightIndex += 2;
                        }

                        if ((listPeakIndex[rightIndex].Value - listPeakIndex[i].Value) < threshold)
                        {
                            continue;
                        }
                    }
                    // Reached only when both sides passed their threshold test.
                    listSelPeaks.Add(listPeakIndex[i]);

                }
            }
            return listSelPeaks;
        }
        /// <summary>
        /// Scans dataY inside startX..endX and records turning points as alternating Peak entries:
        /// the first changing step adds the sample before it as a starting extremum, each reversal
        /// of direction adds the sample before the reversal, and the last in-window sample closes
        /// the list. Fewer than three entries yield an empty list.
        /// </summary>
        public static List<Peak> GetAllMinMaxPeaks(double[] dataX, double[] dataY, double startX, double endX)
        {
            int dataCount = dataX.Length;
            var listPeak = new List<CalrefenFft.Peak>();
            Peak lastPeak = null;

            // Only sample i is tested against the window, so the sample before it, used as the
            // comparison partner, may lie just outside.
            for (int i = 1; i < dataCount; i++)
            {
                if (dataX[i] < startX || dataX[i] > endX)
                {
                    continue;
                }

                int nextIndex = i + 1;
                // True when sample i is the last one inside the window and at least one extremum
                // exists; it forces the closing entry even on a flat or unchanged step.
                bool lastInRange = lastPeak != null && (nextIndex >= dataCount || dataX[nextIndex] < startX || dataX[nextIndex] > endX);

                // Steps smaller than 1e-5 count as flat and neither start nor end an extremum.
                if (System.Math.Abs(dataY[i] - dataY[i - 1]) < 1e-5 && !lastInRange)
                {
                    continue;
                }

                // The opening entry is a maximum when the data falls right after it and a minimum
                // when it rises.
                if (lastPeak == null)
                {
                    lastPeak = new Peak { Index = i - 1, IsMax = dataY[i] < dataY[i - 1], X = dataX[i - 1], Value = dataY[i - 1] };
                    listPeak.Add(lastPeak);
                    continue;
                }

                // changeOnLine is true when the direction opposes what follows lastPeak: rising
                // after a maximum means a minimum was passed, falling after a minimum means a
                // maximum was passed. Its second clause is the same test negated on both sides.
                bool valueIsGreater = dataY[i] > dataY[i - 1];
                bool changeOnLine = (valueIsGreater == lastPeak.IsMax) || (!valueIsGreater == !lastPeak.IsMax);

                if (!changeOnLine && !lastInRange)
                {
                    continue;
                }

                if (changeOnLine)
                {
                    var newPeak = new Peak { Index = i - 1, IsMax = !lastPeak.IsMax, X = dataX[i - 1], Value = dataY[i - 1] };
                    var subIndex = i - 1;
                    // Walks back over a flat run ending at i − 1 to find where the plateau
                    // started.
                    while (subIndex > 0 && System.Math.Abs(dataY[subIndex] - dataY[subIndex - 1]) < 1e-5)
                    {
                        subIndex--;
                    }
                    // Moves Index to the middle of the plateau: for equal values at 5, 6 and 7
                    // with a rise at 8, subIndex stops at 5 and Index becomes 7 − 1 = 6, while X
                    // and Value keep those of sample 7.
                    newPeak.Index = newPeak.Index - ((i - 1 - subIndex) / 2);

                    lastPeak = newPeak;
                    listPeak.Add(lastPeak);
                }

                // The closing entry takes the kind opposite to the last one so the list keeps
                // alternating.
                if (lastInRange)
                {
                    lastPeak = new Peak { Index = i, IsMax = !lastPeak.IsMax, X = dataX[i], Value = dataY[i] };
                    listPeak.Add(lastPeak);
                }
            }

            // Two entries cannot bracket a peak, so such a list is treated as empty.
            if (listPeak.Count <= 2)
            {
                return new List<Peak>();
            }

            return listPeak;
        }

        /// <summary>
        /// Averages the magnitude over peakIndex ± 3, clipped to the array; a peak at bin 1 in a
        /// 10-bin array averages bins 0 to 4, five values.
        /// </summary>
        private static double CalcSignal(double[] fftY, int peakIndex)
        {
            if (peakIndex >= fftY?.Length)
            {
                return 0.0;
            }
            int start = System.Math.Max(peakIndex - 3, 0);
            int end = System.Math.Min(peakIndex + 3, fftY.Length - 1);
            double signal = 0.0;
            for (int i = start; i <= end; i++)
            {
                signal += fftY[i];
            }
            signal /= (end - start + 1);
            return signal;
        }

        /// <summary>
        /// Averages all bins farther than three bins from every listed index; with 20 bins and one
        /// peak at 10, bins 7 to 13 are left out and 13 bins are averaged.
        /// </summary>
        private static double CalcNoise(double[] fftY, List<int> listPeakIndexes)
        {
            double noise = 0.0;
            int noiseCount = 0;
            for (int i = 0; i < fftY?.Length; i++)
            {
                if (listPeakIndexes.Any(peakIndex => peakIndex - 3 <= i && i <= peakIndex + 3))
                {
                    continue;
                }
                noise += fftY[i];
                noiseCount += 1;
            }
            // When every bin is excluded, the fixed value 10000 is returned instead of dividing by
            // zero.
            if (noiseCount <= 0)
            {
                return 10000.0;
            }
            noise /= noiseCount;
            return noise;
        }

        /// <summary>
        /// Converts the amplitude ratio to decibels with 20·log10, so signal 100 over noise 1 gives
        /// 40 dB; a zero noise gives positive infinity and a zero signal negative infinity.
        /// </summary>
        private static double CalcSnRatioInDb(double signal, double noise)
        {
            double snRatio = 20.0 * System.Math.Log10(signal / noise);
            return snRatio;
        }

        /// <summary>
        /// Requires three bins on each side of the peak and values that do not rise moving outward
        /// from bin peak ± 1 to peak ± 3; the step between the peak and its direct neighbours is
        /// not tested.
        /// </summary>
        private static bool UseAreaCentreFormula(double[] fOrigY, int peakIndex)
        {
            int vicinityRange = CalrefenFft.ValueNumbForAreaCentre / 2;
            if (peakIndex - vicinityRange < 0 || peakIndex + vicinityRange >= fOrigY.Length)
            {
                return false;
            }

            for (int i = 1; i < vicinityRange; ++i)
            {
                if (fOrigY[peakIndex - (i + 1)] > fOrigY[peakIndex - i] ||
                     fOrigY[peakIndex + i] < fOrigY[peakIndex + (i + 1)])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Three-point Gauss interpolation: with unit spacing and y = 4, 10, 6, the numerator is
        /// 2·ln(4/6) ≈ −0.811 and the denominator 4·ln(24/100) ≈ −5.709, so the peak moves by
        /// +0.142 toward the larger neighbour.
        /// </summary>
        private static void CorrectPeakWithGaussFit(out double fPeakX, double[] fOrigX, double[] fOrigY, int peakIndex)
        {
            /*	Garcia-Valenzuela A, Sánchez-Pérez C. FFT-based dispersion analysis estimation	Applied Optics, Vol. 34, No. 28,	10 October 1995, p. 6553	*/
            /*		x_Peak = x_2 + [(x_3 - x_1)*ln(y_1/y_3)] / [4*ln(y_1*y_3/(y_2^2))]	*/

            fPeakX = fOrigX[peakIndex];

            // Keeps the raw bin position at index 0 and when the peak or its right neighbour is
            // near zero, where the logarithms would fail.
            if (peakIndex <= 0 || System.Math.Abs(fOrigY[peakIndex + 1]) < 1E-5 || System.Math.Abs(fOrigY[peakIndex]) < 1E-5)
            {
                return;
            }

            // The formula needs bins peakIndex − 1 and peakIndex + 1, so the peak must not be the
            // last bin.
            double numerator = (fOrigX[peakIndex + 1] - fOrigX[peakIndex - 1]) * System.Math.Log(fOrigY[peakIndex - 1] / fOrigY[peakIndex + 1]);
            double denominator = 4.0 * System.Math.Log((fOrigY[peakIndex - 1] * fOrigY[peakIndex + 1]) / (fOrigY[peakIndex] * fOrigY[peakIndex]));

            double frac = numerator / denominator;

            fPeakX += frac;
        }

        /// <summary>
        /// Refines the peak as the centroid of the seven bins around it, each weighted by the
        /// square of its height above the lowest of the seven. A symmetric neighbourhood returns
        /// exactly the bin position; if all seven are equal, both sums are zero and the result is
        /// NaN.
        /// </summary>
        private static void CorrectPeakWithAreaCentre(out double fPeakX, double[] fOrigX, double[] fOrigY, int peakIndex)
        {
            fPeakX = fOrigX[peakIndex];

            int vicinityRange = CalrefenFft.ValueNumbForAreaCentre / 2;
            if (peakIndex - vicinityRange < 0 || peakIndex + vicinityRange >= fOrigY.Length)
            {
                return;
            }

            // The seven values are copied so the baseline shift and squaring leave fOrigY
            // unchanged.
            double[] vicinity = new double[CalrefenFft.ValueNumbForAreaCentre];
            Array.Copy(fOrigY, peakIndex - vicinityRange, vicinity, 0, CalrefenFft.ValueNumbForAreaCentre);

            double minVal = vicinity.Min();
            double correction = 0.0;
            double factor = 0.0;

            // j runs over the same seven bins in fOrigY, pairing each weight with its x.
            for (int i = 0, j = peakIndex - vicinityRange; i < CalrefenFft.ValueNumbForAreaCentre; ++i, ++j)
            {
                vicinity[i] -= minVal;
                vicinity[i] *= vicinity[i];
                correction += vicinity[i] * fOrigX[j];
                factor += vicinity[i];
            }

            // The division normalises the weights, so the result is a weighted mean of the seven x
            // values.
            fPeakX = correction / factor;
        }

        private static void CorrectPeakWithParabel(out double fPeakX, out double fPeakY, double[] fOrigX, double[] fOrigY,
                                                   int start, bool parableWith4Points)
        {
            fPeakX = fOrigX[start + 1];
            fPeakY = fOrigY[start + 1];

            if (start < 0)
            {
                return;
            }

            double denominator;
            if (!parableWith4Points)
            {
                denominator = 2.0 * fOrigY[start + 1];
                denominator -= fOrigY[start];
                denominator -= fOrigY[start + 2];
                if (denominator != 0.0)
                {
                    denominator *= 4.0;
                    double quotient = fOrigY[start + 2];
                    quotient -= fOrigY[start];
                    quotient /= denominator;
                    denominator = fOrigX[start + 2];
                    denominator -= fOrigX[start];
                    denominator *= quotient;
                    denominator += fOrigX[start + 1];
                    fPeakX = denominator;

                    denominator = fOrigY[start + 2];
                    denominator -= fOrigY[start];
                    denominator *= quotient;
                    denominator /= 2.0;
                    denominator += fOrigY[start + 1];
                    fPeakY = denominator;
                }
            }
            else /* parableWith4Points */
            {
                denominator = fOrigY[start];
                denominator += fOrigY[start + 3];
                denominator -= fOrigY[start + 1];
                denominator -= fOrigY[start + 2];
                if (denominator != 0.0)
                {
                    denominator *= 5.0;
                    double numerator = fOrigY[start];
                    numerator -= fOrigY[start + 3];
                    numerator *= 3.0;
                    numerator += fOrigY[start + 1];
                    numerator -= fOrigY[start + 2];
                    double yPeak = numerator / 20.0; //factor used for y_peak calculation later on
                    double fraction = numerator / denominator;
                    denominator = fOrigX[start + 2];
                    denominator -= fOrigX[start + 1];
                    denominator *= fraction;
                    denominator += (fOrigX[start + 1] + fOrigX[start + 2]) / 2.0;
                    fPeakX = denominator;

                    denominator = fOrigY[start + 1];
                    denominator += fOrigY[start + 2];
                    denominator *= 9.0;
                    denominator -= fOrigY[start];
                    denominator -= fOrigY[start + 3];
                    denominator /= 16.0;
                    denominator -= yPeak * fraction;
                    fPeakY = denominator;
                }
            }
        }

        /// <summary>
        /// For a maximum, steps right over equal values until a strictly lower one appears; a
        /// higher one, or reaching the end on a flat run, rejects the index, and the left side is
        /// tested the same way. Neither end of the array can qualify.
        /// </summary>
        private static bool IsLocalPeak(double[] fValues, int nValues, int nIndex2Check, bool bMax)
        {
            if (nIndex2Check <= 0 || nIndex2Check >= nValues - 1)
            {
                return false;
            }

            // In 1, 3, 3, 2 both index 1 and index 2 qualify, as each sees the equal neighbour and
            // then a lower value on both sides.
            double valueToCheck = fValues[nIndex2Check];
            int forwardIndex;
            for (forwardIndex = nIndex2Check + 1; forwardIndex < nValues; ++forwardIndex)
            {
                if (bMax)
                {
                    if (fValues[forwardIndex] > valueToCheck)
                    {
                        return false;
                    }
                    if (fValues[forwardIndex] < valueToCheck)
                    {
                        break;
                    }
                }
                else
                {
                    if (fValues[forwardIndex] < valueToCheck)
                    {
                        return false;
                    }
                    if (fValues[forwardIndex] > valueToCheck)
                    {
                        break;
                    }
                }
            }
            // A plateau that runs to the end cannot be confirmed as a peak.
            if (forwardIndex >= nValues)
            {
                return false;
            }

            int backwardIndex;
            for (backwardIndex = nIndex2Check - 1; backwardIndex >= 0; --backwardIndex)
            {
                if (bMax)
                {
                    if (fValues[backwardIndex] > valueToCheck)
                    {
                        return false;
                    }
                    if (fValues[backwardIndex] < valueToCheck)
                    {
                        break;
                    }
                }
                else
                {
                    if (fValues[backwardIndex] < valueToCheck)
                    {
                        return false;
                    }
                    if (fValues[backwardIndex] > valueToCheck)
                    {
                        break;
                    }
                }
            }

            // A plateau that runs to the start cannot be confirmed either.
            if (backwardIndex < 0)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Read refractive index file


        /// <summary>
        /// Reads a plain table of wavelength and index pairs. Lines are skipped until one starts
        /// with a digit; if that line holds a single integer from 2 to 5000, that many pairs
        /// follow, otherwise the line is itself the first pair and reading goes on to the end of
        /// the file.
        /// </summary>
        private static void ReadMaterialFile(TextReader reader, out double[] waveLengths, out double[] realN)
        {
            var dict = new Dictionary<double, double>();

            string line;
            // A first value starting with a sign or a decimal point counts as a header line and is
            // skipped.
            do
            {
                line = reader.ReadLine();
                // skip empty and non-digit lines
            } while (line != null && (string.IsNullOrWhiteSpace(line) || !char.IsDigit(line.Trim(), 0)));

            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_Data_Error");
            }

            // Space, tab and semicolon separate values; this header split does not convert commas.
            string[] data = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
            int number = -1;
            // Example: "3" followed by 0.4 1.47, 0.5 1.46, 0.6 1.45, 0.7 1.44 stores 400, 500 and
            // 600 and ignores the fourth line.
            if (data.Length == 1)
            {
                // might be a single digit
                if (!int.TryParse(data[0], out number))
                {
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_NumberRi_Error");
                }
                else if (number < 2 || number > 5000)
                {
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_NumberRi_Error");
                }

                do
                {
                    line = reader.ReadLine();
                    // skip empty
                } while (line != null && string.IsNullOrWhiteSpace(line));

                if (line == null)
                {
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_Data_Error");
                }
            }

            do
            {
                // Commas become dots, so 0,5 reads as 0.5 before invariant-culture parsing; only
                // the first two fields are used.
                data = line.Replace(',', '.').Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (data.Length < 2)
                {
                    throw new CalculationException("Product_Calculation_CalrefenFFT_MAT_RiParsing_Error");
                }

                // A repeated wavelength makes Dictionary.Add throw. Wavelengths in µm are stored
                // in nm, as in the yml readers.
                dict.Add(1000.0 * double.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture));

                do
                {
                    line = reader.ReadLine();
                    // skip empty
                } while (line != null && string.IsNullOrWhiteSpace(line));
            } while (line != null && (number == -1 || dict.Count < number));

            // realN is filled by looking up each wavelength in the order of waveLengths, so both
            // arrays stay paired.
            waveLengths = dict.Keys.Sort().ToArray();
            realN = new double[waveLengths.Length];

            for (int i = 0; i < waveLengths.Length; ++i)
            {
                realN[i] = dict[waveLengths[i]];
            }
        }

        /// <summary>
        /// Reads a YAML index file: finds the first "DATA:" line, then expects its first entry to
        /// be "- type:" with either a numbered formula or tabulated n; only that first entry is
        /// read.
        /// </summary>
        private static void ReadYmlFile(TextReader reader, out double[] waveLengths, out double[] realN)
        {
            var dict = new Dictionary<double, double>();

            string line = reader.ReadLine();
            // The match is case-sensitive and needs the trimmed line to be exactly "DATA:".
            while (line != null)
            {
                line = line.Trim();
                if(line.CompareTo("DATA:") == 0)
                    break;
                    
                line = reader.ReadLine();
            }
            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_Data_Error");
            }

            // Blank lines and lines starting with # are skipped before the type line.
            line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");
            }

            line = line.Trim();
            if (!line.StartsWith("- type:"))
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");

            // The "formula" test comes first; a line such as "- type: tabulated nk" also contains
            // "tabulated n" and is read as a table using its first two columns.
            if (line.Contains("formula"))
            {
                // The number follows the word "formula"; "- type: formula 2" yields " 2", which
                // int.Parse accepts with its leading space.
                int type_index = line.IndexOf("formula") + 7;
                EvaluateFormula(int.Parse(line.Substring(type_index)), reader, dict);
            }
            else if (line.Contains("tabulated n"))
            {
                // Table entries are converted from µm to nm as they are read.
                EvaluateTableN(reader, dict);
            }
            else
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataType_Error");
            }

            waveLengths = dict.Keys.Sort().ToArray();
            realN = new double[waveLengths.Length];

            for (int i = 0; i < waveLengths.Length; ++i)
            {
                realN[i] = dict[waveLengths[i]];
            }
        }

        /// <summary>
        /// Expects a "range:" line with two numbers in µm and then a "coefficients:" line, skipping
        /// blank and comment lines before each, and fills dict with formula values over that range.
        /// </summary>
        private static void EvaluateFormula(int formulaType, TextReader reader, Dictionary<double, double> dict)
        {
            string line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");
            }

            line = line.Trim();
            string keyToken = "range:";
            if (!line.StartsWith(keyToken))
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");
            }
            line = line.Substring(keyToken.Length);
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_DataRange_Error");
            }
            // "range: 0.21 2.5" gives start 0.21 and end 2.5; any further values are ignored.
            double start = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            double end = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);

            line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingCoefficients_Error");
            }
            line = line.Trim();
            keyToken = "coefficients:";
            if (!line.StartsWith(keyToken))
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingCoefficients_Error");
            }
            line = line.Substring(keyToken.Length);
            parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Validates the formula type and parses the coefficients into an array sized for that
            // type.
            double[] coefficients = CheckCoefficients(parts, formulaType);

            CalcFormula(formulaType, coefficients, start, end, dict);
        }

        /// <summary>
        /// Fixes the coefficient array length per formula type: 17 for types 1 to 4, 11 for 5 and
        /// 6, 6 for 7 and 9, 4 for 8; any other type throws. Fewer values leave the remaining
        /// coefficients at zero, and more values than the length make the indexing throw.
        /// </summary>
        private static double[] CheckCoefficients(string[] parts, int formulaType)
        {
            // only the supported formulas are checked
            int count = 0;
            switch (formulaType)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    count = 1 + 2 * 8;
                    break;
                case 5:
                case 6:
                    count = 1 + 2 * 5;
                    break;
                case 7:
                case 9:
                    count = 6;
                    break;
                case 8:
                    count = 4;
                    break;
                default:
                    break;
            }

            if (count <= 0)
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_UnknownFormulaType_Error");

            var coefficients = new double[count];

            for (int i = 0; i < parts.Length; ++i)
            {
                coefficients[i] = double.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return coefficients;
        }

        /// <summary>
        /// Evaluates the formula at every whole nanometre of the range, capped at 3000 nm, and
        /// stores wavelength in nm against the result; the range 0.21 to 2.5 µm gives 210 to 2500
        /// nm, 2291 entries.
        /// </summary>
        private static void CalcFormula(int formulaType, double[] coefficients, double start, double end, Dictionary<double, double> dict)
        {
            if (start > end)
            {
                Swap(ref start, ref end);
            }
            // Start is rounded up and end rounded down so only whole nanometres inside the range
            // are used.
            double first = System.Math.Ceiling(start * 1000);
            double last = System.Math.Min(3000, System.Math.Floor(end * 1000));


            // wl steps by exactly 1.0 over integers, and the 0.1 margin ensures the last value is
            // included.
            for (double wl = first; wl <= last + 0.1; wl += 1.0)
            {
                // Despite its name, n holds the wavelength in µm, the variable of every formula
                // below.
                double n = wl / 1000.0;
                double val;
                double nsq, n1;
                double n2 = 0;

                switch (formulaType)
                {
                    // 1 + c0 + Σ Bᵢλ²/(λ² − Cᵢ²) over eight pairs, then the square root.
                    case 1:
                        n2 = coefficients[0] + 1;

                        nsq = n * n;

                        for (int i = 0; i < 8; ++i)
                        {
                            n2 += (coefficients[1 + 2 * i] * nsq) / (nsq - (coefficients[2 + 2 * i] * coefficients[2 + 2 * i]));
                        }

                        n2 = System.Math.Sqrt(n2);

                        break;
                    // Same as type 1, except that the pole coefficient is used without squaring.
                    case 2:
                        n2 = coefficients[0] + 1;

                        nsq = n * n;

                        for (int i = 0; i < 8; ++i)
                        {
                            n2 += (coefficients[1 + 2 * i] * nsq) / (nsq - coefficients[2 + 2 * i]);
                        }

                        n2 = System.Math.Sqrt(n2);
                        break;
                    // c0 plus eight power terms Bᵢ·λ^Cᵢ, then the square root.
                    case 3:
                        n2 = coefficients[0];

                        for (int i = 0; i < 8; ++i)
                        {
                            n2 += coefficients[1 + 2 * i] * System.Math.Pow(n, coefficients[2 + 2 * i]);
                        }

                        n2 = System.Math.Sqrt(n2);
                        break;
                    // Two rational terms using coefficients 1 to 8, then four power terms using
                    // coefficients 9 to 16, then the square root.
                    case 4:
                        n2 = coefficients[0];

                        nsq = n * n;

                        n2 += coefficients[1] * System.Math.Pow(n, coefficients[2]) / (nsq - System.Math.Pow(coefficients[3], coefficients[4]));
                        n2 += coefficients[5] * System.Math.Pow(n, coefficients[6]) / (nsq - System.Math.Pow(coefficients[7], coefficients[8]));

                        // Starting at i = 4 addresses coefficients 9 to 16, right after the two
                        // rational terms.
                        for (int i = 4; i < 8; ++i)
                        {
                            n2 += coefficients[1 + 2 * i] * System.Math.Pow(n, coefficients[2 + 2 * i]);
                        }

                        n2 = System.Math.Sqrt(n2);

                        break;
                    // c0 plus five power terms; types 5, 6 and 7 store the sum as it is, while the
                    // other types store its square root.
                    case 5:
                        n2 = coefficients[0];

                        for (int i = 0; i < 5; ++i)
                        {
                            n2 += coefficients[1 + 2 * i] * System.Math.Pow(n, coefficients[2 + 2 * i]);
                        }

                        break;
                    // 1 + c0 plus five terms Bᵢ/(Cᵢ − 1/λ²).
                    case 6:
                        n2 = coefficients[0] + 1;

                        n1 = 1.0 / (n * n);

                        for (int i = 0; i < 5; ++i)
                        {
                            n2 += coefficients[1 + 2 * i] / (coefficients[2 + 2 * i] - n1);
                        }

                        break;
                    // Rational terms in 1/(λ² − 0.028) up to second order plus even powers of λ up
                    // to λ⁶.
                    case 7:
                        n2 = coefficients[0];

                        nsq = n * n;

                        val = 1.0 / (nsq - 0.028);

                        n2 += coefficients[1] * val;
                        n2 += coefficients[2] * val * val;
                        n2 += coefficients[3] * nsq;
                        n2 += coefficients[4] * nsq * nsq;
                        n2 += coefficients[5] * nsq * nsq * nsq;
                        break;
                    // A Sellmeier-like sum v is formed first and turned into (2v + 1)/(1 − v)
                    // before the square root.
                    case 8:
                        val = coefficients[0];

                        nsq = n * n;

                        val += coefficients[1] * nsq / (nsq - coefficients[2]);
                        val += coefficients[3] * nsq;

                        n2 = (2.0 * val + 1.0) / (1.0 - val);
                        n2 = System.Math.Sqrt(n2);
                        break;
                    // One rational term in λ² and one resonance term in λ − c4 with width c5, then
                    // the square root.
                    case 9:
                        n2 = coefficients[0];

                        nsq = n * n;
                        n1 = n - coefficients[4];

                        n2 += coefficients[1] / (nsq - coefficients[2]);
                        n2 += (coefficients[3] * n1) / (n1 * n1 + coefficients[5]);

                        n2 = System.Math.Sqrt(n2);
                        break;
                }

                // Wavelengths where the result is NaN, such as a negative value under the square
                // root, are left out of the table.
                if (!double.IsNaN(n2))
                {
                    dict.Add(wl, n2);
                }
            }
        }

        /// <summary>
        /// Reads wavelength and index pairs after a "data: |" line into dict, converting µm to nm;
        /// blank and # lines are skipped, and a repeated wavelength makes Dictionary.Add throw.
        /// </summary>
        private static void EvaluateTableN(TextReader reader, Dictionary<double, double> dict)
        {
            string line = reader.ReadLine();
            while (line != null && (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")))
            {
                line = reader.ReadLine();
            }
            if (line == null)
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingTabulatedData_Error");
            }
            line = line.Trim();
            // Requires the literal block marker, with a single space before the bar.
            if (!line.StartsWith("data: |"))
            {
                throw new CalculationException("Product_Calculation_CalrefenFFT_YML_MissingTabulatedData_Error");
            }

            do
            {
                line = reader.ReadLine();
                while (line != null && (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")))
                {
                    line = reader.ReadLine();
                }
                if (line != null)
                {
                    // Indentation is checked before trimming, since trimming would hide it.
                    bool topLevel = !char.IsWhiteSpace(line[0]);
                    line = line.Trim();
                    // A line starting with a dash begins the next YAML list entry and ends the
                    // table; an unindented line begins the next top-level section and ends it too.
                    if (line.StartsWith("-") || topLevel)
                    {
                        line = null;
                        break;
                    }
                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                    {
                        throw new CalculationException("Product_Calculation_CalrefenFFT_YML_RiParsing_Error");
                    }
                    // Only the first two columns are stored; any further column is ignored.
                    dict.Add(1000.0 * double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                }
            } while (line != null);
        }

        #endregion

        #region aux methods
        /// <summary>
        /// Exchanges two values through references; used to order range bounds before scans and
        /// loops.
        /// </summary>
        private static void Swap<T>(ref T lhs, ref T rhs) { T temp; temp = lhs; lhs = rhs; rhs = temp; }
        #endregion
    }
}
