namespace CALREFEN.Driver.Positioning.CECX.Constant
{
    /// <summary>
    /// Logging constants
    /// </summary>
    public static class LoggingConstants
    {
        /// <summary>
        /// Trace category
        /// </summary>
        public const string CECXTrace = "CalraLin.Driver.Positioning.CECX";
    }
}
