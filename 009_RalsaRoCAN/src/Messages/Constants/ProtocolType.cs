namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Type of protocol that is used for the communication.
    /// </summary>
    public enum ProtocolType : byte
    {
        /// <summary>
        /// Protocol version 1.0.
        /// </summary>
        Version1 = 0,
    }
}
