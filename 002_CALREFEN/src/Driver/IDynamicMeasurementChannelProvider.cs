namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface for dynamic measurement channels
    /// </summary>
    /// <typeparam name="TChannel">type of the measurement channel</typeparam>
    public interface IDynamicMeasurementChannelProvider<out TChannel>
    {
        /// <summary>
        /// Returns the dynamic measurement channel.
        /// </summary>
        /// <param name="context">context for the dynamic measurement channel</param>
        /// <returns>the dynamic measurement channel.</returns>
        TChannel[] GetDynamicChannels(object context = null);
    }
}
