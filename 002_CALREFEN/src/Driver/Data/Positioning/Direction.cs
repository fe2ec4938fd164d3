namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Direction of an movement
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Decreasing
        /// </summary>
        Decreasing = -1,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Increasing
        /// </summary>
        Increasing = 1
    }
}
