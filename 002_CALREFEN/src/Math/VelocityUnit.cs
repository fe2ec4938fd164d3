/*
 * Velocity units numbered implicitly from MeterPerSecond as 0 through InchPerMinute as 11, with
 * short aliases that share those numbers.
 */
namespace CALREFEN.Math
{
    /// <summary>
    /// Specifies the unit used for velocity.
    /// </summary>
    public enum VelocityUnit
    {
        MeterPerSecond,
        MeterPerMinute,
        CentimeterPerSecond,
        CentimeterPerMinute,
        MillimeterPerSecond,
        MillimeterPerMinute,
        MicrometerPerSecond,
        MicrometerPerMinute,
        FeetPerSecond,
        FeetPerMinute,
        InchPerSecond,
        InchPerMinute,
        /// <summary>
        /// The explicit 12 equals the next implicit number after InchPerMinute at 11; if a member
        /// were inserted above, InchPerMinute would also become 12 and the two would share a value.
        /// </summary>
        KilometerPerHour = 12,
        // Short names the views use for the units above.
        mPerSec = MeterPerSecond,
        mPerMin = MeterPerMinute,
        cmPerSec = CentimeterPerSecond,
        cmPerMin = CentimeterPerMinute,
        mmPerSec = MillimeterPerSecond,
        mmPerMin = MillimeterPerMinute,
        umPerSec = MicrometerPerSecond,
        umPerMin = MicrometerPerMinute,
        ftPerSec = FeetPerSecond,
        ftPerMin = FeetPerMinute,
        inPerSec = InchPerSecond,
        inPerMin = InchPerMinute
    }
}
