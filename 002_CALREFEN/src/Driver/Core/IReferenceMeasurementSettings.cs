namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// All reference measurement settings of a spectral measurement unit: the verification
    /// limits and the internal and external reference settings, as ReferenceMeasurementSettings
    /// copies them from a unit.
    /// </summary>
    public interface IReferenceMeasurementSettings : IReferenceMeasurementVerificationSettings,
        ISpectralExternalReferenceMeasurementSettings, IInternalReferenceMeasurementSettings
    {
    }
}
