/*
 * Client proxy that exposes the remote event provider's notifications as ordinary .NET events.
 * Each accessor passes its handler and a topic string to EventProxyBase, which keeps the handler
 * lists. It subscribes on the server when a topic gets its first handler and unsubscribes after
 * the last one is removed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CALREFEN.Toolkit;

namespace CALREFEN.Platform.Windows.Toolkit.Network.Proxies
{
    public class EventProviderProxy : EventProxyBase<IEventProvider>, IEventProvider
    {
        public EventProviderProxy(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public event ProcessControllerStartStopEventHandler RunStateChanged
        {
            // The topic string equals the event's name. It is the key in the handler table and the
            // value sent to the remote Subscribe and Unsubscribe calls, so renaming the event must
            // leave the string unchanged.
            add { AddEventHandler("RunStateChanged", value); }
            remove { RemoveEventHandler("RunStateChanged", value); }
        }

        public event ProcessControllerStateChangedEventHandler RunInformationChanged
        {
            add { AddEventHandler("RunInformationChanged", value); }
            remove { RemoveEventHandler("RunInformationChanged", value); }
        }

        /// <summary>
        /// Handlers are invoked by DynamicInvoke with the proxy and the received EventArgument, so
        /// that argument must fit the handler's second parameter.
        /// </summary>
        public event EventHandler RequestsChanged
        {
            add { AddEventHandler("RequestsChanged", value); }
            remove { RemoveEventHandler("RequestsChanged", value); }
        }

        public event SystemEventHandler SystemEventAdded
        {
            add { AddEventHandler("SystemEventAdded", value); }
            remove { RemoveEventHandler("SystemEventAdded", value); }
        }

        public event SystemEventHandler SystemEventRemoved
        {
            add { AddEventHandler("SystemEventRemoved", value); }
            remove { RemoveEventHandler("SystemEventRemoved", value); }
        }

        public event SystemEventHandler SystemEventAcknowledged
        {
            add { AddEventHandler("SystemEventAcknowledged", value); }
            remove { RemoveEventHandler("SystemEventAcknowledged", value); }
        }

        public event ProductChangedEventHandler ProductChanged
        {
            add { AddEventHandler("ProductChanged", value); }
            remove { RemoveEventHandler("ProductChanged", value); }
        }

        public event ProductViewChangeEventHandler ProductViewChanged
        {
            add { AddEventHandler("ProductViewChanged", value); }
            remove { RemoveEventHandler("ProductViewChanged", value); }
        }
    }
}
