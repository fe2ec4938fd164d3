using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Interpolation
{
    /// <summary>
    /// Algorithm that interpolates a spectrum at given wavelengths.
    /// </summary>
    public interface IInterpolationAlgorithm : IAlgorithm
    {
        /// <summary>
        /// One result array for each wavelength set passed to SetInputData.
        /// </summary>
        double[][] GetResult();

        void SetInputData(Spectrum inputSpectrum, double waveLength);

        void SetInputData(Spectrum inputSpectrum, double[] waveLengths);

        /// <summary>
        /// A jagged array gives several wavelength sets in one pass.
        /// </summary>
        void SetInputData(Spectrum inputSpectrum, double[][] waveLengths);
    }
}
