/*
 * Base for the multi-pane spectral calculations. Callers set the Tau and Rho spectra, call
 * Calculate, then read Result, and leaving Tau3, Rho31 or Rho32 null selects the two-pane
 * formulas.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Solar.Algorithms
{
    public abstract class MultiGlassAlgorithms
    {
        public abstract void Calculate();

        public Spectrum Tau1 { get; set; }

        public Spectrum Tau2 { get; set; }

        public Spectrum Tau3 { get; set; }

        public Spectrum Rho12 { get; set; }

        public Spectrum Rho22 { get; set; }

        public Spectrum Rho32 { get; set; }

        public Spectrum Rho11 { get; set; }

        public Spectrum Rho21 { get; set; }

        public Spectrum Rho31 { get; set; }

        public Spectrum Result { get; set; }
    }
}
