/*
 * Records how a computed wavelength grid covers a required range and holds the result value, which
 * stays NaN until an algorithm sets it.
 */
using System.Linq;

namespace CALREFEN.Math.Solar.Algorithms
{
    public class CalculationResult
    {
        public CalculationResult(double[] wavelengths, double requiredMinWavelength, double requiredMaxWavelength)
        {
            IsSafe = wavelengths.First() <= requiredMinWavelength && wavelengths.Last() >= requiredMaxWavelength;
            // True only when there is no overlap at all. A grid from 400 to 800 against a range of
            // 380 to 780 sets neither this nor IsSafe.
            WavelengthOutOfRange = wavelengths.First() > requiredMaxWavelength || wavelengths.Last() < requiredMinWavelength;
            RequiredMinWavelength = requiredMinWavelength;
            RequiredMaxWavelength = requiredMaxWavelength;
        }

        public double Value { get; set; } = double.NaN;

        public bool IsSafe { get; set; }

        public bool WavelengthOutOfRange { get; }

        public double RequiredMinWavelength { get; }

        public double RequiredMaxWavelength { get; }
    }
}
