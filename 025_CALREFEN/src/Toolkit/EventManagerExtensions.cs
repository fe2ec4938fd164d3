/*
 * Adds FireSystemEvent, which wraps a SystemEvent in SystemEventArgs and fires it on the topic
 * that EventManager.OnSystemevent subscribes to.
 */
using CALREFEN.Toolkit.EventBroker.Configuration;
using CALREFEN.Toolkit.EventBroker.Handlers;

namespace CALREFEN.Toolkit
{
    public static class EventManagerExtensions
    {
        public static void FireSystemEvent(this IEventManager eventManager, object sender, SystemEvent systemEvent)
        {
            eventManager.Fire("topic://ApplicationController/SystemEvent", sender, new SystemEventArgs(systemEvent));
        }
    }
}
