/*
 * Provides elementwise math for both plain doubles and spectra. Each double overload forwards to
 * System.Math. Each Spectrum overload calls Clone on its argument, applies the matching OnValues
 * method to the clone and returns that clone, so the OnValues call never acts on the spectrum
 * passed in. Because the class itself is named Math, calls are written as System.Math so they
 * don't resolve back to this class.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.Math.Base
{
    public abstract partial class Math
    {
        #region Item Methods

        public static double Abs(double value)
        {
            return System.Math.Abs(value);
        }

        public static Spectrum Abs(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.AbsOnValues();
            return spectrum;
        }

        public static double Ceiling(double value)
        {
            // Rounds toward positive infinity: Ceiling(-1.5) is -1 and Ceiling(1.2) is 2.
            return System.Math.Ceiling(value);
        }

        public static Spectrum Ceiling(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.CeilingOnValues();
            return spectrum;
        }

        public static double Floor(double value)
        {
            // Rounds toward negative infinity: Floor(-1.5) is -2 and Floor(1.8) is 1.
            return System.Math.Floor(value);
        }

        public static Spectrum Floor(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.FloorOnValues();
            return spectrum;
        }

        public static double Max(double val1, double val2)
        {
            // If either argument is NaN, the result is NaN.
            return System.Math.Max(val1, val2);
        }

        /// <summary>
        /// Takes one spectrum and one scalar x; no overload here combines two spectra.
        /// </summary>
        public static Spectrum Max(Spectrum value, double x)
        {
            Spectrum spectrum = value.Clone();
            spectrum.MaxOnValues(x);
            return spectrum;
        }

        public static double Min(double val1, double val2)
        {
            return System.Math.Min(val1, val2);
        }

        public static Spectrum Min(Spectrum value, double x)
        {
            Spectrum spectrum = value.Clone();
            spectrum.MinOnValues(x);
            return spectrum;
        }

        public static double Round(double value)
        {
            // Uses midpoint rounding to even: Round(2.5) is 2 and Round(3.5) is 4.
            return System.Math.Round(value);
        }

        public static Spectrum Round(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.RoundOnValues();
            return spectrum;
        }

        public static double Round(double value, int digits)
        {
            // digits must lie between 0 and 15, or ArgumentOutOfRangeException is thrown. Ties
            // still round to even, so Round(1.25, 1) is 1.2.
            return System.Math.Round(value, digits);
        }

        public static Spectrum Round(Spectrum value, int digits)
        {
            Spectrum spectrum = value.Clone();
            spectrum.RoundOnValues(digits);
            return spectrum;
        }

        #endregion

        #region Calculus Methods

        public static double Exp(double value)
        {
            return System.Math.Exp(value);
        }

        public static Spectrum Exp(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.ExpOnValues();
            return spectrum;
        }

        public static double Log(double value)
        {
            // Natural logarithm: Log(E) is 1, Log(0) is negative infinity, and a negative value
            // gives NaN.
            return System.Math.Log(value);
        }

        public static Spectrum Log(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.LogOnValues();
            return spectrum;
        }

        public static double Log(double value, double newBase)
        {
            // Logarithm in newBase, computed in floating point, so Log(8, 2) is about 3 rather
            // than guaranteed to be exactly 3.
            return System.Math.Log(value, newBase);
        }

        public static Spectrum Log(Spectrum value, double newBase)
        {
            Spectrum spectrum = value.Clone();
            spectrum.LogOnValues(newBase);
            return spectrum;
        }

        public static double Log10(double value)
        {
            // Log10(1000) is 3, and Log10(0) is negative infinity.
            return System.Math.Log10(value);
        }

        public static Spectrum Log10(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.Log10OnValues();
            return spectrum;
        }

        public static double Pow(double x, double y)
        {
            // Pow(2, 10) is 1024. Pow(-8, 1.0 / 3) is NaN, because a negative base with a
            // non-integer exponent has no real result.
            return System.Math.Pow(x, y);
        }

        public static Spectrum Pow(Spectrum value, double y)
        {
            Spectrum spectrum = value.Clone();
            spectrum.PowOnValues(y);
            return spectrum;
        }

        public static double Sqrt(double value)
        {
            // The square root of a negative value is NaN.
            return System.Math.Sqrt(value);
        }

        public static Spectrum Sqrt(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.SqrtOnValues();
            return spectrum;
        }

        #endregion

        #region Trigonometric Methods

        public static double Sin(double value)
        {
            // Trigonometric functions take and return radians, so Sin(PI / 2) is 1.
            return System.Math.Sin(value);
        }

        public static Spectrum Sin(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.SinOnValues();
            return spectrum;
        }

        public static double Cos(double value)
        {
            return System.Math.Cos(value);
        }

        public static Spectrum Cos(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.CosOnValues();
            return spectrum;
        }

        public static double Tan(double value)
        {
            return System.Math.Tan(value);
        }

        public static Spectrum Tan(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.TanOnValues();
            return spectrum;
        }

        public static double Asin(double value)
        {
            // Arguments outside -1..1 give NaN; results lie between -PI/2 and PI/2.
            return System.Math.Asin(value);
        }

        public static Spectrum Asin(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.AsinOnValues();
            return spectrum;
        }

        public static double Acos(double value)
        {
            // Arguments outside -1..1 give NaN; results lie between 0 and PI.
            return System.Math.Acos(value);
        }

        public static Spectrum Acos(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.AcosOnValues();
            return spectrum;
        }

        public static double Atan(double value)
        {
            // Results lie between -PI/2 and PI/2, and positive infinity maps to PI/2.
            return System.Math.Atan(value);
        }

        public static Spectrum Atan(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.AtanOnValues();
            return spectrum;
        }

        public static double Sinh(double value)
        {
            return System.Math.Sinh(value);
        }

        public static Spectrum Sinh(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.SinhOnValues();
            return spectrum;
        }

        public static double Cosh(double value)
        {
            return System.Math.Cosh(value);
        }

        public static Spectrum Cosh(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.CoshOnValues();
            return spectrum;
        }

        public static double Tanh(double value)
        {
            // Results stay between -1 and 1 and approach those bounds for large magnitudes.
            return System.Math.Tanh(value);
        }

        public static Spectrum Tanh(Spectrum value)
        {
            Spectrum spectrum = value.Clone();
            spectrum.TanhOnValues();
            return spectrum;
        }

        #endregion
    }
}
