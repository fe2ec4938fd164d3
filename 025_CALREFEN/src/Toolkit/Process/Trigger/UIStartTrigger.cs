/*
 * Sets the base class's TriggerEvent when a GUI start event arrives for this process controller,
 * or for any controller.
 */
using System;
using CALREFEN.Toolkit.EventBroker;
using CALREFEN.Toolkit.EventBroker.Handlers;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class UIStartTrigger : EventTopicStartTriggerBase
    {
        public UIStartTrigger(string processControllerName, IEventManager eventManager)
        {   
            this.ProcessControllerName=processControllerName;
            eventManager.Register(this);
        }

        [EventSubscription("topic://ApplicationController/GuiStartTrigger", typeof(Publisher))]
        public void OnGuiStartTriggerEvent(object sender, ProcessControllerEventArgs args)
        {
            // An empty or null controller name in the event acts as a broadcast that starts every
            // UI trigger.
            if (string.IsNullOrEmpty(args.ProcessControllerName) || args.ProcessControllerName.Equals(ProcessControllerName))
            {
                TriggerEvent.Set();
            }
        }
    }
}
