namespace CALREFEN.Math
{
    /// <summary>
    /// Specifies the unit used for Acceleration.
    /// </summary>
    public enum AccelerationUnit
    {
        /// <summary>
        /// Values run implicitly from 0, so reordering members changes the stored numbers.
        /// </summary>
        MeterPerSecondSquared,
        MillimeterPerSecondSquared,
        MicrometerPerSecondSquared,
        FeetPerSecondSquared,
        InchPerSecondSquared
    }
}
