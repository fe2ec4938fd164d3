namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Outgoing is 0 and the default value; Incoming is 1.
    /// </summary>
    public enum CenMessageType
    {
        /// <summary>
        /// Outgoing CAN message.
        /// </summary>
        Outgoing,

        /// <summary>
        /// Incoming CAN message.
        /// </summary>
        Incoming,
    }
}
