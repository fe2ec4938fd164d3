using CALREFEN.Process;
using CALREFEN.Toolkit.EventBroker;
using CALREFEN.Toolkit.EventBroker.Handlers;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Event-topic based start trigger class.
    /// </summary>
    public class UIStartTrigger : EventTopicStartTriggerBase
    {
        /// <summary>
        /// Gets the instance of the deriving class.
        /// </summary>
        /// <param name="processControllerName">Name of the measurement controller.</param>
        /// <param name="eventManager">The event manager.</param>
        public UIStartTrigger(string processControllerName, IEventManager eventManager)
        {
            ProcessControllerName = processControllerName;
            // The subscription is never removed here, so the event manager keeps a reference to
            // this trigger.
            eventManager.Register(this);
        }

        /// <summary>
        /// The trigger-event-receiver. This method will be called whenever the GUI start trigger
        /// topic is published.
        /// </summary>
        /// <param name="sender">the caller</param>
        /// <param name="args">the event arguments.</param>
        [EventSubscription("topic://ApplicationController/GuiStartTrigger", typeof(Publisher))]
        public void OnGuiStartTriggerEvent(object sender, ProcessControllerEventArgs args)
        {
            // A null or empty controller name in the event triggers every controller. Otherwise
            // the names must match exactly, case included.
            if (string.IsNullOrEmpty(args.ProcessControllerName) || args.ProcessControllerName.Equals(ProcessControllerName))
                TriggerEvent.Set();
        }
    }
}
