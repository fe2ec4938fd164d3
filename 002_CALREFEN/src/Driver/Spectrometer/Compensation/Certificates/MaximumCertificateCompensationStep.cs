/*
 * Scales the single spectrum from the previous step by a maximum certificate. The certificate is
 * taken from the cascade's certificate parameter and resampled onto the interpolation step's
 * destination wavelengths. OnAssign prepares MaximumCertificateName and MaximumCertificate, and
 * OnProcess then appends one CertificateCompensationStepResult that carries both the scaled
 * spectrum and the certificate used.
 */
using System.Linq;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;
using CALREFEN.Math;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation.Certificates
{
    public class MaximumCertificateCompensationStep : CompensationStepBase
    {
        public string MaximumCertificateName { get; private set; }

        public double[] MaximumCertificate { get; private set; }

        protected override void OnAssign()
        {
            var parameter    = Cascade?.Parameter?.GetCertificateParameter();
            var certificate  = parameter?.GetMaximumCertificate();
            // The name is set even when no certificate exists, so it can be non-null while
            // MaximumCertificate stays null.
            MaximumCertificateName = parameter?.GetMaximumCertificateName();

            if (certificate is null)
            {
                return;
            }

            // Single throws unless the cascade holds exactly one interpolation step. Its
            // DestinationWavelengths are read at this moment, so that step must already have been
            // assigned.
            var interpolation = Cascade.Steps.OfType<InterpolationCompensationStep>().Single();
            MaximumCertificate = AdaptSpectrumToTargetLambdas.CalculateCubic(certificate.Values,
                                                                             certificate.Wavelengths,
                                                                             interpolation.DestinationWavelengths,
                                                                             true);
        }

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            // Without a certificate the step adds nothing to the history, and the previous step's
            // result stays as history.Last.
            if (MaximumCertificate is null)
            {
                return;
            }

            var lastStepResult = history.Last;

            if (lastStepResult is null)
            {
                return;
            }

            var newStepResult = new CertificateCompensationStepResult(this, MaximumCertificateName, MaximumCertificate);

            // Single throws unless the previous result holds exactly one spectrum, such as the one
            // spectrum the normalization step outputs.
            var sample                      = lastStepResult.Results.Single();
            var spectrumMultipliedCertificate = sample.MultiplyBy(MaximumCertificate);

            newStepResult.AddResult(spectrumMultipliedCertificate);
            history.Add(newStepResult);
        }
    }
}
