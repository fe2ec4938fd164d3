/*
 * Builds the standard compensation cascade with a fixed list of twelve steps. Pop runs the steps
 * in the order they are added here, so each step can see only results from the steps above it. The
 * second overload derives both the inputs and the parameter source from one spectral measurement
 * unit.
 */
using System.Collections.Generic;
using CALREFEN.Driver.Spectrometer.Compensation.BypassDivision;
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.Dark;
using CALREFEN.Driver.Spectrometer.Compensation.IntegrationTimeDivision;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.Normalization;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.ReflectionFeedback;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;
using CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband;
using CALREFEN.Driver.Spectrometer.Compensation.Wrapper;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public static class CompensationCascadeFactory
    {
        public static ICompensationCascade CreateDefaultCascade(
            IEnumerable<ICompensationCascadeInput> inputs, 
            ICompensationParameterSource parameter)
        {
            var cascade = new CompensationCascade(inputs, parameter);
            // Each type may appear only once, because CompensationCascade.Add throws on a second
            // step of the same type.
            cascade.Add<ReferenceCacheCompensationStep>();
            cascade.Add<RevisionPixelCompensationStep>();
            cascade.Add<Nonlinear3SCompensationStep>();
            cascade.Add<DarkCompensationStep>();
            cascade.Add<WavelengthWaterbandCompensationStep>();
            cascade.Add<IntegrationTimeDivisionCompensationStep>();
            cascade.Add<InterpolationCompensationStep>();
            cascade.Add<BypassDivisionCompensationStep>();
            cascade.Add<NormalizationCompensationStep>();
            cascade.Add<MaximumCertificateCompensationStep>();
            cascade.Add<MinimumCertificateCompensationStep>();
            cascade.Add<ReflectionFeedbackCompensationStep>();
            return cascade;
        }

        public static ICompensationCascade CreateDefaultCascade(ISpectralMeasurementUnit measurementUnit)
        {
            // The wrapper factory is built without a factory device function, so factory reference
            // caches are loaded from the device configuration stored on the hardware, under the
            // unit's profile name.
            var inputWrapperFactory = new SpectralMeasurementUnitWrapperFactory(measurementUnit);

            return CreateDefaultCascade(
                inputWrapperFactory.CreateInputs(), new SpectralMeasurementUnitCompensationParameterSource(measurementUnit));
        }
    }
}
