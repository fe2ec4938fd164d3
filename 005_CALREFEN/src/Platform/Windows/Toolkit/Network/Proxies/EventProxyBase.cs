/*
 * Duplex WCF client base that maps remote event topics to local delegates. Handlers are kept per
 * topic in a dictionary guarded by one lock. Adding the first handler for a topic calls Subscribe
 * on the channel, and removing the last calls Unsubscribe. The callback context raises
 * RemoteEventReceived for each server notification, and OnRemoteEventReceived then invokes that
 * topic's handlers.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Network.Proxies;

namespace CALREFEN.Platform.Windows.Toolkit.Network.Proxies
{
    public abstract class EventProxyBase<TChannel> : DuplexClientBase<TChannel> where TChannel : class, IEventProvider
    {
        /// <summary>
        /// Chains to the private constructor so that one callback context is both wrapped in the
        /// InstanceContext and hooked to OnRemoteEventReceived.
        /// </summary>
        protected EventProxyBase(Binding binding, EndpointAddress remoteAddress) : this(binding,
            remoteAddress,
            new EventProviderCallbackContext())
        {
        }

        public void Subscribe(string eventType)
        {
            Channel.Subscribe(eventType);
        }

        public void Unsubscribe(string eventTopic)
        {
            Channel.Unsubscribe(eventTopic);
        }

        protected void AddEventHandler(string eventTopic, Delegate handler)
        {
            var subscribe = false;
            lock (_eventSynchronizer)
            {
                if (!_eventHandlers.ContainsKey(eventTopic))
                {
                    subscribe = true;
                    IList<Delegate> eventHandlers = new List<Delegate>();
                    eventHandlers.Add(handler);
                    _eventHandlers.Add(eventTopic, eventHandlers);
                }
                else
                {
                    _eventHandlers[eventTopic].Add(handler);
                }
            }

            // The remote call runs outside the lock, so a slow channel does not hold up other
            // topics or incoming events.
            if (subscribe)
            {
                Subscribe(eventTopic);
            }
        }

        protected void RemoveEventHandler(string eventTopic, Delegate handler)
        {
            var unsubscribe = false;
            lock (_eventSynchronizer)
            {
                if (_eventHandlers.ContainsKey(eventTopic))
                {
                    var eventHandlers = _eventHandlers[eventTopic];
                    // Adding the same delegate twice stores it twice, and each removal drops one
                    // occurrence. Removing an unknown handler leaves the list and the subscription
                    // unchanged.
                    if (eventHandlers.Contains(handler))
                        eventHandlers.Remove(handler);
                    if (eventHandlers.Count == 0)
                    {
                        unsubscribe = true;
                        _eventHandlers.Remove(eventTopic);
                    }
                }
            }

            if (!unsubscribe) return;

            // Unsubscribe failures are only logged, because the local entry is already removed.
            try
            {
                Unsubscribe(eventTopic);
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
            }
        }

        private readonly IDictionary<string, IList<Delegate>> _eventHandlers;
        private readonly object _eventSynchronizer = new object();

        private EventProxyBase(Binding binding, EndpointAddress remoteAddress, EventProviderCallbackContext callbackContext)
            : base(new InstanceContext(callbackContext), binding, remoteAddress)
        {
            callbackContext.RemoteEventReceived += OnRemoteEventReceived;
            _eventHandlers = new Dictionary<string, IList<Delegate>>();
        }

        private void OnRemoteEventReceived(object sender, RemoteEventArgs e)
        {
            lock (_eventSynchronizer)
            {
                if (_eventHandlers.ContainsKey(e.EventTopic))
                {
                    // Iterates over a copy, so a handler that adds or removes handlers on this
                    // thread (the lock is reentrant) does not change the list being enumerated. An
                    // exception from a handler skips the remaining ones.
                    foreach (var handler in new List<Delegate>(_eventHandlers[e.EventTopic]))
                    {
                        handler.DynamicInvoke(this, e.EventArgument);
                    }
                }
            }
        }
    }
}
