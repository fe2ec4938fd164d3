/*
 * Adds an automatic internal reference measurement switch to the internal verification settings.
 */
namespace CALREFEN.Driver.Core
{
    public interface IInternalReferenceMeasurementSettings : IInternalReferenceVerificationSettings
    {
        bool AutomaticInternalReferenceMeasurement { get; set; }
    }
}
