namespace CALREFEN.Driver.Data.PositioningSystem
{

    /// <summary>
    /// Validates patterns
    /// </summary>
    public static class PatternValidator
    {
        /// <summary>
        /// Validates the specified pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        public static bool Validate(Pattern pattern)
        {
            return true;
        }

        /// <summary>
        /// Validates the specified pattern for the given axis.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="axis">The axis.</param>
        /// <returns></returns>
        public static bool Validate(Pattern pattern, IAxis axis)
        {
            return true;
        }

        /// <summary>
        /// Validates the specified pattern for the given positioning system channel.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="positioningSystemChannel">The positioning system channel.</param>
        /// <returns></returns>
        public static bool Validate(Pattern pattern, IPositioningSystemChannel positioningSystemChannel)
        {
            return true;
        }
    }
}
