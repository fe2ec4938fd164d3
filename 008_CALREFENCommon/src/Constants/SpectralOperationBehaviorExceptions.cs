/*
 * Maps a spectral operation behavior to the localizable label shown for it, such as Dark, White,
 * Black or Sample, and falls back to the enum text for any other behavior.
 */
using CALREFEN.Babel;

namespace CALREFEN.Common.Constants
{
    public static class SpectralOperationBehaviorExceptions
    {
        public static LocalizableText GetLocalizedBehaviorString(this SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType)
        {
            // This check runs before the switch, so on a bypass channel the minimum reference
            // behaviour is labelled White. On any other channel it is labelled Black.
            if (spectralChannelType == SpectralMeasurementChannelType.Bypass &&
                spectralOperationBehavior == SpectralOperationBehavior
                    .MinimumReferenceMeasurementBehaviour)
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
                case
                    SpectralOperationBehavior.SampleMeasurementBehaviour
                    :
                    return "Sample".ToLocalizableText();
                default:
                    // Behaviours without a label of their own use the member name, or the number
                    // if the value is not a defined member.
                    return spectralOperationBehavior.ToString().ToLocalizableText();
            }
        }
    }
}
