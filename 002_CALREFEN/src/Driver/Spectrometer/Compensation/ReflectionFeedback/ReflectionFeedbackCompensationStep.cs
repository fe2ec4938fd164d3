/*
 * Applies a reflection-feedback correction to the one spectrum left by the previous cascade step.
 * OnAssign reads the certificate from the cascade parameters and resamples its values with cubic
 * interpolation onto the interpolation step's destination wavelengths. It also takes the maximum
 * and minimum certificates from their own steps. OnProcess feeds all three arrays into
 * RfbCorrection and records the corrected spectrum together with the resampled certificate. While
 * _rfbValues is null, processing adds nothing to the history.
 */
using System.Linq;
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation.ReflectionFeedback
{
    public class ReflectionFeedbackCompensationStep : CompensationStepBase
    {
        private double[] _rfbValues;
        private string _certificateName;
        private double[] _maximumCertificate;
        private double[] _minimumCertificate;

        protected override void OnAssign()
        {
            var certificates = Cascade?.Parameter?.GetCertificateParameter();
            
            var certificate = certificates?.GetReflectionFeedbackCertificate();
            _certificateName = certificates?.GetReflectionFeedbackCertificateName();

            if (certificate == null) return;
            
            // Single throws unless the cascade holds exactly one step of each of these three
            // types, so all three must be present whenever a certificate is configured.
            var inter = Cascade.Steps.OfType<InterpolationCompensationStep>().Single();
            var max = Cascade.Steps.OfType<MaximumCertificateCompensationStep>().Single();
            var min = Cascade.Steps.OfType<MinimumCertificateCompensationStep>().Single();

            _rfbValues = AdaptSpectrumToTargetLambdas.CalculateCubic(certificate.Values, certificate.Wavelengths, inter.DestinationWavelengths);
            _maximumCertificate = max.MaximumCertificate;
            _minimumCertificate = min.MinimumCertificate;
        }
        
        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var last = history?.Last;
            if(last == null || _rfbValues == null) return;
            
            // Single needs the previous step to have produced exactly one spectrum; any other
            // count throws.
            var spectrum = last.Results.Single();
            
            var data = RfbCorrection.Calculate4Reflection(spectrum.Values, _rfbValues, _maximumCertificate, _minimumCertificate, false);
            var cascadeSpectrum = spectrum.Clone(spectrum.Wavelengths, data);
            
            // The result stores the resampled certificate values next to the corrected spectrum.
            var result = new CertificateCompensationStepResult(this, _certificateName, _rfbValues);
            result.AddResult(cascadeSpectrum);

            history.Add(result);
        }
    }
}
