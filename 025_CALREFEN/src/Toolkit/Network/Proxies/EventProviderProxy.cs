/*
 * Exposes the remote event provider's events as ordinary .NET events on the client. Each event's
 * accessors pass the handler to EventProxyBase under a topic string equal to the event name. The
 * first handler for a topic subscribes on the server and the last removal unsubscribes. Incoming
 * callbacks for the topic are then dispatched to the stored handlers.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CALREFEN.Toolkit.Network.Proxies
{
     /// <summary>
     /// WCF-proxy implementation of IEventProvider interface
     /// </summary>
    public class EventProviderProxy : EventProxyBase<Interface.IEventProvider>, Interface.IEventProvider
    {
        /// <inheritdoc />
        public EventProviderProxy(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        #region Implementation of IEventProvider

        /// <inheritdoc />
        public event ProcessControllerStartStopEventHandler RunStateChanged
        {
            // The topic string is both the key for local handlers and the value sent to Subscribe
            // and Unsubscribe. Renaming the event does not change it, and it must equal the topic
            // that callbacks report, because dispatch looks handlers up by that topic.
            add { AddEventHandler("RunStateChanged", value); }
            remove { RemoveEventHandler("RunStateChanged", value); }
        }

        /// <inheritdoc />
        public event ProcessControllerStateChangedEventHandler RunInformationChanged
        {
            // Handlers are later called through DynamicInvoke(proxy, argument), so the callback
            // argument must fit this delegate's second parameter type.
            add { AddEventHandler("RunInformationChanged", value); }
            remove { RemoveEventHandler("RunInformationChanged", value); }
        }

        /// <inheritdoc />
        public event EventHandler RequestsChanged
        {
            add { AddEventHandler("RequestsChanged", value); }
            remove { RemoveEventHandler("RequestsChanged", value); }
        }

        /// <inheritdoc />
        public event SystemEventHandler SystemEventAdded
        {
            // The three system-event topics share one delegate type but are subscribed separately,
            // each with its own handler list.
            add { AddEventHandler("SystemEventAdded", value); }
            remove { RemoveEventHandler("SystemEventAdded", value); }
        }

        /// <inheritdoc />
        public event SystemEventHandler SystemEventRemoved
        {
            add { AddEventHandler("SystemEventRemoved", value); }
            remove { RemoveEventHandler("SystemEventRemoved", value); }
        }

        /// <inheritdoc />
        public event SystemEventHandler SystemEventAcknowledged
        {
            add { AddEventHandler("SystemEventAcknowledged", value); }
            remove { RemoveEventHandler("SystemEventAcknowledged", value); }
        }

        /// <inheritdoc />
        public event ProductChangedEventHandler ProductChanged
        {
            add { AddEventHandler("ProductChanged", value); }
            remove { RemoveEventHandler("ProductChanged", value); }
        }

        /// <inheritdoc />
        public event ProductViewChangeEventHandler ProductViewChanged
        {
            add { AddEventHandler("ProductViewChanged", value); }
            remove { RemoveEventHandler("ProductViewChanged", value); }
        }

        #endregion
    }
}
