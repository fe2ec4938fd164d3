/*
 * Applies a minimum certificate to the single spectrum of the last compensation step. OnAssign
 * interpolates the certificate onto the interpolation step's destination wavelengths. It then
 * precomputes a factor per wavelength from this certificate and the maximum certificate step's
 * values, using 1 where there is no maximum certificate. OnProcess multiplies the last result by
 * that factor and records it together with the certificate's name and values. Without a
 * certificate both methods return early, and OnAssign must run before OnProcess.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;
using CALREFEN.Math.Compensation;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation.Certificates
{
    public class MinimumCertificateCompensationStep : CompensationStepBase
    {
        #region private

        private double[] _certificateRange;

        #endregion

        #region public

        public string MinimumCertificateName { get; private set; }

        /// <summary>
        /// will be filled after calling 'Assign'
        /// </summary>
        public double[] MinimumCertificate { get; private set; }

        protected override void OnAssign()
        {
            //get spectra to process
            var certCompensationParameter = Cascade?.Parameter?.GetCertificateParameter();
            var minCertificateTemp = certCompensationParameter?.GetMinimumCertificate();
            this.MinimumCertificateName = certCompensationParameter?.GetMinimumCertificateName();
            if (minCertificateTemp == null)
                return;

            // Single requires the cascade to contain exactly one interpolation step and exactly
            // one maximum certificate step.
            var interpolationCompensationStep = Cascade.Steps.OfType<InterpolationCompensationStep>().Single();
            var maximumCertificateStep = Cascade.Steps.OfType<MaximumCertificateCompensationStep>().Single();

            var originWavelengths = interpolationCompensationStep.DestinationWavelengths;
            var maximumCertificate = maximumCertificateStep.MaximumCertificate;

            this.MinimumCertificate = AdaptSpectrumToTargetLambdas.CalculateCubic(minCertificateTemp.Values, minCertificateTemp.Wavelengths,
                interpolationCompensationStep.DestinationWavelengths, true);

            if (maximumCertificate == null)
            {
                // Without a maximum certificate a value of 1 is used for every wavelength, so the
                // factor becomes 1 - min + min = 1.
                maximumCertificate = new double[this.MinimumCertificate.Length];
                for (int i = 0; i < maximumCertificate.Length; i++)
                    maximumCertificate[i] = 1;
            }

            //pre-calculate certificate range per wavelength
            _certificateRange = new double[originWavelengths.Length];
            for (int i = 0; i < _certificateRange.Length; i++)
                _certificateRange[i] = (maximumCertificate[i] - this.MinimumCertificate[i]) / maximumCertificate[i] + this.MinimumCertificate[i];
        }

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            //is certificate given?
            if (this.MinimumCertificate == null)
                return;

            var lastStepResult = history.Last;
            if (lastStepResult == null)
                return;

            var certificateResult = new CertificateCompensationStepResult(this, this.MinimumCertificateName,
                this.MinimumCertificate);

            // Single requires the previous step to have produced exactly one spectrum.
            var resultSpectrum = lastStepResult.Results.Single();
            var calcSpectrum = resultSpectrum.MultiplyBy(_certificateRange);

            certificateResult.AddResult(calcSpectrum);
            history.Add(certificateResult);
        }

        #endregion
    }
}
