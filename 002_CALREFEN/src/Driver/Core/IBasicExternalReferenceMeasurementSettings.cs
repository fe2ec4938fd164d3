/*
 * Settings for automatic external reference measurement, added on top of the external verification
 * settings.
 */
namespace CALREFEN.Driver.Core
{
    public interface IBasicExternalReferenceMeasurementSettings : IExternalReferenceVerificationSettings
    {
        bool AutomaticExternalReferenceMeasurement { get; set; }

        int ExternalReferenceMeasurementGroupingIndex { get; set; } // 0 .. off
    }
}
