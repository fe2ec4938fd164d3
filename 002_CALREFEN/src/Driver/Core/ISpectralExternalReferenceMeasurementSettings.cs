/*
 * Spectral external reference settings: whether integration time is set on the external reference,
 * normalization without the minimum reference, the dark-source choice, and the measuring time.
 */
namespace CALREFEN.Driver.Core
{
    public interface ISpectralExternalReferenceMeasurementSettings : IBasicExternalReferenceMeasurementSettings,
        IExternalReferenceVerificationSettings

    {
        bool DetermineIntegrationTimeOnExternalReference { get; set; }

        bool IgnoresMinimumReferenceForNormalization { get; set; }

        Driver.DarkOnExternalReferenceBehavior DarkOnExternalReferenceBehavior { get; set; }

        double ReferenceMeasurementMeasuringTimeMs { get; set; }
    }

    /// <summary>
    /// Where the dark level for an external reference comes from: internal, external, or the
    /// minimum of the two.
    /// </summary>
    public enum DarkOnExternalReferenceBehavior
    {
        FromInternalReference,
        FromExternalReference,
        MinimumOfTwo
    }
}
