using System;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Subscription message container.
    /// </summary>
    public class SubscriptionMessage
    {
        /// <summary>
        /// Accessor to get and set sender's GUID.
        /// </summary>
        public Guid SenderID { get; set; }

        /// <summary>
        /// Accessor to get and set receiver's GUID.
        /// </summary>
        public Guid ReceiverID { get; set; }

        /// <summary>
        /// Accessor to get and set message type.
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// Accessor to get and set message data.
        /// </summary>
        public object Data { get; set; }
    }
}
