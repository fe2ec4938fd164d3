namespace CALREFEN.Driver
{
    /// <summary>
    /// Direction of a movement
    /// </summary>
    public enum MovementDirection
    {
        /// <summary>
        /// The values are signed so a direction can be multiplied with a step width; zero means no
        /// movement.
        /// </summary>
        None = 0,
        Increasing = 1,
        Decreasing = -1
    }
}
