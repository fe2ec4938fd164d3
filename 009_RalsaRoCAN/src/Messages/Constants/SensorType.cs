namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Type of the sensor.
    /// </summary>
    public enum SensorType : byte
    {
        /// <summary>
        /// Harvest Lab 1 sensor.
        /// </summary>
        RalsaRo1 = 0,

        /// <summary>
        /// Harvest Lab 3000 sensor.
        /// </summary>
        RalsaRo3000 = 1,
    }
}
