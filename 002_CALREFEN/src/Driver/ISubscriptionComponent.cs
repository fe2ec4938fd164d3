using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    ///<summary>Identifies a component which is able to handle subscription messages ("subscriber")</summary>
    public interface ISubscriptionComponent : IComposable, IUnique
    {
        /// <summary>
        /// Handles a message
        /// </summary>
        /// <param name="message">The message</param>
        void OnMessage(SubscriptionMessage message);

        /// <summary>
        /// Registers a new subscriber
        /// </summary>
        /// <param name="subscriber">The subscriber to register</param>
        void RegisterSubscriber(ISubscriptionComponent subscriber);
    }
}
