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
        InchPerMinute
    }
}
