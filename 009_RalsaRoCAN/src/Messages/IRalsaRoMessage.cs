using RalsaRo.CAN.Messages.Constants;
namespace RalsaRo.CAN.Messages
{
    /// <summary>
    /// Interface for a Harvest Lab Message.
    /// </summary>
    public interface IRalsaRoMessage
    {
        /// <summary>
        /// Gets the type of the Harvest Lab message.
        /// </summary>
        RalsaRoMessageType Type { get; }

        /// <summary>
        /// Gets the data of the harvest lab message.
        /// </summary>
        /// <returns>The data.</returns>
        byte[] GetData();
    }
}
