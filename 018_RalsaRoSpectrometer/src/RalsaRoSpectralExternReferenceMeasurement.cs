/*
 * Customises an external reference measurement with forced logging, its own result names and a
 * special integration time for the manure profile. Result names join the unit name with localized
 * behavior, channel-type and reference-type texts. The sample integration time first comes from
 * the base logic. Under the manure profile, the Sample module's time is then replaced by a value
 * that GetManureIntegrationTime derives from the stored WhiteFlex, OffsetTarget and Dark
 * references and the certificate data. Any missing input makes that method return null, and the
 * base result is kept unchanged.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using System.Linq;

namespace RalsaRo.Spectrometer
{
    public class RalsaRoSpectralExternReferenceMeasurement : SpectralExternalReferenceMeasurement
    {
        public RalsaRoSpectralExternReferenceMeasurement(
            ISpectralMeasurementUnit spectralMeasurementUnit,
            IReferenceConditionProvider referenceConditionProvider,
            string processControllerName,
            bool createInterlinkedReferenceSpectra,
            bool createLocalizedResultNames) :
            base(spectralMeasurementUnit, referenceConditionProvider, processControllerName, createInterlinkedReferenceSpectra, createLocalizedResultNames)
        {
            this.ForceLogging = true;
        }

        protected override LocalizableText GetLocalizableReferenceResultName(
            ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior spectralOperationBehavior,
            SpectralMeasurementChannelType spectralMeasurementChannelType,
            SpectralRange spectralRange,
            bool withSampleParameters)
        {
            LocalizableText behaviorText = new LocalizableText(false, " {0}", SpectralReferenceMeasurementBase.GetLocalizedBehaviorString(spectralOperationBehavior, spectralMeasurementChannelType));
            LocalizableText channelTypeText = new LocalizableText(false, " {0}", SpectralReferenceMeasurementBase.GetLocalizedChannelTypeString(spectralMeasurementChannelType));
            object referenceMeasurementTypeText = base.GetLocalizedReferenceMeasurementTypeSuffix(referenceMeasurementType, spectralOperationBehavior, spectralMeasurementChannelType, false);
            // The texts carry their own leading spaces, so the result reads as unit name, a dash,
            // then behavior, channel type and the type suffix.
            return new LocalizableText(false, "{0} -{1}{2}{3}", base.MeasurementUnit.Name, behaviorText, channelTypeText, referenceMeasurementTypeText);
        }

        protected override SpectralUnitParameter DetermineIntegrationTimesForSampleMeasurement(SpectralMeasurementChannelType[] ignoreChannelTypes = null)
        {
            var parameter = base.DetermineIntegrationTimesForSampleMeasurement(ignoreChannelTypes);
            if (this.SpectralMeasurementUnit.ProfileName == RalsaRo3000Device.ManureProfileName)
            {
                var manureIntegrationTime = GetManureIntegrationTime(this.SpectralMeasurementUnit as SpectralMeasurementUnitBase);
                // A null time leaves the base parameters untouched.
                if (!manureIntegrationTime.HasValue)
                    return parameter;

                var spectrumSourceParameter = parameter.ModuleParameters.FirstOrDefault(m => m.ModuleType == SpectralMeasurementChannelType.Sample);
                if (spectrumSourceParameter == null)
                    return parameter;

                spectrumSourceParameter.IntegrationTime!.Value = manureIntegrationTime.Value;
                // The summary array is rebuilt so it matches the module value changed just above.
                parameter.SampleMeasurementModuleIntegrationTimesMs = parameter.GetIntegrationTimes();
            }
            return parameter;
        }

        public static double? GetManureIntegrationTime(SpectralMeasurementUnitBase? measurementUnit)
        {
            if (measurementUnit == null)
                return null;

            // Asked not to throw, so a missing VIS_NIR sample source is handled by the null check
            // below.
            var spectrumSource = measurementUnit.GetSpectrumSource(SpectralMeasurementChannelType.Sample, SpectralRange.VIS_NIR, trowErrorIfNotFound: false);
            if (spectrumSource == null)
                return null;

            var rTarget = measurementUnit.GetReference(spectrumSource, ReferenceBufferIndex.WhiteFlex);
            var offsetTarget = measurementUnit.GetReference(spectrumSource, ReferenceBufferIndex.OffsetTarget);
            var dark = measurementUnit.GetReference(spectrumSource, ReferenceBufferIndex.Dark);
            if (rTarget == null || offsetTarget == null || dark == null)
                return null;

            var certRef = measurementUnit.ReadCertificateFile(measurementUnit.MaximumCertificateData);
            SpectralArgument certRefResampled;
            if (certRef != null)
            {
                // Cubic resampling onto rTarget's wavelengths lets one pixel index address all
                // three spectra.
                certRefResampled = AdaptSpectrumToTargetLambdas.CalculateCubic(certRef, certRef.WavelengthArray, rTarget.WavelengthArray);
            }
            else
            {
                // Without a certificate, a flat 100 is used at every pixel, which makes the
                // 25/cert factor 0.25.
                var array = new double[rTarget.Length];
                for (int i = 0; i < array.Length; i++)
                    array[i] = 100.0;
                certRefResampled = new SpectralArgument(array);
            }

            // Element 1 of GetMaxIndex's result is used as the pixel index for rTarget,
            // offsetTarget and the certificate.
            var maxIndex = rTarget.GetMaxIndex()[1];

            double rTargetTarWf = rTarget[maxIndex]; // WhiteFlex / Target
            double offsetTargetTarWf = offsetTarget[maxIndex]; // OffsetTarget
            double certRefValue = certRefResampled[maxIndex]; // Cert

            // "white" is the last value of the dark reference's first data row.
            double white = dark[dark.Data[0].Length - 1];
            double targetIntTimeMs = spectrumSource.IntegrationTimeMs;

            double expectedPeak = 60_000;
            // Signal per ms is modelled as 25/cert times the target-minus-offset slope, plus the
            // offset-minus-white slope. The time is the count still needed to reach the peak,
            // divided by that rate. For example, cert=100, r=40000, off=2000, white=1000 and t=10
            // ms give 0.25·3800 + 100 = 1050 per ms, and 59000/1050 ≈ 56.19 ms.
            double integrationTime = (expectedPeak - white) /
                (25 / certRefValue * ((rTargetTarWf - offsetTargetTarWf) / targetIntTimeMs) +
                (offsetTargetTarWf - white) / targetIntTimeMs);

            return integrationTime;
        }
    }
}
