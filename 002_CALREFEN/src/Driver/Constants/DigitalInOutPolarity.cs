namespace CALREFEN.Driver.Constants
{
    using CALREFEN.Babel;

    /// <summary>
    ///     Polarity for digital channels
    /// </summary>
    public enum DigitalInOutPolarity
    {
        /// <summary>
        ///     High is active
        /// </summary>
        [LocalizedDescription("DigitalInOutPolarity.HighActive")]
        HighActive,

        /// <summary>
        ///     Low is active
        /// </summary>
        [LocalizedDescription("DigitalInOutPolarity.LowActive")]
        LowActive,

        /// <summary>
        ///     Names used by the clamp drivers for <see cref="HighActive"/>
        /// </summary>
        ActiveHigh = HighActive,
        Normal = HighActive
    }
}
