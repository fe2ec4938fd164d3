/*
 * Receives remote events through a WCF callback and raises them again locally as
 * RemoteEventReceived, with the topic and the original arguments wrapped in RemoteEventArgs.
 */
using System;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Network.Proxies
{
    /// <summary>
    /// With UseSynchronizationContext false, WCF does not marshal callbacks to the creating
    /// context, so subscribers may be called on a worker thread.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false)]
    public class EventProviderCallbackContext : IEventProviderCallback
    {
        public void InvokeEvent(string eventTopic, EventArgs args)
        {
            // With no subscriber attached, the incoming event is dropped.
            if (this.RemoteEventReceived != null)
                this.RemoteEventReceived(this, new RemoteEventArgs(eventTopic, args));
        }

        public event EventHandler<RemoteEventArgs> RemoteEventReceived;
    }

    public class RemoteEventArgs : EventArgs
    {
       public RemoteEventArgs(string eventTopic, EventArgs args)
        {
            this.EventTopic = eventTopic;
            this.EventArgument = args;
        }

        public string EventTopic { get; private set; }

        public EventArgs EventArgument { get; private set; }
    }
}
