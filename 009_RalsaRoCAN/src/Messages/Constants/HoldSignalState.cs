namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Hold signal state of the message.
    /// </summary>
    public enum HoldSignalState
    {
        /// <summary>
        /// Stop broadcast for all devices that receive the broadcast.
        /// </summary>
        HoldAllDevices = 0,

        /// <summary>
        /// Stop broadcast for all devices whose broadcast state was modified by the industry signal.
        /// </summary>
        DevicesWithModifiedBroadcastState = 1,

        /// <summary>
        /// Reserved for future assingment by SAE.
        /// </summary>
        Reserved = 2,

        /// <summary>
        /// Not available.
        /// </summary>
        NotAvailable = 15
    }
}
