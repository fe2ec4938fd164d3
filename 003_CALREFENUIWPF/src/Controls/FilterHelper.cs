/*
 * Computes the logical extents of filter elements and spectra as Rects, which FilterDrawingLayer
 * uses for its automatic bounds. Each overload starts from infinite sentinels and widens them
 * through Min and Max, which skip NaN and infinite values. Dif then turns any dimension that got
 * no finite value into a NaN size. The two-argument overload merges the element and spectrum
 * rectangles and then scales the result outward.
 */
using System;
using System.Linq;
using System.Windows;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.Controls
{
    using Math = System.Math;

    public static class FilterHelper
    {
        /// <summary>
        /// Throws on a null collection because foreach dereferences it; the two-argument overload
        /// checks for null first. Each wall point contributes X plus both YMax and YMin, a gate
        /// contributes its X and both Y ends, and a spectrum element contributes every X and Y
        /// value when both arrays exist.
        /// </summary>
        public static Rect GetBounds(FilterElementCollection filterElements)
        {
            var hMin = double.PositiveInfinity;
            var hMax = double.NegativeInfinity;
            var vMin = double.PositiveInfinity;
            var vMax = double.NegativeInfinity;

            foreach (var f in filterElements)
            {
                switch (f)
                {
                    case FilterWallElement w:
                        foreach (var p in w.Points)
                        {
                            hMax = Max(hMax, p.X);
                            hMin = Min(hMin, p.X);

                            vMax = Max(vMax, p.YMax);
                            vMin = Min(vMin, p.YMax);

                            vMax = Max(vMax, p.YMin);
                            vMin = Min(vMin, p.YMin);
                        }
                        break;
                    case FilterGateElement g:
                        hMax = Max(hMax, g.X);
                        hMin = Min(hMin, g.X);
                            
                        vMax = Max(vMax, g.YMax);
                        vMin = Min(vMin, g.YMax);

                        vMax = Max(vMax, g.YMin);
                        vMin = Min(vMin, g.YMin);
                        break;
                    case FilterSpectrumElement s:
                        if ((s.XValues != null) && (s.YValues != null))
                        {
                            foreach (var x in s.XValues)
                            {
                                hMax = Max(hMax, x);
                                hMin = Min(hMin, x);
                            }

                            foreach (var y in s.YValues)
                            {
                                vMax = Max(vMax, y);
                                vMin = Min(vMin, y);
                            }
                        }
                        break;
                }
            }

            // Top is the smallest Y, so the height is vMax minus vMin. With no finite values the
            // size is NaN and X and Y stay at positive infinity.
            return new Rect(hMin, vMin, Dif(hMax, hMin), Dif(vMax, vMin));
        }

        public static Rect GetBounds(FilterElementCollection filterElements, SpectrumCollection previewSpectrum)
        {
            var hMin = double.PositiveInfinity;
            var hMax = double.NegativeInfinity;
            var vMin = double.PositiveInfinity;
            var vMax = double.NegativeInfinity;

            if (filterElements != null)
            {
                // An empty inner rectangle has Left and Top at positive infinity and NaN Right and
                // Bottom. Min and Max ignore all of these, so it adds nothing to the merge.
                var r = GetBounds(filterElements);

                hMax = Max(hMax, r.Right);
                hMin = Min(hMin, r.Left);

                vMax = Max(vMax, r.Bottom);
                vMin = Min(vMin, r.Top);
            }

            if (previewSpectrum != null)
            {
                foreach (var s in previewSpectrum)
                {
                    // Each preview spectrum is measured on its own and folded into the running
                    // extents.
                    var h = GetBounds(s);

                    hMax = Max(hMax, h.Right);
                    hMin = Min(hMin, h.Left);

                    vMax = Max(vMax, h.Bottom);
                    vMin = Min(vMin, h.Top);
                }
            }

            // Adds a 10% margin by scaling, not by offset. For X from 400 to 800 this gives 360 to
            // 880. For negative values the factors swap, so a negative minimum such as -5 becomes
            // -5.5 and the range still widens.
            hMin *= hMin < 0 ? 1.1 : 0.9;
            // A bound of exactly 0 is unchanged by scaling, so a range starting at 0 gets margin
            // only on its far side. Infinite sentinels stay infinite.
            hMax *= hMax < 0 ? 0.9 : 1.1;

            vMin *= vMin < 0 ? 1.1 : 0.9;
            vMax *= vMax < 0 ? 0.9 : 1.1;

            return new Rect(hMin, vMin, Dif(hMax, hMin), Dif(vMax, vMin));
        }

        /// <summary>
        /// Reads spectrum.Length points, with wavelength as X and Data[0] as Y, and does no null
        /// checks.
        /// </summary>
        public static Rect GetBounds(Spectrum spectrum)
        {
            var hMin = double.PositiveInfinity;
            var hMax = double.NegativeInfinity;
            var vMin = double.PositiveInfinity;
            var vMax = double.NegativeInfinity;

            for (var i = 0; i < spectrum.Length; i++)
            {
                hMax = Max(hMax, spectrum.WavelengthArray[i]);
                hMin = Min(hMin, spectrum.WavelengthArray[i]);

                vMax = Max(vMax, spectrum.Data[0][i]);
                vMin = Min(vMin, spectrum.Data[0][i]);
            }

            return new Rect(hMin, vMin, Dif(hMax, hMin), Dif(vMax, vMin));
        }

        /// <summary>
        /// Skipping NaN and infinity lets the infinite starting values survive until a finite value
        /// arrives.
        /// </summary>
        private static double Min(double min, double value) => double.IsNaN(value) ? min : double.IsInfinity(value) ? min : Math.Min(min, value);
        private static double Max(double max, double value) => double.IsNaN(value) ? max : double.IsInfinity(value) ? max : Math.Max(max, value);
        /// <summary>
        /// Returns NaN for any NaN or infinite operand, so untouched sentinels never produce an
        /// infinite width or height.
        /// </summary>
        private static double Dif(double a, double b)
        {
            if (double.IsNaN(a)) return double.NaN;
            if (double.IsNaN(b)) return double.NaN;
            if (double.IsInfinity(a)) return double.NaN;
            if (double.IsInfinity(b)) return double.NaN;
            return a - b;
        }
    }
}
