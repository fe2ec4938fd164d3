using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Registered as a known model type, so the member names and values must stay stable.
    /// </summary>
    [ReflectionKnownType(ReflectionScope.Model)]
    public enum DarkOnExternalReferenceBehavior
    {
        /// <summary>
        /// Never takes 0 by default.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.Never")]
        Never,

        /// <summary>
        /// Minimum and maximum are separate bits so that both can be combined.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement")]
        OnExternalMinimumMeasurement = 0x01,

        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement")]
        OnExternalMaximumMeasurement = 0x02,

        /// <summary>
        /// Equals 0x03, both bits set.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement = OnExternalMinimumMeasurement | OnExternalMaximumMeasurement,

        // Name the test program uses for refreshing the dark on every external reference.
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        AlwaysAndUpdateStoredExternalReferences = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
    }
}
