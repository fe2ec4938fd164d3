/*
 * Computes colorimetric values from one spectrum, each on demand and memoized. The constructor
 * resamples the spectrum with cubic interpolation onto an equidistant grid built from 360, 830 and
 * step 1, then zeroes the points outside the measured range. Calculate looks up a ColorValue and,
 * on a miss, runs the routine for its group. That routine pulls its own inputs through Calculate
 * and stores every value it produces. XYZ underlies xy, CIE Lab and Hunter Lab, and LCh builds on
 * Lab, so one request can fill several groups.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.Interpolation;
using CALREFEN.Math.Color.Constants;
using CALREFEN.Math.Color.Algorithms;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Math.Color
{
    public class ColorCalculator
    {
        /// <summary>
        /// Cache of public values, written only through AddResult.
        /// </summary>
        private readonly IDictionary<ColorValue, double> _values;
        /// <summary>
        /// Xn, Yn and Zn, which XYZAlgorithm returns along with X, Y and Z and which the Lab
        /// routines take as inputs.
        /// </summary>
        private readonly IDictionary<TemporaryColorValues, double> _temporaryValues;
        /// <summary>
        /// The resampled spectrum, indexed by position on the fixed grid.
        /// </summary>
        private readonly double[] _yValues;

        public Normlight Normlight { get; private set; }

        public Observer Observer { get; private set; }

        public ColorCalculator(Normlight normLight, Observer observer, double[] xValues, double[] yValues)
        {
            this._values = new Dictionary<ColorValue, double>();
            this._temporaryValues = new Dictionary<TemporaryColorValues, double>();
            this.Normlight = normLight;
            this.Observer = observer;

            double[] newX = WavelengthArrayCreator.CreateEquidistantWavelengthArray(360, 830, 1);
            this._yValues = new double[newX.Length];
            this._yValues = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, newX, true);
            // Zeroing after interpolation stops extrapolated tails from feeding the algorithms.
            // For example, a measured range of 400–700 leaves 360–399 and 701–830 at 0.
            this.SetExtrapolatedValuesToZero(newX, xValues[0], xValues[xValues.Length - 1]);
        }

        public double Calculate(ColorValue colorValue)
        {
            // The lock is held for the whole computation. Monitor locks are re-entrant, so the
            // nested Calculate and AddResult calls on _values from the same thread do not
            // deadlock, while other threads wait.
            lock (this._values)
            {
                if (!this._values.ContainsKey(colorValue))
                {
                    // If a routine throws, nothing is stored and the next request tries again. A
                    // ColorValue with no case below stores nothing, so the indexer throws
                    // KeyNotFoundException, which ColorCalculation reports as NaN.
                    this.CalculateInternal(colorValue);
                }

                return this._values[colorValue];
            }
        }

        private double Calculate(TemporaryColorValues value)
        {
            // Locks _values rather than _temporaryValues, so reference lookups share the lock of
            // the public lookups.
            lock (this._values)
            {
                 if (!this._temporaryValues.ContainsKey(value))
                {
                    this.CalculateInternal(value);
                }
                 
                return this._temporaryValues[value];
            }
            
        }

        /// <summary>
        /// All three reference values come from the XYZ routine.
        /// </summary>
        private void CalculateInternal(TemporaryColorValues value)
        {
            switch (value)
            {
                case TemporaryColorValues.Xn:
                case TemporaryColorValues.Yn:
                case TemporaryColorValues.Zn:
                    this.CalculateXYZ();
                    break;
            }
        }

        private void CalculateInternal(ColorValue colorValue)
        {
            switch (colorValue)
            {
                case ColorValue.X:
                case ColorValue.Y:
                case ColorValue.Z:
                    this.CalculateXYZ();
                    break;
                case ColorValue.x:
                case ColorValue.y:
                    this.Calculatexy();
                    break;
                case ColorValue.CIE_Lab_L_star:
                case ColorValue.CIE_Lab_a_star:
                case ColorValue.CIE_Lab_b_star:
                case ColorValue.CIE_LCh_L_star:
                    this.CalculateCIELab();
                    break;
                case ColorValue.CIE_LCh_C_star:
                case ColorValue.CIE_LCh_h_star:
                    this.CalculateCIELCh();
                    break;
                case ColorValue.Hunter_Lab_L:
                case ColorValue.Hunter_Lab_a:
                case ColorValue.Hunter_Lab_b:
                    this.CalculateHunterLab();
                    break;
            }
        }

        /// <summary>
        /// Stores all six values at once. Dictionary.Add throws on a duplicate key, so each group
        /// must run only once; the ContainsKey checks ensure this because a group stores all its
        /// keys together.
        /// </summary>
        private void CalculateXYZ()
        {
            double x, y, z;
            double xn, yn, zn;
            XYZAlgorithm.Calculate(this.Normlight, this.Observer, this._yValues, out x, out y, out z, out xn, out yn, out zn);

            this.AddResult(ColorValue.X, x);
            this.AddResult(ColorValue.Y, y);
            this.AddResult(ColorValue.Z, z);
            this.AddResult(TemporaryColorValues.Xn, xn);
            this.AddResult(TemporaryColorValues.Yn, yn);
            this.AddResult(TemporaryColorValues.Zn, zn);
        }

        private void Calculatexy()
        {
            double x = this.Calculate(ColorValue.X);
            double y = this.Calculate(ColorValue.Y);
            double z = this.Calculate(ColorValue.Z);
            double lowX, lowY;
            xyAlgorithm.Calculate(x, y, z, out lowX, out lowY);

            this.AddResult(ColorValue.x, lowX);
            this.AddResult(ColorValue.y, lowY);
        }

        private void CalculateCIELab()
        {
            double x = this.Calculate(ColorValue.X);
            double y = this.Calculate(ColorValue.Y);
            double z = this.Calculate(ColorValue.Z);
            double xn = this.Calculate(TemporaryColorValues.Xn);
            double yn = this.Calculate(TemporaryColorValues.Yn);
            double zn = this.Calculate(TemporaryColorValues.Zn);
            double lStar;
            double aStar;
            double bStar;
            CIELabAlgorithm.Calculate(x, y, z, xn, yn, zn, out lStar, out aStar, out bStar);

            this.AddResult(ColorValue.CIE_Lab_L_star, lStar);
            this.AddResult(ColorValue.CIE_Lab_a_star, aStar);
            this.AddResult(ColorValue.CIE_Lab_b_star, bStar);
            // L* is stored under both the Lab key and the LCh key, so asking for the LCh L* never
            // runs the LCh routine.
            this.AddResult(ColorValue.CIE_LCh_L_star, lStar);
        }

        private void CalculateCIELCh()
        {
            double aStar = this.Calculate(ColorValue.CIE_Lab_a_star);
            double bStar = this.Calculate(ColorValue.CIE_Lab_b_star);
            double cStar;
            double hStarRad;
            CIELChAlgorithm.Calculate(aStar, bStar, out cStar, out hStarRad);

            this.AddResult(ColorValue.CIE_LCh_C_star, cStar);
            // The hue is stored exactly as CIELChAlgorithm returns it; ColorCalculation converts
            // it as degrees when it builds its complex output.
            this.AddResult(ColorValue.CIE_LCh_h_star, hStarRad);
        }

        private void CalculateHunterLab()
        {
            double x = this.Calculate(ColorValue.X);
            double y = this.Calculate(ColorValue.Y);
            double z = this.Calculate(ColorValue.Z);
            double xn = this.Calculate(TemporaryColorValues.Xn);
            double yn = this.Calculate(TemporaryColorValues.Yn);
            double zn = this.Calculate(TemporaryColorValues.Zn);
            double l;
            double a;
            double ba;
            // Unlike CIE Lab, this algorithm also receives the illuminant and observer.
            HunterLabAlgorithm.Calculate(this.Normlight, this.Observer, x, y, z, xn, yn, zn, out l, out a, out ba);

            this.AddResult(ColorValue.Hunter_Lab_L, l);
            this.AddResult(ColorValue.Hunter_Lab_a, a);
            this.AddResult(ColorValue.Hunter_Lab_b, ba);
        }

        private void AddResult(ColorValue colorValue, double value)
        {
            lock (this._values)
            {
                this._values.Add(colorValue, value);
            }
        }

        private void AddResult(TemporaryColorValues colorValue, double value)
        {
            lock (this._temporaryValues)
            {
                this._temporaryValues.Add(colorValue, value);
            }
        }


        /// <summary>
        /// Indexes _yValues by the positions of xTarget, so both must come from the same grid.
        /// </summary>
        private void SetExtrapolatedValuesToZero(double[] xTarget, double firstRealX, double lastRealX)
        {
            for (int i = 0; i < xTarget.Length; i++)
            {
                if (xTarget[i] < firstRealX || xTarget[i] > lastRealX)
                {
                    this._yValues[i] = 0;
                }
            }
        }

        /// <summary>
        /// Keys for the reference values; private, so they are reachable only through the private
        /// Calculate overload.
        /// </summary>
        private enum TemporaryColorValues
        {
            Xn,
            Yn,
            Zn
        }
    }
}
