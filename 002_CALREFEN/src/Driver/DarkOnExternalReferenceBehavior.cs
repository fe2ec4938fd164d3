/*
 * Says when the dark is refreshed around external reference measurements and related events. The
 * base members use single bits from 0x01 to 0x40, and
 * OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement is the OR of the first two, 0x03.
 * The enum has no Flags attribute, so other combinations have no named member. Every other member
 * is an alias whose value equals a base member. Each alias carries that base member's description
 * key, so the localized text stays the same whichever alias name a value is shown under.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver
{
    [ReflectionKnownType(ReflectionScope.Model)]
    public enum DarkOnExternalReferenceBehavior
    {
        /// <summary>
        /// Implicitly 0 with no bits set, so any bit test against it fails; Speed and None are
        /// equal to it.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.Never")]
        Never,

        /// <summary>
        /// Single bit 0x01, for the minimum external reference alone; AfterBlackMeasurement has the
        /// same value.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement")]
        OnExternalMinimumMeasurement = 0x01,

        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement")]
        OnExternalMaximumMeasurement = 0x02,

        /// <summary>
        /// 0x01 | 0x02 = 0x03, so a bit test for either the minimum or the maximum bit succeeds on
        /// this value.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement = OnExternalMinimumMeasurement | OnExternalMaximumMeasurement,

        // Name the test program uses for refreshing the dark on every external reference.
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        AlwaysAndUpdateStoredExternalReferences = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,

        /// <summary>
        /// 0x04 does not overlap 0x03, so OR-ing it with the reference bits gives values such as
        /// 0x07 that have no named member.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.RefUpdateCycle")]
        RefUpdateCycle = 0x04,

        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.SampleExchange")]
        SampleExchange = 0x08,

        /// <summary>
        /// 0x10, 0x20 and 0x40 continue the single-bit pattern and do not collide with any lower
        /// member.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.RefreshOnlyIfAPropertyChanged")]
        RefreshOnlyIfAPropertyChanged = 0x10,

        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.SetDarkOnZero")]
        SetDarkOnZero = 0x20,

        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.SetReferenceOnZero")]
        SetReferenceOnZero = 0x40,

        // Names the MCS600 devices use: the dark is measured with every external reference (for
        // accuracy), or never (for speed).
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        AlwaysMeasure = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
        /// <summary>
        /// Like AlwaysMeasure, this alias and the three that follow all equal 0x03; comparing by
        /// value cannot tell them apart.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        AlwaysRefresh = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        MeasureDarkAfterEveryExternalReference = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        MeasureDarkAfterMeasuringExternalReferences = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        Accuracy = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
        /// <summary>
        /// Speed and None both equal Never (0), so parsing any of these names gives the same value.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.Never")]
        Speed = Never,
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.Never")]
        None = Never,
        // Names the properties table uses for the members above.
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement")]
        AfterBlackMeasurement = OnExternalMinimumMeasurement,
        /// <summary>
        /// Equals 0x02, the maximum bit alone, just as AfterBlackMeasurement equals 0x01.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement")]
        AfterWhiteMeasurement = OnExternalMaximumMeasurement,
        /// <summary>
        /// 0x03, the same value as AlwaysMeasure, Accuracy and the other combined aliases.
        /// </summary>
        [LocalizedDescription("RefreshDarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement")]
        AfterWhiteBlackMeasurement = OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement,
    }
}
