/*
 * Builds evenly spaced wavelength grids, either from a start and a count or as all multiples of
 * the step that fall inside a closed range.
 */
using System;

namespace CALREFEN.Math
{
    public static class WavelengthArrayCreator
    {
        public static double[] CreateEquidistantWavelengthArrayByCount(double startWavelength, int count, double step)
        {
            if (startWavelength <= 0)
                throw new ArgumentException("Start wavelength must be greater than zero!", nameof(startWavelength));
            if (count <= 0)
                throw new ArgumentException("Wavelength count must be greater than zero!", nameof(count));
            if (step <= 1e-10) throw new ArgumentException("Wavelength step must be greater than zero!", nameof(step));
            var wavelengths = new double[count];
            for (var i = 0; i < count; ++i)
                wavelengths[i] = startWavelength + i*step;
            return wavelengths;
        }
        public static double[] CreateEquidistantWavelengthArray(double startWavelength, double endWavelength, double step)
        {
            if (startWavelength <= 0)
                throw new ArgumentException("startWavelength must be greater than zero");
            if (endWavelength <= 0)
                throw new ArgumentException("endWavelength must be greater than zero");
            if (endWavelength < startWavelength)
                throw new ArgumentException("endWavelength must be greater than or equal to startWavelength");
            if (step < 1e-10)
                throw new ArgumentException("step must be greater or equal 1e-10");

            // Snaps to whole multiples of step. From 380.2 to 780.7 with step 0.5 this gives start
            // index 761 and 1561 - 761 + 1 = 801 points from 380.5 to 780.5. A range that holds no
            // multiple, such as 380.2 to 380.4, gives an empty array.
            var start = (int)System.Math.Ceiling(startWavelength / step);
            var end = (int)System.Math.Floor(endWavelength / step) - start + 1;

            var lambdas = new double[end];
            for (var i = 0; i < end; ++i)
            {
                // Each value is computed from its index, so rounding error does not build up along
                // the grid.
                lambdas[i] = (start + i) * step;
            }
            return lambdas;
        }
    }
}
