/*
 * Reference-counts client-side event handlers per topic over a WCF duplex channel. The first
 * handler for a topic triggers a remote Subscribe, and removing the last one triggers Unsubscribe.
 * Events pushed back through the callback context go to the handlers registered for their topic. A
 * single lock guards the handler table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Network.Proxies
{
    public abstract class EventProxyBase<TChannel> : DuplexClientBase<TChannel> where TChannel : class, IEventProvider
    {
        private readonly IDictionary<string, IList<Delegate>> _eventHandlers;
        private readonly object _eventSynchronizer = new object();

        /// <summary>
        /// The callback context created here is fetched back from the channel's InstanceContext
        /// through its UserObject property, so its RemoteEventReceived can be wired to this proxy.
        /// </summary>
        protected EventProxyBase(Binding binding, EndpointAddress remoteAddress) : base(new EventProviderCallbackContext(), binding, remoteAddress)
        {
            ((EventProviderCallbackContext)ReflectionHelper.GetPropertyValue(InnerDuplexChannel.CallbackInstance, "UserObject")).RemoteEventReceived += OnRemoteEventReceived;
            _eventHandlers = new Dictionary<string, IList<Delegate>>();
        }

        public void Subscribe(string eventType)
        {
            Channel.Subscribe(eventType);
        }

        public void Unsubscribe(string eventTopic)
        {
            Channel.Unsubscribe(eventTopic);
        }

        /// <summary>
        /// Adding the same handler twice stores it twice, and one removal takes out only one copy.
        /// </summary>
        protected void AddEventHandler(string eventTopic, Delegate handler)
        {
            var subscribe = false;
            lock (_eventSynchronizer)
            {
                if (!_eventHandlers.ContainsKey(eventTopic))
                {
                    subscribe = true;
                    IList<Delegate> eventList = new List<Delegate>();
                    eventList.Add(handler);
                    _eventHandlers.Add(eventTopic, eventList);
                }
                else
                    _eventHandlers[eventTopic].Add(handler);
            }

            // Subscribe runs outside the lock so the remote call does not hold it. An exception
            // from it reaches the caller after the handler is already stored.
            if (subscribe)
                Subscribe(eventTopic);
        }

        protected void RemoveEventHandler(string eventTopic, Delegate handler)
        {
            var unsubscribe = false;
            lock (_eventSynchronizer)
            {
                if (_eventHandlers.ContainsKey(eventTopic))
                {
                    var eventList = _eventHandlers[eventTopic];

                    if (eventList.Contains(handler))
                        eventList.Remove(handler);

                    // A topic is dropped and unsubscribed only when its list becomes empty;
                    // removing an unknown handler from a non-empty list changes nothing.
                    if (eventList.Count == 0)
                    {
                        unsubscribe = true;
                        _eventHandlers.Remove(eventTopic);
                    }
                }
            }

            if (!unsubscribe) return;

            // Unsubscribe failures are logged instead of thrown, so removing an event handler
            // never fails because of the remote call.
            try
            {
                Unsubscribe(eventTopic);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Handlers run while the lock is held, so other threads cannot add or remove handlers
        /// until all of them have run.
        /// </summary>
        private void OnRemoteEventReceived(object sender, RemoteEventArgs e)
        {
            lock (_eventSynchronizer)
            {
                // Iterating a copy lets a handler add or remove handlers on the same thread
                // without breaking enumeration. An exception from a handler, which DynamicInvoke
                // wraps in TargetInvocationException, stops the remaining handlers.
                if (_eventHandlers.ContainsKey(e.EventTopic))
                    foreach (var evtHandler in new List<Delegate>(_eventHandlers[e.EventTopic]))
                        evtHandler.DynamicInvoke(this, e.EventArgument);
            }
        }
    }
}
