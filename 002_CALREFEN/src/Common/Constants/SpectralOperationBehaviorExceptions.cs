/*
 * Maps a spectral operation behavior to a short localizable label, and the channel type can
 * override that label. A minimum reference on a bypass channel is labelled White like a maximum
 * reference, not Black. Behaviors without a listed label fall back to their enum name.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Common.Constants
{
    public static class SpectralOperationBehaviorExceptions
    {
        public static LocalizableText GetLocalizedBehaviorString(this SpectralOperationBehavior spectralOperationBehavior,
            SpectralMeasurementChannelType spectralChannelType)
        {
            // This check must run before the switch, which would otherwise return Black for the
            // minimum reference.
            if (spectralChannelType == SpectralMeasurementChannelType.Bypass &&
                spectralOperationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                return "White".ToLocalizableText();
            }

            switch (spectralOperationBehavior)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                    return "Dark".ToLocalizableText();
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    return "White".ToLocalizableText();
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    return "Black".ToLocalizableText();
                case SpectralOperationBehavior.SampleMeasurementBehaviour:
                    return "Sample".ToLocalizableText();
            }

            return spectralOperationBehavior.ToString().ToLocalizableText();
        }
    }
}
