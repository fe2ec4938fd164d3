using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using CALREFEN.Composables.StatusValues;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Intermediate loggable component to be used as a composable pattent as well as an abstract ancessor
    /// for composable downstream components
    /// </summary>
    public abstract class SubscriptionComponentBase : StatusValueProvidingComposable, ISubscriptionComponent
    {
        /// <summary>
        /// Primitive subscribers collection. Top-level composables subscribe to subcomponents based on the
        /// List of subscription message types registered
        /// </summary>
        protected Dictionary<Guid, ISubscriptionComponent> SubscriberMap = new Dictionary<Guid, ISubscriptionComponent>();

        /// <summary>
        /// Common subscription message distribution point
        /// </summary>
        /// <param name="message">Subscription message</param>
        public virtual void OnMessage(SubscriptionMessage message)
        {
            if (message == null)
                return;
            // An empty ReceiverID means broadcast, so every subscriber handles it; any other ID is
            // handled only by the component with that ID.
            if (message.ReceiverID.Equals(UniqueID) || message.ReceiverID.Equals(Guid.Empty))
                OnMessageInternal(message);
        }

        /// <summary>
        /// Virtual internal subscription message distribution
        /// </summary>
        /// <param name="message">Subscription message</param>
        protected virtual void OnMessageInternal(SubscriptionMessage message)
        {
        }

        /// <summary>
        /// Common method for subscription manager to subscribe the receiving composable to the emitting one.
        /// </summary>
        /// <param name="subscriber">Other composable to be subscribed to receive messages from.</param>
        public virtual void RegisterSubscriber(ISubscriptionComponent subscriber)
        {
            // Null subscribers, the component itself, and already registered IDs are ignored, so
            // registering the same subscriber twice is harmless and a component never messages
            // itself.
            if (subscriber == null)
                return;
            if (subscriber.UniqueID.Equals(UniqueID))
                return;
            if (SubscriberMap.ContainsKey(subscriber.UniqueID))
                return;
            SubscriberMap.Add(subscriber.UniqueID, subscriber);
        }

        /// <summary>
        /// Sends a message to all subscribers or to the addressed receiver only.
        /// </summary>
        /// <param name="message">SubscriptionMessage object.</param>
        protected void SendMessageToSubscribers(SubscriptionMessage message)
        {
            if (message == null)
                return;
            // The sender ID is overwritten on the passed message object, so a message object
            // reused by the caller carries the last sender.
            message.SenderID = this.UniqueID;
            // Broadcast goes to every subscriber; an addressed message that names an unknown
            // receiver is dropped without error.
            if (message.ReceiverID.Equals(Guid.Empty))
            {
                foreach (KeyValuePair<Guid, ISubscriptionComponent> kv in SubscriberMap)
                    kv.Value.OnMessage(message);
            }
            else if (SubscriberMap.ContainsKey(message.ReceiverID))
                SubscriberMap[message.ReceiverID].OnMessage(message);
        }

        #region IDisposable Support
        /// <summary>
        /// Method to dispose composable
        /// </summary>
        /// <param name="disposing">disposing flag</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Disposal only clears this component's subscriber list; other components that
                // registered this one keep their references.
                SubscriberMap?.Clear();
            }
        }
        #endregion

    }

}
