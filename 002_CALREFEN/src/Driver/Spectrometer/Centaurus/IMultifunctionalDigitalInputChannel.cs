namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Reset sets the counter to the given value, not necessarily zero. Check its bool result.
    /// </summary>
    public interface IMultifunctionalDigitalInputChannel
    {
        /// <summary>
        /// Gets the bit function configuration of the channel.
        /// </summary>
        BitFunctionConfiguration GetBitFunctionConfiguration(uint channel);

        /// <summary>
        /// Resets the counters of the channel to the given value.
        /// </summary>
        bool Reset(uint channel, uint value);
    }
}
